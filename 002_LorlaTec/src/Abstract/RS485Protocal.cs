/*
 * Base for RS485 links that frame commands as ASCII hex. GenCommand writes 0x7E, the text of
 * version, address, "46", command, length word and payload hex, a four-character ChkSum checksum,
 * then 0x0D. ChkResponseData recomputes that checksum over a received frame. ASCIIbyte2Bytes is a
 * separate helper, and CheckConnect looks only at _SerialPort.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using System;
using System.IO.Ports;
using System.Text;

namespace LorlaTec.Abstract
{
    public abstract class RS485Protocal : CommunicationLink
    {
        /// <summary>
        /// Static, so all instances share this prefix and a change affects every later frame.
        /// </summary>
        public static string ver = "25";
        public SerialPort _SerialPort;
        public bool IsConnect;
        public string SerialPort = "COM1";
        public int BaudRate = 9600;
        protected RS485Protocal() : base()
        {
            LinkType = CommunicationLinkType.RS485;
        }
        public byte[] ASCIIbyte2Bytes(byte[] ASCIIbytes)
        {
            // Each input byte gets two slots holding lowercase hex without padding: {0x7E, 0x05}
            // becomes '7','e','5' and a 0 byte in the unused slot.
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
                // The length counts hex characters; InfoLength formats with X4, so it is always
                // four digits and needs no padding.
                infolength = InfoLength(Encoding.ASCII.GetBytes(infostring).Length);
            }
            var begin = ver + adr.ToString("X2") + "46" + cmd.ToString("X2");

            var beginbytes = Encoding.ASCII.GetBytes(begin + infolength + infostring);
            // For adr 1, cmd 0x42 and no data the text "250146420000" sums to 600, giving checksum
            // "FDA8".
            var sum = ChkSum(beginbytes, 0, beginbytes.Length);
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
            // Requires at least five bytes; the checksum is the four bytes before the final one.
            string rightchksumstring = Encoding.ASCII.GetString(data, data.Length - 5, 4);

            for (int i = 1; i < data.Length - 5; i++)
            {
                sum = (UInt16)(data[i] + sum);
            }
            // Both values are parsed as hex, so case and padding don't matter; non-hex characters
            // throw FormatException.
            string receivechksumstring = ((UInt16)((~(sum % 65536)) + 1)).ToString("X2");
            int leftchksumint = Convert.ToInt32(receivechksumstring, 16);
            int rightchksumint = Convert.ToInt32(rightchksumstring, 16);
            return leftchksumint == rightchksumint;
        }

        private static string InfoLength(int leng)
        {
            // The top nibble negates, mod 16, the sum of the length's three low nibbles: length 6
            // gives "A006", and length 136 gives "0088".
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
        /// <summary>
        /// True only for a non-null, open port; IsConnect is not read.
        /// </summary>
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
            return result;
        }
    }
}
