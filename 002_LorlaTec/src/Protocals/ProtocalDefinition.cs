/*
 * Lists the protocol variants for each link type, with one enum each for Modbus, RS485, CAN and
 * RS232. Each member carries a Description attribute with its display name, and that text often
 * differs from the member name: TALREBEX members, for example, show text beginning with "HS". No
 * member sets an explicit value, so each enum counts from 0 in declaration order. That order does
 * not follow version numbers.
 */
using LorlaTec.Extensions;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.UserControls;
using System.ComponentModel;

namespace LorlaTec.Protocals
{
    /// <summary>
    /// Implicit values run from 0 to 5 in declaration order, so Vision_Modbus_V11 is 0 and
    /// FJ_Modbus_V1 is 5. Inserting a member anywhere but the end shifts every later value, which
    /// matters wherever these members are turned into numbers.
    /// </summary>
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
       [Description("ObveNex_Modbus_V1.0")]
        ObveNex_Modbus_V1,
        [Description("FJ_Modbus_V1.0")]
        FJ_Modbus_V1
    }

    /// <summary>
    /// Smps_Modbus_V11 appears here and in ModbusProtocalTypeEnum with the same Description but a
    /// different number: 4 here and 1 there, because each enum counts on its own. A stored number
    /// only means something together with its enum type.
    /// </summary>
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
        /// <summary>
        /// BS_PACE_RS485_LS_V13 (5), BS_PACE_RS485_Modbus_LS_V13 (6) and this member (7) share a
        /// base name but are three distinct values, and each must keep its exact Description text.
        /// </summary>
        [Description("BS_PACE_RS485_LS_V1.3_40373")]
        BS_PACE_RS485_LS_V13_40373,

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
        [Description("DM-PACE-RS485-V1.05")]
        DM_PACE_RS485_V15,
        [Description("EM-PACE-RS485-NS-V1.051")]
        EM_PACE_RS485_NS_V1051,
        [Description("EM-PACE-RS485-NS-V1.06")]
        EM_PACE_RS485_NS_V106,
        [Description("DM-PACE-RS485-YZ_V1.0")]
        DM_PACE_RS485_YZ_V1,

        /// <summary>
        /// LS_V1 and LS_V11 come last, so value order is not version order: LS_V1 is 23 and LS_V11
        /// is 24, while LS_V12 is 11.
        /// </summary>
        [Description("BS-PACE-RS485-LS_V1.0")]
        BS_PACE_RS485_LS_V1,
        [Description("BS-PACE-RS485-LS_V1.1")]
        BS_PACE_RS485_LS_V11,
    }

    /// <summary>
    /// Holds a single member, PACE_CAN_TY, with value 0. Adding new CAN variants after it keeps
    /// that value.
    /// </summary>
    public enum CANProtocalTypeEnum
    {
        [Description("PACE-CAN-TY")]
        PACE_CAN_TY,
    }
    /// <summary>
    /// This is the largest of the lists. Members count from 0, so BS_PACE_232_CP_V1 is 0 and
    /// BS_PACE_232_BP_V1 is 12. Removing or reordering any member renumbers every member after it.
    /// </summary>
    public enum _232ProtocalTypeEnum
    {
        [Description("BS-PACE-232-CP_V1.0")]
        BS_PACE_232_CP_V1,
        [Description("HS-PACE-232-CP_V1.0")]
        TALREBEX_232_CP_V1,
        [Description("HS-PACE-232-RC_V1.2")]
        TALREBEX_232_RC_V12,
        [Description("BS-PACE-232-ARS_V1.0")]
        BS_PACE_232_ARS_V1,

        [Description("HS-PACE-232-BP_V2.1")]
        TALREBEX_232_BP_V21,

        [Description("HS-PACE-232-RC_V1.0")]
        TALREBEX_232_RC_V1,
        [Description("HS-PACE-232-RC_V1.1")]
        TALREBEX_232_RC_V11,

        [Description("BS-PACE-232-BP_V1.2")]
        BS_PACE_232_BP_V12,
        [Description("HS001-PC-232-BP-UN-DATA-V3.2")]
        HS001_PC_232_BP_UN_DATA_V32,
        [Description("HS001-PC-232-BP-UN-DATA-V3.3")]
        HS001_PC_232_BP_UN_DATA_V33,
        [Description("HS-PACE-232-BP_V2.9")]
        TALREBEX_232_BP_V29,



        /// <summary>
        /// Several members share a base display name and differ only by a numeric suffix, as with
        /// HS-PACE-232-BP_V2.9 (10) and this member (11). Each is its own value and must keep its
        /// exact Description.
        /// </summary>
        [Description("HS-PACE-232-BP_V2.9_41730")]

        TALREBEX_232_BP_V29_41730      ,
        [Description("BS-PACE-232-BP_V1.0")]

        BS_PACE_232_BP_V1      ,
        [Description("BS-PACE-232-BP_V1.0_40240")]

        BS_PACE_232_BP_V1_40240      ,
        [Description("BS-PACE-232-BP_V1.1")]

        BS_PACE_232_BP_V11      ,
        [Description("HS-PACE-232-BP_V2.9_41310")]

        TALREBEX_232_BP_V2941310      ,
        [Description("HS-PACE-232-BP_V2.9_41518")]

        TALREBEX_232_BP_V29_41518      ,
        [Description("HS-PACE-232-PND_V1.4")]

        TALREBEX_232_PND_V14      ,
        [Description("HS-PACE-232-PND_V1.3")]

        TALREBEX_232_PND_V13      ,
        [Description("BS-PACE-232-LS_V1.3")]

        BS_PACE_232_LS_V13      ,
        [Description("BS_PACE_232_GALNETIX_V1.0")]

        BS_PACE_232_GALNETIX_V10      ,
        [Description("BS_PACE_232_LL_V1.0")]

        BS_PACE_232_LL_V10      ,
        [Description("PACE-RS232-TY16S")]

        PACE_RS232_TY16S      ,
        [Description("BS_PACE_RS232_BP_FD_V1.0")]

            BS_PACE_RS232_BP_FD_V10,

        [Description("HS001-PC-232-BP-UN-DATA-V3.0")]

        HS001_PC_232_BP_UN_DATA_V30      ,
        [Description("HS001-PC-232-BP-UN-DATA-V3.1")]

        HS001_PC_232_BP_UN_DATA_V31      ,
        [Description("HS001-PC-232-BP-UN-DATA-V3.1_41814")]

        HS001_PC_232_BP_UN_DATA_V31_41814      ,
        [Description("HS-PACE-232-BP_V1.6")]

        TALREBEX_232_BP_V16      ,
        [Description("BS-PACE-232-BK_V1.0")]

        BS_PACE_232_BK_V1      ,
        [Description("HS-PACE-232-RENNOLIA_V1.3")]

        TALREBEX_232_RENNOLIA_V13      ,
        [Description("HS-PACE-232-PND_V1.1")]

        TALREBEX_232_PND_V11      ,
        [Description("HS-PACE-232-PND_V1.2")]

        TALREBEX_232_PND_V12      ,
        [Description("HS-PACE-232-PL_V1.0")]

        TALREBEX_232_PL_V1      ,
        [Description("HS-PACE-232-BP_V2.2")]

        TALREBEX_232_BP_V22      ,
        [Description("HS-PACE-232-QY_V1.0")]

        TALREBEX_232_QY_V1 ,
        [Description("HS-PACE-232-YW_V1.0")]

        TALREBEX_232_YW_V1 ,

        [Description("BS-PACE-232-WL_V1.0")]

        BS_PACE_232_WL_V1      ,
        [Description("HS-PACE-232-BP_V2.1_32161")]

        TALREBEX_232_BP_V2132161      ,
        [Description("HS-PACE-232-BP_V2.1_31762")]

        TALREBEX_232_BP_V2131762      ,
        [Description("BS-PACE-232-LS_V1.2")]

        BS_PACE_232_LS_V12      ,
        [Description("BS-PACE-232-LS_V1.1")]

        BS_PACE_232_LS_V11      ,
        [Description("HS-PACE-232-BP_V2.8")]

        TALREBEX_232_BP_V28      ,
        [Description("BS-PACE-232-LS_V1.0")]

        BS_PACE_232_LS_V1      ,
        [Description("HS-PACE-232-TY_V1.0")]

        TALREBEX_232_TY_V1      ,
        [Description("BS-PACE-232-ALLARIA_V1.1")]

        BS_PACE_232_ALLARIA_V11      ,
        [Description("BS-PACE-232-ALLARIA_V1.0")]

        BS_PACE_232_ALLARIA_V1      ,
        [Description("HS-PACE-232-JALRENIA_V1.0")]

        TALREBEX_232_JALRENIA_V1      ,
        [Description("HS-PACE-232-BP_V2.5")]

        TALREBEX_232_BP_V25      ,
        [Description("HS-PACE-232-BP_V2.7")]

        TALREBEX_232_BP_V27      ,
        [Description("HS-PACE-232-BP_V2.6")]

        TALREBEX_232_BP_V26      ,
        [Description("HS-PACE-232-RD_V1.0")]

        TALREBEX_232_RD_V1      ,
        [Description("HS-PACE-232-BP_V2.4")]

        TALREBEX_232_BP_V24      ,
        /// <summary>
        /// The F at the end of the display name appears as FFFF in the member name, and
        /// TALREBEX_232_BP_KX_V1FFFF follows the same pattern. Neither name can be derived from the
        /// other by swapping punctuation.
        /// </summary>
        [Description("HS-PACE-232-BP_V1.6F")]

        TALREBEX_232_BP_V16FFFF      ,
        [Description("HS-PACE-232-RENNOLIA_V1.0")]

        TALREBEX_232_RENNOLIA_V1      ,
        [Description("HS-PACE-232-RENNOLIA_V1.1")]

        TALREBEX_232_RENNOLIA_V11      ,
        [Description("HS-PACE-232-RENNOLIA_V1.2")]

        TALREBEX_232_RENNOLIA_V12      ,
        [Description("HS-PACE-232-BP-KX_V1.0")]

        TALREBEX_232_BP_KX_V1      ,
        [Description("HS-PACE-232-BP-KX_V1.0F")]

        TALREBEX_232_BP_KX_V1FFFF      ,
        [Description("HS-PACE-232-BP-PND_V1.0")]

        TALREBEX_232_BP_PND_V1      ,
        [Description("HS-PC-232-BP-YY_V1.1")]

        HS_PC_232_BP_YY_V11      ,
        [Description("HS-PACE-232-DC_V1.0")]

        TALREBEX_232_DC_V1      ,
        [Description("HS-PACE-232-XY_V1.1")]

        TALREBEX_232_XY_V11      ,
        [Description("HS-PACE-232-XY_V1.0")]

        TALREBEX_232_XY_V1      ,
        [Description("HS-PACE-232-ZT_V1.0")]

        TALREBEX_232_ZT_V1      ,
        /// <summary>
        /// This is the last member, so appending new variants after it leaves every existing value
        /// unchanged.
        /// </summary>
        [Description("HS-PACE-232-OLT_V1.0")]

        TALREBEX_232_OLT_V1      
    }
}
