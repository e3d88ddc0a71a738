/*
 * Decodes one received reply frame per call and spreads its contents over shared monitoring and
 * settings state: AnalyseData switches on the command byte, reads the payload with a running
 * index, and writes scaled values into BmsInstance (live pack data, alarm and state flags,
 * threshold forms, protocol lists, summary, stored records). Most cases first call
 * GlobalMaster.RestoreStatus, and many end by raising ShowSuccess or ShowErr from a background
 * task that clears the flag after a fixed sleep. Collections bound to the screen are rebuilt
 * through DispatcherHelper, while scalar fields are set on the calling thread. Order matters: 0x44
 * attaches alarms only to the cell and temperature lists that 0x42 built, and 0x42/0x44 feed
 * TaskManager's error, timeout and Analysed bookkeeping for the polling loop.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V12 : RS485Protocal
    {
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case handles the reply to one command byte and returns or breaks. A null
            // payload skips nearly all work in every case. Cases that return instead of breaking
            // have the same effect, because nothing runs after the switch.
            switch (_rpack.cmd)
            {
                // A num value of 0x09 is treated as a refused request and shows an error notice;
                // any other value counts as success. Both paths call RestoreStatus first.
                case 0x63://关机
                    {
                        if (_rpack.num == 0x09)
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice.Show touches WPF elements, so it is queued onto the UI
                            // dispatcher. CheckBeginInvokeOnUI runs it inline only when the caller
                            // is already on the UI thread. The return that follows stops the
                            // success flash from also running.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        // This fire-and-forget pattern recurs in many cases. A thread-pool task
                        // sets ShowSuccess, sleeps one second and clears it, so the indicator is
                        // visible for about one second while AnalyseData returns at once.
                        // Overlapping replies can start several such tasks, and the first one to
                        // wake clears the flag.
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }
                case 0x00://阈值模式
                    {
                        // Payloads shorter than 20 bytes are ignored entirely. OldProtocol and the
                        // UI status then stay as they were.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is read as ASCII and every NUL and space is
                            // removed, including spaces inside the text. For example "AB 12"
                            // followed by two NULs becomes "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first payload byte is used; it is handed to InitPACKS.
                            // Because there is no RestoreStatus call here, this reply leaves the
                            // status indicator to other handlers.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            var task = BootStrapper.Resolve<TaskManager>();
                            // The counter is keyed by the pack selected in SerialConnectViewModel,
                            // not by BmsInstance.SelectPack. Zeroing it and setting Analysed tells
                            // TaskManager this exchange completed, exactly as a good 0x44 reply
                            // does.
                            task.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            task.Analysed = true;
                        }
                        break;
                    }
                case 0x42:
                    //状态量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the payload using the frame address and InfoLen,
                            // and only its first pack entry is read below. Every write then
                            // targets slot SelectPack - 1, so SelectPack is treated as 1-based.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // The cell voltages are summed to cross-check the pack total
                                // before any displayed value changes.
                                double num = 0.0;
                                // CurrentAdr is updated before the plausibility check, so a frame
                                // that is later rejected still moves it to this frame's address.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (double i in analog.packs[0].SingleBatteryVoltages)
                                {
                                    num += i;
                                }
                                // The cell sum must lie within 80% to 120% of the reported pack
                                // voltage, both in the same raw units. With a total of 52000 the
                                // accepted sum runs from 41600 to 62400, so a sum of 40000 is
                                // dropped. A dropped frame bumps errIndex and changes no
                                // monitoring value.
                                if (num < (analog.packs[0].PackAllVoltage * 0.8) || num > (analog.packs[0].PackAllVoltage * 1.2))
                                {
                                    // Logging is gated on SysConfig.Log, but errIndex is
                                    // incremented whether or not anything is written to the log.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage + "单体电压:" + num + ",丢弃");                                           
                                    }
                                    
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    return;
                                }
                                // Raw voltage is divided by 1000 and raw current by 100. For
                                // example 53250 becomes 53.25 and a current of -1250 becomes
                                // -12.5, with the sign kept as sent.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and both capacities are copied without
                                // scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same divisors as the
                                // pack values: 1000 for voltage and 100 for current.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                // With a cell count of zero, the cell list, extremes and
                                // difference all keep their previous values.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an observable collection shown on screen,
                                    // so it is rebuilt on the dispatcher. The lambda captures
                                    // analog and can run after AnalyseData has returned, while the
                                    // max/min lines below run straight away on the calling thread.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // On a refresh, each cell's alarm and balancing flag (set
                                        // by 0x44) is saved before the list is cleared, so they
                                        // survive until the next 0x44 reply.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // These snapshots hold the old per-cell alarm and
                                            // balance values in their original order.
                                            var SingleAlarm = new ObservableCollection<AlarmEnum>();
                                            var SingleBalanced = new ObservableCollection<bool>();
                                            foreach (var singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                SingleAlarm.Add(singleBattery.Alarm);
                                                SingleBalanced.Add(singleBattery.IsBalanced);
                                            }

                                            // The list is cleared and refilled with entries
                                            // numbered from 1. For example, 16 cells produce
                                            // entries 1 to 16.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are carried over only when the new cell
                                            // count is not larger than the saved count. Sixteen
                                            // old and sixteen new cells keep their flags; fifteen
                                            // old and sixteen new reset every cell to Normal and
                                            // false.
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]
                                                    , analog.packs[0].BatteryNum <= SingleAlarm.Count ? SingleAlarm[i] : AlarmEnum.Normal, analog.packs[0].BatteryNum <= SingleBalanced.Count ? SingleBalanced[i] : false));
                                            // This return leaves only the dispatcher lambda,
                                            // skipping the first-fill path below.
                                            return;
                                        }
                                        // On a first fill there is nothing to preserve, so the
                                        // entries are built with their constructor defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));

                                    }));
                                    // The extremes come from the raw array on the calling thread,
                                    // in raw units, without waiting for the list rebuild.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, and adding 1 makes
                                    // the index 1-based. For [3301, 3315, 3315] the maximum is
                                    // 3315 at index 2, and the minimum is 3301 at index 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The voltage difference is the spread between the stored
                                    // maximum and minimum, still in raw units.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // With zero temperature readings, the temperature list keeps its
                                // previous entries.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // As with cells, each temperature's alarm is snapshotted
                                        // before the list is cleared, so alarms from 0x44 persist
                                        // across refreshes.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var temperatureInfoAlarm = new ObservableCollection<AlarmEnum>();
                                            foreach (var temperatureInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                temperatureInfoAlarm.Add(temperatureInfo.Alarm);
                                            }

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two readings are labelled MOS and
                                            // environment; the ones before them are numbered
                                            // sensors. With six readings, indices 0 to 3 become
                                            // TemperatureHeader1 to 4, index 4 is MOS and index 5
                                            // is ENV. Each value is (raw - 2730) * 0.1 rounded to
                                            // one decimal, so 2981 gives 25.1.
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                // Saved alarms are reused by position whenever the
                                                // index is inside the snapshot; otherwise the entry
                                                // gets Normal. This is looser than the
                                                // all-or-nothing rule used for cells.
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                       i < temperatureInfoAlarm.Count() ? temperatureInfoAlarm[i] : AlarmEnum.Normal));
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                       i < temperatureInfoAlarm.Count() ? temperatureInfoAlarm[i] : AlarmEnum.Normal));
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                       i < temperatureInfoAlarm.Count() ? temperatureInfoAlarm[i] : AlarmEnum.Normal));
                                            }
                                            // This return ends the lambda after the refresh path,
                                            // so the first-fill loop below does not also run.
                                            return;
                                        }
                                        // On a first fill, the same labels and conversion are used
                                        // but no alarm is passed in.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        // This return only leaves the dispatcher lambda.
                                        return;
                                    }));
                                }
                                // CurrentMonitoringData is pointed at the selected slot's object,
                                // so later writes to that slot show through it.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus runs only after a frame has passed the voltage
                                // check and been applied.
                                GlobalMaster.RestoreStatus();
                                return;
                            }
                            // This path runs when PACKAnalog yields no first pack. It is logged
                            // and counted in errIndex like a voltage mismatch.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                        break;
                    }
                case 0x44:
                    //告警量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any exception thrown while parsing or applying the alarm frame is
                            // caught below. It is counted in errIndex rather than ending the
                            // receive path.
                            try
                            {
                                PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                // When there is no usable pack, the break leaves every alarm and
                                // state value unchanged and skips the TaskManager reset at the
                                // end.
                                if (alarm == null || alarm.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                   
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into a per-cell flag
                                // array, which is indexed in step with the cell alarms below.
                                var Balanced = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                // Alarms are written only when the cell count built by 0x42 equals
                                // the alarm array length. On any mismatch, such as 0x44 arriving
                                // before the first 0x42, every cell alarm and balance flag is left
                                // as it was.
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < (alarm.packs[0].SingleBatteryAlarms).Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Balanced[i];
                                    }
                                }
                                // Temperature alarms follow the same equal-count rule. The count
                                // includes the MOS and environment entries that 0x42 appends last.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Each flag is one masked bit, and a set bit means true. Bit 0x80
                                // of ProtectStates2 marks fully charged.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS,
                                // 0x80 heater, 0x20 AC in, 0x01 limit. For example 0x86 sets
                                // charge MOS, discharge MOS and heater, and clears AC in and
                                // limit.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.Heater = (alarm.packs[0].InstructionsStates & 0x80) == 0x80;
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Bit 0x40 of the second error byte drives the system lock state.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarm.packs[0].ErrStates2 & 0x40) == 0x40);
                                // Direction comes from the sign of SelectCurrent as set by the
                                // latest accepted 0x42 frame, not from this alarm frame. A current
                                // of exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent) > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent) < 0;
                                // In ControlStates, bits 0x20 and 0x10 are inverted (a set bit
                                // means disabled), while the beep bit 0x01 is direct. For example
                                // 0x21 gives LED alarm off, limit on, beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);
                                // The fault, protection and warning texts are stored in the
                                // selected pack's slot of each per-pack array, then copied into
                                // the Current properties that describe the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].ProtectStates3, alarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // While DefaultStatus is true, the first successful alarm frame
                                // seeds config "0x99_0809" from ControlStates bit 0x08, inverted
                                // so a set bit gives false. The flag is then cleared, so later
                                // frames leave that config value alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // A fully applied alarm frame zeroes both the communication
                                // counter and the timeout count for the pack selected in
                                // SerialConnectViewModel, and marks the exchange as analysed.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            catch (Exception ex)
                            {
                                // The exception text is added to the log line only when logging is
                                // on, but errIndex is always incremented here.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The software version is read from exactly the first 20 bytes as
                            // ASCII, with every NUL and space removed.
                            BmsInstance.SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. For a 30-byte payload, bytes 0 to 19 are
                            // software and 20 to 29 are hardware.
                            int len = _rpack.Bytes.Length - 10;

                            BmsInstance.PACESoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");

                            BmsInstance.HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count is half of InfoLen. The first 20 characters
                            // become BMSInfo and any beyond 20 become PACKInfo. For InfoLen 80
                            // that is 40 characters, split 20 and 20. With 20 or fewer, PACKInfo
                            // is not touched.
                            var len = (_rpack.InfoLen / 2);
                            byte[] arr1 = new byte[20];
                            bool todo = false;//产品条码
                            var num = len - 20;
                            // Math.Max keeps the array size at zero instead of negative when there
                            // are fewer than 20 characters.
                            byte[] arr2 = new byte[Math.Max(num, 0)];
                            string arr1Str = string.Empty;
                            string arr2Str = string.Empty;
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each character is taken by decoding the whole payload and
                                    // cutting one character at position i. ASCII maps one byte to
                                    // one character, so position i matches byte i.
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    arr1Str += s;
                                }
                                else
                                {
                                    todo = true;
                                    if ((i - 20) < num)
                                    {
                                        string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        arr2Str += s;
                                    }
                                }
                            }
                            // NULs and spaces are stripped from BMSInfo after collection, so
                            // padding anywhere in the 20 characters disappears.
                            arr1Str = arr1Str.Replace("\0", "").Replace(" ", "");
                            if (todo)
                            {
                                arr2Str = arr2Str.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = arr2Str;
                            }
                            BmsInstance.BMSInfo = arr1Str;


                        }
                        break;
                    }
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty record payload ends record reading by clearing
                            // IsReadBoardRecords. Each non-empty reply appends one stored record.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                byte[] bytes = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                data.PackNo = BmsInstance.SelectPack;
                                // i is the read cursor through the record. The layout is six time
                                // bytes, a cell count with two bytes per cell, a temperature count
                                // with two bytes per sensor, four two-byte pack values, five
                                // status bytes, then optional trailing bytes.
                                int i = 0;
                                string format = string.Empty;
                                //bitconter年	1Byte		
                                format += ((int)bytes[i++] + 2000).ToString();
                                //bitconter月,	1Byte		
                                format += "-";
                                format += bytes[i++].ToString();
                                //bitconter日,	1Byte		
                                format += "-";
                                format += bytes[i++].ToString();
                                //bitconter+' '	1Byte		
                                format += " ";
                                //bitconter时,	1Byte		
                                format += bytes[i++].ToString();
                                //bitconter分,	1Byte		
                                format += ":";
                                format += bytes[i++].ToString();
                                //bitconter秒	1Byte		
                                format += ":";
                                format += bytes[i++].ToString();
                                data.DataTime = format;
                                // The record number is one more than the number of records already
                                // in BoardData when this reply is parsed.
                                data.Index = BmsInstance.BoardData.Count() + 1;

                                int vnumber = bytes[i++];
                                for (int j = 0; j < vnumber; j++)
                                {
                                    // All multi-byte fields are big-endian. C# evaluates operands
                                    // left to right, so bytes[i++] << 8 reads the earlier byte.
                                    // For example 0x0C, 0xE4 gives 3300.
                                    data.SingleBMSVoltages.Add((ushort)((bytes[i++] << 8) + bytes[i++]));
                                }

                                int tnumber = bytes[i++];

                                for (int j = 0; j < tnumber; j++)
                                {
                                    // Temperatures use (raw - 2730) / 10. For example 0x0B, 0xA5
                                    // is 2981, which gives 25.1.
                                    double key = ((ushort)((bytes[i++] << 8) + bytes[i++]) - 2730) / 10.0;
                                    data.Temperatures.Add(key);
                                }

                                // Current is cast to a signed short before dividing by 100. For
                                // example 0xFB, 0x1E is -1250, which gives -12.5; total voltage is
                                // unsigned and divided by 1000.
                                data.Current = (short)((bytes[i++] << 8) + bytes[i++]) / 100.0;
                                data.TotalVoltage = (ushort)((bytes[i++] << 8) + bytes[i++]) / 1000.0;
                                // Both capacities are the raw unsigned word multiplied by 10.
                                data.RemainingCapacity = (ushort)((bytes[i++] << 8) + bytes[i++]) * 10;
                                data.FullCapacity = (ushort)((bytes[i++] << 8) + bytes[i++]) * 10;
                                // SOC is remaining over full times 100, rounded and clamped to 0
                                // to 100. For example 10500 over 10000 gives 105, stored as 100.
                                var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                data.SOC = soc;
                                // These five status bytes are read unconditionally. A record that
                                // ends before them throws, and the catch below stops record
                                // reading.
                                byte protection1 = bytes[i++];
                                byte protection2 = bytes[i++];
                                byte fault1 = bytes[i++];
                                byte alarm1 = bytes[i++];
                                byte alarm2 = bytes[i++];
                                byte instruction = 0x00;
                                // The remaining fields are read only while the payload still has
                                // bytes and default to 0x00 otherwise. A record that ends right
                                // after alarm2 leaves instruction, fault2, protection3 and both
                                // status bytes at zero.
                                if (bytes.Count() >= i + 1)
                                {
                                    instruction = bytes[i++];
                                }
                                // Two bytes after the instruction byte are skipped without being
                                // read, whether or not the instruction byte was present.
                                i += 2;
                                byte fault2 = 0x00;
                                if (bytes.Count() >= i + 1)
                                {
                                    fault2 = bytes[i++];
                                }
                                byte protection3 = 0x00;
                                if (bytes.Count() >= i + 1)
                                {
                                    protection3 = bytes[i++];
                                }
                                byte status1 = 0x00;
                                if (bytes.Count() >= i + 1)
                                {
                                    status1 = bytes[i++];
                                }
                                byte status2 = 0x00;
                                if (bytes.Count() >= i + 1)
                                {
                                    status2 = bytes[i++];
                                }
                                // Max and Min throw on an empty list, so a record with zero cells
                                // ends in the catch and stops record reading.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(fault1, fault2);
                                data.ProtectMsg = GetProtectStr(protection1, protection2, protection3, instruction);
                                data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                                // The two status bytes are turned into the record's reason text.
                                data.RecordReason = GetStatusStr(status1, status2);
                                // Column definitions for the record grid are requested while the
                                // flag is false, sized by this record's cell and temperature
                                // counts and addressed by the "GenBoardColumn" token.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                // BoardData is bound to the UI, so the add and the "ScrollLast1"
                                // scroll request run on the dispatcher and may happen after this
                                // method returns.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any parse error stops record reading without adding a record.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also ends record reading.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        break;
                    }
                case 0xB1://获取设备时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            string str = string.Empty;
                            // This uses the same six-byte time layout as stored records, but each
                            // field after the year is zero-padded with "D2", so a month of 3
                            // appears as "03".
                            str += ((int)bytes[0] + 2000).ToString();
                            str += "-";
                            str += bytes[1].ToString("D2");
                            str += "-";
                            str += bytes[2].ToString("D2");
                            str += " ";
                            str += bytes[3].ToString("D2");
                            str += ":";
                            str += bytes[4].ToString("D2");
                            str += ":";
                            str += bytes[5].ToString("D2");
                            BmsInstance.BMSTime = str;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #region 串口写命令 or 写命令
                // Each pair of codes in this region covers one step of a 15-step settings
                // exchange. The first code of a pair acknowledges a write; the second returns
                // values that are parsed into a settings form. Each sets ReadStatu to the step
                // number. A nonzero num flashes ShowErr for two seconds, yet ReadStatu is still
                // updated and returned values are still parsed.
                case 0xD0:
                    {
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
                            // Write step 1 of 15. Steps follow each case's own label, not the
                            // command order: D0 is 1, D2 is 2, D6 is 3, D4 is 4, D8 is 5, DA is 6,
                            // E2 is 7, AE is 8, DC is 9, DE is 10, E4 is 11, B5 is 12, A8 is 13,
                            // E0 is 14, and E6 ends the exchange.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    }
                case 0xD1:
                    {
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;

                            // The layout is an enable byte, three big-endian words (warning,
                            // protect, recovery) divided by 1000 and shown with three decimals,
                            // then a delay byte times 100. For example 0x0E, 0x10 gives "3.600",
                            // and a delay byte of 20 gives "2000".
                            BmsInstance.FormCfg1[0].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            byte time = bytes[i++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((time * 100).ToString());

                        }
                        break;
                    }
                case 0xD2:
                    {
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
                            // Write step 2 is acknowledged here; its values are read back by 0xD3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                        break;
                    }
                case 0xD3:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;

                            // Read step 2 fills FormCfg1 slot 1 with the same enable, three-word
                            // and delay layout as 0xD1.
                            BmsInstance.FormCfg1[1].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            byte time = bytes[i++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((time * 100).ToString());

                        }
                        break;
                    }
                case 0xD4:
                    {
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
                            // Write step 4 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                        break;
                    }
                case 0xD5:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;

                            // Read step 4 fills FormCfg1 slot 2, so slot numbers do not follow
                            // step order: step 3 (0xD7) fills slot 3.
                            BmsInstance.FormCfg1[2].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            byte time = bytes[i++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((time * 100).ToString());

                        }
                        break;
                    }
                case 0xD6:
                    {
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
                            // Write step 3 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                        break;
                    }
                case 0xD7:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;

                            // Read step 3 fills FormCfg1 slot 3 with the 0xD1 layout.
                            BmsInstance.FormCfg1[3].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            byte time = bytes[i++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((time * 100).ToString());


                        }
                        break;
                    }
                case 0xD8:
                    {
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
                            // Write step 5 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                        break;
                    }
                case 0xD9:
                    {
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
                            byte[] bytes = _rpack.Bytes;

                            int i = 0;
                            // Both words are passed to SetValue unscaled. Only the delay byte is
                            // multiplied by 100, so a byte of 5 gives 500.
                            BmsInstance.BmsCfgs[0].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(value);
                            byte time = bytes[i++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(time * 100);
                        }
                        break;
                    }
                case 0xDA:
                    {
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
                            // Write step 6 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                        break;
                    }
                case 0xDB:
                    {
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
                            byte[] bytes = _rpack.Bytes;

                            int i = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = bytes[i++] != 0;
                            // The words are read as signed and stored as absolute values. For
                            // example 0xEC, 0x78 is -5000 and is stored as 5000.
                            short value = (short)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                            value = (short)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value));
                            byte time = bytes[i++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(time * 100);
                        }
                        break;
                    }


                case 0xDC:
                    {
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
                            // Write step 9 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                        break;
                    }


                case 0xDD:
                    {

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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // One enable byte is followed by two groups of three temperature
                            // words. Each word is divided by 10, rounded and reduced by 273, then
                            // shown with two decimals. For example 2981 gives "25.10".
                            BmsInstance.FormCfg2[0].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                            // Slot 2 has no enable byte of its own and copies slot 0's flag. Its
                            // three words follow directly after slot 0's, making 13 bytes in all.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xDE:
                    {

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
                            // Write step 10 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                        break;
                    }
                case 0xDF:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Read step 10 fills FormCfg2 slot 1 and then slot 3, which shares
                            // slot 1's enable flag, with the same temperature conversion as 0xDD.
                            BmsInstance.FormCfg2[1].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE2:
                    {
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
                            // Write step 7 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                        break;
                    }

                case 0xE3:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Read step 7 has no enable byte. A signed word is stored as its
                            // absolute value, and the time byte is multiplied by 25, so 8 gives
                            // 200.
                            short value = (short)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                            byte time = bytes[i++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(time * 25);
                        }
                        break;
                    }
                case 0xE4:
                    {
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
                            // Write step 11 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                        break;
                    }

                case 0xE5:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Only the first byte is read; it is multiplied by 25 and stored in
                            // the sixth setting of BmsCfgs slot 2.
                            byte time = bytes[i];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(time * 25);
                        }
                        break;
                    }


                case 0xA8:
                    {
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
                            // Write step 13 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                        break;
                    }
                case 0xA0:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Read step 13: the first word is divided by 1000 and the second is
                            // stored raw. For example 3650 gives 3.65.
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(value / 1000.0);
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                        }
                        break;
                    }
                case 0xB5:
                    {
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
                            // Write step 12 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                        break;
                    }
                case 0xB6:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Read step 12 uses the 0xA0 layout but fills the first two settings
                            // of BmsCfgs slot 3.
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(value / 1000.0);
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                        }
                        break;
                    }
                case 0xAE:
                    {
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
                            // Write step 8 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                        break;
                    }
                case 0xAF:
                    {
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
                            byte[] bytes = _rpack.Bytes;

                            int i = 0;
                            // Read step 8: a word divided by 1000, a raw word, then two single
                            // bytes stored without scaling.
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(value / 1000.0);
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                            byte time = bytes[i++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(time);
                            time = bytes[i++];
                            BmsInstance.BmsCfgs[1].Configs[3].SetValue(time);

                        }
                        break;
                    }
                case 0xE0:
                    {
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
                            // Write step 14 is acknowledged here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                        break;
                    }
                case 0xE1:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;

                            // Read step 14 fills only FormCfg2 slot 4, from an enable byte and
                            // three temperature words.
                            BmsInstance.FormCfg2[4].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                        }
                        break;
                    }
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // This closing write acknowledgement clears ShowExecuting straight
                            // away, whether or not num reports a failure, and then empties the
                            // progress text.
                            BmsInstance.ShowExecuting = false;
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
                            BmsInstance.ReadStatu = string.Empty;
                        }
                        break;
                    }
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The closing read also clears ShowExecuting first, which is why its
                            // error task only toggles ShowErr. Slot 6 is parsed before slot 5, and
                            // slot 5 copies slot 6's enable flag.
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
                            BmsInstance.ReadStatu = string.Empty;

                            byte[] bytes = _rpack.Bytes;
                            int i = 0;

                            BmsInstance.FormCfg2[6].IsEnable = bytes[i++] != 0;
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                        }
                        break;
                    }
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Three big-endian words are each multiplied by 10. SetValue is
                            // assigned as a property here, unlike the SetValue method calls above.
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = value * 10;
                            value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = value * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // A single word is stored without scaling, then the success flash is
                            // shown.
                            ushort value = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xF2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Two single bytes are stored raw and then two words are stored times
                            // 10. For example 0x01, 0xF4 is 500, stored as 5000.
                            byte value = bytes[i++];
                            BmsInstance.SystemCfgs[8].Configs[0].SetValue = value;
                            value = bytes[i++];
                            BmsInstance.SystemCfgs[8].Configs[1].SetValue = value;
                            ushort value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[8].Configs[2].SetValue = value_ * 10;
                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[8].Configs[3].SetValue = value_ * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xF3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Four bytes are combined big-endian into an int. For example 0x00,
                            // 0x01, 0x86, 0xA0 gives 100000. A first byte of 0x80 or higher gives
                            // a negative value, because the shift wraps in C#'s default unchecked
                            // context.
                            int value = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SystemCfgs[9].Configs[0].SetValue = value;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Only a payload of exactly three bytes is accepted, read as CAN
                            // protocol, RS485 protocol and mode. Any other length sets all three
                            // to -1.
                            if (bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = bytes[i++];
                                BmsInstance.ProtocolSetting.RS485Protocol = bytes[i++];
                                BmsInstance.ProtocolSetting.Mode = bytes[i++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // A count byte is followed by that many serials, first for CAN and
                            // then for RS485. For example 2, 1, 3, 1, 5 adds CAN serials 1 and 3
                            // and RS485 serial 5. Entries are appended without clearing, so
                            // repeating the reply adds them again.
                            byte value = bytes[i++];
                            BmsInstance.CANProtocolNumber = value;
                            for (int j = 0; j < value; j++)
                            {
                                BmsInstance.CANProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(bytes[i++]));
                            }
                            value = bytes[i++];
                            BmsInstance.RS485ProtocolNumber = value;
                            for (int j = 0; j < value; j++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(bytes[i++]));
                            }
                        }
                        break;
                    }
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            byte ProtocolNum = bytes[i++];
                            // PACKCOMMAND holds the request bytes. Byte 0 equal to 0 selects plain
                            // ASCII names, byte 1 equal to 1 selects the RS485 list (otherwise
                            // CAN), and byte 2 must equal the returned count or the reply is
                            // ignored.
                            bool isEn = _rpack.PACKCOMMAND[0] == 0;
                            if (ProtocolNum == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> ProtocolCollection = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;

                                for (int j = 0; j < ProtocolNum; j++)
                                {
                                    // Each entry is a serial byte followed by a name that ends at
                                    // a NUL byte or at the end of the payload.
                                    byte protocolNumber = bytes[i++];
                                    string protocolName = "";
                                    if (isEn)
                                    {
                                        while (i < bytes.Length)
                                        {
                                            string temp = Encoding.ASCII.GetString(bytes, i++, 1);
                                            if (temp == "\0")
                                                break;
                                            else
                                            {
                                                protocolName += temp;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<byte> l = new List<byte>();
                                        while (i < bytes.Length)
                                        {
                                            byte temp = bytes[i++];
                                            if (temp == 0)
                                                break;
                                            else
                                            {
                                                l.Add(temp);
                                            }
                                        }
                                        // A name whose first byte is in 0xE0 to 0xEF, which begins
                                        // a three-byte sequence in UTF-8, is decoded as UTF-8; any
                                        // other name is decoded as GB2312. An empty name produces
                                        // an empty hex string and therefore takes the GB2312 path.
                                        if (BitConverter.ToString(l.ToArray()).Replace("-", "").StartsWith("E") == true)
                                        {
                                            protocolName = Encoding.UTF8.GetString(l.ToArray());
                                        }
                                        else
                                        {
                                            protocolName = Encoding.GetEncoding("GB2312").GetString(l.ToArray());
                                        }
                                    }
                                    // Names are matched by serial number. Serials not present in
                                    // the chosen list are skipped without adding an entry.
                                    var set = ProtocolCollection.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (set != null)
                                    {
                                        set.ProtocolName = protocolName;
                                    }
                                }
                            }




                        }
                        break;
                    }
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            // Two bytes give the CAN and RS485 serials. Each is mapped to its
                            // position in the matching list, not stored as the serial itself. For
                            // example, serial 5 at position 2 stores 2. A serial with no match
                            // leaves the previous selection. Mode is set to -2 in both branches.
                            if (bytes.Length == 2)
                            {
                                byte can = bytes[i++];
                                for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)
                                {
                                    if (BmsInstance.CANProtocolList[j].ProtocolSerial == can)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = j;
                                        break;
                                    }
                                }
                                byte _485 = bytes[i++];
                                for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                                {
                                    if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == _485)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = j;
                                        break;
                                    }
                                }
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                        break;
                    }
                case 0x43:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int i = 0;
                            byte value = bytes[i++];
                            BmsInstance.SummaryData.ModuleNum = value;
                            // The pack list is rebuilt only on the first summary or when the
                            // module count changes, and IsInitPack is set before UpdatePackNum
                            // runs.
                            if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != value)
                            {
                                BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                                BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(value);
                            }

                            ushort value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.SystemVoltage = value_;

                            // Four-byte fields are combined big-endian into an int. Current is
                            // divided by 100, and the three capacities are multiplied by 10.
                            int value__ = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.SystemCurrent = value__ / 100.0;

                            value__ = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.SystemRemainCapacity = value__ * 10;

                            value__ = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.SystemFullyCapacity = value__ * 10;

                            value__ = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.SystemDesignCapacity = value__ * 10;

                            // The requested charge and discharge currents are signed words divided
                            // by 10, while the requested voltages are unsigned words multiplied by
                            // 100.
                            short value____ = (short)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.RequestCHGCurrent = value____ / 10.0;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.RequestCHGVoltage = value_ * 100;

                            value____ = (short)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.RequestDSGCurrent = value____ / 10.0;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.RequestDSGVoltage = value_ * 100;

                            // The two charge command bytes are turned into text; the first
                            // argument is read before the second, in payload order.
                            BmsInstance.SummaryData.InscByte = GetChargeCMDStr(bytes[i++], bytes[i++]);

                            // The SOC, SOH and cycle extremes are each followed by a one-byte
                            // module address. The cycle counts themselves are two-byte words.
                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXSOC = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXSOCAdr = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINSOC = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINSOCAdr = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXSOH = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXSOHAdr = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINSOH = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINSOHAdr = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXCycles = value_;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXCyclesAdr = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINCycles = value_;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINCyclesAdr = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            // Temperatures here are the word divided by 10, rounded to one
                            // decimal, minus 273. For example 2981 gives 25.1.
                            BmsInstance.SummaryData.MAXMOSTemp = Math.Round(value_ / 10.0, 1) - 273;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXMOSTempAdr = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINMOSTemp = Math.Round(value_ / 10.0, 1) - 273;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINMOSTempAdr = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXENVTemp = Math.Round(value_ / 10.0, 1) - 273;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MAXENVTempAdr = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINENVTemp = Math.Round(value_ / 10.0, 1) - 273;

                            value = bytes[i++];
                            BmsInstance.SummaryData.MINENVTempAdr = value;

                            // The voltage and cell temperature extremes carry two-byte addresses,
                            // unlike the one-byte addresses used for SOC, SOH, cycles and MOS or
                            // environment temperatures.
                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXVoltage = value_;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXVoltageAdr = value_;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINVoltage = value_;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINVoltageAdr = value_;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXCellTemp = Math.Round(value_ / 10.0, 1) - 273;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXCellTempAdr = value_;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINCellTemp = Math.Round(value_ / 10.0, 1) - 273;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINCellTempAdr = value_;

                            value = bytes[i++];
                            BmsInstance.SummaryData.AverageSOC = value;

                            value = bytes[i++];
                            BmsInstance.SummaryData.AverageSOH = value;

                            value_ = (ushort)((bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.AverageCellTemp = Math.Round(value_ / 10.0, 1) - 273;

                            // Each protection and warning byte is turned into text by its own
                            // lookup.
                            BmsInstance.SummaryData.Protect1 = GetProtect1Str(bytes[i++]);

                            BmsInstance.SummaryData.Protect2 = GetProtect2Str(bytes[i++]);

                            BmsInstance.SummaryData.Warning1 = GetWarning1Str(bytes[i++]);

                            BmsInstance.SummaryData.Warning2 = GetWarning2Str(bytes[i++]);

                            // The current extremes are four-byte big-endian values multiplied by
                            // 10, each followed by a single address byte.
                            int value__1 = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MAXCurrent = value__1 * 10;

                            value_ = bytes[i++];
                            BmsInstance.SummaryData.MAXCurrentAdr = value_;

                            value__1 = ((bytes[i++] << 24) + (bytes[i++] << 16) + (bytes[i++] << 8) + bytes[i++]);
                            BmsInstance.SummaryData.MINCurrent = value__1 * 10;

                            value_ = bytes[i++];
                            BmsInstance.SummaryData.MINCurrentAdr = value_;

                            value_ = bytes[i++];
                            BmsInstance.SummaryData.FaultModuleNum = value_;
                            string str = string.Empty;
                            // A count byte is followed by that many one-byte addresses, joined
                            // with commas. For example a count of 3 with 2, 5, 7 gives "2,5,7",
                            // and a count of zero gives an empty string.
                            for (int j = 0; j < value_; j++)
                            {
                                str += bytes[i++].ToString() + (j == value_ - 1 ? "" : ",");
                            }
                            BmsInstance.SummaryData.FaultModuleAdr = str;

                            value_ = bytes[i++];
                            BmsInstance.SummaryData.CHGPModuleNum = value_;
                            string str1 = string.Empty;
                            for (int j = 0; j < value_; j++)
                            {
                                str1 += bytes[i++].ToString() + (j == value_ - 1 ? "" : ",");
                            }
                            BmsInstance.SummaryData.CHGPModuleAdr = str1;

                            value_ = bytes[i++];
                            BmsInstance.SummaryData.DSGPModuleNum = value_;
                            string str2 = string.Empty;
                            for (int j = 0; j < value_; j++)
                            {
                                str2 += bytes[i++].ToString() + (j == value_ - 1 ? "" : ",");
                            }
                            BmsInstance.SummaryData.DSGPModuleAdr = str2;
                            return;
                        }
                        break;
                    }
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only a successful reply longer than 25 bytes that starts with 0xE5
                            // is judged. Everything else just restores the status.
                            if (_rpack.num == 0)
                            {
                                byte[] bytes = _rpack.Bytes;
                                if (bytes.Length > 25 && bytes[0] == 0xE5)
                                {
                                    byte[] RevStatu = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    byte[] results = bytes.Take(25).ToArray();
                                    // The first 25 bytes must equal the fixed table exactly to
                                    // count as success. Any difference shows the two-second error
                                    // flash instead.
                                    if (results.SequenceEqual(RevStatu))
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
                                    return;
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        // Commands without their own case are handled only as acknowledgements. A
                        // nonzero num shows a two-second error flash and zero shows a one-second
                        // success flash. A null payload does nothing at all, not even
                        // RestoreStatus.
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
                                return;
                            }
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });

                            return;
                        }
                        break;
                    }

                    #endregion

            }
        }
    }
}
