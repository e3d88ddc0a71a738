/*
 * Builds a send packet for command byte 0x6D to address adr, with an empty data payload framed by
 * GenCommand.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;

namespace LorlaTec.Protocals._232Protocal
{
    public partial class TALREBEX_232_RC_V11 : RS232Protocal
    {
        public SendPack GetOvercurrentProtection4(byte adr)
        {
            var ret = new SendPack();
            byte cmd = 0x6D;
            var command = GenCommand(new byte[] { }, adr, cmd);
            ret.Command = command;
            // Cmd keeps the bare command byte beside the framed bytes.
            ret.Cmd = cmd;
            return ret;
        }
    }
}
