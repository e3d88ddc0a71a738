using System;

namespace LorlaTec.Enums
{
    /// <summary>
    /// CAN状态
    /// </summary>
    [Flags]
    public enum ECANStatus : uint
    {
        /// <summary>
        /// 操作失败
        /// </summary>
        StatusErr = 0,
        /// <summary>
        ///操作成功
        /// </summary>
        StatusOk = 1,
    }
    /// <summary>
    /// 初始化CAN结构体
    /// </summary>
    public struct InitConfig
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public uint AccCode;
        /// <summary>
        /// 屏蔽码，对接受的ID进行分拣，0为必须相同，1为不必相同，0xFFFFFFFF表示接受所有帧。高16位和低16位的分别设置对待一帧数据的高16位和低16位数据，推荐设置为0,TC1  10 20 25 30 其他20 25 30 
        /// </summary>
        public uint AccMask;
        /// <summary>
        /// 保留参数
        /// </summary>
        public uint Reserved;
        /// <summary>
        /// 是否开启过滤，为0表示不开启，不为0表示开启
        /// </summary>

        public byte Filter;
        /// <summary>
        /// 定时器0
        /// </summary>
        public byte Timing0;

        /// <summary>
        /// 定时器1
        /// </summary>
        public byte Timing1;

        /// <summary>
        /// 工作模式，为0 表示正常模式、 为1 表示只听模式
        /// </summary>
        public byte Mode;
    }
}
