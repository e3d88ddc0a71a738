namespace LorlaTec.Model
{
    /// <summary>
    /// 请求数据区里的 PACK 选择：SUMMARY 为全部 PACK（和 0xFF 的判断相同）。
    /// </summary>
    public enum EPACK : byte
    {
        SUMMARY = 0xFF
    }
}
