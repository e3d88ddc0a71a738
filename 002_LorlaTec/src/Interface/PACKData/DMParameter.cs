using System;

namespace LorlaTec.Interface.PACKData
{
    /// <summary>
    /// DM参数解析
    /// </summary>
    public class DMParameter
    {
        /// <summary>
        /// 锂电池实时状态1~16串
        /// </summary>
        public byte Status12_16S { get; set; }
        /// <summary>
        /// GPS模组状态
        /// </summary>
        public byte GPS_Status1 { get; set; }        
        /// <summary>
        /// GPS状态
        /// </summary>
        public byte GPS_Status2 { get; set; }
        /// <summary>
        /// 信号值
        /// </summary>
        public Int32? Signal { get; set; }
        // 以下信息多为标志位 
        /// <summary>
        /// GPS
        /// </summary>
        public bool HasGps_bit0 { get; set; }
        /// <summary>
        /// SIM卡
        /// </summary>
        public bool HasSim_bit1 { get; set; }
        /// <summary>
        /// 联网激活标志
        /// </summary>
        public bool IsNetActived_bit2 { get; set; }
        /// <summary>
        /// TCP连接标志
        /// </summary>
        public bool IsTCPconnected_bit3 { get; set; }
        /// <summary>
        ///应答超时
        /// </summary>
        public bool IsResponseTimeOut_bit4 { get; set; }
        /// <summary>
        /// 产品编码异常
        /// </summary>
        public bool IsSnAbnormal_bit5 { get; set; }
        /// <summary>
        /// RSRP
        /// </summary>
        public string NetFlag_bit6 { get; set; }
        /// <summary>
        /// 模块重启
        /// </summary>
        public bool IsModelRestart_bit7 { get; set; }
      
    }
}
