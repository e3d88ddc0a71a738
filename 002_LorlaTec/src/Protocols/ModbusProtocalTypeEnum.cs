/*
 * Selectable Modbus protocol variants, numbered by order. Each Description holds display text that
 * differs from the identifier in punctuation and, for SanNiu and FJ, in the version written.
 */
using System.ComponentModel;

namespace LorlaTec.Protocols
{
    public enum ModbusProtocalTypeEnum
    {
        [Description("Vision-Modbus_V1.1")]
        Vision_Modbus_V11,
        [Description("Smps-Modbus_V1.1")]
        Smps_Modbus_V11,
        [Description("Modbus-BMS_V1.3")]
        Modbus_BMS_V13,
        [Description("BQ-Modbus_V0.3")]
        BQ_Modbus_V03,
        [Description("SanNiu_Modbus_V1.0")]
        SanNiu_Modbus_V1,
        [Description("FJ_Modbus_V10.0")]
        FJ_Modbus_V1
    }
}
