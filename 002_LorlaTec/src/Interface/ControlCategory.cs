using LorlaTec.Protocols;

namespace LorlaTec.Interface
{
    /// <summary>
    /// 适用于：Synchronous、Asynchronous、Ascii保护天行者
    /// </summary>
    public enum ControlCategory
    {
        /// <summary> 静态均衡禁用 </summary>
        StaticBalanceDisable = 0x03,
        /// <summary>静态均衡使能</summary>
        StaticBalanceEable = 0x02,
        /// <summary>系统锁定禁用</summary>
        SystemLockDisable = 0x04,
        /// <summary>系统锁定使能</summary>
        SystemLockEable,
        /// <summary>LED灯告警禁用</summary>
        LEDAlarmEnable,
        /// <summary>LED灯告警使能</summary>
        LEDAlarmDisable,
        /// <summary>选择高位档减限设定按钮</summary>
        SelectHighLimitGears,
        /// <summary>选择低位档减限设定按钮</summary>
        SelectLowLimitGears,


        /// <summary> 无输入源状态下：不关机</summary>
        NoInputSourceDisEnable=0x0010,
        /// <summary>无输入源状态下：关机</summary>
        NoInputSourceEnable = 0x0011,


        /// <summary>限流禁用</summary>
        LimitEnable = 0x0A,
        /// <summary>限流使能</summary>
        LimitDisable,
        /// <summary>蜂鸣报警禁用</summary>
        BeepAlarmEnable,
        /// <summary>蜂鸣报警使能</summary>
        BeepAlarmDisable,

        /// <summary>CAN1:PACE_CAN_TY</summary>  //14
        CAN_Protocal_PACE = 0x0E,
        /// <summary>CAN1:PYLON_CAN_TY</summary>
        CAN_Protocal_PYLON,
        /// <summary>CAN1:GROWATT_MIN_3000TL_X1_CAN</summary>
        CAN_Protocal_GROWATT,
        /// <summary>CAN1:HOZNIE_CAN_TY</summary>
        CAN_Protocal_HOZNIE,
        ///<summary>CAN1:SOFAR_CAN_TY</summary>
        CAN_Protocal_SOFAR,
        /// <summary>外置通信锁定使能</summary>
        CommLock_Enable,
        /// <summary>外置通信锁定禁用</summary>
        CommLock_Disable,

        /// <summary>兼容Soldershts2锂电池管理功能</summary> //21
        Soldershts2_Enable = 0x15,
        /// <summary>禁用兼容Soldershts2锂电池管理功能</summary>
        Soldershts2_Disable,


        /// <summary>B35 禁用Wifi 功能</summary>
        B35_Wifi_Disable =0x30
    }
}
