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

        // The protocol classes' names for "no alarm": each is the alarm a cell or temperature
        // without a saved one starts with, where other classes put Nomal. Low and Unkonow too:
        // PACE_RS232_TY16S_40373 puts 0 where PACE_RS232_TY16S puts Low, and the RENNOLIA
        // classes put NULL or T_0_无预警 where TALREBEX_232_RENNOLIA_V10 puts Unkonow.
        Normal = Nomal, normal = Nomal, NORMAL = Nomal, Noraml = Nomal, NomalAlarm = Nomal, NORM = Nomal, 正常 = Nomal,
        None = Nomal, NONE = Nomal, Null = Nomal, NULL = Nomal, 无 = Nomal, NoAlarm = Nomal, 无异常 = Nomal,
        无告警 = Nomal, 不报警 = Nomal, T_0_无预警 = Nomal, OK = Nomal, OkEnum = Nomal, Low = Nomal, Unkonow = Nomal
    }
}
