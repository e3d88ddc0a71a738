/*
 * Base for links marked as Modbus over RS485 that build the same 0x7E…0x0D ASCII-hex frames as
 * RS485Protocal. GenCommand assembles version, address, "46", command, length word, payload hex
 * and a ChkSum checksum. ChkResponseData checks that checksum on a received frame by comparing
 * text. CheckConnect also reports a connection when IsConnect is set, even without an open port.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface.PACKData;
using LorlaTec.Model;
using System;
using System.IO.Ports;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows.Media.Animation;

namespace LorlaTec.Abstract
{
    public abstract class _ModbusProtocal : CommunicationLink
    {
        public SerialPort _SerialPort;
        /// <summary>
        /// Static, so all instances share this prefix and a change affects every later frame.
        /// </summary>
        public static string ver = "25";
        public bool IsConnect;
        public string SerialPort = "COM1";
        public int BaudRate = 9600;

        protected _ModbusProtocal() : base()
        {
            // LinkType is RS485 while ConnectType records Modbus, so code that checks only
            // LinkType sees an RS485 link.
            LinkType = CommunicationLinkType.RS485;
            ConnectType = CommunicationLinkType.Modbus;
        }

        public byte[] ASCIIbyte2Bytes(byte[] ASCIIbytes)
        {
            // Two slots per byte, lowercase and unpadded: {0x7E, 0x05} becomes '7','e','5' and a 0
            // byte.
            var resultBytes = new byte[ASCIIbytes.Length * 2];
            for (int i = 0; i < ASCIIbytes.Length; i++)
            {
                string ok = Convert.ToString(ASCIIbytes[i], 16);

                for (int j = 0; j < ok.Length; j++)
                {
                    resultBytes[i * 2 + j] = Encoding.ASCII.GetBytes(ok[j].ToString())[0];

                }
            }
            return resultBytes;
        }
        /// <summary>
        /// 组装发送指令数据。
        /// </summary> 
        /// <param name="data">发送原始数据</param>
        /// <param name="cmd">厂家用</param>
        /// <param name="adr">协议地址编码</param>
        /// <returns>发送命令数组</returns>
        public override byte[] GenCommand(byte[] data, byte adr, byte cmd)
        {
            // Null or empty data keeps "0000" and no payload text.
            string infolength = "0000";
            string infostring = "";
            if (data != null && data.Length != 0)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    infostring += data[i].ToString("X2");
                }
                // The length counts hex characters, so 3 bytes give 6 and the word "A006".
                infolength = InfoLength(Encoding.ASCII.GetBytes(infostring).Length);
            }
            var begin = ver + adr.ToString("X2") + "46" + cmd.ToString("X2");

            var beginbytes = Encoding.ASCII.GetBytes(begin + infolength + infostring);
            var sum = ChkSum(beginbytes, 0, beginbytes.Length);
            // The frame is the text plus six bytes: 0x7E, four checksum characters and 0x0D.
            var result = new byte[beginbytes.Length + 6];
            result[0] = 0x7e;
            result[result.Length - 1] = 0x0D;
            Array.Copy(beginbytes, 0, result, 1, beginbytes.Length);
            Array.Copy(sum, 0, result, result.Length - 5, 4);
            return result;
        }
        public static bool ChkResponseData(byte[] data)
        {
            int sum = 0;
            // Needs at least five bytes; the checksum is the four bytes before the final one.
            string rightchksumstring = Encoding.ASCII.GetString(data, data.Length - 5, 4);

            for (int i = 1; i < data.Length - 5; i++)
            {
                sum = (UInt16)(data[i] + sum);
            }
            // Compared as text, so the received checksum must be four uppercase hex digits to
            // match: "fda8" fails where "FDA8" passes.
            string receivechksumstring = ((UInt16)((~(sum % 65536)) + 1)).ToString("X4");
            return receivechksumstring == rightchksumstring;
        }

        private static string InfoLength(int leng)
        {
            // The top nibble negates, mod 16, the sum of the three low nibbles: length 136 gives
            // "0088".
            var lengcs = (byte)((~((short)((leng & 0x0f) + ((leng & 0xf0) >> 4) + ((leng & 0xf00) >> 8)) % 16)) + 1);
            return ((UInt16)((lengcs << 12) | leng)).ToString("X4");
        }
        public static byte[] ChkSum(byte[] chk, int start, int leng)
        {
            int sum = 0;
            for (int i = 0; i < leng; i++)
            {
                sum = (UInt16)(chk[i + start] + sum);
            }
            // Negating the wrapped sum gives a value that adds to it to make 0 mod 65536.
            string chksum = ((UInt16)((~(sum % 65536)) + 1)).ToString("X4");
            return System.Text.Encoding.ASCII.GetBytes(chksum);
        }

        public override bool CheckConnect()
        {
            bool result = false;
            if (this._SerialPort == null)
            {
                result = false;
            }
            else if (!this._SerialPort.IsOpen)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            // An IsConnect flag set elsewhere is enough to report connected.
            return result || this.IsConnect;
        }


    }
}
