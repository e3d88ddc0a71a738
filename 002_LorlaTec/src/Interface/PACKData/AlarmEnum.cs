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
        OtherErr=0xF0
    }
}
