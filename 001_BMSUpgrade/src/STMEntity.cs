/*
 * Parses and builds frames laid out as a two-byte header, a command byte, a one-byte length, the
 * payload and an XOR checksum byte. The byte-array constructor reads a received frame into the
 * inherited fields. SetBuff writes those fields back out with a fixed AA 55 header and a freshly
 * computed checksum.
 */
using System;


namespace BMS_Upgrade
{
    public class STMEntity : ISTM
    {
        public STMEntity() { } 
        public STMEntity(byte[] buff)
        {
            // The header is read big-endian, and the payload is taken from index 4 for as many
            // bytes as buff[3] gives.
            Head = (UInt16)((buff[0] << 8) + buff[1]);
            CMD = buff[2];
            var length = buff[3];
            if (length > 0)
            {
                DataContent = new byte[length];
                Array.Copy(buff, 4, DataContent, 0, length);
            }
            CHKSUM = buff[buff.Length - 1];
        }

        public static byte GetCHKSUM(byte[] buff)
        {
            byte sum = 0;
            for (int i = 0; i < buff.Length; i++)
            {
                sum ^= buff[i];
            }
            return sum;
        }

        public byte[] SetBuff()
        {
            int length = 0;
            if (DataContent != null && DataContent.Length > 0)
            {
                length = DataContent.Length;
            }

            var buffer = new byte[length + 5];

            buffer[0] = 0xAA;
            buffer[1] = 0x55;
            buffer[2] = CMD;
            // The length field is a single byte, so the payload must stay within 255 bytes to
            // match it.
            buffer[3] = (byte)length;
            if (length > 0)
            {
                Array.Copy(DataContent, 0, buffer, 4, length);
            }
            // The last slot is still zero during the XOR, so it leaves the sum unchanged; e.g. CMD
            // 0x01 with no data gives AA^55^01^00 = 0xFE.
            buffer[buffer.Length - 1] = GetCHKSUM(buffer);

            return buffer;
        }

    }
}
