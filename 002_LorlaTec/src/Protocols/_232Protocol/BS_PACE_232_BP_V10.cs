/*
 * Decodes reply frames from a battery management system received over a serial link, picking a
 * branch by the command byte and writing the results into the shared BmsInstance model that the
 * monitoring and settings views read. Most payload fields are big-endian 16-bit values, read by
 * advancing an index through the byte array and then scaled. The 0x42 analog frame rebuilds the
 * cell and temperature lists on the UI thread, carrying over the alarm and balance flags that the
 * 0x44 alarm frame wrote into those same lists. Parameter read and write replies advance a step
 * counter shown as status text, and flash an error flag when the reply status in num is nonzero.
 * Rejected 0x42 and 0x44 frames raise TaskManager.errIndex.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V10 : RS232Protocal
    {
        /// <summary>
        /// 重写通信解析数据方法
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case first checks that Bytes is non-null and ignores the frame otherwise; most
            // then call GlobalMaster.RestoreStatus before parsing. Codes without a case of their
            // own fall to default, which reads only the status in num and flashes success or
            // error.
            switch (_rpack.cmd)
            {
                // Command 0x00 is accepted only with 20 or more payload bytes; a shorter payload
                // leaves OldProtocol unchanged and skips RestoreStatus as well.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII and every NUL and space is removed
                        // wherever it appears, so bytes 'A', ' ', 'B', 0x00, 0x00 yield "AB".
                        // Encoding.ASCII turns bytes above 0x7F into '?'.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Command 0x90 needs at least one byte; only that first byte is handed to
                // InitPACKS and the rest is ignored. Unlike most cases, this branch does not call
                // RestoreStatus.
                case 0x90:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The reset counters are keyed by the SelectPack of the serial connection
                        // view model, not by BmsInstance.SelectPack, which the other cases use;
                        // both the communication counter and the timeout count for that key go
                        // back to zero and Analysed is set.
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        SerialConnectViewModel connect = BootStrapper.Resolve<SerialConnectViewModel>();
                        taskManager.communication[connect.SelectPack] = 0;
                        taskManager.Analysed = true;
                        taskManager.TimeOutTimes[connect.SelectPack] = 0;
                    }
                    break;
                //模拟量信息帧
                case 0x42:
                    // A null payload skips the frame silently; only a non-null payload that yields
                    // no usable first pack is logged and counted in errIndex.
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true when the first PACKCOMMAND byte is 0xFF; it
                        // goes to PACKAnalog with the address and InfoLen, and PACKAnalog does the
                        // field splitting.
                        PACKAnalog analogs = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        // Only the first parsed pack is used, even when the frame carries several,
                        // and its values land in the slot of BmsInstance.SelectPack.
                        int packindex = 0;
                        if (analogs != null && analogs.packs != null && analogs.packs.Length > packindex && analogs.packs[packindex] != null)
                        {
                            // CurrentAdr is set before the voltage check, so a frame rejected by
                            // that check has already changed the address, while a frame with no
                            // first pack leaves it alone.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The cells are summed in the same raw units as PackAllVoltage for a
                            // plausibility check. Example: sixteen cells at 3300 sum to 52800;
                            // with PackAllVoltage 53000 the window is 42400 to 63600 and the frame
                            // passes, while PackAllVoltage 30000 gives an upper bound of 36000 and
                            // the frame is dropped. A frame with no cells and PackAllVoltage 0
                            // passes, because both bounds are 0.
                            double all = 0;
                            foreach (var col in analogs.packs[packindex].SingleBatteryVoltages)
                            {
                                all += col;
                            }
                            // 总电压与单体电压之和进行比较，小于0.8倍或大于1.2倍时丢弃
                            if ((all < analogs.packs[packindex].PackAllVoltage * 0.8 || all > analogs.packs[packindex].PackAllVoltage * 1.2))
                            {
                                // Rejection returns from AnalyseData at once, so no monitoring
                                // field is touched and RestoreStatus is not called. Only errIndex
                                // records the failure, and the log line is written only when
                                // logging is enabled in SysConfig.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // MonitoringData is indexed by SelectPack - 1, so SelectPack is taken
                            // as 1-based and a value of 0 is out of range. Voltages are divided by
                            // 1000 and currents by 100: PackAllVoltage 52800 becomes 52.8 and
                            // PackCurrent -1250 becomes -12.5. The 0x44 case later reads the sign
                            // of SelectCurrent to pick charge or discharge.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogs.packs[packindex].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogs.packs[packindex].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogs.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogs.packs[packindex].SOC;
                            // SOH, SOC, the cycle count and both capacities are copied without
                            // scaling, unlike the voltage and current fields around them.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogs.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogs.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogs.packs[packindex].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack totals, 1000 and 100, so raw 3300 becomes 3.3.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogs.packs[packindex].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogs.packs[packindex].IndependentCurrent / 100.0;
                            #region 单体电压信息
                            // Cell rows are rebuilt only when the frame reports at least one cell.
                            // With BatteryNum 0, the old rows and the max, min and difference
                            // fields keep their previous values.
                            if (analogs.packs[packindex].BatteryNum > 0)
                            {
                                // CheckBeginInvokeOnUI runs the lambda at once when already on the
                                // UI thread but queues it otherwise, so the rebuild may finish
                                // after the statistics and CurrentMonitoringData below are set.
                                // The lambda captures analogs, so the parsed values stay reachable
                                // until it runs.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When rows already exist, their Alarm and IsBalanced values
                                    // are copied out first, because Clear discards them. Those
                                    // flags are written by the 0x44 frame, and without this step
                                    // every analog frame would blank the alarm display until the
                                    // next alarm frame is processed.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var currentAlarms = new ObservableCollection<AlarmEnum>();
                                        var currentBALANCE = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            currentAlarms.Add(item.Alarm);
                                            currentBALANCE.Add(item.IsBalanced);
                                        }
                                        //当前数据清空
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Old flags are reused only when the new cell count is not
                                        // larger than the old row count; otherwise every row
                                        // starts with alarm 0 and not balanced. Example: 16 old
                                        // rows and 16 new cells keep all flags, 16 old rows and 15
                                        // new cells keep the first 15, and 15 old rows with 16 new
                                        // cells reset all 16.
                                        for (var i = 0; i < analogs.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                analogs.packs[0].
                                                SingleBatteryVoltages[
                                                    i], (AlarmEnum)(analogs.packs[0].BatteryNum <= currentAlarms.Count ? currentAlarms[i] : 0), analogs.packs[0].BatteryNum <= currentBALANCE.Count ? currentBALANCE[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        //当前数据清空
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // First fill, with no earlier rows: each row gets its
                                        // 1-based number and voltage, and the constructor's
                                        // defaults for alarm and balance.
                                        for (var i = 0; i < analogs.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                analogs.packs[packindex].
                                                SingleBatteryVoltages[
                                                    i]));
                                        }
                                    }
                                });
                                // The statistics come straight from the raw voltage array, not
                                // from the rows. They are therefore set on the calling thread even
                                // while the row rebuild is still queued, and they stay in raw
                                // units rather than being divided by 1000.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogs.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogs.packs[packindex].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so ties go to the lowest
                                // cell, and +1 turns it into the 1-based cell number. Example:
                                // voltages 3300, 3350, 3290, 3350 give max 3350 at cell 2, min
                                // 3290 at cell 3 and a difference of 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogs.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogs.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #endregion
                            #region 温度信息
                            // Temperatures are rebuilt on the UI thread like the cell rows. Raw
                            // values are offset by 2730, scaled by 0.1 and rounded to one decimal:
                            // raw 2980 gives 25.0 and raw 2700 gives -3.0.
                            if (analogs.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing temperature alarms are saved before Clear so the
                                    // 0x44 flags survive the rebuild. Unlike the cell rows, each
                                    // index is checked on its own: with 5 old rows and 6 new
                                    // sensors, the first 5 keep their alarms and the sixth starts
                                    // at 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var currentAlarmTemp = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            currentAlarmTemp.Add(item.Alarm);
                                        }
                                        //当前温度数据清空
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The last two readings get the MOS and environment
                                        // labels, and each earlier one is numbered from 1.
                                        // Example: TemperatureNum 6 gives numbered sensors 1 to 4,
                                        // then MOS, then environment; TemperatureNum 1 gives only
                                        // the environment entry, since index 0 equals
                                        // TemperatureNum - 1.
                                        for (int i = 0; i < analogs.packs[packindex].TemperatureNum; i++)
                                        {
                                            // Only the label differs between the three branches;
                                            // the conversion and the restored alarm are computed
                                            // the same way in each.
                                            if (i < analogs.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                 Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (AlarmEnum)(i < currentAlarmTemp.Count ? currentAlarmTemp[i] : 0)));
                                            else if (i == analogs.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                 Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (AlarmEnum)(i < currentAlarmTemp.Count ? currentAlarmTemp[i] : 0)));
                                            else if (i == analogs.packs[packindex].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                 Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (AlarmEnum)(i < currentAlarmTemp.Count ? currentAlarmTemp[i] : 0)));
                                        }
                                    }
                                    else
                                    {
                                        //当前温度数据清空
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Same labelling and conversion as the branch above, but
                                        // with no saved alarms to restore, so each entry takes the
                                        // constructor's default alarm.
                                        for (int i = 0; i < analogs.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < analogs.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                 Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analogs.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                               ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analogs.packs[packindex].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                 Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            #endregion
                            // Reached only when the voltage check passed. CurrentMonitoringData is
                            // set to the selected pack's entry and RestoreStatus is called, even
                            // though the row rebuilds queued above may not have run yet.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog gave no first pack; the frame is logged when
                            // logging is enabled and counted in errIndex, and the monitoring data
                            // is left as it was.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                //告警信息帧
                case 0x44:
                    // Parsing and applying the alarm frame share one try block, so an exception
                    // from PACKAlarms, from the pack lookup or from list indexing is logged and
                    // counted like a rejected frame instead of leaving AnalyseData.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // As in the 0x42 case, only the first parsed pack is used, and it is
                            // applied to the slot of BmsInstance.SelectPack.
                            int packIndex = 0;
                            if (alarms != null && alarms.packs[packIndex] != null)
                            {
                                // CurrentAdr is set before any alarm is applied, so it changes
                                // even when a later step throws into the catch.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // VAlarm takes the total-voltage alarm exactly as parsed, with no
                                // conversion.
                                BmsInstance.VAlarm = alarms.packs[packIndex].PACKAllVoltage;
                                // BalancedStatus2Array expands the two equalisation bytes into
                                // flags; entry i is read for cell i below, so an array shorter
                                // than the cell count throws and takes the catch path.
                                bool[] balance = BalancedStatus2Array(new byte[] { alarms.packs[packIndex].EqualisationStates1, alarms.packs[packIndex].EqualisationStates2 });
                                // Cell alarms and balance flags are written only when the row
                                // count left by the last 0x42 frame equals the number of cell
                                // alarms in this frame. While the rows are still empty, for
                                // example before the first analog frame or before its UI-thread
                                // rebuild has run, nothing is written unless this frame also lists
                                // no cells.
                                if (alarms.packs[packIndex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[packIndex].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[packIndex].SingleBatteryAlarms.Length; i++)
                                    {
                                        // Flags are matched to rows by position: alarm i and
                                        // balance flag i go to row i.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[packIndex].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i];
                                    }
                                }
                                // Temperature alarms follow the same count rule, and they are also
                                // matched by position, so the MOS and environment rows receive the
                                // last two alarm entries.
                                if (alarms.packs[packIndex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[packIndex].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[packIndex].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[packIndex].TemperatureAlarms[i];
                                    }
                                }
                                // Bit 0x80 of the second protection byte marks the pack as fully
                                // charged; for example ProtectStates2 0x81 sets FullyCharge true.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[packIndex].ProtectStates2 & 0x80) == 0x80;
                                //总MOS标志
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packIndex].InstructionsStates & 0x02) == 0x02);
                                // InstructionsStates is read as bit flags: 0x02 charge MOS (set
                                // just above), 0x04 discharge MOS, 0x80 heater, 0x20 ACin and 0x01
                                // Limit. Example: 0x26 turns on both MOS flags and ACin and leaves
                                // heater and Limit off.
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packIndex].InstructionsStates & 0x04) == 0x04);
                                //加热
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[packIndex].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarms.packs[packIndex].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[packIndex].InstructionsStates & 0x01) == 0x01;
                                // Charge and discharge state comes from the sign of SelectCurrent
                                // stored by the most recent 0x42 frame, not from this alarm frame:
                                // -12.5 sets discharge, 12.5 sets charge and 0 clears both.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0)
                                {
                                    BmsInstance.PackStates.NomalChargeCurrent = true;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = false;
                                }
                                else if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0)
                                {
                                    BmsInstance.PackStates.NomalChargeCurrent = false;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = true;
                                }
                                else
                                {
                                    BmsInstance.PackStates.NomalChargeCurrent = false;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = false;
                                }
                                {

                                    // Two control bits are inverted: a clear 0x20 bit means the
                                    // LED alarm is enabled and a clear 0x10 bit means limiting is
                                    // enabled, while bit 0x01 enables the beep directly. Example:
                                    // ControlStates 0x21 gives LED alarm disabled, limit enabled
                                    // and beep enabled.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[packIndex].ControlStates & 0x20) != 0x20);
                                    BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[packIndex].ControlStates & 0x10) != 0x10);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packIndex].ControlStates & 0x01) == 0x01);
                                }
                                // The fault, protection and warning texts are stored per pack at
                                // SelectPack - 1 and then mirrored into the Current properties;
                                // the protection text also takes InstructionsStates as a third
                                // input.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[packIndex].ErrStates, alarms.packs[packIndex].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[packIndex].ProtectStates1, alarms.packs[packIndex].ProtectStates2, alarms.packs[packIndex].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[packIndex].AlarmStates1, alarms.packs[packIndex].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus acts as a one-shot. On the first applied alarm
                                // frame while it is true, config entry "0x99_0809" is set true
                                // when bit 0x08 of ControlStates is clear, and the flag is then
                                // cleared so later frames leave that setting alone. Example:
                                // ControlStates 0x08 stores false.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 0x08) == 0x00;
                                    DefaultStatus = false;
                                }
                                // RestoreStatus runs only after a fully applied alarm frame;
                                // rejected frames and exceptions skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception err)
                        {
                            // The exception text is appended to the log line when logging is
                            // enabled, and errIndex is raised exactly as for a rejected frame.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + err);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break; ;
                //协议版本
                case 0xC1:
                    // The version reply must be exactly 20 bytes; any other length leaves
                    // SoftWareVersion unchanged and skips RestoreStatus. Stripping NUL and spaces
                    // shrinks a padded 20-byte field to its visible characters.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        var version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                //BMS硬件厂商信息及设备名称
                case 0xC2:
                    // The reply is split at a fixed boundary: the first 20 characters form the BMS
                    // text and anything after them forms the pack text.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen, capped at the real payload
                        // length so the loop stays inside the array. Example: InfoLen 80 with 40
                        // bytes gives 40 characters, 20 for each text; InfoLen 80 with 30 bytes
                        // gives 30, leaving 10 for the pack text.
                        var infos = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        string bmsinfo = string.Empty;
                        bool exsit = false;
                        // Math.Max keeps packlen at zero or above: with 12 characters, 12 - 20
                        // becomes 0.
                        int packlen = Math.Max(infos - 20, 0);
                        byte[] neilBytes = new byte[packlen];
                        string packinfo = string.Empty;
                        // Each step decodes the whole payload again and takes the character at i;
                        // ASCII gives one character per byte, so character i comes from byte i.
                        for (int i = 0; i < infos; i++)
                        {
                            if (i <= 19)
                            {
                                var tem = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsinfo += tem;
                            }
                            else
                            {
                                // exsit records that at least one character lies past the first
                                // 20. When none does, PACKInfo keeps its previous value instead of
                                // being set to an empty string.
                                exsit = true;
                                // This check holds for every i below infos, because packlen equals
                                // infos - 20 here, so every byte past the first 20 is kept.
                                if (i - 20 < packlen)
                                {
                                    var tem = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packinfo += tem;
                                }
                            }
                        }
                        // NUL and space characters are dropped from both texts after the split, so
                        // padding inside either field is removed too.
                        bmsinfo = bmsinfo.Replace("\0", "").Replace(" ", "");
                        if (exsit)
                        {
                            packinfo = packinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packinfo;
                        }
                        // BMSInfo is overwritten on every non-null reply, becoming empty when all
                        // of its characters are NUL or spaces.
                        BmsInstance.BMSInfo = bmsinfo;
                    }
                    break;
                //单体电压 温度记载
                case 0xA1:
                    // Board records arrive one per frame. A null or empty payload, or any failure
                    // while parsing a record, clears IsReadBoardRecords.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and returns before any
                        // parsing; RestoreStatus has already been called.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Record layout, read in order through index: six time bytes; a cell
                            // count N and N 16-bit cell voltages; a sensor count M and M 16-bit
                            // temperatures; current, total voltage, remaining and full capacity as
                            // 16-bit values; five status bytes; and an optional instruction byte.
                            // A payload shorter than its counts require throws and ends in the
                            // catch below.
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // Every record is tagged as pack 1, whatever address the frame came
                            // from.
                            data.PackNo = 1;
                            int index = 0;
                            string tmstr = string.Empty;
                            // The timestamp is built from the year byte plus 2000, then month,
                            // day, hour, minute and second bytes, with no zero padding, so a month
                            // byte of 3 prints as "3"; the 0xB1 case pads the same fields to two
                            // digits.
                            tmstr += (bytes[index++] + 2000).ToString();
                            tmstr += "-";
                            tmstr += (bytes[index++]).ToString();
                            tmstr += "-";
                            tmstr += (bytes[index++]).ToString();
                            tmstr += " ";
                            tmstr += (bytes[index++]).ToString();
                            tmstr += ":";
                            tmstr += (bytes[index++]).ToString();
                            tmstr += ":";
                            tmstr += (bytes[index++]).ToString();
                            data.DataTime = tmstr;
                            // Index is one past the BoardData count at parse time, while the
                            // record itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体电压
                            {
                                var bmsnum = bytes[index++];
                                // The count byte bounds the loop and each cell takes two bytes. C#
                                // evaluates operands left to right, so the first index++ reads the
                                // high byte and the second the low byte: 0x0C, 0xE4 gives 3300.
                                for (int indx = 0; indx < bmsnum; indx++)
                                {
                                    //unit mv
                                    data.SingleBMSVoltages.Add((UInt16)(((bytes[index++] << 8) + bytes[index++])));
                                }
                            }
                            //温度
                            {
                                var tmnum = bytes[index++];
                                // Temperatures use the same 2730 offset and tenth scale as the
                                // live readings: 0x0B, 0xA4 is 2980, giving 25.0.
                                for (int indx = 0; indx < tmnum; indx++)
                                {
                                    //单位 度C
                                    var tmp = (((bytes[index++] << 8) + bytes[index++]) - 2730) / 10.0;
                                    data.Temperatures.Add(tmp);
                                }
                            }
                            //总充放电流
                            {
                                // The cast to short makes the current signed: 0xFB, 0x1E is 64286
                                // as unsigned, which the cast turns into -1250, stored as -12.5.
                                data.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100.0;
                            }
                            //总电压
                            {
                                // Total voltage is unsigned and divided by 1000: 0xCE, 0x40 is
                                // 52800, stored as 52.8.
                                data.TotalVoltage = ((UInt16)(bytes[index++] << 8) + bytes[index++]) / 1000.0;
                            }
                            //剩余电量
                            {
                                // Both capacities are stored as ten times the raw value, so raw
                                // 5000 becomes 50000.
                                data.RemainingCapacity = ((UInt16)(bytes[index++] << 8) + bytes[index++]) * 10;
                            }
                            //总容量
                            {
                                data.FullCapacity = ((UInt16)(bytes[index++] << 8) + bytes[index++]) * 10;
                            }
                            //SOC
                            {
                                // SOC is computed from the two capacities rather than read from
                                // the record, rounded to a whole number and clamped to 0 through
                                // 100, so a result of 103 is stored as 100.
                                var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100.0;
                                }
                                if (soc < 0)
                                {
                                    soc = 0.0;
                                }
                                data.SOC = soc;
                            }
                            //系统状态
                            byte protectStates1 = bytes[index++];
                            // The five status bytes are read unconditionally; a record that ends
                            // before them throws into the catch.
                            byte protectStates2 = bytes[index++];
                            byte errStates = bytes[index++];
                            byte alarmStates1 = bytes[index++];
                            byte alarmStates2 = bytes[index++];
                            byte instructionsStates = 0;
                            // The instruction byte is read only when at least one byte remains
                            // after the five status bytes; otherwise 0 is passed to GetProtectStr.
                            if (bytes.Count() >= index + 1)
                            {
                                instructionsStates = bytes[index++];
                            }
                            // Max, min and spread stay in the same units as the stored cell
                            // values; cells 3300, 3350 and 3290 give a spread of 60.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The record carries one error byte, so the second fault byte is
                            // passed as 0.
                            data.ErrMsg = GetFaultStr(errStates, 0);
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                            // The column-layout message carries this record's cell and temperature
                            // counts and is sent whenever isGenedSaveRecordsCloumn is false; that
                            // flag is not changed in this method.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // Adding the record and sending the scroll message both happen on the
                            // UI thread, queued when AnalyseData runs on another thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(data);
                                //自动滚动到最后
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse failure, such as reading past the end of bytes, clears
                            // IsReadBoardRecords and returns without logging or touching errIndex.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        // A null payload also clears IsReadBoardRecords, but without calling
                        // RestoreStatus.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                //系统时间
                case 0xB1:
                    // RestoreStatus runs before the length check, so a reply shorter than six
                    // bytes still calls it but leaves BMSTime unchanged.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        Byte[] temm = _rpack.Bytes;
                        if (temm.Length < 6)
                        {
                            break;
                        }
                        string tem = string.Empty;
                        // Every field after the year is printed with two digits, so hour 9, minute
                        // 7 and second 2 give "09:07:02".
                        tem += (temm[0] + 2000).ToString();
                        tem += "-";
                        tem += (temm[1]).ToString("D2");
                        tem += "-";
                        tem += (temm[2]).ToString("D2");
                        tem += " ";
                        tem += (temm[3]).ToString("D2");
                        tem += ":";
                        tem += (temm[4]).ToString("D2");
                        tem += ":";
                        tem += (temm[5]).ToString("D2");
                        BmsInstance.BMSTime = tem;
                        // ShowSuccess is raised for one second on a separate task, so the sleep
                        // does not hold up AnalyseData.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Parameter replies come in write and read pairs that set ReadStatu to a step out
                // of 15; write replies only report status, while read replies also decode values.
                // The steps do not follow code order: 0xD0/0xD1 step 1, 0xD2/0xD3 2, 0xD6/0xD7 3,
                // 0xD4/0xD5 4, 0xD8/0xD9 5, 0xDA/0xDB 6, 0xE2/0xE3 7, 0xAE/0xAF 8, 0xDC/0xDD 9,
                // 0xDE/0xDF 10, 0xE4/0xE5 11, 0xB5/0xB6 12, 0xA8/0xA0 13, 0xE0/0xE1 14, and
                // 0xE6/0xE7 clear ReadStatu.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num counts as a failure: ShowExecuting is cleared and ShowErr
                        // is shown for two seconds on a separate task. The step text below is set
                        // either way, so it changes even on failure.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // In read replies a nonzero num does not stop decoding; the values are
                        // still parsed whenever the payload is long enough.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Eight bytes are needed: one enable byte, three 16-bit thresholds and one
                        // delay byte. A shorter payload leaves FormCfg1[0] as it was.
                        if (bytes.Length < 8)
                        {
                            break;
                        }
                        // Any nonzero byte enables the item, so 0x01 and 0xFF both count as on.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] == 0x00 ? false : true;
                        // Thresholds are unsigned thousandths shown with three decimals: 0x0E,
                        // 0x74 is 3700 and becomes "3.700".
                        ushort vol = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(vol / 1000.0, 3).ToString("F3"));
                        ushort vol2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(vol2 / 1000.0, 3).ToString("F3"));
                        ushort vol3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(vol3 / 1000.0, 3).ToString("F3"));
                        // The delay byte is multiplied by 100 before formatting, so 20 becomes
                        // "2000".
                        var sec = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((sec * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length < 8)
                        {
                            break;
                        }
                        // Same layout and scaling as the 0xD1 reply, written into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort vol = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(vol / 1000.0, 3).ToString("F3"));
                        ushort vol2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(vol2 / 1000.0, 3).ToString("F3"));
                        ushort vol3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(vol3 / 1000.0, 3).ToString("F3"));
                        var sec = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((sec * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length < 8)
                        {
                            break;
                        }
                        // Same layout as the 0xD1 reply, into FormCfg1[2], although this reply is
                        // reported as step 4.
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort vol = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(vol / 1000.0, 3).ToString("F3"));
                        ushort vol2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(vol2 / 1000.0, 3).ToString("F3"));
                        ushort vol3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(vol3 / 1000.0, 3).ToString("F3"));
                        var sec = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((sec * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length < 8)
                        {
                            break;
                        }
                        // Same layout as the 0xD1 reply, into FormCfg1[3], reported as step 3.
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort vol = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(vol / 1000.0, 3).ToString("F3"));
                        ushort vol2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(vol2 / 1000.0, 3).ToString("F3"));
                        ushort vol3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(vol3 / 1000.0, 3).ToString("F3"));
                        var sec = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((sec * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Six bytes: an enable byte, two unsigned 16-bit values passed unscaled,
                        // and a delay byte, all into BmsCfgs[0]. Unlike the FormCfg1 replies, the
                        // values reach SetValue as numbers rather than formatted strings.
                        if (bytes.Length < 6)
                        {
                            break;
                        }
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort vol = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(vol);
                        ushort vol2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(vol2);
                        var sec = bytes[index++];
                        // The delay byte times 100 is passed on, so 20 gives 2000.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((sec * 100));
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Same six-byte layout as the 0xD9 reply, but into BmsCfgs[2].
                        if (bytes.Length < 6)
                        {
                            break;
                        }
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] == 0x00 ? false : true;
                        // These two values are read as signed and only their magnitude is kept:
                        // 0xFB, 0x1E is -1250 and is stored as 1250.
                        short vol = (short)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(vol));
                        short vol2 = (short)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(vol2));
                        var sec = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue((sec * 100));
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Thirteen bytes: one enable byte and six 16-bit temperatures. The enable
                        // byte applies to both FormCfg2[0] and FormCfg2[2]; the first three values
                        // fill slot 0 and the last three fill slot 2.
                        if (bytes.Length < 13)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort val = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        // Temperatures are tenths with a 273 offset, shown with two decimals: raw
                        // 3280 gives 328.0 - 273 = "55.00", and raw 2530 gives "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort val4 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        ushort val6 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length < 13)
                        {
                            break;
                        }
                        // Same layout as the 0xDD reply, with the shared enable byte applied to
                        // FormCfg2[1] and FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort val = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort val4 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        ushort val6 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        // This reply has no enable byte: a signed 16-bit value whose magnitude
                        // goes to Configs[3] of BmsCfgs[2], then one byte times 25 for Configs[4],
                        // so 8 becomes 200.
                        if (bytes.Length < 3)
                        {
                            break;
                        }
                        short val = (short)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val));
                        var sec = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((sec * 25));
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // A single byte times 25 fills Configs[5] of BmsCfgs[2]; any further bytes
                        // are ignored.
                        if (bytes.Length < 1)
                        {
                            break;
                        }
                        var sec = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((sec * 25));
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Four bytes: the first value is divided by 1000 and the second passed
                        // raw, into Configs[2] and Configs[3] of BmsCfgs[3]. Example: 0x0D, 0x48
                        // is 3400, stored as 3.4.
                        if (bytes.Length < 4)
                        {
                            break;
                        }
                        ushort val = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val / 1000.0);
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Same four-byte layout as the 0xA0 reply but into Configs[0] and
                        // Configs[1], so the two replies together fill four entries of BmsCfgs[3].
                        if (bytes.Length < 4)
                        {
                            break;
                        }
                        ushort val = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(val / 1000.0);
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Five bytes: a value divided by 1000, a raw value, and a final byte
                        // passed through unscaled, unlike the delay bytes of other replies, which
                        // are multiplied by 100 or 25.
                        if (bytes.Length < 5)
                        {
                            break;
                        }
                        ushort val = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(val / 1000.0);
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                        var sec = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(sec);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Seven bytes: an enable byte and three temperatures in the same
                        // tenths-with-273-offset form as the 0xDD reply, all into FormCfg2[4].
                        if (bytes.Length < 7)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort val1 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final write reply clears ShowExecuting whatever num holds, and
                        // empties ReadStatu instead of showing a step.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = "";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Thirteen bytes as in the 0xDD reply, but the first triplet fills
                        // FormCfg2[6] and the second fills FormCfg2[5], which copies its enable
                        // flag from slot 6.
                        if (bytes.Length < 13)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] == 0x00 ? false : true;
                        ushort val = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort val4 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        ushort val6 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // This reply ignores num and shows success once at least six bytes arrive. Its
                // three unsigned values are multiplied by 10 and assigned through the SetValue
                // property, so raw 500 becomes 5000.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length < 6)
                        {
                            break;
                        }
                        ushort be1 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = be1 * 10;
                        ushort be2 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = be2 * 10;
                        ushort be3 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = be3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Two bytes give one unsigned value, stored unscaled in SystemCfgs[3];
                        // success is shown without checking num.
                        if (bytes.Length < 2)
                        {
                            break;
                        }
                        ushort be1 = (ushort)(((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = be1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Only a payload of exactly three bytes is decoded: CAN code, RS485 code
                        // and mode. Each code is matched against the Code of the listed entries
                        // and the list position is stored; the loops do not stop at a match, so
                        // the last matching position wins, and an unmatched code leaves the
                        // previous value. Any other length sets all three to -1.
                        if (bytes.Length == 3)
                        {
                            byte sec1 = bytes[index++];
                            byte sec2 = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == sec1)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == sec2)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            //错误数据
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The check runs only when num is 0; a nonzero num calls RestoreStatus and
                        // shows nothing.
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            byte[] standValues = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            // The payload must be longer than 25 bytes and start with 0xE5. Its
                            // first 25 bytes are compared with the fixed table: a match flashes
                            // success for one second and a mismatch flashes the error for two.
                            // Shorter payloads or other first bytes show neither.
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                var conn = bytes.Take(25);
                                if (conn.SequenceEqual(standValues))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                default:
                    // Any command without a case of its own is treated as a bare status reply: a
                    // nonzero num flashes the error for two seconds, zero flashes success for one
                    // second, and both branches call RestoreStatus. A null payload does nothing.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }
    }
}
