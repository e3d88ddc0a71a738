/*
 * Mutable record of one CAN bus frame: identifier, timing values, flag bytes, up to eight data
 * bytes and a direction marker, with fixed-size marshalling hints for interop.
 */
using LorlaTec.Enums;
using System;
using System.Runtime.InteropServices;

namespace LorlaTec.Enums
{
    public class CanFrame
    {
        public uint ID;              // 帧ID 32位变量
        public TimeSpan Ts;          // 时间
        public DateTime Dt;
        public uint TimeStamp;

        public byte TimeFlag;             //是否使用时间标识
        public byte SendType;
        public byte RemoteFlag;           //是否是远程帧
        public byte ExternFlag;
        public byte DataLen;              //填入控制芯片有效长度的数据
        /// <summary>
        /// The MarshalAs size only matters when marshalling; the managed array itself starts null
        /// and must be allocated before use.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;               // byte9~byte16  总共8个字节的数据
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserved;           // 保留 
        public UInt16 Sum;
        public string Direction = "   ↓";  // 此处不能置为null  
        public DateTime SendTime;

    }
}
