/*
 * Handles the same kind of frame as STMEntity, but with an address byte after the header, so the
 * length sits at index 4 and the payload starts at index 5. The constructor parses a received
 * frame. GetFrameBytes rebuilds a frame with an AA 55 header and an XOR of every preceding byte as
 * its last byte. GetBin_CRC16_Calc computes a separate table-driven 16-bit CRC over any byte
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BMS_Upgrade
{
    public class STMEntity_HAS : ISTM
    {
        public byte ADR { get; set; }
        public STMEntity_HAS() {
        }
        public STMEntity_HAS(byte[] frameBytes) {
            int index = 0;
            // C# evaluates the index++ operands left to right, so frameBytes[0] becomes the high
            // byte of Head.
            Head = (UInt16)((frameBytes[index++] << 8) + frameBytes[index++]);

            ADR = frameBytes[index++];
            CMD = frameBytes[index++];
            var length = frameBytes[index++];
            if (length > 0)
            {
                DataContent = new byte[length];
                Array.Copy(frameBytes, 5, DataContent, 0, length);
            }
            CHKSUM = frameBytes[frameBytes.Length - 1];
        }

        private byte GetCHKSUM(byte[] buff)
        {
            byte sum = 0;
            for (int i = 0; i < buff.Length; i++)
            {
                sum ^= buff[i];
            }
            return sum;
        }

        public byte[] GetFrameBytes
        {
            get {
                // The length byte is 0 when DataContent is null; e.g. ADR 0x01, CMD 0x02 and no
                // data give AA 55 01 02 00 FC.
                var bufList = new List<byte>() { 0xAA, 0x55, ADR, CMD, (DataContent==null) ? (byte)0: (byte)DataContent.Length,
                };
                if (DataContent != null && DataContent.Length >0)
                {
                   
                    bufList.AddRange(DataContent);
                }
                var crc = GetCHKSUM(bufList.ToArray());
                bufList.Add(crc);

               return  bufList.ToArray();
            }
        }
        

        public UInt16 GetBin_CRC16_Calc(byte[] ptr)
        {

            int len = ptr.Length;
            byte c = 0;
            UInt16 crc = 0xffff;
            UInt16[] crc_ta = new UInt16[16] { 0x0000, 0xcc01, 0xd801, 0x1400, 0xf001, 0x3c00, 0x2800, 0xe401, 
	                                 0xa001, 0x6c00, 0x7800, 0xb401, 0x5000, 0x9c01, 0x8801, 0x4400 };
            for (int i = 0; i < len; i++)
            {
                c = ptr[i];
                // Each byte is folded in low nibble first, then high nibble, and crc shifts right
                // four bits per step; empty input returns 0xFFFF.
                crc = (UInt16)(crc_ta[(c ^ crc) & 0xf] ^ (crc >> 4));
                crc = (UInt16)(crc_ta[((c >> 4) ^ crc) & 0xf] ^ (crc >> 4));
            }
            return crc;
        }
    }
}
