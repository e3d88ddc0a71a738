namespace LorlaTec.Model.Setting
{
    /// <summary>
    /// EN_US is pinned to 0, so an unset language defaults to it.
    /// </summary>
    public enum LanguageTypeEnum
    {
        EN_US = 0,
        ZH_CN = 1,
    }

    public enum ProtocolTypeEnum
    {
        CAN,
        _485,

        // The protocol classes' names for the CAN list: the GetProtocolNames branch that reads
        // CANProtocolList and sends list type 0, the branch other classes take for CAN.
        _CAN = CAN, CANBUS = CAN, CANProtocal = CAN, CAN_V2P0 = CAN, Classical = CAN, RS232 = CAN, _232 = CAN
    }
}
