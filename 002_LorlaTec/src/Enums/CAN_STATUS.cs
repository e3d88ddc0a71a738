using System;

namespace LorlaTec.Enums
{
    /// <summary>
    /// CAN卡状态
    /// </summary>
	public struct CAN_STATUS
    {
        /// <summary>
        /// 错误中断
        /// </summary>
        private byte ErrInterrupt;
        /// <summary>
        /// 该寄存器用来对 SJA1000 的工作模式进行设置
        /// </summary>
        private byte regMode;
        /// <summary>
        /// 该寄存器用来反映 CAN 控制器的各种状态
        /// </summary>
        private byte regStatus;
        /// <summary>
        /// 该寄存器用于在发送/接收帧发生错
        /// 误时，用来记录发生错误时发送/接收
        /// 帧的哪一位出了错。
        /// </summary>
        private byte regALCapture;
        /// <summary>
        /// 当发生错误帧时，ECC用来 记录出错类型和出错时帧的传送方向
        /// </summary>
        private byte regECCapture; /// 错误代码捕捉寄存器
        /// <summary>
        /// 错误报警极限
        /// 当接收或发送错误计数器的数值大于或等于此错误报警限制值时，
        /// 错误标志 EIF(CAN 控制器中断)位和 SJA1000 上电时或总线异常关闭
        /// 恢复序列中的接收出错状态(RXERR)位被置位。
        /// </summary>
        private byte regEWLimit;
        /// <summary>
        /// 当发送错误计数器值大于 127 时，引起 SJA1000 进入错误认可模式，则发送出错标
        /// 志 TXERR 置位。接收错误计数器的数值用来反映在不发生的情况下，总线上还存在的
        /// 错误的个数
        /// </summary>
        private byte regRECounter;

        /// <summary>
        /// All fields are private and the struct has no members to set them, so values arrive only
        /// through marshalling. Field order, ending with the four-byte Reserved, fixes the native
        /// layout.
        /// </summary>
        private byte regTECounter;
        /// <summary>
        /// Reserved
        /// </summary>
        private UInt32 Reserved;

    }
}
