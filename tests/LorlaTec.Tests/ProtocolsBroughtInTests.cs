/*
 * Checks, for TALREBEX_232_YW_V10, that each request builder stamps its SendPack with the code of
 * the reply case meant to decode it. Each pair names a request, the nested enum holding the code
 * and the enum member. ReplyCode turns the two names into the member's integer value by
 * reflection, and the loop compares that value with the request's Cmd.
 */
using System;
using System.Reflection;
using LorlaTec.Interface;
using LorlaTec.Protocols._232Protocol;
using Xunit;

namespace LorlaTec.Tests
{
    public class ProtocolsBroughtInTests
    {
        /// <summary>
        /// GetNestedType with NonPublic looks only for a nested type that isn't public. Enum.Parse
        /// throws when the member name is not in that enum, so a renamed or moved case fails the
        /// test instead of matching some default.
        /// </summary>
        private static int ReplyCode(string table, string member)
        {
            return (int)Enum.Parse(typeof(TALREBEX_232_YW_V10).GetNestedType(table, BindingFlags.NonPublic), member);
        }

        // TaskManager hands a reply to AnalyseData with its request's code: each request of the class reaches the case
        // that decodes its reply (the FormCfg/BmsCfgs/SystemCfgs row named) only when that case carries the request's code.
        [Fact]
        public void TALREBEX_232_YW_V10_replies_reach_the_cases_that_decode_them()
        {
            var link = new TALREBEX_232_YW_V10();
            // The trailing notes name the configuration row, and where given the item indexes,
            // that each parameter reply fills. The first six requests use READCMD, the next two
            // NewMonCmd, and the rest NewReadCmd.
            var pairs = new (SendPack request, string table, string member)[]
            {
                (link.GetPACKNum(1), "READCMD", "IntialPackAmount"),
                (link.GetPACKAnalog(1, 1), "READCMD", "ReadPackData"),
                (link.GetPACKAlarms(1, 1), "READCMD", "ReadStateAlarmInfo"),
                (link.GetSoftwareVersionInformation(1), "READCMD", "MonitorProtocolVersion"),
                (link.GetProductInformation(1), "READCMD", "PackProGrammerInfo"),
                (link.GetPaceSoftwareVersionInformation(1), "READCMD", "PackProtocolVersion"),
                (link.ReadHistoryRecord(1, 0), "NewMonCmd", "NewReadBoardHistoryData"),
                (link.GetBMSDateTime(1), "NewMonCmd", "NewReadBoardTime"),
                (link.ReadSingleOverChargeParameters(1), "NewReadCmd", "ReadValue4_2"),      // FormCfg1[0]
                (link.ReadSingleOverDisChargeParameters(1), "NewReadCmd", "ReadValue4_3"),   // FormCfg1[1]
                (link.ReadTotalOverDisChargeParameters(1), "NewReadCmd", "ReadValue4_6"),    // FormCfg1[2]
                (link.ReadTotalOverChargeParameters(1), "NewReadCmd", "ReadValue4_7"),       // FormCfg1[3]
                (link.ReadChargeOverCurrentParameters(1), "NewReadCmd", "ReadValue4_4"),     // BmsCfgs[0]
                (link.ReadDisChargeOverCurrent1Parameters(1), "NewReadCmd", "ReadValue4_8"), // BmsCfgs[2] 0-2
                (link.ReadDisChargeOverCurrent2Parameters(1), "NewReadCmd", "ReadValue4_13"),// BmsCfgs[2] 3-4
                (link.ReadShortCircuitDelayParameters(1), "NewReadCmd", "ReadValue4_B3"),    // BmsCfgs[2] 5
                (link.ReadFullParametersAndBatteryAlarm(1), "NewReadCmd", "ReadValue4_A4"),  // BmsCfgs[1]
                (link.GetEqualizationParameters(1), "NewReadCmd", "ReadValue4_A5"),          // BmsCfgs[3] 0-1
                (link.ReadSingleHibernateParameter(1), "NewReadCmd", "ReadValue4_A8"),       // BmsCfgs[3] 2-3
                (link.ReadBatteryHighTemperatureParameters(1), "NewReadCmd", "ReadValue4_A"),// FormCfg2[0], [2]
                (link.ReadBatteryLowTemperatureParameters(1), "NewReadCmd", "ReadValue4_B"), // FormCfg2[1], [3]
                (link.ReadMOSFETHighTemperatureParameters(1), "NewReadCmd", "ReadValue4_E0"),// FormCfg2[4]
                (link.ReadAmbientTemperatureParameters(1), "NewReadCmd", "ReadValue4_E7"),   // FormCfg2[6], [5]
                (link.GetPACKCapacityInfo(1), "NewReadCmd", "ReadSOCPramater"),              // SystemCfgs[5]
                (link.ReadCurrentLimitParameters(1), "NewReadCmd", "ReadSOHPramater"),       // SystemCfgs[3]
                (link.ReadInverterProtocal(1), "NewReadCmd", "ReadEnergyProtocol"),
                (link.GetProtocolSerials(1), "NewReadCmd", "ReadBMSAllProtocol"),
                (link.GetSpecialPara(1), "NewReadCmd", "RemoteConnectStateRead"),            // SystemCfgs[8]
                (link.GetCloudKey(1), "NewReadCmd", "RemoteConnectModeRead"),                // SystemCfgs[9]
                (link.GetMCUInfo(1), "NewReadCmd", "MCUFreqClockTypeRead"),
                (link.GetSoldershtsStatus(1), "NewReadCmd", "InsulationSelfCheckState"),     // SystemCfgs[10]
            };
            // The loop stops at the first mismatch; passing member as the message shows which pair
            // failed.
            foreach (var (request, table, member) in pairs)
            {
                // Cmd is compared as an int, so the request byte must equal the enum member's
                // underlying value exactly.
                Assert.True(request.Cmd == ReplyCode(table, member), member);
            }
        }
    }
}
