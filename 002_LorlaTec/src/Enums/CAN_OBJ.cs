namespace LorlaTec.Enums
{
    /// <summary>
    /// CAN结构体
    /// </summary>
	public struct CAN_OBJ
    {
        /// <summary>
        /// 帧ID
        /// </summary>
        public uint ID;
        /// <summary>
        /// 接收到信息帧时的时间标识，从CAN 控制器初始化开始计时
        /// </summary>
        public uint TimeStamp;
        /// <summary>
        /// 是否使用时间标识,为1 时TimeStamp 有效
        /// </summary>
        public byte TimeFlag;
        /// <summary>
        /// 发送帧类型 
        /// 0 = 正常发送  
        /// 1 = 单次发送 表示只发送一次，不自动重发 
        /// 2 = 自发自收 表示完成自检测试,正常模式下表示发送并接收，回路模式下表示只接收不发送 
        /// 3 = 单次自发自收 表示只发送一次，自发自收
        /// </summary>
        public byte SendType;
        /// <summary>
        /// 是否是远程帧
        /// </summary>
        public byte RemoteFlag;
        /// <summary>
        /// 是否是扩展帧
        /// </summary>
        public byte ExternFlag;
        /// <summary>
        /// 数据长度(<=8)，即 Data 的长度
        /// </summary>
        public byte DataLen;
        /// <summary>
        /// Structs default to sequential layout, so field order and these fixed sizes set the
        /// marshalled layout. The array must have exactly 8 elements when marshalled, even if
        /// DataLen is smaller; only the first DataLen bytes carry frame data.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;
        /// <summary>
        /// 系统保留字节
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserved;
    }
}
