/*
 * Sets up protocol serial 25 over RS485 by writing into shared state rather than keeping fields of
 * its own. The constructor stamps the serial, version and custom serial and registers the instance
 * in the shared BmsInstance protocol list. InitMonitoringData runs the base defaults, then
 * switches monitoring fields, pages and pack-state indicators on or off. GenSystemSettingPack
 * takes the base system-setting pages, passes them through WithEthernetPages, and appends two
 * pages flagged Admin.
 */
using LorlaTec.Abstract;
using LorlaTec.Model;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_BP_V10 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：以太网服务端、客户端两页（SystemCfgs[8]、[9]，应答 0xF3 填）；BS_PACE_485_BP_V12 按标题找来设为管理员可见的通信防盗、陀螺仪防盗两页（这里没有行）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The two lock pages are appended after whatever WithEthernetPages returns, so they
            // come after the base and Ethernet pages.
            var packs = WithEthernetPages(base.GenSystemSettingPack());
            foreach (var key in new[] { "Commlock", "GyroscopeLock" })
            {
                // The page title comes from Text(key), so any lookup by title depends on that text
                // and not on the key string.
                var pack = SystemPage(Text(key));
                // Admin is set only on these two appended pages; the earlier pages keep whatever
                // flag their builders gave them.
                pack.Admin = true;
                packs.Add(pack);
            }
            return packs;
        }

        /// <summary>
        /// Protocol 25 (0x19), version 1.0; V11 to V14 build on this class and set their own version.
        /// </summary>
        public BS_PACE_485_BP_V10(BMS bms)
        {
            ProtocolSerial = 25;
            ProtocolVersion = 16;
            CustomSerial = 0;
            // The Contains check keeps this same object from being added twice to the shared
            // protocol list.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        public override void InitMonitoringData()
        {
            // The base defaults run first, so every assignment below wins for any flag that both
            // set; calling base afterwards would restore the base values.
            base.InitMonitoringData();
            BmsInstance.Is232Link = false;
            BmsInstance.IsTN = false;

            BmsInstance.ShowSpecialHistory = false;
            BmsInstance.ShowLEDTest = false;
            BmsInstance.ShowRecordReason = false;
            BmsInstance.ShowSummaryPage = false;
            BmsInstance.ShowBSSummaryPage = false;

            // These enables pick which summary values are shown: load current, total capacity,
            // estimated time and the capacity totals stay hidden, while voltage, SOC, SOH, cycles
            // and capacities are shown.
            BmsInstance.LoadCurrent_Enable = false;
            BmsInstance.AllVoltage_Enable = true;
            BmsInstance.TotalCapacity_Enable = false;
            BmsInstance.EstimatedTime_Enable = false;
            BmsInstance.SelectCurrent_Enable = true;
            BmsInstance.SelectSOH_Enable = true;
            BmsInstance.SelectSOC_Enable = true;
            BmsInstance.Cycles_Enable = true;
            BmsInstance.RemainingCapacity_Enable = true;
            BmsInstance.FullCapacity_Enable = true;

            BmsInstance.IndependentVoltage_Enable = true;
            BmsInstance.IndependentCurrent_Enable = true;

            BmsInstance.AllRemainCapacity_Enable = false;
            BmsInstance.AllFullCapacity_Enable = false;

            BmsInstance.SystemLock_Enable = false;
            BmsInstance.TotalKWH_Enable = false;
            BmsInstance.TotalAH_Enable = false;

            BmsInstance.SwitchPage = true;
            BmsInstance.ShowExportPage = true;
            BmsInstance.ShowHistoryPage = true;
            BmsInstance.ShowTimeSetting = true;
            BmsInstance.ShowParallerPage = true;
            BmsInstance.ShowParaSettingPage = true;
            BmsInstance.ShowSysSettingPage = true;
            BmsInstance.ShowInternalVersion = false;

            // Each PackStates flag controls whether one pack-state indicator is shown for this
            // protocol.
            BmsInstance.PackStates.ShowACin = true;
            BmsInstance.PackStates.ShowChargeMOSState = true;
            BmsInstance.PackStates.ShowSoldershts = false;
            BmsInstance.PackStates.ShowDisChargeMOSState = true;
            BmsInstance.PackStates.ShowfullyCharge = true;

            BmsInstance.PackStates.Showheater = true;
            BmsInstance.PackStates.ShowLimit = true;
            BmsInstance.PackStates.ShowStaticBalance = false;
            BmsInstance.PackStates.ShownomalChargeCurrent = true;
            BmsInstance.PackStates.ShownomalDisChargeCurrent = true;

            BmsInstance.PackStates.ShowCommLock = false;

            BmsInstance.PackStates.ShowWeakCurrent = false;
            BmsInstance.PackStates.ShowCommCHG = false;
            BmsInstance.PackStates.ShowVolDiffCHG = false;
            BmsInstance.PackStates.ShowFireEx = false;
            BmsInstance.PackStates.ShowheaterSwitch = false;

            BmsInstance.PackStates.ShowLEDAlarmSwitch = true;
            BmsInstance.PackStates.ShowBeepAlarmSwitch = true;
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
            BmsInstance.PackStates.ShowLimitSwitch = true;
            BmsInstance.PackStates.ShowForcedSleep = true;

            BmsInstance.ShowSignalTest = false;
            BmsInstance.ShowAlarmRec = false;
            BmsInstance.OnlyshowAlarmRec = false;
            BmsInstance.OnlyshowVTAlarmRec = false;
            BmsInstance.ShowProtocolSetting = false;

            BmsInstance.ProtocolSetting.Mode = -1;

        }
    }
}
