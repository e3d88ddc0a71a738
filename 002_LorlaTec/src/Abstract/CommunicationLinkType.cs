/*
 * Names the link kinds the protocol classes store in LinkType and ConnectType.
 */
namespace LorlaTec.Abstract
{
    /// <summary>
    /// 通讯链路类型
    /// </summary>
    public enum CommunicationLinkType
    {
        RS485,
        RS232,
        CAN,
        Modbus
    }
}
