/*
 * Builds a send pack that asks the device at the given address for command 0x6D, with no data
 * bytes.
 */
using LorlaTec.Interface;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RC_V11 : RS232Protocal
    {
        public SendPack GetOvercurrentProtection4(byte adr)
        {
            var send = new SendPack();
            var cmd = (byte)0x6D;
            var sendCommand = GenCommand(new byte[]
            {
            }, adr, cmd);
            send.Command = sendCommand;
            // The bare command byte is kept beside the framed bytes.
            send.Cmd = cmd;
            return send;
        }
    }
}
