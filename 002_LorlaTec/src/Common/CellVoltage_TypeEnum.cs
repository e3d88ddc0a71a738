namespace LorlaTec.Common
{
    /// <summary>
    /// 电芯电压类型：应答中的两字节数值原样转换后存入系统设定，代码未给出具名的值。
    /// </summary>
    public enum CellVoltage_TypeEnum
    {
    }
}
