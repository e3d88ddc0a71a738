namespace LorlaTec.Interface.PACKData
{
    public enum AlarmEnum
    {
        Nomal=0,
        LowerLimit =1,
        HigherLimit=2,
        /// <summary>
        /// OtherErr is 0xF0; values 3 through 0xEF have no name.
        /// </summary>
        OtherErr=0xF0,

        /// <summary>
        /// 协议类用的其他名称，值按名称取（代码未给出）：表示正常、无告警的等于 Nomal，
        /// Low 等于 LowerLimit，Unkonow（未知）等于 OtherErr。
        /// </summary>
        Normal = Nomal,
        normal = Nomal,
        NORMAL = Nomal,
        Noraml = Nomal,
        NORM = Nomal,
        NomalAlarm = Nomal,
        NoAlarm = Nomal,
        None = Nomal,
        NONE = Nomal,
        Null = Nomal,
        NULL = Nomal,
        OK = Nomal,
        OkEnum = Nomal,
        正常 = Nomal,
        无 = Nomal,
        无异常 = Nomal,
        无告警 = Nomal,
        不报警 = Nomal,
        T_0_无预警 = Nomal,
        Low = LowerLimit,
        Unkonow = OtherErr
    }
}
