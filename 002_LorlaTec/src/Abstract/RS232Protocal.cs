/*
 * Base for RS232 links that send commands as ASCII-hex text frames. GenCommand turns payload
 * bytes, an address and a command byte into 0x7E, then the text of version, address, "46",
 * command, a four-digit length word and the payload hex, then a four-character ChkSum checksum and
 * 0x0D. ChkResponseData recomputes that checksum over a received frame. CheckConnect looks only at
 * _SerialPort.
 */
using LorlaTec.Interface;
using System;
using System.Text;

namespace LorlaTec.Abstract
{
    public abstract class RS232Protocal : CommunicationLink
    {
        /// <summary>
        /// Static, so all instances share this prefix; changing it changes every frame built
        /// afterwards.
        /// </summary>
        public static string ver = "25";
        public System.IO.Ports.SerialPort _SerialPort;
        public bool IsConnect;
        public string SerialPort = "COM1";
        public int BaudRate = 9600;

        protected RS232Protocal() : base()
        {
            LinkType = CommunicationLinkType.RS232;
        }


        public override byte[] GenCommand(byte[] data, byte adr, byte cmd)
        {
            // Null or empty data keeps this "0000" length word and no payload text.
            string infolength = "0000";
            string infostring = "";
            if (data != null && data.Length != 0)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    infostring += data[i].ToString("X2");
                }
                // The length counts hex characters, twice the byte count: 3 data bytes give 6.
                infolength = InfoLength(Encoding.ASCII.GetBytes(infostring).Length);
                // InfoLength formats with X2, so a zero top nibble gives fewer than four digits:
                // length 136 (0x88) yields "88", padded here to "0088".
                if (infolength.Length < 4)
                {
                    var temp = infolength;
                    for (int i = 0; i < 4 - (infolength.Length); i++)
                    {
                        temp = "0" + temp;
                    }
                    infolength = temp;
                }
            }

            // For adr 1, cmd 0x42 and no data the text is "250146420000", whose bytes sum to 600,
            // so the checksum is "FDA8" and the frame is 18 bytes.
            var begin = ver + adr.ToString("X2") + "46" + cmd.ToString("X2");
            var beginbytes = Encoding.ASCII.GetBytes(begin + infolength + infostring);
            var sum = ChkSum(beginbytes, 0, beginbytes.Length);
            // Six extra bytes: 0x7E, four checksum characters and 0x0D.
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
            // The checksum is the four bytes before the final one, so data must hold at least five
            // bytes.
            string rightchksumstring = Encoding.ASCII.GetString(data, data.Length - 5, 4);

            // Starting at index 1 skips the 0x7E start byte.
            for (int i = 1; i < data.Length - 5; i++)
            {
                sum = (UInt16)(data[i] + sum);
            }
            // Both sides are parsed as hex numbers, so padding and letter case don't affect the
            // result; non-hex characters throw FormatException.
            string receivechksumstring = ((UInt16)((~(sum % 65536)) + 1)).ToString("X2");
            int leftchksumint = Convert.ToInt32(receivechksumstring, 16);
            int rightchksumint = Convert.ToInt32(rightchksumstring, 16);
            return leftchksumint == rightchksumint;
        }

        private static string InfoLength(int leng)
        {
            // The top nibble negates, mod 16, the sum of the length's three low nibbles: length 6
            // gives 0xA, so the word is "A006".
            var lengcs = (byte)((~((short)((leng & 0x0f) + ((leng & 0xf0) >> 4) + ((leng & 0xf00) >> 8)) % 16)) + 1);
            return ((UInt16)((lengcs << 12) | leng)).ToString("X2");
        }
        public static byte[] ChkSum(byte[] chk, int start, int leng)
        {
            int sum = 0;
            for (int i = 0; i < leng; i++)
            {
                // The UInt16 cast wraps the running sum modulo 65536.
                sum = (UInt16)(chk[i + start] + sum);
            }
            // ~x + 1 negates, so this value plus the byte sum is 0 mod 65536.
            string chksum = ((UInt16)((~(sum % 65536)) + 1)).ToString("X4");
            return System.Text.Encoding.ASCII.GetBytes(chksum);
        }
        /// <summary>
        /// True only for a non-null, open port; IsConnect is not read here.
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
        public override object C_0xXXHDefault0x00(object data)
        {
            SendPack sendPack = new SendPack();
            // The argument is converted to a byte by run-time binding and becomes the command
            // byte.
            byte CID2 = (byte)(dynamic)data;
            // No payload, so the frame carries the "0000" length word.
            byte[] sendCommand = GenCommand(new byte[] { }, BmsInstance.Adr, CID2);
            sendPack.Command = sendCommand;
            sendPack.Cmd = CID2;
            return sendPack;
        }
    }
}
