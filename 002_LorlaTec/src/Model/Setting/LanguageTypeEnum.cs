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
        _485
    }
}
