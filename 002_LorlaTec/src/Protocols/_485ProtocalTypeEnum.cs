/*
 * Lists the RS-485 protocol variants, each with a DescriptionAttribute that holds its display
 * text. Values are implicit, so each member's number is its position counted from 0, and it shifts
 * whenever a member is inserted, removed or reordered above it.
 */
using System.ComponentModel;

namespace LorlaTec.Protocols
{
    public enum _485ProtocalTypeEnum
    {
        [Description("PACE_RS485_V1.0_40771")]
        PACE_RS485_V10_40771,

        [Description("HS-PACE-485-BP_V1.0")]
        TALREBEX_485_BP_V10,

        [Description("HS-PACE-485-QY_V1.3")]
        TALREBEX_485_QY_V13,

        [Description("HS-PACE-485-QY_V1.2")]
        TALREBEX_485_QY_V12,

        [Description("Smps-Modbus_V1.1")]
        Smps_Modbus_V11,

        [Description("BS-PACE-RS485-LS_V1.3")]
        BS_PACE_RS485_LS_V13,

        [Description("BS_PACE_RS485_Modbus_LS_V1.3")]
        BS_PACE_RS485_Modbus_LS_V13,

        [Description("BS_PACE_RS485_LS_V1.3_40373")]
        BS_PACE_RS485_LS_V13_40373,

        [Description("BS_PACE_RS485_LS_V1.4_40373")]
        BS_PACE_RS485_LS_V14_40373,

        /// <summary>
        /// This display text matches the member name exactly and, unlike most entries here, has no
        /// dotted version.
        /// </summary>
        [Description("HS001_PC_232_BP_UN_DATA_V36")]
        HS001_PC_232_BP_UN_DATA_V36,

        [Description("HS-PACE-485-QY_V1.1")]
        TALREBEX_485_QY_V11,

        [Description("HS-PACE-485-QY_V1.0")]
        TALREBEX_485_QY_V1,

        [Description("PACE-RS485_V1.0")]
        PACE_RS485_V10,

        [Description("BS-PACE-RS485-LS_V1.2")]
        BS_PACE_RS485_LS_V12,

        [Description("BS-PACE-RS485-LS_V1.4")]
        BS_PACE_RS485_LS_V14,

        [Description("BS-PACE-485-FD_V1.0")]
        BS_PACE_485_FD_V1,

        [Description("PACE-RS485_V1.0_32161")]
        PACE_RS485_V1032161,

        [Description("BS-PACE-RS485-ZT_V1.0")]
        BS_PACE_RS485_ZT_V1,

        [Description("BS-PACE-485-ZK_V1.0")]
        BS_PACE_485_ZK_V1,

        [Description("PACE-RS485_MS_V1.0")]
        PACE_RS485_MS_V10,

        [Description("HS-PACE-RS485-BP-BLW_V0.1")]
        TALREBEX_RS485_BP_BLW_V01,

        /// <summary>
        /// The name ends in V15 while the text reads V1.05, so the version in the text cannot be
        /// recovered from the name. EM_PACE_RS485_NS_V1051 likewise pairs with "V1.051".
        /// </summary>
        [Description("DM-PACE-RS485-V1.05")]
        DM_PACE_RS485_V15,

        [Description("EM-PACE-RS485-NS-V1.051")]
        EM_PACE_RS485_NS_V1051,

        [Description("EM-PACE-RS485-NS-V1.06")]
        EM_PACE_RS485_NS_V106,

        [Description("DM-PACE-RS485-YZ_V1.0")]
        DM_PACE_RS485_YZ_V1,

        [Description("BS-PACE-RS485-LS_V1.0")]
        BS_PACE_RS485_LS_V1,

        /// <summary>
        /// This is the last member, at value 26, and it has no trailing comma. Appending a member
        /// after it requires adding a comma here, and the new member would take value 27.
        /// </summary>
        [Description("BS-PACE-RS485-LS_V1.1")]
        BS_PACE_RS485_LS_V11
    }
}
