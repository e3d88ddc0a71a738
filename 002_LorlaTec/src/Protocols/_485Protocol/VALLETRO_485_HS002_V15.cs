/*
 * Turns each reply frame received over the RS485 link into state on the shared BmsInstance,
 * picking the decoding by the frame's command byte in one long else-if chain inside AnalyseData.
 * Payloads are read as big-endian fields with a running offset. They are scaled into live pack
 * readings, alarm and status flags, configuration pages, version strings, stored board records and
 * system summaries. Collections bound to the UI are changed through DispatcherHelper, while
 * short-lived ShowSuccess and ShowErr flags are raised and dropped on pool threads. Most branches
 * call GlobalMaster.RestoreStatus, and the 0x90, 0x42 and 0x44 branches also update TaskManager
 * counters for the pack selected in SerialConnectViewModel.
 */
using GalaSoft.MvvmLight;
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
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// VALLETRO_485_HS002_V15协议
    /// </summary>
    public partial class VALLETRO_485_HS002_V15 : RS485Protocal
    {
        /// <summary>
        /// 解析接收到的数据包
        /// </summary>
        /// <param name="_rpack">数据包</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // No payload field is read for command 0x63; only num decides the outcome.
            // RestoreStatus runs in both arms before anything is shown, so the status is restored
            // whether the reply reports failure or success.
            if (_rpack.cmd == 0x63)
            {
                // A num of exactly 9 is the only value treated as failure here; every other value,
                // including nonzero ones, falls into the success arm.
                if (_rpack.num == 9)
                {
                    GlobalMaster.RestoreStatus();
                    // The notice is a UI element, so it is posted through CheckBeginInvokeOnUI,
                    // which lets AnalyseData be called from the thread that receives frames. The
                    // message text is looked up with the two keys "Toggle" and "Fault", and the
                    // caption with "SoftwareSetting".
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    // The success flag is held for one second inside a pool task, so the
                    // one-second sleep never blocks the caller that delivers frames. The same set,
                    // sleep, clear pattern recurs in many branches below, with two seconds for the
                    // error flag.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0x00)
            {
                // A 0x00 reply is accepted only when it has a payload of at least 20 bytes.
                // Shorter or missing payloads are ignored entirely, without calling RestoreStatus
                // and without touching OldProtocol.
                if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                {
                    GlobalMaster.RestoreStatus();
                    // The whole payload is decoded as ASCII, then every NUL and every space is
                    // removed wherever it appears. For example the bytes of "AB 12" followed by
                    // two NULs become "AB12".
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                }
            }
            else if (_rpack.cmd == 0x90)
            {
                // A 0x90 reply needs a payload. Unlike most branches it does not call
                // RestoreStatus; it reports progress to TaskManager instead.
                if (_rpack.Bytes != null)
                {
                    // Only the first payload byte is read, and it is handed to InitPACKS; any
                    // further bytes are ignored.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // The communication counter for the pack currently selected in
                    // SerialConnectViewModel is reset to 0 and Analysed is set. The 0x44 branch
                    // does the same, so both replies mark the current request as answered.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                }
            }
            else if (_rpack.cmd == 0x42)
            {
                // A 0x42 reply carries the live analog readings of one pack. Nothing is done when
                // the payload is null, and no error is counted in that case.
                if (_rpack.Bytes != null)
                {
                    // PACKAnalog is built from the raw payload, the frame address and InfoLen.
                    // Only packs[0] is read below, so each frame is treated as describing a single
                    // pack.
                    PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    if (analog != null && analog.packs[0] != null)
                    {
                        double cellVoltageSum = 0;
                        // CurrentAdr is set before the plausibility check below, so a frame that
                        // is later rejected still changes CurrentAdr while leaving every
                        // monitoring value as it was.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        // The cell voltages are summed in their raw units so the sum can be
                        // compared directly with the raw pack total.
                        foreach (var voltage in analog.packs[0].SingleBatteryVoltages)
                        {
                            cellVoltageSum += voltage;
                        }
                        // The frame is discarded when the cell sum is outside 80 to 120 percent of
                        // the reported pack total. For example, with a pack total of 51200 the
                        // accepted range is 40960 to 61440, so a sum of 51150 passes and a sum of
                        // 30000 is rejected.
                        if (cellVoltageSum < analog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > analog.packs[0].PackAllVoltage * 1.2)
                        {
                            // The rejection is written to the log only when logging is switched on
                            // in SysConfig; the error counter below is raised either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage + "单体电压:" + cellVoltageSum + ",丢弃");
                            };
                            // errIndex counts discarded frames. Returning here skips every
                            // assignment below, including RestoreStatus, so the screen keeps the
                            // values of the last accepted frame.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                        // All readings go into the MonitoringData entry at SelectPack - 1, so
                        // SelectPack is 1-based and the frame's own address does not choose the
                        // entry. The total voltage is divided by 1000, for example raw 53120
                        // becomes 53.12.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;

                        // Current is divided by 100 and keeps its sign, for example raw 1550 gives
                        // 15.5 and raw -1550 gives -15.5. The 0x44 branch later reads this value
                        // to set the charge and discharge flags.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;

                        // Dividing by 1 leaves SOC unchanged. SOH, cycles and the two capacities
                        // below are also copied without any scaling.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC / 1;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                        // The independent voltage and current use the same scales as the pack
                        // values: divided by 1000 and by 100.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100d;

                        // The cell list and the derived extremes are refreshed only when the frame
                        // reports at least one cell. With a count of 0, the previous cells and
                        // their extremes stay on screen.
                        if (analog.packs[0].BatteryNum > 0)
                        {
                            // SingleBatteries is an ObservableCollection shown by the UI, so it is
                            // rebuilt through CheckBeginInvokeOnUI. The lambda captures analog,
                            // and the maximum and minimum assignments after it can run before the
                            // rebuild takes place.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When cells already exist, their alarm and balance flags are
                                // kept. Clearing and re-adding the list would otherwise lose
                                // values that only the 0x44 reply supplies.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    // Alarms and balance flags are copied in cell order, so
                                    // position i in these lists matches cell i + 1 in the old
                                    // collection.
                                    ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                    foreach (var cell in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        oldAlarms.Add(cell.Alarm);
                                        oldBalanced.Add(cell.IsBalanced);
                                    }
                                    // The list is cleared and rebuilt with numbers 1 to
                                    // BatteryNum, so its count afterwards equals the reported cell
                                    // count. The 0x44 branch relies on that count.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        // Old flags are carried over only when the new cell count
                                        // is no larger than the old one. Otherwise every cell
                                        // starts at AlarmEnum.无 and not balanced. For example, 16
                                        // old and 16 new cells keep their flags, while 16 old and
                                        // 20 new cells all start cleared.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : PACKData.AlarmEnum.无, analog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false));
                                    }
                                }
                                else
                                {
                                    // First fill, with no earlier cells: the two-argument
                                    // constructor is used, so each new cell starts with whatever
                                    // default that constructor sets.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                };

                            });
                            // The extremes come straight from the raw voltage array on the calling
                            // thread, not from the rebuilt collection, so they do not wait for the
                            // UI update.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                            // Array.IndexOf returns the first match, and adding 1 makes the index
                            // 1-based; ties go to the lowest cell. For voltages 3300, 3310, 3290,
                            // MaxSingleIndex is 2 and MinSingleIndex is 3.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                            // The spread is the maximum minus the minimum in raw units, so the
                            // example above gives 3310 - 3290 = 20.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        // The temperature list is rebuilt on the UI thread in the same way as the
                        // cell list, only when at least one sensor is reported.
                        if (analog.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Old temperature alarms are kept by position. Unlike the cell
                                // rule, each index i keeps its old alarm whenever i is below the
                                // old count, even if the new list is longer. Extra sensors start
                                // at AlarmEnum.无.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var sensor in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        oldAlarms.Add(sensor.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        // The last two sensors get fixed headers and the rest are
                                        // numbered. With TemperatureNum 6, indices 0 to 3 become
                                        // the numbered header 1 to 4, index 4 takes the MOS header
                                        // and index 5 the ENV header. With 1 sensor, only the ENV
                                        // entry is made.
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            // Raw readings are tenths offset by 2730, rounded to
                                            // one decimal. For example raw 2981 gives (2981 -
                                            // 2730) * 0.1 = 25.1, and raw 2700 gives -3.0.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : PACKData.AlarmEnum.无));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : PACKData.AlarmEnum.无));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : PACKData.AlarmEnum.无));
                                        }
                                    }
                                }
                                else
                                {
                                    // First fill, with no earlier sensors: the same naming and
                                    // conversion are used, without alarm arguments.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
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

                        // CurrentMonitoringData is pointed at the same entry that was just
                        // updated, so views bound to it follow the selected pack.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        // RestoreStatus is reached only on the accepted path; both rejection paths
                        // leave the status as it was.
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        // This path is taken when PACKAnalog yields no first pack. It is logged
                        // under the same switch as the voltage check and counted in errIndex, and
                        // RestoreStatus is not called.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        };
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
            }
            else if (_rpack.cmd == 0x44)
            {
                // A 0x44 reply carries alarm, protection and switch states. The whole decode runs
                // inside try, so any exception during it is logged and counted instead of leaving
                // AnalyseData.
                if (_rpack.Bytes != null)
                {
                    try
                    {
                        // Only packs[0] is used, matching the single-pack reading of the 0x42
                        // branch.
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (alarms != null && alarms.packs[0] != null)
                        {
                            // VAlarm takes the pack-voltage alarm exactly as PACKAlarms reports
                            // it, without conversion.
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into per-cell balance flags
                            // by BalancedStatus2Array, and balanced[i] is then applied to cell i.
                            var balanced = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms are applied only when their count equals the cell
                            // list that an earlier 0x42 reply built. Until such a list exists, or
                            // when the counts differ, cell alarms and balance flags are left
                            // unchanged. Because that list is filled through the dispatcher, its
                            // count changes only after the UI update runs.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they are written only when
                            // their count matches the Temperatures list built from the 0x42 reply.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // FullyCharge is bit 7 of ProtectStates2. Each test masks one bit and
                            // compares it with the mask, so the flag is true exactly when that bit
                            // is set.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & (1 << 7)) == (1 << 7);
                            // From InstructionsStates: bit 1 drives the charge MOS state, bit 2
                            // the discharge MOS state, bit 7 Heater, bit 5 ACin and bit 0 Limit.
                            // For example 0x86 (bits 7, 2 and 1) turns on both MOS states and
                            // Heater, and turns off ACin and Limit.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & (1 << 1)) == (1 << 1));
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & (1 << 2)) == (1 << 2));
                            BmsInstance.PackStates.Heater = (alarms.packs[0].InstructionsStates & (1 << 7)) == (1 << 7);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & (1 << 5)) == (1 << 5);
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & (1 << 0)) == (1 << 0);
                            // The system-lock enable follows bit 6 of ErrStates2, the second error
                            // byte, not the first.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ErrStates2 & (1 << 6)) == (1 << 6));
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42 reply, not from this frame. A current of
                            // exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm and limit enables are inverted: they are on when bits
                            // 5 and 4 of ControlStates are clear. The beep alarm is on when bit 0
                            // is set. For ControlStates 0x21, the LED alarm is off, the limit is
                            // on and the beep is on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & (1 << 5)) != (1 << 5));
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & (1 << 4)) != (1 << 4));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & (1 << 0)) == (1 << 0));
                            // Fault, protection and warning texts are stored per pack at
                            // SelectPack - 1, and then copied into the Current properties so the
                            // views show the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].ProtectStates3, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus makes this a one-shot step. The first successful 0x44
                            // reply sets config "0x99_0809" to the inverse of ControlStates bit 3
                            // and then clears the flag, so later replies leave that config as it
                            // is.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                DefaultStatus = false;
                            }
                            // The communication counter, Analysed and the timeout counter of the
                            // selected pack are reset only after a successful decode. A rejected
                            // or failing frame leaves them for TaskManager to act on.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // This path is taken when PACKAlarms yields no first pack: the frame
                            // is discarded, logged when logging is enabled, and counted in
                            // errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            };
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while decoding, such as an index out of range, ends up
                        // here. Assignments made before the throw stay in place. The exception
                        // text is appended to the log message, and the frame is counted as
                        // discarded.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
#pragma warning disable CS8630 // 在已将“可为 null”特性应用于目标类型变量的可空性的情况下，可能为 null 引用参数。
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
#pragma warning restore CS8630 // 在已将“可为 null”特性应用于目标类型变量的可空性的情况下，可能为 null 引用参数。
                        };
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
            }
            else if (_rpack.cmd == 0xC1)
            {
                // A 0xC1 reply holds the software version as text.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Exactly the first 20 payload bytes are decoded as ASCII, so the payload must
                    // have at least 20 bytes. NULs and spaces are then stripped.
                    string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = softwareVersion;
                }
            }
            else if (_rpack.cmd == 0xC6)
            {
                // A 0xC6 reply holds two version strings back to back, with a fixed 10-byte
                // hardware field at the end.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Everything except the last 10 bytes is the software version. For a 30-byte
                    // payload, bytes 0 to 19 give PACESoftWareVersion and bytes 20 to 29 give
                    // HardwareVersion, each with NULs and spaces removed.
                    int len = _rpack.Bytes.Length - 10;
                    string paceSoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = paceSoftwareVersion;
                    string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = hardwareVersion;
                }
            }
            else if (_rpack.cmd == 0xC2)
            {
                // A 0xC2 reply holds a 20-character info field, optionally followed by a second
                // info field.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Half of InfoLen is used as the number of characters. For example InfoLen 80
                    // gives 40 characters: indices 0 to 19 go to BMSInfo and 20 to 39 to PACKInfo.
                    var infoLength = _rpack.InfoLen / 2;
                    bool hasPackInfo = false;
                    var packInfoLength = infoLength - 20;
                    string bmsInfo = string.Empty;
                    string packInfo = string.Empty;
                    for (int i = 0; i < infoLength; i++)
                    {
                        // Characters are taken one at a time from an ASCII decoding of the whole
                        // payload, so the payload must contain at least infoLength bytes.
                        if (i <= 19)
                        {
                            string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            bmsInfo += character;
                        }
                        else
                        {
                            // hasPackInfo becomes true as soon as any character past index 19
                            // exists. With InfoLen 40 or less, PACKInfo keeps its previous value
                            // and only BMSInfo is replaced.
                            hasPackInfo = true;
                            if ((i - 20) < packInfoLength)
                            {
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packInfo += character;
                            }
                        }
                    }
                    // NULs and spaces are stripped from both fields after collection, so padding
                    // anywhere in them disappears.
                    bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                    if (hasPackInfo)
                    {
                        packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = packInfo;
                    }
                    BmsInstance.BMSInfo = bmsInfo;
                }
            }
            else if (_rpack.cmd == 0xA1)
            {
                // A 0xA1 reply delivers one stored board record per frame. A null payload ends the
                // read loop in the else branch below.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // An empty payload is the end marker: IsReadBoardRecords is cleared and no
                    // record is added.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    else
                    {
                        try
                        {
                            // The record is stamped with the currently selected pack number, not
                            // with an address taken from the frame.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            var offset = 0;
                            string dataTime = string.Empty;
                            // Six bytes give year, month, day, hour, minute and second. The first
                            // byte has 2000 added, and the rest are written without zero padding,
                            // unlike the 0xB1 time below.
                            dataTime += (_rpack.Bytes[offset++] + 2000).ToString();
                            dataTime += "-";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += "-";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += " ";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += ":";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += ":";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            data.DataTime = dataTime;
                            // Index is one more than the number of records already in BoardData,
                            // so records are numbered from 1 in arrival order.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte is followed by that many 2-byte big-endian cell
                            // voltages, kept in raw units. For example, with 16 cells the count
                            // sits at offset 6 and the voltages fill offsets 7 to 38.
                            var voltageNum = _rpack.Bytes[offset++];
                            for (int i = 0; i < voltageNum; i++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 1);
                            }
                            // A second count byte is followed by 2-byte temperatures, each
                            // converted as (raw - 2730) / 10. For example raw 3000 gives 27.0.
                            // With 16 cells and 4 sensors, this block spans offsets 39 to 47.
                            var temperatureNum = _rpack.Bytes[offset++];
                            for (int i = 0; i < temperatureNum; i++)
                            {
                                var temperature = ((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / 10d;
                                data.Temperatures.Add(temperature);
                            }
                            // Current is a signed 16-bit value divided by 100, so bytes 0xFC 0x18
                            // give -1000 and then -10.0. The total voltage that follows is
                            // unsigned and divided by 1000.
                            data.Current = ((short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 1) / 100d;
                            data.TotalVoltage = ((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 1) / 1000d;
                            // Both capacities are multiplied by 10 after being read as unsigned
                            // 16-bit values, for example raw 1000 becomes 10000.
                            data.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            data.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            // SOC is derived from the two capacities as a percentage rounded to a
                            // whole number, then clamped to the range 0 to 100; for example a
                            // computed 104 is stored as 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five fixed status bytes follow in this order: protect1, protect2,
                            // err1, alarm1, alarm2. In the 16-cell, 4-sensor example they occupy
                            // offsets 56 to 60.
                            var protect1 = _rpack.Bytes[offset++];

                            var protect2 = _rpack.Bytes[offset++];

                            var err1 = _rpack.Bytes[offset++];

                            var alarm1 = _rpack.Bytes[offset++];

                            var alarm2 = _rpack.Bytes[offset++];
                            // The bytes from here on may be missing in shorter records. Each one
                            // is read only when the payload reaches that offset, and otherwise it
                            // stays 0.
                            byte instructions = 0;
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {

                                instructions = _rpack.Bytes[offset++];
                            }
                            // Two bytes after the instructions byte are skipped without being
                            // read. The offset advances past them even when the instructions byte
                            // was absent.
                            offset++;
                            offset++;
                            // err2, protect3, status1 and status2 follow in that order. In the
                            // 16-cell, 4-sensor example they sit at offsets 64 to 67.
                            byte err2 = 0;
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                err2 = _rpack.Bytes[offset++];
                            }
                            byte protect3 = 0;
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                protect3 = _rpack.Bytes[offset++];
                            }
                            byte status1 = 0;
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                status1 = _rpack.Bytes[offset++];
                            }
                            byte status2 = 0;
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                status2 = _rpack.Bytes[offset++];
                            }
                            // The extremes and their spread are computed from this record's own
                            // voltages. A record with a voltage count of 0 makes Max throw, which
                            // the catch below turns into the end of reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The decoded bytes are turned into display texts with the same
                            // helpers the 0x44 branch uses, and the two status bytes give
                            // RecordReason.
                            data.ErrMsg = GetFaultStr(err1, err2);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, protect3, instructions);
                            data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            data.RecordReason = GetStatusStr(status1, status2);
                            // While isGenedSaveRecordsCloumn is false, a "GenBoardColumn" message
                            // is sent with this record's cell and temperature counts. This branch
                            // never sets that flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread and then "ScrollLast1" is sent,
                            // so the scroll request follows the add in the same dispatched call.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding exception, for example a payload shorter than its
                            // counts require, drops the record and stops the read by clearing
                            // IsReadBoardRecords.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                }
                else
                {
                    // A null payload also stops the read, and in this case RestoreStatus is not
                    // called.
                    BmsInstance.IsReadBoardRecords = false;
                }
            }
            else if (_rpack.cmd == 0xB1)
            {
                // A 0xB1 reply carries the device clock as six bytes.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bmsTime = string.Empty;
                    // The first byte has 2000 added to form the year. Each later field is padded
                    // to two digits with "D2", so 7 becomes "07".
                    bmsTime += (_rpack.Bytes[0] + 2000).ToString();
                    bmsTime += "-";
                    bmsTime += _rpack.Bytes[1].ToString("D2");
                    bmsTime += "-";
                    bmsTime += _rpack.Bytes[2].ToString("D2");
                    bmsTime += " ";
                    bmsTime += _rpack.Bytes[3].ToString("D2");
                    bmsTime += ":";
                    bmsTime += _rpack.Bytes[4].ToString("D2");
                    bmsTime += ":";
                    bmsTime += _rpack.Bytes[5].ToString("D2");
                    BmsInstance.BMSTime = bmsTime;
                    // A successful time read shows the success flag for one second.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xD0)
            {
                // For 0xD0 no payload field is read. This is the write reply of step 1 of the
                // 15-step parameter sequence.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // A nonzero num stops the executing indicator and shows the error flag for two
                    // seconds on a pool thread. This check recurs in every step branch below.
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // The status text is set to the "Writing" resource followed by "(1/15)"
                    // whether or not num reported an error, so a failed step still advances the
                    // displayed progress.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                }
            }
            else if (_rpack.cmd == 0xD1)
            {
                // 0xD1 is the read reply of step 1. Its payload fills FormCfg1[0], and the other
                // FormCfg1 reads use the same layout.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // The status text shows the "Reading" resource with the same step number as
                    // the matching write reply.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    // Layout: one enable byte (any nonzero value means enabled), three 2-byte
                    // big-endian thresholds for warning, protect and recovery, and one delay byte,
                    // 8 bytes in all.
                    var offset = 0;
                    BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    // Thresholds are scaled by 0.001 and formatted with three decimals. For
                    // example bytes 0x0E 0x10 give 3600, which becomes "3.600".
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning * 0.001, 3).ToString("F3"));
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect * 0.001, 3).ToString("F3"));
                    var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery * 0.001, 3).ToString("F3"));
                    // The delay byte is multiplied by 100 and passed as text, so 10 becomes
                    // "1000".
                    var delay = _rpack.Bytes[offset++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (_rpack.cmd == 0xD2)
            {
                // 0xD2 is the write reply of step 2; only the error check and the status text
                // apply.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                }
            }
            else if (_rpack.cmd == 0xD3)
            {
                // 0xD3 is the read reply of step 2, filling FormCfg1[1] with the same 8-byte
                // layout and the same scaling as step 1.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                    var offset = 0;
                    BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning * 0.001, 3).ToString("F3"));
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect * 0.001, 3).ToString("F3"));
                    var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery * 0.001, 3).ToString("F3"));
                    var delay = _rpack.Bytes[offset++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (_rpack.cmd == 0xD4)
            {
                // 0xD4 is the write reply of step 4; the step numbers do not follow the command
                // codes in order.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                }
            }
            else if (_rpack.cmd == 0xD5)
            {
                // 0xD5 is the read reply of step 4, filling FormCfg1[2] with the same layout as
                // the 0xD1 reply.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                    var offset = 0;
                    BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning * 0.001, 3).ToString("F3"));
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect * 0.001, 3).ToString("F3"));
                    var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery * 0.001, 3).ToString("F3"));
                    var delay = _rpack.Bytes[offset++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (_rpack.cmd == 0xD6)
            {
                // 0xD6 is the write reply of step 3.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                }
            }
            else if (_rpack.cmd == 0xD7)
            {
                // 0xD7 is the read reply of step 3, filling FormCfg1[3] with the same layout as
                // the 0xD1 reply.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                    var offset = 0;
                    BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning * 0.001, 3).ToString("F3"));
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect * 0.001, 3).ToString("F3"));
                    var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery * 0.001, 3).ToString("F3"));
                    var delay = _rpack.Bytes[offset++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (_rpack.cmd == 0xD8)
            {
                // 0xD8 is the write reply of step 5.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                }
            }
            else if (_rpack.cmd == 0xD9)
            {
                // 0xD9 is the read reply of step 5. It fills BmsCfgs[0] with an enable byte, two
                // 2-byte values and a delay byte, 6 bytes in all.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                    var offset = 0;
                    BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // The warning and protect values are passed unscaled as unsigned numbers,
                    // unlike the FormCfg1 reads; only the delay byte is multiplied by 100.
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                    var delay = _rpack.Bytes[offset++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                }
            }
            else if (_rpack.cmd == 0xDA)
            {
                // 0xDA is the write reply of step 6.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                }
            }
            else if (_rpack.cmd == 0xDB)
            {
                // 0xDB is the read reply of step 6, filling Configs 0 to 2 of BmsCfgs[2] with the
                // same 6-byte layout as the 0xD9 reply.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                    var offset = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    // These two values are read as signed 16-bit numbers and stored as absolute
                    // values. For example bytes 0xFF 0x38 give -200, which is stored as 200.
                    var warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                    var protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                    var delay = _rpack.Bytes[offset++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                }
            }
            else if (_rpack.cmd == 0xDC)
            {
                // 0xDC is the write reply of step 9.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                }
            }
            else if (_rpack.cmd == 0xDD)
            {
                // 0xDD is the read reply of step 9. One enable byte is followed by six 2-byte
                // values: three for FormCfg2[0] and then three for FormCfg2[2], 13 bytes in all.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                    var offset = 0;
                    BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var chargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // Each value is scaled by 0.1 and then has 273 subtracted, formatted with two
                    // decimals. For example raw 3232 gives 323.2 - 273 = 50.2, shown as "50.20".
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeHighWarning * 0.1, 2) - 273).ToString("F2"));
                    var chargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeHighProtect * 0.1, 2) - 273).ToString("F2"));
                    var chargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeHighRecovery * 0.1, 2) - 273).ToString("F2"));
                    // FormCfg2[2] has no enable byte of its own in this payload; it copies the
                    // enable just read for FormCfg2[0].
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    var dischargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeHighWarning * 0.1, 2) - 273).ToString("F2"));
                    var dischargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeHighProtect * 0.1, 2) - 273).ToString("F2"));
                    var dischargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeHighRecovery * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (_rpack.cmd == 0xDE)
            {
                // 0xDE is the write reply of step 10.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                }
            }
            else if (_rpack.cmd == 0xDF)
            {
                // 0xDF is the read reply of step 10. It mirrors the 0xDD layout, filling
                // FormCfg2[1] and then FormCfg2[3].
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                    var offset = 0;
                    BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var chargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeLowWarning * 0.1, 2) - 273).ToString("F2"));
                    var chargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeLowProtect * 0.1, 2) - 273).ToString("F2"));
                    var chargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeLowRecovery * 0.1, 2) - 273).ToString("F2"));
                    // FormCfg2[3] shares the enable byte of FormCfg2[1], as FormCfg2[2] shares
                    // that of FormCfg2[0].
                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    var dischargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeLowWarning * 0.1, 2) - 273).ToString("F2"));
                    var dischargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeLowProtect * 0.1, 2) - 273).ToString("F2"));
                    var dischargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeLowRecovery * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (_rpack.cmd == 0xE2)
            {
                // 0xE2 is the write reply of step 7.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                }
            }
            else if (_rpack.cmd == 0xE3)
            {
                // 0xE3 is the read reply of step 7. It has no enable byte: a signed 2-byte value
                // stored as its absolute value, then one delay byte, filling Configs 3 and 4 of
                // BmsCfgs[2].
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                    var offset = 0;
                    var dischargeCurrentProtect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));
                    var dischargeCurrentDelay2 = _rpack.Bytes[offset++];
                    // This delay is multiplied by 25, not by 100 as in the other delay fields, so
                    // a byte of 8 becomes 200.
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
                }
            }
            else if (_rpack.cmd == 0xE4)
            {
                // 0xE4 is the write reply of step 11.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                }
            }
            else if (_rpack.cmd == 0xE5)
            {
                // 0xE5 is the read reply of step 11. Its only field is one byte, multiplied by 25
                // into Configs[5] of BmsCfgs[2]; for example 4 becomes 100.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                    var offset = 0;
                    var shortCircuitDelay = _rpack.Bytes[offset++];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                }
            }
            else if (_rpack.cmd == 0xA8)
            {
                // 0xA8 is the write reply of step 13.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                }
            }
            else if (_rpack.cmd == 0xA0)
            {
                // 0xA0 is the read reply of step 13, filling Configs 2 and 3 of BmsCfgs[3] from
                // two 2-byte values.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                    var offset = 0;
                    var sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // The first value is divided by 1000, so raw 3400 becomes 3.4; the second is
                    // stored as read.
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000d);
                    var sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                }
            }
            else if (_rpack.cmd == 0xB5)
            {
                // 0xB5 is the write reply of step 12.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                }
            }
            else if (_rpack.cmd == 0xB6)
            {
                // 0xB6 is the read reply of step 12, filling Configs 0 and 1 of BmsCfgs[3].
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                    var offset = 0;
                    var balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // The first value is divided by 1000, so raw 3450 gives 3.45; the second value
                    // is stored as read.
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000d);
                    var balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                }
            }
            else if (_rpack.cmd == 0xAE)
            {
                // 0xAE is the write reply of step 8.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                }
            }
            else if (_rpack.cmd == 0xAF)
            {
                // 0xAF is the read reply of step 8. It fills Configs 0 to 3 of BmsCfgs[1] from two
                // 2-byte values and two single bytes, 6 bytes in all.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                    var offset = 0;
                    var cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // Only the first value is scaled, divided by 1000; the second 2-byte value and
                    // the two single bytes are stored as read.
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000d);
                    var cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                    var lowWarning = _rpack.Bytes[offset++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    var overChargeDelay = _rpack.Bytes[offset++];
                    BmsInstance.BmsCfgs[1].Configs[3].SetValue(overChargeDelay);
                }
            }
            else if (_rpack.cmd == 0xE0)
            {
                // 0xE0 is the write reply of step 14.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                }
            }
            else if (_rpack.cmd == 0xE1)
            {
                // 0xE1 is the read reply of step 14. It fills FormCfg2[4] with an enable byte and
                // three 2-byte values, using the same 0.1 scale and 273 offset as the 0xDD reply.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                    var offset = 0;
                    BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning * 0.1, 2) - 273).ToString("F2"));
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect * 0.1, 2) - 273).ToString("F2"));
                    var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (_rpack.cmd == 0xE6)
            {
                // 0xE6 is the last write reply. Unlike steps 1 to 14, it clears ShowExecuting at
                // once and empties the status text, which ends the sequence. Its pairs are D0/D1,
                // D2/D3, D6/D7, D4/D5, D8/D9, DA/DB, E2/E3, AE/AF, DC/DD, DE/DF, E4/E5, B5/B6,
                // A8/A0 and E0/E1 for steps 1 to 14.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = string.Empty;
                }
            }
            else if (_rpack.cmd == 0xE7)
            {
                // 0xE7 is the last read reply. It also clears ShowExecuting and the status text,
                // then decodes one enable byte and six 2-byte values, 13 bytes in all.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = string.Empty;
                    var offset = 0;
                    BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] == 0 ? false : true;
                    var highWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning * 0.1, 2) - 273).ToString("F2"));
                    var highProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect * 0.1, 2) - 273).ToString("F2"));
                    var highRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery * 0.1, 2) - 273).ToString("F2"));
                    // FormCfg2[6] receives the first three values and FormCfg2[5] the last three.
                    // Both use the single enable byte, so the higher-indexed entry is filled first
                    // here.
                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    var lowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning * 0.1, 2) - 273).ToString("F2"));
                    var lowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect * 0.1, 2) - 273).ToString("F2"));
                    var lowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (_rpack.cmd == 0xA6)
            {
                // A 0xA6 reply fills SystemCfgs[5]. Here SetValue is assigned as a property,
                // unlike the SetValue method calls on BmsCfgs above.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    var remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // The three 2-byte capacities are each multiplied by 10, so raw 10000 becomes
                    // 100000.
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                    var fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                    var designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xED)
            {
                // A 0xED reply holds one unsigned 2-byte value, stored unscaled in
                // SystemCfgs[3].Configs[0], after which success is shown for one second.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    var startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xF2)
            {
                // A 0xF2 reply fills SystemCfgs[8] from 10 bytes in this order: two SOC bytes, two
                // 2-byte voltages, a switch byte, a 2-byte heating time and a heating switch byte.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    var chargeCutOffSoc = _rpack.Bytes[offset++];
                    BmsInstance.SystemCfgs[8].Configs[1].SetValue = chargeCutOffSoc;
                    var dischargeCutOffSoc = _rpack.Bytes[offset++];
                    BmsInstance.SystemCfgs[8].Configs[2].SetValue = dischargeCutOffSoc;
                    var chargeCutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // Both cut-off voltages are multiplied by 10 after being read as unsigned
                    // 16-bit values, for example raw 5000 becomes 50000.
                    BmsInstance.SystemCfgs[8].Configs[3].SetValue = chargeCutOffVoltage * 10;
                    var dischargeCutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[4].SetValue = dischargeCutOffVoltage * 10;
                    var temporarySwitch = _rpack.Bytes[offset++];
                    // Only a byte value of exactly 1 turns a switch on; 0 and any other value,
                    // such as 2, turn it off. The heating switch below follows the same rule.
                    BmsInstance.SystemCfgs[8].Configs[0].BValue = temporarySwitch == 1 ? true : false;
                    var heatingTime = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[5].SetValue = heatingTime;
                    var heatingSwitch = _rpack.Bytes[offset++];
                    BmsInstance.SystemCfgs[8].Configs[6].BValue = heatingSwitch == 1 ? true : false;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xF3)
            {
                // A 0xF3 reply holds one 32-bit big-endian count, assembled from four bytes with
                // shifts of 24, 16, 8 and 0. For example 00 00 01 2C gives 300, which is stored in
                // SystemCfgs[9].
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    int recordCount = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    BmsInstance.SystemCfgs[9].Configs[0].SetValue = recordCount;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xF5)
            {
                // A 0xF5 reply fills SystemCfgs[10] with an enable byte, where only 1 means on,
                // followed by two 2-byte temperatures.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    byte enable = _rpack.Bytes[offset++];
                    BmsInstance.SystemCfgs[10].Configs[0].BValue = enable == 1 ? true : false;
                    var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    // The temperatures are stored as numbers, not as formatted text. They are
                    // scaled by 0.1 and have 273 subtracted, so raw 3332 gives 60.2.
                    BmsInstance.SystemCfgs[10].Configs[1].SetValue = Math.Round(warning * 0.1, 2) - 273;
                    var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SystemCfgs[10].Configs[2].SetValue = Math.Round(protect * 0.1, 2) - 273;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xEB)
            {
                // A 0xEB reply is decoded only when its payload is exactly 3 bytes: the CAN
                // protocol, the RS485 protocol and the mode.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    if (_rpack.Bytes.Length == 3)
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
                        BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
                        BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                    }
                    else
                    {
                        // Any other length sets all three settings to -1. The 0x62 branch uses -2
                        // for Mode, so the two replies can be told apart by that value.
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                }
            }
            else if (_rpack.cmd == 0x60)
            {
                // A 0x60 reply lists protocol serials: a count byte followed by that many CAN
                // serials, then a count byte followed by that many RS485 serials.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    var canProtocolNumber = _rpack.Bytes[offset++];
                    BmsInstance.CANProtocolNumber = canProtocolNumber;
                    for (int i = 0; i < canProtocolNumber; i++)
                    {
                        // Items are appended to whatever the lists already hold, so a repeated
                        // 0x60 reply adds the same serials again. Names are filled in later by
                        // 0x61 replies.
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                    }
                    var rs485ProtocolNumber = _rpack.Bytes[offset++];
                    BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                    for (int i = 0; i < rs485ProtocolNumber; i++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                    }
                }
            }
            else if (_rpack.cmd == 0x61)
            {
                // A 0x61 reply names the protocols of one list. Which list, the language and the
                // expected count come from PACKCOMMAND, not from the payload.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    var protocolCount = _rpack.Bytes[offset++];

                    // A first PACKCOMMAND byte of 0 selects plain ASCII names; any other value
                    // selects byte-level decoding further down.
                    var isCHN = _rpack.PACKCOMMAND[0] == 0;
                    // The reply is used only when its count byte equals PACKCOMMAND[2]; otherwise
                    // it is ignored.
                    if (protocolCount == _rpack.PACKCOMMAND[2])
                    {
                        // A second PACKCOMMAND byte of 0x01 selects the RS485 list, and any other
                        // value selects the CAN list.
                        var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int i = 0; i < protocolCount; i++)
                        {
                            // Each entry is a serial byte followed by a NUL-terminated name. The
                            // loops stop either at the NUL or at the end of the payload.
                            var protocolSerial = _rpack.Bytes[offset++];
                            var protocolName = "";
                            if (isCHN)
                            {
                                while (offset < _rpack.Bytes.Length)
                                {
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                    if (character == "\0")
                                    {
                                        break;
                                    }
                                    protocolName += character;
                                }
                            }
                            else
                            {
                                List<byte> nameBytes = new List<byte>();
                                while (offset < _rpack.Bytes.Length)
                                {
                                    var nameByte = _rpack.Bytes[offset++];
                                    if (nameByte == 0)
                                    {
                                        break;
                                    }
                                    nameBytes.Add(nameByte);
                                }
                                var nameHex = BitConverter.ToString(nameBytes.ToArray()).Replace("-", "");
                                // Bytes are turned into hex text, and a first byte of 0xE0 or
                                // above (hex text starting with "E") selects UTF-8. Any other
                                // first byte selects GB2312, as does an empty name, whose hex text
                                // is empty.
                                if (nameHex.StartsWith("E"))
                                {
                                    protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                }
                                else
                                {
                                    protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                }
                            }

                            // Names are matched by serial, and only the first match is renamed;
                            // serials missing from the list are skipped.
                            var currentProtocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolSerial);
                            if (currentProtocol != null)
                            {
                                currentProtocol.ProtocolName = protocolName;
                            }
                        }
                    }
                }
            }
            else if (_rpack.cmd == 0x62)
            {
                // A 0x62 reply carries exactly 2 bytes: the active CAN serial and the active RS485
                // serial. Each is turned into its position in the list built by 0x60.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    if (_rpack.Bytes.Length == 2)
                    {
                        var canPSerial = _rpack.Bytes[offset++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                        {
                            // The stored setting is the list position, not the serial. For example
                            // serial 7 found at position 2 sets CanProtocol to 2, and a serial
                            // that is not found leaves the previous setting unchanged.
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == canPSerial)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }
                        var rsPSerial = _rpack.Bytes[offset++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsPSerial)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                                break;
                            }
                        }
                        // Mode becomes -2 for every 0x62 reply, whatever its length, while 0xEB
                        // replies set it from data or to -1.
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }

                }
            }
            else if (_rpack.cmd == 0x43)
            {
                // A 0x43 reply is a fixed-order system summary followed by three variable-length
                // address lists. Every field is read in sequence with one running offset, so each
                // field's size decides where the next one starts.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var offset = 0;
                    var moduleNum = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.ModuleNum = moduleNum;
                    // When no pack count has been set yet, or the module count differs from
                    // PACKNum, the pack count is updated through SerialConnectViewModel and
                    // IsInitPack is set. Repeated replies with the same count skip this step.
                    if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != moduleNum)
                    {
                        BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                        BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(moduleNum);
                    }

                    var systemVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.SystemVoltage = systemVoltage;

                    // The 32-bit fields are assembled into a signed int. The current is divided by
                    // 100, so bytes FF FF FC 18 give -1000 and then -10.0.
                    int systemCurrent = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.SystemCurrent = systemCurrent / 100d;

                    int residualCapacity = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    // Remaining, full and design capacities are each multiplied by 10, so raw 2000
                    // becomes 20000.
                    BmsInstance.SummaryData.SystemRemainCapacity = residualCapacity * 10;

                    int fullyCapacity = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.SystemFullyCapacity = fullyCapacity * 10;

                    int designedCapacity = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.SystemDesignCapacity = designedCapacity * 10;

                    // The requested currents are signed and divided by 10, for example -150
                    // becomes -15.0. The requested voltages are unsigned and multiplied by 100.
                    short requestCHGCurrent = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.RequestCHGCurrent = requestCHGCurrent / 10d;

                    var requestCHGVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.RequestCHGVoltage = requestCHGVoltage * 100;

                    short requestDSGCurrent = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.RequestDSGCurrent = requestDSGCurrent / 10d;

                    var requestDSGVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.RequestDSGVoltage = requestDSGVoltage * 100;

                    // Two bytes are passed to GetChargeCMDStr; both offset increments happen as
                    // its arguments are evaluated, left to right.
                    BmsInstance.SummaryData.InscByte = GetChargeCMDStr(_rpack.Bytes[offset++], _rpack.Bytes[offset++]);

                    // SOC and SOH extremes and their addresses are single bytes; the cycle
                    // extremes below use 2 bytes for the value and 1 byte for the address.
                    var maxSOC = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXSOC = maxSOC;

                    var maxSOCAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXSOCAdr = maxSOCAdr;

                    var minSOC = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINSOC = minSOC;

                    var minSOCAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINSOCAdr = minSOCAdr;

                    var maxSOH = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXSOH = maxSOH;

                    var maxSOHAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXSOHAdr = maxSOHAdr;

                    var minSOH = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINSOH = minSOH;

                    var minSOHAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINSOHAdr = minSOHAdr;

                    var maxCycles = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXCycles = maxCycles;

                    var maxCyclesAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXCyclesAdr = maxCyclesAdr;

                    var minCycles = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINCycles = minCycles;

                    var minCyclesAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINCyclesAdr = minCyclesAdr;

                    // MOS and ENV temperature extremes are 2-byte values with 1-byte addresses.
                    // Each is scaled by 0.1, rounded to one decimal and has 273 subtracted; for
                    // example 3001 gives 27.1.
                    var maxMOSTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXMOSTemp = Math.Round(maxMOSTemp * 0.1, 1) - 273;

                    var maxMOSTempAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXMOSTempAdr = maxMOSTempAdr;

                    var minMOSTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINMOSTemp = Math.Round(minMOSTemp * 0.1, 1) - 273;

                    var minMOSTempAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINMOSTempAdr = minMOSTempAdr;

                    var maxENVTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXENVTemp = Math.Round(maxENVTemp * 0.1, 1) - 273;

                    var maxENVTempAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXENVTempAdr = maxENVTempAdr;

                    var minENVTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINENVTemp = Math.Round(minENVTemp * 0.1, 1) - 273;

                    var minENVTempAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINENVTempAdr = minENVTempAdr;

                    // Cell voltage and cell temperature extremes use 2-byte addresses, unlike the
                    // 1-byte addresses above. A change in either size would shift every later
                    // field.
                    var maxVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXVoltage = maxVoltage;

                    var maxVoltageAdr = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXVoltageAdr = maxVoltageAdr;

                    var minVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINVoltage = minVoltage;

                    var minVoltageAdr = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINVoltageAdr = minVoltageAdr;

                    var maxCellTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXCellTemp = Math.Round(maxCellTemp * 0.1, 1) - 273;

                    var maxCellTempAdr = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MAXCellTempAdr = maxCellTempAdr;

                    var minCellTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINCellTemp = Math.Round(minCellTemp * 0.1, 1) - 273;

                    var minCellTempAdr = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.MINCellTempAdr = minCellTempAdr;

                    // The average SOC and SOH are single bytes; the average cell temperature uses
                    // the same temperature conversion as the extremes.
                    var averageSOC = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.AverageSOC = averageSOC;

                    var averageSOH = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.AverageSOH = averageSOH;

                    var averageCellTemp = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.AverageCellTemp = Math.Round(averageCellTemp * 0.1, 1) - 273;

                    // Four single bytes become the two protection texts and the two warning texts,
                    // in that order.
                    BmsInstance.SummaryData.Protect1 = GetProtect1Str(_rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.Protect2 = GetProtect2Str(_rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.Warning1 = GetWarning1Str(_rpack.Bytes[offset++]);
                    BmsInstance.SummaryData.Warning2 = GetWarning2Str(_rpack.Bytes[offset++]);

                    // The current extremes are signed 32-bit values multiplied by 10, each
                    // followed by a 1-byte address.
                    int maxCurrent = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXCurrent = maxCurrent * 10;

                    var maxCurrentAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MAXCurrentAdr = maxCurrentAdr;

                    int minCurrent = _rpack.Bytes[offset++] << 24 | _rpack.Bytes[offset++] << 16 | _rpack.Bytes[offset++] << 8 | _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINCurrent = minCurrent * 10;

                    var minCurrentAdr = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.MINCurrentAdr = minCurrentAdr;

                    // Each address list is a count byte followed by that many address bytes,
                    // joined with commas. For example a count of 3 with bytes 2, 5, 7 gives
                    // "2,5,7", and a count of 0 gives an empty string.
                    var faultModuleNum = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.FaultModuleNum = faultModuleNum;
                    string sfaultModuleStr = string.Empty;
                    for (int i = 0; i < faultModuleNum; i++)
                    {
                        sfaultModuleStr += _rpack.Bytes[offset++].ToString() + (i == faultModuleNum - 1 ? "" : ",");
                    }
                    BmsInstance.SummaryData.FaultModuleAdr = sfaultModuleStr;

                    // The charge list and then the discharge list follow the fault list in the
                    // same count-then-addresses form.
                    var CHGPModuleNum = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.CHGPModuleNum = CHGPModuleNum;
                    string CHGPModuleAdr = string.Empty;
                    for (int i = 0; i < CHGPModuleNum; i++)
                    {
                        CHGPModuleAdr += _rpack.Bytes[offset++].ToString() + (i == CHGPModuleNum - 1 ? "" : ",");
                    }
                    BmsInstance.SummaryData.CHGPModuleAdr = CHGPModuleAdr;

                    var DSGPModuleNum = _rpack.Bytes[offset++];
                    BmsInstance.SummaryData.DSGPModuleNum = DSGPModuleNum;
                    string DSGPModuleAdr = string.Empty;
                    for (int i = 0; i < DSGPModuleNum; i++)
                    {
                        DSGPModuleAdr += _rpack.Bytes[offset++].ToString() + (i == DSGPModuleNum - 1 ? "" : ",");
                    }
                    BmsInstance.SummaryData.DSGPModuleAdr = DSGPModuleAdr;
                }
            }
            else if (_rpack.cmd == 0xF7)
            {
                // A 0xF7 reply fills SystemCfgs[11] from 5 bytes: an enable byte, where only 0x01
                // means on, and two signed 2-byte temperatures.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    BmsInstance.SystemCfgs[11].Configs[0].BValue = _rpack.Bytes[0] == 0x01;
                    // These temperatures are read as signed values, use the 2730 offset and are
                    // not rounded. For example bytes 0x0B 0xBA give 3002, and (3002 - 2730) * 0.1
                    // is about 27.2.
                    BmsInstance.SystemCfgs[11].Configs[1].SetValue = (((short)(_rpack.Bytes[1] << 8 | _rpack.Bytes[2])) - 2730) * 0.1;
                    BmsInstance.SystemCfgs[11].Configs[2].SetValue = (((short)(_rpack.Bytes[3] << 8 | _rpack.Bytes[4])) - 2730) * 0.1;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (_rpack.cmd == 0xff)
            {
                // A 0xff reply is judged only when num is 0 and the payload is longer than 25
                // bytes and starts with 0xE5. In every other case only RestoreStatus runs.
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                        {
                            byte[] source = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            // The first 25 payload bytes must equal the fixed table byte for byte
                            // to show success. Any difference shows the error flag for two
                            // seconds.
                            if (_rpack.Bytes.Take(25).SequenceEqual(source))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                // Any command code not matched above falls here. A null payload is ignored without
                // RestoreStatus, and otherwise num alone decides between error and success.
                if (_rpack.Bytes != null)
                {
                    // A nonzero num shows the error flag for two seconds; a zero num shows the
                    // success flag for one second.
                    if (_rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });

                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                }
            }
        }
    }
}
