namespace LorlaTec.Enums
{
    /// <summary>
    /// 读取通讯数据状态
    /// </summary>
    public enum RunStatusEnum
    {
        /// <summary>
        /// 初始化
        /// </summary>
        INIT,
        /// <summary>
        /// 数据接收中
        /// </summary>
        RUNNING,
        /// <summary>
        /// 数据因未知原因中断
        /// </summary>
        BREAK,
        /// <summary>
        /// 数据接收失败
        /// </summary>
        Fail,
        /// <summary>
        /// 数据尝试获取中
        /// </summary>
        Try
    }

}
