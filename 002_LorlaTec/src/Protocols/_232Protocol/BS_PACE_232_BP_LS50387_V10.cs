/*
 * Sets up, for one RS-232 battery protocol, which monitoring values, pages and pack-state
 * indicators the shared BmsInstance exposes. Its one override runs the base initialization first,
 * then assigns every flag explicitly, so these values are the ones in effect after the call.
 */
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_LS50387_V10 : RS232Protocal
    {
        public override void InitMonitoringData()
        {
            // Runs before the assignments below, so anything the base sets on the same BmsInstance
            // properties is overwritten here rather than the reverse.
            base.InitMonitoringData();
            // Marks the link as RS-232 and fixes Adr at 1 for this protocol.
            BmsInstance.Is232Link = true;
            BmsInstance.Adr = 1;
            BmsInstance.IsTN = false;
            BmsInstance.ShowSpecialHistory = false;
            BmsInstance.ShowLEDTest = false;
            BmsInstance.ShowRecordReason = false;
            BmsInstance.ShowSummaryPage = false;
            BmsInstance.ShowBSSummaryPage = false;
            // Pack-wide aggregates such as load current, total capacity, the All* capacities,
            // TotalKWH and TotalAH are switched off. The Select*, cycle, capacity and Independent*
            // values remain enabled.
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
            // Page visibility: export, history, time, parallel, parameter and system settings
            // pages are shown, while the internal version stays hidden.
            BmsInstance.SwitchPage = true;
            BmsInstance.ShowExportPage = true;
            BmsInstance.ShowHistoryPage = true;
            BmsInstance.ShowTimeSetting = true;
            BmsInstance.ShowParallerPage = true;
            BmsInstance.ShowParaSettingPage = true;
            BmsInstance.ShowSysSettingPage = true;
            BmsInstance.ShowInternalVersion = false;

            // PackStates flags choose which state indicators appear. Solder, static balance and
            // the communication, voltage-difference, lock, weak-current and fire flags are hidden.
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

            BmsInstance.PackStates.ShowCommCHG = false;
            BmsInstance.PackStates.ShowVolDiffCHG = false;
            BmsInstance.PackStates.ShowCommLock = false;
            BmsInstance.PackStates.ShowWeakCurrent = false;
            BmsInstance.PackStates.ShowFireEx = false;



            // The switch-style indicators are shown here except the heater switch, which stays
            // hidden even though the heater state itself is shown above.
            BmsInstance.PackStates.ShowheaterSwitch = false;
            BmsInstance.PackStates.ShowLEDAlarmSwitch = true;
            BmsInstance.PackStates.ShowBeepAlarmSwitch = true;
            BmsInstance.PackStates.ShowLimitSwitch = true;
            BmsInstance.PackStates.ShowForcedSleep = true;
            BmsInstance.PackStates.ShowGyroscopeLock = true;
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
            BmsInstance.ShowSignalTest = false;
            // Alarm records are listed, but neither the alarm-only nor the VT-alarm-only filter is
            // applied.
            BmsInstance.ShowAlarmRec = true;
            BmsInstance.OnlyshowAlarmRec = false;
            BmsInstance.OnlyshowVTAlarmRec = false;
            // The protocol setting view is hidden and its Mode is set to -1 in the same step.
            BmsInstance.ShowProtocolSetting = false;
            BmsInstance.ProtocolSetting.Mode = -1;
        }
    }
}
