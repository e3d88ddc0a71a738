/*
 * Builds a request for one device address: GenCommand frames command byte 0x6D with no data bytes,
 * and the framed bytes plus that command byte are returned together in a SendPack.
 */
using LorlaTec.Abstract;
using System.Collections.Concurrent;
using System.Windows;

using Panuon.UI.Silver;
using System.Windows.Threading;
using UnitsNet;
using UnitsNet.Units;
using LorlaTec.Interface;
using Newtonsoft.Json;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RC_V12 : RS232Protocal
    {
        #region 规格


        /*********特殊规格**********/
        #region 过流4 规格





        public SendPack GetOvercurrentProtection4(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x6D;
            // The empty array means the frame carries only the address and the command, with no
            // data.
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            // The command byte is stored on its own as well as inside the framed bytes.
            sendPack.Cmd = cmd;
            return sendPack;
        }
             
        #endregion


        #endregion
    }
}
