/*
 * Shared frame fields (two-byte header, command byte, payload and one-byte checksum) used by both
 * frame layouts.
 */
using System;

namespace BMS_Upgrade
{
    public class ISTM
    {
        public UInt16 Head { get; set; }

        public byte CMD { get; set; }
        /// <summary>
        /// 数据内容
        /// </summary>
        public byte[] DataContent { get; set; }
        public byte CHKSUM { get; set; }

    }
}
