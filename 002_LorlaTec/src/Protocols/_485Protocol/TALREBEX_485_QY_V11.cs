/*
 * Decodes one reply packet from a battery management unit, chosen by its command byte, and writes
 * the results into the shared BmsInstance model, the TaskManager communication counters and the
 * on-screen success, error and progress indicators. Most cases first call RestoreStatus, then read
 * big-endian fields from _rpack.Bytes with a running index, scale them and store them. The
 * live-monitoring replies (0x42 analog values, 0x44 alarm bits) update the MonitoringData entry of
 * the selected pack and reset its communication counters. The 15-step parameter exchange works in
 * pairs: each write acknowledgement only advances a "Writing (n/15)" label, and the matching read
 * reply decodes thresholds into FormCfg1, FormCfg2, BmsCfgs or SystemCfgs and shows "Reading
 * (n/15)". Changes to bound collections are posted to the UI dispatcher. Success and error flags
 * are raised and then cleared on thread-pool tasks that sleep between the two steps.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static LorlaTec.Common.GlobalMaster;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V11 : RS485Protocal
    {
        /// <summary>
        /// Called once per received packet. It switches on cmd, and nothing runs after the switch,
        /// so the early returns in the 0x63 and 0x00 cases act the same as the breaks elsewhere.
        /// Across the acknowledgement cases, num is treated as a result code: zero means success
        /// and any other value shows the error flag. Most cases do nothing at all when Bytes is
        /// null.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // Result of a setting command. A num of exactly 0x09 is reported as a fault in a
                // notice box; any other num, including nonzero ones, is treated as success and
                // pulses ShowSuccess.
                case 0x63:
                    {
                        if (_rpack.num == 0x09)
                        {
                            RestoreStatus();
                            // CheckBeginInvokeOnUI runs the delegate at once when already on the
                            // dispatcher thread and otherwise queues it there, so the notice box
                            // is always created on the UI thread even when packets arrive on a
                            // serial worker thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                // The notice uses two localized resource lookups, one for the
                                // message and one for the caption, and is given a duration
                                // argument of 3 and the error icon.
                                Notice.Show(GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            RestoreStatus();
                            // The success pulse runs on a thread-pool task, so the one-second
                            // Sleep blocks only that pool thread and not the packet handler.
                            // Bindings see ShowSuccess go true and then false about a second
                            // later.
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        return;
                    }
                // Reply that carries a protocol text. Payloads shorter than 20 bytes are ignored
                // completely, and in that case RestoreStatus is not called either.
                case 0x00:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 20)
                            {
                                RestoreStatus();
                                // The whole payload is decoded as ASCII and every NUL and space is
                                // removed, not only trailing ones. For example, the bytes for "AB
                                // 12" followed by two NULs become "AB12".
                                BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            }
                        }
                        return;
                    }
                // Pack-count reply. The first payload byte goes to InitPACKS. This case does not
                // call RestoreStatus, unlike most others.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The counter is indexed by SerialConnectViewModel.SelectPack, while
                            // the monitoring cases index MonitoringData by BmsInstance.SelectPack
                            // - 1. These two pack selections are kept separately.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Setting Analysed marks that a reply was decoded, for the TaskManager
                            // side of the polling loop.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                        }
                        break;
                    }
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the raw analog payload using the responding
                            // address and InfoLen. A null packs[0] means parsing failed, and
                            // control goes to the logging branch further down.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // The cell voltages are summed in the same raw units as
                                // PackAllVoltage so the two can be compared directly below.
                                double single=0;
                                BmsInstance.CurrentAdr = _rpack.adr;                   
                                foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                {
                                    single += item;
                                }
                                // Plausibility check: the frame is accepted only when the sum of
                                // the cells is within 20% of the reported pack total. With
                                // PackAllVoltage 52000 the accepted range is 41600 to 62400, so a
                                // sum of 51980 passes and 30000 is rejected. A rejected frame is
                                // optionally logged and counted in errIndex, MonitoringData stays
                                // unchanged and RestoreStatus is not called.
                                if(single >analog.packs[0].PackAllVoltage*1.2 || single < analog.packs[0].PackAllVoltage * 0.8)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage.ToString() +"单体电压:"+ single.ToString()+",丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                }
                                else
                                {
                                    // SelectPack is 1-based, so the pack's slot is SelectPack - 1.
                                    // Voltages are divided by 1000 and currents by 100. For
                                    // example, a raw total of 52345 is stored as 52.345 and a raw
                                    // current of -1250 as -12.5, where the sign gives the
                                    // direction that is tested later in case 0x44.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                    // SOH, SOC, cycle count and the two capacities are copied
                                    // unscaled.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                    // The independent voltage and current use the same divisors as
                                    // the pack total and pack current above.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                                    // The per-cell list and the max/min statistics are refreshed
                                    // only when the frame reports at least one cell. With zero
                                    // cells the previous list and statistics stay as they were.
                                    if (analog.packs[0].BatteryNum > 0)
                                    {
                                        // SingleBatteries is rebuilt on the UI thread because it
                                        // is an ObservableCollection bound to the view. The
                                        // rebuild is queued, so the statistics below are computed
                                        // from the analog arrays and not from the collection,
                                        // which may not have been updated yet.
                                        DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                        {
                                            // When cells already exist, their Alarm and IsBalanced
                                            // values are saved before the list is cleared. This
                                            // keeps the state last set by a 0x44 reply instead of
                                            // blanking it until the next alarm frame arrives.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> AlarmHolder = new ObservableCollection<PACKData.AlarmEnum>();
                                                ObservableCollection<bool> IsBalancedHolder = new ObservableCollection<bool>();
                                                foreach (SingleBatteryVoltage battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    AlarmHolder.Add(battery.Alarm);
                                                    IsBalancedHolder.Add(battery.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                // The saved states are reused only when the new cell
                                                // count is not larger than the saved count.
                                                // Otherwise every cell starts with alarm 0 and not
                                                // balanced. For example, 16 saved cells and 16 new
                                                // cells keep their states, while 15 saved and 16 new
                                                // reset all of them.
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)//单体数据个数
                                                {
                                                    // Cells are numbered from 1 in the order they appear
                                                    // in SingleBatteryVoltages. The last constructor
                                                    // argument is always false here.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add
                                                        (new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                        analog.packs[0].BatteryNum <= AlarmHolder.Count ? AlarmHolder[i] : 0,
                                                        analog.packs[0].BatteryNum <= IsBalancedHolder.Count ? IsBalancedHolder[i] : false, false));
                                                }
                                            }
                                            else   //清空
                                            {
                                                // No previous cells: the list is filled with
                                                // numbered cells using the constructor that takes
                                                // only a number and a voltage, so any alarm or
                                                // balance state comes from that constructor's
                                                // defaults.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)//单体数据个数
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add
                                                        (new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }
                                        });
                                        // Max and Min run over the raw cell array in its original
                                        // units.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                        // Array.IndexOf returns the first matching position, so
                                        // tied cells report the lowest index, and +1 makes it
                                        // 1-based. With voltages {3301, 3310, 3290} the max is
                                        // 3310 at cell 2, the min is 3290 at cell 3, and the
                                        // difference set below is 20.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                                    }
                                    // The temperature list is rebuilt on the UI thread in the same
                                    // way, and only when at least one sensor is reported.
                                    if (analog.packs[0].TemperatureNum > 0)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                        {
                                            // Alarm states of existing temperature rows are saved
                                            // before clearing so that the alarm bits from the last
                                            // 0x44 reply survive the rebuild.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> AlarmHolder = new ObservableCollection<PACKData.AlarmEnum>();
                                                foreach (TemperatureInfo temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                                {
                                                    AlarmHolder.Add(temp.Alarm);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)//温度数据个数  
                                                {
                                                    // Sensor layout: the last two readings are the MOS
                                                    // and environment temperatures, and all earlier
                                                    // readings are numbered cell sensors. With
                                                    // TemperatureNum 6, indexes 0 to 3 become header 1
                                                    // to 4, index 4 becomes MOS and index 5 becomes ENV.
                                                    // With only one sensor it is labelled ENV.
                                                    if (i < analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        // Celsius is (raw - 2730) × 0.1, rounded to one
                                                        // decimal; raw 2981 gives 25.1. Unlike the cells,
                                                        // each saved alarm is reused per index whenever that
                                                        // index exists in the saved list, whatever the new
                                                        // count is.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmHolder.Count() ? AlarmHolder[i] : 0));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmHolder.Count() ? AlarmHolder[i] : 0));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmHolder.Count() ? AlarmHolder[i] : 0));
                                                    }
                                                }
                                            }
                                            else   //清空
                                            {
                                                // First temperature frame for this pack: the same
                                                // labelling and conversion are used, without saved
                                                // alarms.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)//温度数据个数
                                                {
                                                    if (i < analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                }
                                            }
                                        });
                                    }
                                    // CurrentMonitoringData is pointed at the selected pack's
                                    // entry so views bound to the current pack follow it.
                                    // RestoreStatus is called only for frames that passed the
                                    // plausibility check.
                                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    RestoreStatus();
                                }

                            }
                            else
                            {
                                // Failed analog parse, where packs[0] is null: the log entry is
                                // written only when SysConfig.Log is on, but errIndex is always
                                // increased.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");//数据长度有误，或者判断Pack[0]为空
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;

                            }
                        }
                        break;
                    }
                case 0x44:
                    {
                        // Alarm and status reply. The whole decode is inside try, so any exception
                        // (for example an index past the end of an array) is logged and counted in
                        // errIndex instead of reaching the caller.
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // PACKAlarms decodes the payload with the responding address and
                                // InfoLen. The branches below read packs[0] only.
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarms != null && alarms.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                    // The two equalisation status bytes are turned by
                                    // BalancedStatus2Array into one bool array, which is read
                                    // below by cell index.
                                    bool[] Equalisations = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                    // Cell alarms and balance flags are written only when the
                                    // number of alarms equals the number of cells in the list
                                    // built by the 0x42 reply. If no analog frame has filled the
                                    // list yet, or the counts differ, the cells stay unchanged.
                                    if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Equalisations[i];
                                        }
                                    }
                                    // Temperature alarms follow the same rule: they are applied
                                    // only when the counts match exactly, so the list built by
                                    // 0x42 (including the MOS and ENV rows) must have the same
                                    // length as TemperatureAlarms.
                                    if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    // Bit 0x80 of ProtectStates2 means fully charged.
                                    // InstructionsStates carries the flags tested below: for
                                    // example, 0x86 gives charge MOS (0x02) on, discharge MOS
                                    // (0x04) on, heater (0x80) on, AC in (0x20) off and limit
                                    // (0x01) off.
                                    BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.Heater = (alarms.packs[0].InstructionsStates & 0x80) == 0x80;
                                    BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // The system lock uses bit 0x40 of ErrStates2, not of the
                                    // instruction byte.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ErrStates2 & 0x40) == 0x40);
                                    // The charging and discharging current flags come from the
                                    // sign of SelectCurrent stored by the last accepted 0x42
                                    // reply, not from this frame. A current of exactly zero clears
                                    // both.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The LED alarm and the current limit are inverted bits: a set
                                    // 0x20 or 0x10 in ControlStates means disabled. The beep alarm
                                    // bit 0x01 is read directly.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x1) == 0x1);
                                    // The fault, protection and warning texts are stored per pack
                                    // and then copied to the Current* properties that the
                                    // current-pack view is bound to.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].ProtectStates3, alarms.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // DefaultStatus works as a one-shot latch: the first accepted
                                    // alarm frame while it is set copies the inverted 0x08 control
                                    // bit into the "0x99_0809" system config and then clears the
                                    // latch, so later frames do not overwrite a value the user may
                                    // have changed.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }

                                    // A decoded alarm frame counts as a successful exchange: the
                                    // communication counter and the timeout count for the selected
                                    // connection index are reset to zero and Analysed is set.
                                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                                }
                                else
                                {
                                    // The alarm frame parsed but had no first pack. This is
                                    // handled like the analog failure: an optional log entry and
                                    // one more errIndex.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");//数据长度有误，或者判断Pack[0]为空
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                }

                            }
                            catch (Exception e)
                            {
                                // The log entry includes the exception text, and the frame is
                                // counted as an error either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }

                        }

                        break;
                    }
               
               
                // Software version reply: the first 20 payload bytes are decoded as ASCII, and all
                // NULs and spaces are removed. Payloads shorter than 20 bytes make GetString
                // throw, because this case has no length check or try block.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = str;
                        }
                        break;
                    }
                // Version reply where the last 10 bytes are the hardware version and everything
                // before them is the software version. A 30-byte payload gives software bytes 0 to
                // 19 and hardware bytes 20 to 29.
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            int softwareVersionLength = _rpack.Bytes.Length - 10;
                            string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionLength).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = softwareVersion;
                            string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionLength, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hardwareVersion;
                        }
                        break;
                    }
                // Info reply where half of InfoLen is used as the number of payload characters.
                // The first 20 characters form the BMS info and any further characters form the
                // pack info. For example, InfoLen 80 gives 40 characters: 0 to 19 for the BMS and
                // 20 to 39 for the pack.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            int infoLength = _rpack.InfoLen / 2;
                            bool hasPackInfo = false;
                            int packInfoLength = infoLength - 20;
                            // Math.Max keeps the array length from going negative when InfoLen is
                            // 40 or less, which would otherwise make the array constructor throw.
                            byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
                            String bmsInfo = string.Empty;
                            string packInfo = string.Empty;
                            for (int i = 0; i < infoLength; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each character is taken from an ASCII decoding of the whole
                                    // payload at position i, so infoLength must not exceed the
                                    // payload length or Substring throws.
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += character;
                                }
                                else
                                {
                                    hasPackInfo = true;
                                    if (i - 20 < packInfoLength)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += character;
                                    }
                                }
                            }
                            // NULs and spaces are removed from the BMS text before it is stored.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when at least one character past the first
                            // 20 was present. A short reply leaves the previous pack info in
                            // place.
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;                  
                        }
                        break;
                    }
               
                // One stored history record per reply. An empty payload marks the end of the
                // records and stops the reading by clearing IsReadBoardRecords, as does a null
                // payload or any exception while parsing.
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                byte[] Records = _rpack.Bytes;
                                //时间算出来
                                SinglePackData Record = new SinglePackData();
                                // The record is tagged with the pack that is currently selected,
                                // not with the responding address.
                                Record.PackNo = BmsInstance.SelectPack;
                                int RIndex = 0;
                                String dateRaw = String.Empty;
                                // The timestamp is text built from six bytes: year byte + 2000,
                                // then month, day, hour, minute and second, with no zero padding.
                                // So a month byte of 3 prints as "3", unlike the padded form used
                                // for the 0xB1 reply.
                                dateRaw += Records[RIndex++] + 2000;
                                dateRaw += "-";
                                dateRaw += Records[RIndex++];
                                dateRaw += "-";
                                dateRaw += Records[RIndex++];
                                dateRaw += " ";
                                dateRaw += Records[RIndex++];
                                dateRaw += ":";
                                dateRaw += Records[RIndex++];
                                dateRaw += ":";
                                dateRaw += Records[RIndex++];
                                Record.DataTime = dateRaw;
                                // Index numbers records from 1 in arrival order. It counts
                                // BoardData before this record's queued Add has run.
                                Record.Index = BmsInstance.BoardData.Count() + 1;

                                //BMS每串电池的電壓
                                int BNum = Records[RIndex++];
                                // BNum cell voltages follow, each as two bytes with the high byte
                                // first. C# evaluates operands left to right, so the first
                                // RIndex++ reads the high byte. The bytes 0x0C 0xE4 give 3300.
                                for (int i = 0; i < BNum; i++)
                                {
                                    Record.SingleBMSVoltages.Add((UInt16)((Records[RIndex++] << 8) + Records[RIndex++]));
                                }

                                //BMS傳出去的溫度，去掉偏移2730
                                int TNum = Records[RIndex++];
                                // Each temperature is a 16-bit value with an offset of 2730 in
                                // tenths of a degree; raw 2981 gives (2981 - 2730) / 10 = 25.1.
                                for (int i = 0; i < TNum; i++)
                                {
                                    double temp = ((UInt16)((Records[RIndex++] << 8) + Records[RIndex++]) - 2730) / 10.0;
                                    Record.Temperatures.Add(temp);
                                }
                                //当前电流
                                Record.Current = (Int16)((Records[RIndex++] << 8) + Records[RIndex++]) / 100.0;
                                //总电压
                                Record.TotalVoltage = (UInt16)((Records[RIndex++] << 8) + Records[RIndex++]) / 1000.0;
                                //剩余容量
                                Record.RemainingCapacity = (UInt16)((Records[RIndex++] << 8) + Records[RIndex++]) * 10;
                                //满电容量
                                Record.FullCapacity = (UInt16)((Records[RIndex++] << 8) + Records[RIndex++]) * 10;
                                // SOC is derived from remaining and full capacity as a rounded
                                // percentage and limited to the range 0 to 100.
                                var percentage = Math.Round(Record.RemainingCapacity / Record.FullCapacity * 100, 0);
                                if (percentage > 100) percentage = 100;
                                if (percentage < 0) percentage = 0;
                                Record.SOC = percentage;

                                // Five status bytes are required. The bytes after them are
                                // optional and default to 0 when the payload ends early. Each
                                // check Count() >= RIndex + 1 means "at least one byte is left".
                                byte protectStates1 = Records[RIndex++];
                                byte protectStates2 = Records[RIndex++];
                                byte errStates = Records[RIndex++];
                                byte alarmStates1 = Records[RIndex++];
                                byte alarmStates2 = Records[RIndex++];
                                byte instructionsStates = 0;
                                if (Records.Count() >= RIndex + 1)
                                {
                                    instructionsStates = Records[RIndex++];
                                }
                                // Two bytes are skipped between the instruction state and the
                                // second error byte, whether or not they are present.
                                RIndex++;
                                RIndex++;
                                byte errStates2 = 0;
                                if (Records.Count() >= RIndex + 1)
                                {
                                    errStates2 = Records[RIndex++];
                                }
                                byte protectStates3 = 0;
                                if (Records.Count() >= RIndex + 1)
                                {
                                    protectStates3 = Records[RIndex++];
                                }
                                byte statusStates1 = 0;
                                if (Records.Count() >= RIndex + 1)
                                {
                                    statusStates1 = Records[RIndex++];
                                }
                                byte statusStates2 = 0;
                                if (Records.Count() >= RIndex + 1)
                                {
                                    statusStates2 = Records[RIndex++];
                                }

                                // Cell statistics are taken from the decoded voltage list in raw
                                // units.
                                Record.SingleMaxVoltage = Record.SingleBMSVoltages.Max();
                                Record.SingleMinVoltage = Record.SingleBMSVoltages.Min();
                                Record.SingleVoltageDiff = Record.SingleMaxVoltage - Record.SingleMinVoltage;


                                // The record's messages use the same decoders as the live 0x44
                                // reply, plus GetStatusStr for the two status bytes, which give
                                // the reason the record was stored.
                                Record.ErrMsg = GetFaultStr(errStates, errStates2);
                                Record.ProtectMsg = GetProtectStr(protectStates1, protectStates2, protectStates3, instructionsStates);
                                Record.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                                Record.RecordReason = GetStatusStr(statusStates1, statusStates2);

                                // While isGenedSaveRecordsCloumn is false, each record sends a
                                // "GenBoardColumn" message with its cell and temperature counts so
                                // that the grid columns can be built to fit. The flag is not
                                // changed here.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(Record.SingleBMSVoltages.Count(), Record.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is appended on the UI thread because BoardData is
                                // bound to a grid, and "ScrollLast1" then asks the view to scroll
                                // to the new row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(Record);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });

                            }
                            catch (Exception)
                            {
                                // Any parse error, such as reading past the end of a short record,
                                // ends the record read and does not log or count an error.
                                BmsInstance.IsReadBoardRecords = false;
                            }

                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }

                // Device clock reply: six bytes turned into year + 2000 and two-digit month, day,
                // hour, minute and second, so a month byte of 3 prints as "03". A success pulse
                // follows. No length check is made.
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] Records = _rpack.Bytes;
                            String dateRaw = String.Empty;
                            dateRaw += Records[0] + 2000;
                            dateRaw += "-";
                            dateRaw += Records[1].ToString("D2");
                            dateRaw += "-";
                            dateRaw += Records[2].ToString("D2");
                            dateRaw += " ";
                            dateRaw += Records[3].ToString("D2");
                            dateRaw += ":";
                            dateRaw += Records[4].ToString("D2");
                            dateRaw += ":";
                            dateRaw += Records[5].ToString("D2");
                            BmsInstance.BMSTime = dateRaw;
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    }
               
                // Parameter writes and reads form numbered steps: D0/D1 1, D2/D3 2, D6/D7 3, D4/D5
                // 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12,
                // A8/A0 13, E0/E1 14, and E6/E7 end with an empty label. This write
                // acknowledgement only advances the progress text.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            // A nonzero result stops the executing indicator and shows the error
                            // for two seconds. The progress label below still advances, so the
                            // step sequence continues after a failed step.
                            if(_rpack.num !=0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The inner break and the outer break lead to the same place; the
                            // outer one handles a null payload.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for the first cell-voltage threshold group. The layout is: enable
                // byte, then warning, protection and recovery as 16-bit thousandths, then a delay
                // byte multiplied by 100. These fields are decoded even when num reports an error.
                case 0xD1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;

                            // Any nonzero enable byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = buffer[dex++] == 0 ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            // The bytes 0x0E 0x10 give 3600, stored as "3.600". The next two
                            // values decode the same way, for example 0x0E74 gives "3.700" and
                            // 0x0DAC gives "3.500".
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            byte ByteValue = buffer[dex++];
                            // The delay byte is scaled by 100 and stored as text; a byte of 10
                            // gives "1000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((ByteValue * 100).ToString());
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 2.
                case 0xD2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 2, with the same layout and scaling as 0xD1 but filling
                // FormCfg1[1].
                case 0xD3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg1[1].IsEnable = (buffer[dex++]) == 0 ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            byte ByteValue = buffer[dex++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((ByteValue * 100).ToString());
                            break;
                        }
                        break;
                    }

                // Write acknowledgement for step 4; the step numbers do not follow the order of
                // the command codes.
                case 0xD4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 4, with the same layout as 0xD1, filling FormCfg1[2].
                case 0xD5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg1[2].IsEnable = (buffer[dex++]) == 0 ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            byte ByteValue = buffer[dex++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((ByteValue * 100).ToString());
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 5.
                case 0xD8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 5: an enable byte, then two unsigned 16-bit values passed to
                // BmsCfgs[0] without scaling, then a delay byte multiplied by 100.
                case 0xD9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = (buffer[dex++]) == 0 ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(Value);
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(Value);
                            byte ByteValue = buffer[dex++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(ByteValue * 100);
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 6.
                case 0xDA:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 6. Both 16-bit values are read as signed and stored as their
                // magnitude, so 0xFF 0x38 (-200) is stored as 200. The value 0x80 0x00 (-32768)
                // has no positive short, and Math.Abs throws OverflowException for it, which is
                // not caught here.
                case 0xDB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = (buffer[dex++]) == 0 ? false : true;
                            short Value = (Int16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Value));
                            Value = (Int16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Value));
                            byte ByteValue = buffer[dex++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(ByteValue * 100);
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 9.
                case 0xDC:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 9, which fills two temperature threshold groups from one
                // payload. Each value is in tenths of a kelvin-like scale: divided by 10 and then
                // reduced by 273, so 0x0C 0x1C (3100) becomes "37.00".
                case 0xDD:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg2[0].IsEnable = (buffer[dex++]) == 0 ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));

                            // The second group has no enable byte of its own and takes the first
                            // group's enable state. Its three thresholds follow directly after the
                            // first three.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 10.
                case 0xDE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 10, with the same two-group layout as 0xDD, filling
                // FormCfg2[1] and then FormCfg2[3], which shares the enable byte.
                case 0xDF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg2[1].IsEnable = (buffer[dex++] == 0) ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 7.
                case 0xE2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 7, which has no enable byte: a signed 16-bit value stored as
                // its magnitude, then a byte multiplied by 25, so 10 becomes 250.
                case 0xE3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            short Value = (Int16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Value));
                            byte ByteValue = buffer[dex++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(ByteValue * 25);
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 11.
                case 0xE4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 11: only the first byte is used, multiplied by 25. The index
                // is not advanced because nothing follows it.
                case 0xE5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            byte byteValue = buffer[dex];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(byteValue * 25);
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 12.
                case 0xB5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 12: the first 16-bit value is stored in thousandths (4200
                // becomes 4.2), and the second is stored raw.
                case 0xB6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(Value / 1000.0);
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(Value);

                            break;
                        }
                        break;
                    }

                // Write acknowledgement for step 8.
                case 0xAE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 8: a 16-bit value in thousandths, a raw 16-bit value and a
                // raw byte, filling BmsCfgs[1] in order.
                case 0xAF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(Value / 1000.0);
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(Value);
                            byte Value2 = (Byte)((buffer[dex++]));
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(Value2);
                            break;
                        }
                        break;
                    }
                // System configuration reply, outside the numbered steps: three unsigned 16-bit
                // values, each multiplied by 10 (0x01 0xF4 = 500 becomes 5000). They are assigned
                // to the SetValue property, not called as a method. A success pulse is shown
                // without checking num.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            UInt16 Value;
                            int HeadIndex = 0;
                            Value = (UInt16)((buffer[HeadIndex++] << 8) + buffer[HeadIndex++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = Value * 10;
                            Value = (UInt16)((buffer[HeadIndex++] << 8) + buffer[HeadIndex++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = Value * 10;
                            Value = (UInt16)((buffer[HeadIndex++] << 8) + buffer[HeadIndex++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = Value * 10;
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            break;
                        }
                        break;
                    }
                // Single-value system configuration reply: one raw 16-bit value, followed by a
                // success pulse without checking num.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            UInt16 Value;
                            int HeadIndex = 0;
                            Value = (UInt16)((buffer[HeadIndex++] << 8) + buffer[HeadIndex++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = Value;
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 14.
                case 0xE0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 14: one enable byte and three temperature thresholds
                // converted as in 0xDD, filling FormCfg2[4].
                case 0xE1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg2[4].IsEnable = (buffer[dex++] == 0) ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            break;
                        }
                        break;
                    }
                // Last write acknowledgement. It clears ShowExecuting at once and empties the
                // progress label, which ends the write sequence whatever the result. A nonzero num
                // still shows the error flag.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            break;
                        }
                        break;
                    }
                // Last read reply. It ends the read sequence in the same way, then fills
                // FormCfg2[6] and FormCfg2[5], with the second group sharing the first group's
                // enable byte, as in 0xDD.
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg2[6].IsEnable = (buffer[dex++] == 0) ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round((Value / 10.0), 2)) - 273.0).ToString("F2"));
                            break;
                        }
                        break;
                    }

                // Write acknowledgement for step 13.
                case 0xA8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 13: a value in thousandths and a raw value, filling
                // Configs[2] and Configs[3] of the same BmsCfgs[3] group that 0xB6 starts.
                case 0xA0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(Value / 1000.0);
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(Value);
                            break;
                        }
                        break;
                    }
                // Write acknowledgement for step 3.
                case 0xD6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                            break;
                        }
                        break;
                    }
                // Read reply for step 3, with the same layout and scaling as 0xD1, filling
                // FormCfg1[3].
                case 0xD7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            BmsInstance.FormCfg1[3].IsEnable = (buffer[dex++] == 0) ? false : true;
                            UInt16 Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            Value = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((Value / 1000.0), 3)).ToString("F3"));
                            byte ByteValue = buffer[dex++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((ByteValue * 100).ToString());
                            break;
                        }
                        break;
                    }
                // Active protocol reply: a payload of exactly three bytes gives the CAN protocol,
                // the RS485 protocol and the mode. Any other length sets all three to -1, so bound
                // views can show an unknown state.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            if (buffer.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = buffer[dex++];
                                BmsInstance.ProtocolSetting.RS485Protocol = buffer[dex++];
                                BmsInstance.ProtocolSetting.Mode = buffer[dex++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                            break;
                        }
                        break;
                    }
                // Supported protocol list: a count byte followed by that many CAN serial bytes,
                // then a count byte followed by RS485 serials. The payload 02 05 07 01 03 gives
                // CAN serials 5 and 7 and RS485 serial 3. Items are appended; the lists are not
                // cleared here.
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            byte protocolsNum = buffer[dex++];                           //CAN协议个数
                            BmsInstance.CANProtocolNumber = protocolsNum;
                            for (int i = 0; i < protocolsNum; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(buffer[dex++]));
                            }

                            protocolsNum = buffer[dex++];                           //485协议个数
                            BmsInstance.RS485ProtocolNumber = protocolsNum;
                            for (int i = 0; i < protocolsNum; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(buffer[dex++]));
                            }

                            break;
                        }
                        break;
                    }
                // Protocol names reply. The request's PACKCOMMAND bytes give its meaning: byte 0
                // equal to 0 selects the single-byte text path, byte 1 equal to 1 selects the
                // RS485 list (anything else the CAN list), and byte 2 is the expected count. The
                // reply is ignored unless its first byte equals byte 2.
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            byte protocolNum = buffer[dex++];
                            bool isGB = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                            if (protocolNum == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> protocolItemList = (_rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
                                for (int i = 0; i < protocolNum; i++)
                                {
                                    // Each entry is a serial byte followed by a name that ends at
                                    // a zero byte or at the end of the payload.
                                    byte protocolNumber = buffer[dex++];
                                    string str = "";
                                    if (isGB)
                                    {
                                        // Single-byte path: the name is built one ASCII character
                                        // at a time until a NUL byte is read. The NUL is consumed
                                        // but not added.
                                        while (dex < buffer.Length)//GB2312
                                        {
                                            string com = Encoding.ASCII.GetString(buffer, dex++, 1);
                                            if (com == "\0")
                                                break;
                                            str += com;
                                        }
                                    }
                                    else
                                    {
                                        // Multi-byte path: the raw bytes up to the terminator are
                                        // collected and then decoded as a whole.
                                        List<byte> bytelist = new List<byte>();
                                        while (dex < buffer.Length)//GBK
                                        {
                                            byte b = buffer[dex++];
                                            if (b == 0x00)
                                                break;
                                            bytelist.Add(b);
                                        }
                                        // The hex text of the bytes begins with "E" only when the
                                        // first byte's high nibble is 0xE. Such names are decoded
                                        // as UTF-8; for example, a first byte of 0xE5 chooses
                                        // UTF-8 and 0xC4 chooses GB2312.
                                        if (BitConverter.ToString(bytelist.ToArray()).Replace("-", "").StartsWith("E"))//utf-8
                                            str = Encoding.UTF8.GetString(bytelist.ToArray());
                                        else  //gb2312
                                            str = Encoding.GetEncoding("GB2312").GetString(bytelist.ToArray());
                                    }
                                    // Names are matched to existing items by serial number, so the
                                    // 0x60 list must be loaded first. Entries with unknown serials
                                    // are skipped, but their bytes have already been consumed, so
                                    // the parsing stays aligned.
                                    ProtocolItem protocolItemtemp = protocolItemList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (protocolItemtemp != default(ProtocolItem))
                                    {
                                        protocolItemtemp.ProtocolName = str;
                                    }
                                }
                            }
                            break;
                        }
                        break;
                    }
                // Current protocol selection given as serial numbers: a two-byte payload is mapped
                // to list positions. With CAN serials [5, 7], a byte of 7 sets CanProtocol to 1.
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            if (buffer.Length == 2)
                            {
                                byte hashKey0 = buffer[dex++];
                                // If no item has the serial, CanProtocol keeps its previous value.
                                // The RS485 search below works the same way.
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == hashKey0)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }

                                byte hashKey1 = buffer[dex++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == hashKey1)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 on both branches, which sets this reply apart
                                // from the 0xEB form, where a wrong length uses -1.
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            break;
                        }
                        break;
                    }
                // System summary reply, read as a fixed sequence of big-endian fields with no
                // length check. It starts with the module count, which resizes the pack selection
                // when packs have not been initialised yet or the count has changed.
                case 0x43:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            int dex = 0;
                            byte value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.ModuleNum = value;
                            if (BootStrapper.Resolve<TaskManager>().IsInitPack == false || BmsInstance.PACKNum != value)
                            {
                                BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                                BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(value);
                            }
                            UInt16 uintValue;
                            // System voltage is stored as a raw 16-bit value.
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.SystemVoltage = uintValue;
                            // Four bytes form a signed 32-bit value; the top shift wraps into the
                            // sign bit. The bytes FF FF FB 1E give -1250, stored as -12.5.
                            int intValue = (buffer[dex++] << 24) + (buffer[dex++] << 16) + (buffer[dex++] << 8) + buffer[dex++];
                            BmsInstance.SummaryData.SystemCurrent = ((double)intValue / 100.0);
                            // Remaining, full and design capacities are 32-bit values multiplied
                            // by 10; the last two pass through double before being cast back to
                            // int.
                            int carpp = (buffer[dex++] << 24) + (buffer[dex++] << 16) + (buffer[dex++] << 8) + buffer[dex++];
                            BmsInstance.SummaryData.SystemRemainCapacity = carpp * 10;
                            int carpp2 = (buffer[dex++] << 24) + (buffer[dex++] << 16) + (buffer[dex++] << 8) + buffer[dex++];
                            BmsInstance.SummaryData.SystemFullyCapacity = (int)((double)carpp2 * 10.0);
                            int intValue2 = (buffer[dex++] << 24) + (buffer[dex++] << 16) + (buffer[dex++] << 8) + buffer[dex++];
                            BmsInstance.SummaryData.SystemDesignCapacity = (int)((double)intValue2 * 10.0);
                            short shotValue;
                            // The requested charge current is a signed 16-bit value in tenths, so
                            // 0x00 0x64 becomes 10.0. The requested voltage that follows is
                            // multiplied by 100 and stored as an int.
                            shotValue = (short)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.RequestCHGCurrent = (((double)shotValue) / 10.0);

                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.RequestCHGVoltage = (int)((double)uintValue * 100.0);

                            shotValue = (short)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.RequestDSGCurrent = (((double)shotValue) / 10.0);
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.RequestDSGVoltage = (int)((double)uintValue * 100.0);

                            // Argument evaluation goes left to right, so GetChargeCMDStr receives
                            // the two instruction bytes in payload order.
                            BmsInstance.SummaryData.InscByte = GetChargeCMDStr(buffer[dex++], buffer[dex++]);
                            // Extremes of SOC and SOH follow as value byte and address byte pairs:
                            // max SOC, min SOC, max SOH, min SOH.
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXSOC = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXSOCAdr = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINSOC = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINSOCAdr = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXSOH = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXSOHAdr = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINSOH = value;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINSOHAdr = value;
                            // Cycle extremes are 16-bit counts, each followed by a one-byte
                            // address.
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXCycles = uintValue;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXCyclesAdr = value;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINCycles = uintValue;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINCyclesAdr = value;
                            // MOS and environment temperature extremes are divided by 10, rounded
                            // to one decimal and reduced by 273, so raw 2981 becomes 25.1. Each is
                            // followed by a one-byte address.
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXMOSTemp = (Math.Round(uintValue / 10.0, 1)) - 273.0;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXMOSTempAdr = value;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINMOSTemp = (Math.Round(uintValue / 10.0, 1)) - 273.0;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINMOSTempAdr = value;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXENVTemp = ((Math.Round(uintValue / 10.0, 1)) - 273.0);
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MAXENVTempAdr = value;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINENVTemp = (Math.Round(uintValue / 10.0, 1)) - 273.0;
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.MINENVTempAdr = value;
                            // Cell voltage and cell temperature extremes use 16-bit address
                            // fields, unlike the one-byte addresses above. The two field sizes
                            // must be kept as they are for the parsing to stay aligned.
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXVoltage = uintValue;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXVoltageAdr = uintValue;

                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINVoltage = uintValue;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINVoltageAdr = uintValue;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXCellTemp = (Math.Round(uintValue / 10.0, 1)) - 273.0;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MAXCellTempAdr = uintValue;

                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINCellTemp = (Math.Round(uintValue / 10.0, 1)) - 273.0;
                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.MINCellTempAdr = uintValue;

                            // The average SOC and SOH are single raw bytes; the average cell
                            // temperature uses the same conversion as the temperature extremes.
                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.AverageSOC = value;

                            value = (Byte)buffer[dex++];
                            BmsInstance.SummaryData.AverageSOH = value;

                            uintValue = (UInt16)((buffer[dex++] << 8) + buffer[dex++]);
                            BmsInstance.SummaryData.AverageCellTemp = (Math.Round(uintValue / 10.0, 1)) - 273.0;
                            // The last four bytes are two protection and two warning bitmaps, each
                            // turned into text by its own decoder.
                            BmsInstance.SummaryData.Protect1 = GetProtect1Str(buffer[dex++]);
                            BmsInstance.SummaryData.Protect2 = GetProtect2Str(buffer[dex++]);
                            BmsInstance.SummaryData.Warning1 = GetWarning1Str(buffer[dex++]);
                            BmsInstance.SummaryData.Warning2 = GetWarning2Str(buffer[dex++]);
                            break;
                        }
                        break;
                    }
                // Reply to a raw register command. A result is shown only when num is zero and the
                // payload is longer than 25 bytes with 0xE5 as its first byte. Otherwise only
                // RestoreStatus runs.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] buffer = _rpack.Bytes;
                                if (buffer.Length > 25 && buffer[0] == 0xE5)
                                {
                                    byte[] flag = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // The first 25 bytes are compared with the fixed flag
                                    // sequence. A match pulses success for one second; any
                                    // difference shows the error for two seconds.
                                    if (buffer.Take(25).SequenceEqual(flag))
                                    {
                                        Task.Factory.StartNew(delegate
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(delegate
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                }
                            }
                        }
                        break;
                    }
                // Every command not listed above is treated as a plain acknowledgement: nonzero
                // num shows the error flag for two seconds and zero shows success for one second.
                // A null payload shows nothing and skips RestoreStatus.
                default://一些转发的命令回复，需要判断一下结果提示
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0)
                            {
                                RestoreStatus();
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                RestoreStatus();
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowSuccess = true;                               
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                        break;
                    }
            }
        }
    }
}
