namespace LorlaTec.Interface.PACKData
{
    /// <summary>
    /// 额定值：应答中的两字节数值原样转换，代码未给出具名的值。
    /// </summary>
    public enum RatedEnum
    {
    }
}
