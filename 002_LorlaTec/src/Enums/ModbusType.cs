namespace LorlaTec.Enums
{
    /// <summary>
    /// 通讯连接类型。
    /// 未连接。TCP/IP。串口连接。 
    /// </summary>
    public enum ModbusType
    {       
        /// <summary>
        /// None is 0, so a default ModbusType means no connection.
        /// </summary>
        None,        
        /// <summary>
        /// tcp/ip
        /// </summary>
        TCP,     
        /// <summary>
        /// 串口
        /// </summary>
        Serial,
       
    }
}
