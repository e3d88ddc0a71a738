using LorlaTec.Interface;

namespace LorlaTec.Model
{
    /// <summary>
    /// 记录数据的解析。
    /// </summary>
    public static class LogData
    {
        /// <summary>
        /// 单个 PACK 的模拟量（0x42），同 PACKAnalog(bytes, adr, infoLen)。
        /// </summary>
        public static PACKAnalog PACKAnalogs(byte[] bytes, byte adr, int infoLen)
        {
            return new PACKAnalog(bytes, adr, infoLen);
        }
    }
}
