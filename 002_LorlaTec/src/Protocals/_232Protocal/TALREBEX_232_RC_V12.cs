/*
 * Builds a request frame for reading the discharge second-level overcurrent protection from the
 * device at address adr, and returns it with its command code.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Config;
using LorlaTec.Fomulars;

namespace LorlaTec.Protocals._232Protocal
{
    public partial class TALREBEX_232_RC_V12 : RS232Protocal
    {
        /// <summary>
        /// 获取放电二级过流保护
        /// </summary>
        public Interface.SendPack GetOvercurrentProtection4(byte adr)
        {
            Interface.SendPack sendPack = new Interface.SendPack();
            byte cmd = 0X6D;
            // The data array is empty, so only the address and command 0x6D are passed to
            // GenCommand.
            byte[] FrameBytes = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = FrameBytes;
            // The command code is kept apart from the built frame bytes.
            sendPack.Cmd = cmd;

            return sendPack;
        }
    }
}
