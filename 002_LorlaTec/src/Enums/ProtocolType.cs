using System.ComponentModel;

namespace LorlaTec.Enums
{
    /// <summary>
    /// 协议类型
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// None has value 0 and an empty Description; leading underscores let the other names start
        /// with digits.
        /// </summary>
        [Description("")]
        None,
        /// <summary>
        /// RS232
        /// </summary>
        [Description("RS232")]
        _232,

        /// <summary>
        /// RS485-1
        /// </summary>
        [Description("RS485-1")]
        _485_1,

        /// <summary>
        /// RS485-2
        /// </summary>
        [Description("RS485-2")]
        _485_2,

        /// <summary>
        /// CAN
        /// </summary>
        [Description("CAN")]
        Can,
        /// <summary>
        /// Modbus
        /// </summary>
        [Description("Modbus")]
        Modbus
    }
}
