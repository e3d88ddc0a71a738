/*
 * Access flags that combine bitwise; ALL is READ|WRITE, 3, without PROTECT.
 */
namespace LorlaTec.Enums
{
    /// <summary>
    /// 寄存器读写类型
    /// </summary>
    public enum RegisterLimit
    {
        READ=1,
        WRITE=2,
        PROTECT=4,
        ALL=READ|WRITE,
    }
}
