namespace LorlaTec.Enums
{
    /// <summary>
    /// CAN卡错误信息
    /// </summary>
    public struct CanErrInfo
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public uint ErrCode;   
        /// <summary>
        /// Marshalled inline as exactly 3 bytes; the array must have that length.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] PassiveErrData;
        /// <summary>
        /// 仲裁域的错误信息
        /// </summary>
        public byte ArLostErrData;
    }
}
