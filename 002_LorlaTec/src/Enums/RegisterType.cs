/*
 * Register value formats; by order UINT16 is 0, FLOAT 1, INT32 2.
 */
namespace LorlaTec.Enums
{
    /// <summary>
    /// 寄存器数量类型
    /// </summary>
    public enum RegisterType
    {
        UINT16,
        FLOAT,
        INT32
    }
}
