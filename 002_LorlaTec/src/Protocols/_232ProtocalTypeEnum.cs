/*
 * Lists the RS-232 protocol variants as enum members, each tagged with a DescriptionAttribute that
 * holds its display text. The text cannot be rebuilt from the member name by turning underscores
 * into hyphens and dots, because separators, version digits and suffixes vary from entry to entry.
 * Any code that needs the text must therefore read it from the attribute. Each member's numeric
 * value comes only from its position in the declaration.
 */
using System.ComponentModel;

namespace LorlaTec.Protocols
{
    /// <summary>
    /// No member has an explicit value, so numbering starts at 0 and rises by one per line.
    /// Inserting, removing or reordering a member changes the number of every member after it,
    /// which changes the meaning of any integer form of these values that is already stored or
    /// sent.
    /// </summary>
    public enum _232ProtocalTypeEnum
    {
        /// <summary>
        /// This member gets value 0, and HS013_PC_232_BP_HC_DATA_V11 gets 1, the pattern the rest
        /// of the list follows.
        /// </summary>
        [Description ("HS013-PC-232-BP-HC-DATA-V1.0")]
        HS013_PC_232_BP_HC_DATA_V10,

        [Description("HS013-PC-232-BP-HC-DATA-V1.1")]
        HS013_PC_232_BP_HC_DATA_V11,

        [Description("BS-PACE-232-CP_V1.0")]
        BS_PACE_232_CP_V1,

        /// <summary>
        /// Members named with the TALREBEX_ prefix carry display text beginning "HS-PACE", so the
        /// name prefix and the text prefix differ for this whole group.
        /// </summary>
        [Description("HS-PACE-232-CP_V1.0")]
        TALREBEX_232_CP_V1,

        /// <summary>
        /// Declaration order is not version order: TALREBEX_232_RC_V12 is 4, while
        /// TALREBEX_232_RC_V1 is 7 and TALREBEX_232_RC_V11 is 8. Comparing members numerically
        /// therefore says nothing about which version is newer.
        /// </summary>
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

        [Description("HS-PACE-232-BP_V2.9_41730")]
        TALREBEX_232_BP_V29_41730,

        [Description("BS-PACE-232-BP_V1.0")]
        BS_PACE_232_BP_V1,

        [Description("BS-PACE-232-BP_V1.0_40240")]
        BS_PACE_232_BP_V1_40240,

        [Description("BS-PACE-232-BP_V1.1")]
        BS_PACE_232_BP_V11,

        /// <summary>
        /// This name drops the underscore before the suffix, unlike TALREBEX_232_BP_V29_41730 and
        /// TALREBEX_232_BP_V29_41518. A lookup that builds the member name from the description
        /// text with one fixed pattern would miss this member.
        /// </summary>
        [Description("HS-PACE-232-BP_V2.9_41310")]
        TALREBEX_232_BP_V2941310,

        [Description("HS-PACE-232-BP_V2.9_41518")]
        TALREBEX_232_BP_V29_41518,

        [Description("HS-PACE-232-PND_V1.4")]
        TALREBEX_232_PND_V14,

        /// <summary>
        /// This member is declared after TALREBEX_232_PND_V14, so PND_V13 is 20 while PND_V14 is
        /// 19.
        /// </summary>
        [Description("HS-PACE-232-PND_V1.3")]
        TALREBEX_232_PND_V13,

        [Description("BS-PACE-232-LS_V1.3")]
        BS_PACE_232_LS_V13,

        /// <summary>
        /// This display text uses underscores throughout, unlike the hyphenated texts around it, so
        /// the description strings do not share one separator style.
        /// </summary>
        [Description("BS_PACE_232_GALNETIX_V1.0")]
        BS_PACE_232_GALNETIX_V10,

        [Description("BS_PACE_232_LL_V1.0")]
        BS_PACE_232_LL_V10,

        [Description("PACE-RS232-TY16S")]
        PACE_RS232_TY16S,

        [Description("BS_PACE_RS232_BP_FD_V1.0")]
        BS_PACE_RS232_BP_FD_V10,

        [Description("HS001-PC-232-BP-UN-DATA-V3.0")]
        HS001_PC_232_BP_UN_DATA_V30,

        [Description("HS001-PC-232-BP-UN-DATA-V3.1")]
        HS001_PC_232_BP_UN_DATA_V31,

        [Description("HS001-PC-232-BP-UN-DATA-V3.1_41814")]
        HS001_PC_232_BP_UN_DATA_V31_41814,

        [Description("HS-PACE-232-BP_V1.6")]
        TALREBEX_232_BP_V16,

        [Description("BS-PACE-232-BK_V1.0")]
        BS_PACE_232_BK_V1,

        [Description("HS-PACE-232-RENNOLIA_V1.3")]
        TALREBEX_232_RENNOLIA_V13,

        [Description("HS-PACE-232-PND_V1.1")]
        TALREBEX_232_PND_V11,

        [Description("HS-PACE-232-PND_V1.2")]
        TALREBEX_232_PND_V12,

        [Description("HS-PACE-232-PL_V1.0")]
        TALREBEX_232_PL_V1,

        [Description("HS-PACE-232-BP_V2.2")]
        TALREBEX_232_BP_V22,

        [Description("HS-PACE-232-QY_V1.0")]
        TALREBEX_232_QY_V1,

        [Description("HS-PACE-232-YW_V1.0")]
        TALREBEX_232_YW_V1,

        [Description("BS-PACE-232-WL_V1.0")]
        BS_PACE_232_WL_V1,

        [Description("HS-PACE-232-BP_V2.1_32161")]
        TALREBEX_232_BP_V2132161,

        [Description("HS-PACE-232-BP_V2.1_31762")]
        TALREBEX_232_BP_V2131762,

        [Description("BS-PACE-232-LS_V1.2")]
        BS_PACE_232_LS_V12,

        [Description("BS-PACE-232-LS_V1.1")]
        BS_PACE_232_LS_V11,

        [Description("HS-PACE-232-BP_V2.8")]
        TALREBEX_232_BP_V28,

        [Description("BS-PACE-232-LS_V1.0")]
        BS_PACE_232_LS_V1,

        [Description("HS-PACE-232-TY_V1.0")]
        TALREBEX_232_TY_V1,

        [Description("BS-PACE-232-ALLARIA_V1.1")]
        BS_PACE_232_ALLARIA_V11,

        [Description("BS-PACE-232-ALLARIA_V1.0")]
        BS_PACE_232_ALLARIA_V1,

        [Description("HS-PACE-232-JALRENIA_V1.0")]
        TALREBEX_232_JALRENIA_V1,

        [Description("HS-PACE-232-BP_V2.5")]
        TALREBEX_232_BP_V25,

        [Description("HS-PACE-232-BP_V2.7")]
        TALREBEX_232_BP_V27,

        [Description("HS-PACE-232-BP_V2.6")]
        TALREBEX_232_BP_V26,

        [Description("HS-PACE-232-RD_V1.0")]
        TALREBEX_232_RD_V1,

        [Description("HS-PACE-232-BP_V2.4")]
        TALREBEX_232_BP_V24,

        /// <summary>
        /// The single trailing F in the text "V1.6F" appears as FFFF in the name.
        /// TALREBEX_232_BP_KX_V1FFFF pairs with "V1.0F" in the same way.
        /// </summary>
        [Description("HS-PACE-232-BP_V1.6F")]
        TALREBEX_232_BP_V16FFFF,

        [Description("HS-PACE-232-RENNOLIA_V1.0")]
        TALREBEX_232_RENNOLIA_V1,

        [Description("HS-PACE-232-RENNOLIA_V1.1")]
        TALREBEX_232_RENNOLIA_V11,

        [Description("HS-PACE-232-RENNOLIA_V1.2")]
        TALREBEX_232_RENNOLIA_V12,

        [Description("HS-PACE-232-BP-KX_V1.0")]
        TALREBEX_232_BP_KX_V1,

        [Description("HS-PACE-232-BP-KX_V1.0F")]
        TALREBEX_232_BP_KX_V1FFFF,

        [Description("HS-PACE-232-BP-PND_V1.0")]
        TALREBEX_232_BP_PND_V1,

        [Description("HS-PC-232-BP-YY_V1.1")]
        HS_PC_232_BP_YY_V11,

        [Description("HS-PACE-232-DC_V1.0")]
        TALREBEX_232_DC_V1,

        [Description("HS-PACE-232-XY_V1.1")]
        TALREBEX_232_XY_V11,

        [Description("HS-PACE-232-XY_V1.0")]
        TALREBEX_232_XY_V1,

        [Description("HS-PACE-232-ZT_V1.0")]
        TALREBEX_232_ZT_V1,

        [Description("HS-PACE-232-OLT_V1.0")]
        TALREBEX_232_OLT_V1,

        [Description("OT013-AKS-UART-HS001_V1.0")]
        OT013_AKS_UART_HS001_V10,

        [Description("OT009-XH-UART-HS001_V1.3")]
        OT009_XH_UART_HS001_V13,

        [Description("HS001-PC-232-BP-UN-DATA-V3.9")]
        HS001_PC_232_BP_UN_DATA_V39,

        [Description("OT029-XH-UART-HS001-V1.0")]
        OT029_XH_UART_HS001_V10,

        /// <summary>
        /// This display text is identical to the member name, with no dot in the version.
        /// </summary>
        [Description("OT027_LS_UART_HS001_V10")]
        OT027_LS_UART_HS001_V10,

    }
}
