/*
 * Decodes one received RS232 reply per AnalyseData call. The branch is chosen by its command byte,
 * and the decoded values are written into the shared BmsInstance model, the MonitoringData entry
 * at BmsInstance.SelectPack - 1, and configuration lists such as FormCfg1, FormCfg2, BmsCfgs and
 * SystemCfgs. Most branches also zero the TaskManager communication and TimeOutTimes slots at
 * SerialConnectViewModel.SelectPack and set Analysed. Cell lists, temperature lists and board
 * records are changed on the UI thread through the dispatcher. Success and error flags are raised
 * and lowered from thread-pool tasks. Parameter pages arrive as write acknowledgements and read
 * replies, with progress text running through sixteen numbered steps and ending at 0xF0 or 0xF1.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RD_V10 : RS232Protocal
    {
        /// <summary>
        /// Works only through side effects and has no return value. It reads cmd to pick a branch,
        /// Bytes as the payload, num as a status code (nonzero usually raises the error flash), and
        /// adr and InfoLen for the analog and alarm parsers. A null Bytes makes most branches do
        /// nothing. Several branches return early, so later branches must not rely on a shared step
        /// running after the switch.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case handles one reply code. Cases that share a layout are duplicated rather
            // than merged, so a layout change has to be made in every matching case, for example
            // all four FormCfg1 readers 0xD1, 0xD3, 0xD5 and 0xD7.
            switch (_rpack.cmd)
            {
                // Unlike most branches, this one does not check Bytes for null and never touches
                // the TaskManager counters. Only the num value decides the outcome.
                case 0x63://合闸 断开 无电池
                    // num 9 is the single status treated as a failure here; any other value,
                    // including 0, is treated as success.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is posted to the dispatcher because it creates UI elements.
                        // CheckBeginInvokeOnUI runs the action at once on the UI thread and
                        // otherwise queues it.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The message text comes from GlobalMaster under the keys Toggle and
                            // Fault, and the title comes from ResourceManager under
                            // SoftwareSetting. The 3 and the Warning icon are passed straight to
                            // the notice library.
                            Panuon.UI.Silver.Notice.Show($"{GlobalMaster.GetStringResourceByKey("Toggle", "Fault")}",
                         $"{ResourceManager.Current.GetStringResourceByKey("SoftwareSetting")}", 3,
                         Panuon.UI.Silver.MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised and lowered on a thread-pool worker that sleeps for
                        // one second in between, so this method does not block while the success
                        // indicator shows.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Carries a name-like ASCII block. Payloads shorter than 20 bytes are ignored
                // without calling RestoreStatus.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            //BMS名字
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded, not just 20 bytes, and every NUL and
                            // space is removed. For example, the bytes for "AB 12" followed by two
                            // NULs become "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");

                        }

                    }
                    break;
                // The first payload byte is handed to InitPACKS before the counters are reset. A
                // non-null but empty payload would throw at Bytes[0].
                case 0x90://管理设备模式(主机或从机）
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // This three-step reset recurs in almost every branch: it zeroes the
                        // communication entry and TimeOutTimes entry indexed by
                        // SerialConnectViewModel.SelectPack and sets Analysed.
                        // BootStrapper.Resolve is called again for each statement.
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                    }
                    break;
                // The analog reply updates the selected pack's live readings. It is checked
                // against itself first and dropped entirely if the cell sum and the pack total
                // disagree.
                case 0x42: //模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the address and InfoLen. Only
                        // packs[0] is read below, so a reply covering several packs contributes
                        // just its first pack.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null)
                        {
                            if (packAnalog.packs[0] != null)
                            {
                                // The sum of all cell voltages must lie between 80% and 120% of
                                // PackAllVoltage, both in the same raw units. With a pack total of
                                // 52000, sums from 41600 to 62400 pass and 40000 fails. A failure
                                // is logged when logging is on, increments errIndex, and returns
                                // before any MonitoringData write or counter reset.
                                var cellVoltageSum = 0.0;
                                // CurrentAdr is set before the plausibility check, so it changes
                                // even when the frame is then discarded.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var voltage in packAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    cellVoltageSum += voltage;
                                }
                                if (cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    return;
                                }
                                
                                // Every write targets MonitoringData[BmsInstance.SelectPack - 1],
                                // so SelectPack is treated as 1-based and must lie within the
                                // list. Raw total voltage is divided by 1000 (52340 becomes 52.34)
                                // and current by 100 (-1250 becomes -12.5).
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and both capacities are copied unscaled,
                                // unlike the voltage and current above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;

                                // The independent voltage and current use the same 1000 and 100
                                // divisors as the pack totals.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;

                                // With BatteryNum 0 the existing cell list and the max/min
                                // statistics keep their previous values.
                                if (packAnalog.packs[0].BatteryNum > 0)
                                {
                                    // The rebuild runs on the UI thread, possibly after this
                                    // method has returned. The max/min lines below therefore run
                                    // on the calling thread before or alongside it, and read only
                                    // the parsed array, not the collection.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells already exist, their Alarm and IsBalanced
                                        // values, last set by the 0x44 branch, are saved before
                                        // Clear so the rebuilt cells keep them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // These lists are local snapshots. Only their
                                            // positions matter, with entry i belonging to cell i +
                                            // 1.
                                            var oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            var oldBalanced = new ObservableCollection<bool>();
                                            foreach (var cell in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                oldAlarms.Add(cell.Alarm);
                                                oldBalanced.Add(cell.IsBalanced);
                                            }
                                            // Clearing and re-adding replaces every cell object,
                                            // so any reference held to an old SingleBatteryVoltage
                                            // stops receiving updates.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // Old alarm and balance values are kept only if the
                                                // new BatteryNum is no larger than the old count.
                                                // With 16 old cells and 16 new ones all are kept;
                                                // with 15 old and 16 new every cell starts with
                                                // alarm 0 and not balanced. Cells are numbered from
                                                // 1, and SingleBatteryVoltages must hold at least
                                                // BatteryNum entries.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], packAnalog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, packAnalog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill there is nothing to keep, so the
                                            // shorter constructor is used.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }


                                    });
                                    // Max and Min scan the whole parsed voltage array, not only
                                    // the first BatteryNum entries.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so ties report the
                                    // lowest cell number, and 1 is added to make it 1-based. For
                                    // voltages [3300, 3350, 3350, 3290], the max is 3350 at cell
                                    // 2, the min is 3290 at cell 4, and the difference is 60.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The difference stays in the raw cell units; unlike
                                    // AllVoltage, it is not rescaled.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }


                                // The last two sensors are labelled specially: the second-to-last
                                // uses MOSTemperatureHeader and the last uses
                                // ENVTemperatureHeader, while earlier ones get TemperatureHeader
                                // plus a 1-based number. With six sensors, indices 0 to 3 are
                                // numbered 1 to 4, index 4 is MOS and index 5 is ENV. With one
                                // sensor, only the ENV entry is produced.
                                if (packAnalog.packs[0].TemperatureNum > 0)
                                {
                                    // Like the cell list, the temperature list is rebuilt on the
                                    // UI thread, and a TemperatureNum of 0 leaves it unchanged.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Temperature alarms are carried over per index (i < old
                                        // count), unlike cells, which need the whole new count to
                                        // fit. With 4 old sensors and 6 new ones, the first four
                                        // keep their alarms and the last two start at 0.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var sensor in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldAlarms.Add(sensor.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw readings are tenths offset by 2730; (raw -
                                                    // 2730) * 0.1 is rounded to one decimal, so 2981
                                                    // becomes 25.1 and 2700 becomes -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // The second-to-last reading gets only the MOS
                                                    // header text, with no number appended.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    // The last reading gets only the ENV header text,
                                                    // with no number appended.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The first-fill path uses the same labels and
                                            // conversion as above, but the constructor takes no
                                            // alarm.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry,
                                // and the counters are reset only after a frame has passed the
                                // checks.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Same counter reset as in the 0x90 branch; it runs only on this
                                // accepted path.
                                BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                            }
                            else
                            {
                                // If the parser produced no first pack, the frame counts as an
                                // error and leaves the model and counters untouched.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }

                    }
                    break;
                // The alarm and status reply updates cell and sensor alarms, balancing, pack state
                // bits and the three state texts for the selected pack.
                case 0x44: //告警状态
                    if (_rpack.Bytes != null)
                    {
                        // Any exception in the decode is logged when logging is on and counted in
                        // errIndex. Assignments made before the throw stay in place.
                        try
                        {
                            // Like the analog parser, it uses only packs[0].
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                // The pack voltage alarm value is stored unscaled in VAlarm.
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // The result is indexed per cell in the loop below, so it must
                                // have at least as many entries as SingleBatteryAlarms, or the
                                // catch block receives an index exception.
                                var balance = BalancedStatus2Array(packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2);
                                if (packAlarms.packs[0].SingleBatteryAlarms != null)
                                {
                                    // Alarms are applied only when the cell count matches exactly.
                                    // A 0x44 reply handled before the 0x42 rebuild has run on the
                                    // UI thread, or after the cell count changed, leaves the
                                    // cells' alarms unchanged.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // These values are what the 0x42 rebuild carries over,
                                            // so a cell's alarm persists across analog refreshes
                                            // until the next 0x44 changes it.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i];
                                        }
                                    }
                                }
                                if (packAlarms.packs[0].TemperatureAlarms != null)
                                {
                                    // As with cells, temperature alarms are copied only when the
                                    // sensor count equals the alarm count.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                }




                                // Single bits are tested with a mask: bit 7 of ProtectStates2
                                // means fully charged. In InstructionsStates, bit 1 is the charge
                                // MOS, bit 2 the discharge MOS, bit 7 the heater, bit 5 ACin and
                                // bit 0 Limit. For example, 0x86 turns on both MOS states and the
                                // heater and clears ACin and Limit.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Bit 6 of ErrStates2 drives the system lock state.
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ErrStates2 & 0x40) == 0x40);
                                // Charge and discharge flags come from the current stored by the
                                // last accepted 0x42 frame, not from this payload. A positive
                                // current sets only the charge flag, a negative current only the
                                // discharge flag, and zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates the LED alarm bit 0x20 and the limit bit 0x10
                                // are inverted: a clear bit enables the feature. The beep bit 0x01
                                // is not inverted.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                // The texts are built from the raw status bytes. Protect text
                                // takes ProtectStates1, ProtectStates2, InstructionsStates and
                                // ProtectStates3 in that order, and the board-record branch
                                // follows the same order with zero placeholders.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates,packAlarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                // The per-pack arrays keep each pack's text, and the Current
                                // properties mirror the selected pack only.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus acts as a one-shot: the first successful 0x44
                                // after it is set copies the inverted bit 0x08 of ControlStates
                                // into the configuration entry, then clears the flag so later
                                // replies leave that entry alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus runs only on the success path; failures increment
                                // errIndex instead.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A missing first pack is counted the same way as an exception,
                                // but this path logs no exception text.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                // The counters are reset before decoding. A payload shorter than 20 bytes
                // therefore still counts as answered, and then GetString throws, with no try block
                // here to catch it.
                case 0xc1:
                    //软件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        // Only the first 20 bytes are read, and NULs and spaces are stripped as in
                        // the 0x00 branch.
                        var softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softWareVersion;
                        // This inner break leaves the switch, so the outer break runs only when
                        // Bytes is null.
                        break;
                    }
                    break;
                // A combined version reply: it sets both PACESoftWareVersion and HardwareVersion
                // from one payload, after the usual counter reset.
                case 0xC6:
                    //软件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        // The last 10 bytes hold the hardware version and everything before them
                        // the software version. A 30-byte payload splits into 20 + 10. Fewer than
                        // 10 bytes makes versionLength negative and throws.
                        var versionLength = _rpack.Bytes.Length - 10;
                        var softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softWareVersion;
                        // The hardware field is always the final 10 bytes, starting where the
                        // software field ends.
                        var hardWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardWareVersion;

                    }
                    break;
                // Splits an ASCII payload into fixed-width BMS info and a variable pack info tail.
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        // infoLength is half of InfoLen. The first 20 characters form the BMS
                        // info, and any characters beyond index 19 form the pack info. With
                        // InfoLen 80, infoLength is 40, giving 20 + 20.
                        var infoLength = _rpack.InfoLen / 2;
                        // The flag becomes true only when infoLength exceeds 20. Otherwise
                        // PACKInfo keeps its previous value and only BMSInfo is updated.
                        var hasPackInfo = false;
                        var packInfoLength = infoLength - 20;
                        var bmsInfo = String.Empty;
                        var packInfo = String.Empty;
                        // The loop needs at least infoLength payload bytes, or Substring throws.
                        for (int i = 0; i < infoLength; i++)
                        {
                            if (i <= 19)
                            {
                                // Each iteration decodes the whole payload again and takes one
                                // character, so building a name of n characters decodes the
                                // payload n times.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                // Characters from index 20 onward go to the pack info. With
                                // InfoLen 60, infoLength is 30 and the pack info takes characters
                                // 20 to 29.
                                if ((i - 20) < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }
                            }
                        }
                        // Stripping happens after assembly, so embedded NULs and spaces vanish
                        // from both fields rather than cutting them short.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // Board (history) records arrive one per reply. An empty or null payload ends the
                // read by clearing IsReadBoardRecords.
                case 0xa1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        // The counters were reset above, so the terminating empty reply still
                        // counts as answered.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        // Any decode failure, such as a payload shorter than its own counts imply,
                        // is caught below and also ends the record read.
                        try
                        {

                            // Each record is a new SinglePackData with PackNo fixed at 1.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string dataTime = String.Empty;
                            // Six leading bytes give year (offset by 2000), month, day, hour,
                            // minute and second. They are not zero-padded, so a month byte of 7
                            // appears as "7", unlike the padded 0xB1 time.
                            dataTime += (_rpack.Bytes[index++] + 2000).ToString();
                            dataTime += "-";
                            dataTime += _rpack.Bytes[index++].ToString();
                            dataTime += "-";
                            dataTime += _rpack.Bytes[index++].ToString();
                            dataTime += " ";
                            dataTime += _rpack.Bytes[index++].ToString();
                            dataTime += ":";
                            dataTime += _rpack.Bytes[index++].ToString();
                            dataTime += ":";
                            dataTime += _rpack.Bytes[index++].ToString();
                            data.DataTime = dataTime;
                            // Index counts the records already in BoardData, plus 1. Because
                            // additions are posted to the UI thread, the count reflects only
                            // additions that have already run.
                            data.Index = BmsInstance.BoardData.Count + 1;

                            // A count byte N is followed by N big-endian 16-bit cell voltages, so
                            // this block uses 1 + 2N bytes.
                            var count = _rpack.Bytes[index++];
                            for (int i = 0; i < count; i++)
                            {
                                // The high byte comes first: 0x0C, 0xE4 gives 3300. The sum is
                                // cast to UInt16 before storing.
                                data.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]));
                            }

                            // A second count byte M gives the number of 16-bit temperature
                            // readings that follow.
                            count = _rpack.Bytes[index++];
                            for (int i = 0; i < count; i++)
                            {
                                // The raw value is in tenths with a 2730 offset. Subtraction
                                // happens after the UInt16 cast in int arithmetic, so readings
                                // below the offset go negative: 2981 becomes 25.1 and 2700 becomes
                                // -3.0.
                                var temperature = ((UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) - 2730) / 10.0;
                                data.Temperatures.Add(temperature);
                            }
                            // Current is signed: 0xFF, 0x38 is -200 as Int16, which gives -2.0
                            // after dividing by 100.
                            data.Current = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 100.0;
                            // Total voltage is unsigned and divided by 1000, so 52340 becomes
                            // 52.34.
                            data.TotalVoltage = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 1000.0;
                            // Both capacities are stored as raw × 10, so raw 1000 becomes 10000.
                            data.RemainingCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                            data.FullCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                            // SOC is remaining divided by full, times 100, rounded to a whole
                            // number.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            // Values outside the range are clamped, so a remaining capacity above
                            // the full capacity gives 100.
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            // After clamping, the stored SOC always lies between 0 and 100.
                            data.SOC = soc;
                            // Five status bytes follow in fixed order. They feed the protect,
                            // fault and alarm text builders below in exactly this order.
                            var protectStates1 = _rpack.Bytes[index++];
                            // The second protect byte is read right after the first, and the fault
                            // and alarm bytes follow in that order.
                            var protectStates2 = _rpack.Bytes[index++];
                            var faultStates = _rpack.Bytes[index++];
                            var alarmStates1 = _rpack.Bytes[index++];
                            var alarmStates2 = _rpack.Bytes[index++];

                            // The instruction byte is optional: it is read only if at least one
                            // byte remains after the five status bytes, and it defaults to 0.
                            byte instructionStates = 0;
                            if (_rpack.Bytes.Count() >= (index + 1))
                                instructionStates = _rpack.Bytes[index++];

                            // Max and Min throw on an empty voltage list (a cell count of 0). The
                            // catch below then ends the record read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The record has no second fault byte and no third protect byte, so 0
                            // is passed in those positions of the shared text builders.
                            data.ErrMsg = GetFaultStr(faultStates, 0);
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates, 0);
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

                            // The column request is sent while isGenedSaveRecordsCloumn is false.
                            // This method only reads that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // The message carries the cell and temperature counts of this
                                // record under the token GenBoardColumn, so the columns follow the
                                // first record's counts.
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread first, and only then is the
                            // ScrollLast1 message sent.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // The exception is not logged and errIndex is not incremented here.
                            // The read simply stops.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload ends the record read and skips the trailing return.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // Formats the device clock as year-MM-dd HH:mm:ss from six bytes, then flashes
                // success.
                case 0xB1:
                    //time
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        string strTime = String.Empty;
                        // Only the year is left unpadded, adding 2000 to the first byte.
                        strTime += _rpack.Bytes[0] + 2000;
                        strTime += "-";
                        // D2 pads to two digits, so 5 becomes "05".
                        strTime += _rpack.Bytes[1].ToString("D2");
                        strTime += "-";
                        strTime += _rpack.Bytes[2].ToString("D2");
                        strTime += " ";
                        strTime += _rpack.Bytes[3].ToString("D2");
                        strTime += ":";
                        strTime += _rpack.Bytes[4].ToString("D2");
                        strTime += ":";
                        strTime += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = strTime;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Parameter replies come in write/read pairs with a step number: D0/D1 is 1, D2/D3
                // is 2, D6/D7 is 3, D4/D5 is 4, D8/D9 is 5, DA/DB is 6, E2/E3 is 7, AE/AF is 8,
                // DC/DD is 9, DE/DF is 10, E4/E5 is 11, B5/B6 is 12, A8/A0 is 13, E0/E1 is 14,
                // E6/E7 is 15, and F0/F1 finishes.
                case 0xD0:

                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        // A nonzero status clears ShowExecuting and shows the error flag for two
                        // seconds. The progress text below is still updated afterwards.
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

                        // This write acknowledgement carries no payload data to decode; only the
                        // progress text changes.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/16)";
                    }
                    break;
                // Reply layout for the FormCfg1 pages: an enable byte (nonzero means on), then
                // warning, protect and recovery as big-endian 16-bit values, then a delay byte. At
                // least 8 bytes are needed.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        // For read replies the payload is decoded even when num is nonzero, so an
                        // error reply can still overwrite the form values.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/16)";

                        var offset = 0;
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // The three thresholds are divided by 1000 and formatted with three
                        // decimals: 0x0E, 0x10 gives 3600, which becomes "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        var _delay = _rpack.Bytes[offset++];
                        // The delay byte is multiplied by 100, so 20 is shown as "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2; the matching read is 0xD3.
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/16)";
                    }
                    break;
                // Same layout as 0xD1, but fills FormCfg1[1].
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/16)";
                        var offset = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        var _delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 4, although its code falls between steps 2
                // and 3.
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/16)";
                    }
                    break;
                // Same layout as 0xD1, filling FormCfg1[2] under the step 4 label.
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/16)";
                        var offset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        var _delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 3, which pairs with 0xD7.
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/16)";
                    }
                    break;
                // Same layout as 0xD1, filling FormCfg1[3] under the step 3 label.
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/16)";
                        var offset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        var _delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5; the matching read is 0xD9.
                case 0xD8:

                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/16)";
                    }
                    break;
                // Fills BmsCfgs[0] from an enable byte, two big-endian 16-bit thresholds and a
                // delay byte, 6 bytes in all.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/16)";

                        var offset = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Unlike the FormCfg1 readers, the thresholds are passed unscaled to
                        // SetValue, as numbers rather than formatted strings.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        var protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        // The delay byte is multiplied by 100, as in the FormCfg1 readers.
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement for step 6; the matching read is 0xDB.
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/16)";
                    }
                    break;
                // Fills BmsCfgs[2] with the same layout as 0xD9, but reads the thresholds as
                // signed values.
                case 0xDB:


                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/16)";


                        var offset = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        // Int16 keeps the sign, and Math.Abs stores the magnitude: 0xFF, 0x9C is
                        // -100 and is stored as 100.
                        var warning = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        var protect = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement for step 9; the matching read is 0xDD.
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/16)";
                    }
                    break;
                // Temperature page: one enable byte, then two groups of warning, protect and
                // recovery 16-bit values, 13 bytes in all. The groups fill FormCfg2[0] and
                // FormCfg2[2].
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/16)";
                        var offset = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Temperatures are raw tenths: divide by 10, round to two decimals,
                        // subtract 273 and format with F2. So 3231 becomes 323.1, which gives
                        // "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));

                        // The second group has no enable byte of its own and copies the first
                        // group's enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        // Offset continues from the first group, so these values come from bytes 7
                        // to 12.
                        _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10; the matching read is 0xDF.
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/16)";
                    }
                    break;
                // Same layout as 0xDD, with the groups filling FormCfg2[1] and then FormCfg2[3].
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/16)";
                        var offset = 0;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(_warning / 10.0,2) - 273).ToString("F2"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[3] shares the single enable byte with FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7; the matching read is 0xE3.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/16)";
                    }
                    break;
                // Extends BmsCfgs[2] with a second threshold and delay and has no enable byte; 3
                // bytes are needed.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/16)";
                        var offset = 0;
                        // Signed and stored as a magnitude, as in 0xDB.
                        var dischargeCurrentProtect2 = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));
                        // This delay byte is multiplied by 25, not 100, so 8 becomes 200.
                        var dischargeCurrentDelay2 = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);


                    }
                    break;
                // Write acknowledgement for step 11; the matching read is 0xE5.
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/16)";
                    }
                    break;
                // A single byte supplies BmsCfgs[2].Configs[5].
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/16)";
                        var offset = 0;
                        // Offset is not advanced because only byte 0 is read. It is multiplied by
                        // 25, like the 0xE3 delay.
                        var shortCircuitDelay = _rpack.Bytes[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                // Write acknowledgement for step 13; its read counterpart is 0xA0.
                case 0xA8:
                    //满充满放电时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/16)";
                    }
                    break;
                // Read reply for step 13, filling BmsCfgs[3].Configs[2] and [3] from two
                // big-endian 16-bit values (4 bytes).
                case 0xA0:
                    //静置电流
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/16)";
                        var offset = 0;
                        // The first value is divided by 1000, so 3200 becomes 3.2.
                        var sleepVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        // The second value is stored unscaled.
                        var sleepDelay = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;

                // Write acknowledgement for step 12; its read counterpart is 0xB6.
                case 0xB5:
                    //静置时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/16)";
                    }
                    break;
                // Read reply for step 12, filling BmsCfgs[3].Configs[0] and [1] with the same
                // layout as 0xA0.
                case 0xB6:
                    //静置放电电流
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/16)";
                        var offset = 0;
                        // The first value is divided by 1000 and the second is stored raw, as in
                        // 0xA0.
                        var balanceVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                        var balanceVoltageDiff = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                // Write acknowledgement for step 8; the matching read is 0xAF.
                case 0xAE:
                    //总压采样/电压基准/温度偏移
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/16)";
                    }
                    break;
                // Read reply for step 8, filling BmsCfgs[1] from two 16-bit values and one byte (5
                // bytes), with no enable byte.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/16)";
                        var offset = 0;
                        // The first value is divided by 1000, and the second is stored raw.
                        var cutOffVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        var cutOffCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        // The trailing byte is stored as is, with no scaling.
                        var lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                // Write acknowledgement for step 14; the matching read is 0xE1.
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/16)";
                    }
                    break;
                // A single temperature group for FormCfg2[4]: an enable byte plus three 16-bit
                // values (7 bytes), converted as in 0xDD.
                case 0xE1:
                    //单体过温
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/16)";
                        var offset = 0;
                        // The enable byte here belongs to FormCfg2[4] alone.
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 15; the matching read is 0xE7.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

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

                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(15/16)";
                    }
                    break;
                // Two temperature groups as in 0xDD, filling FormCfg2[6] first and then
                // FormCfg2[5].
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        // Unlike the other readers, this error task does not clear ShowExecuting.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(15/16)";


                        var offset = 0;
                        // The enable byte is stored on FormCfg2[6] and then copied to FormCfg2[5].
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
                        var _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        var _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        var _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));


                        // FormCfg2[5] takes its enable state from FormCfg2[6], whose values come
                        // first in the payload.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        _warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        _protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        _recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;
                // Final write acknowledgement: it ends the sequence and clears the progress text.
                case 0xF0:
                    //0xF0 最后WRITE
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        // ShowExecuting is cleared whatever the status. A nonzero num also shows
                        // the two-second error flag.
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

                        // An empty ReadStatu marks the end of the sixteen-step sequence.
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                // Final read reply, which also fills BmsCfgs[4].
                case 0xF1:
                    //0xF1 最后READ
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        // As with 0xF0, the executing flag is cleared before the status check, so
                        // the error task does not need to clear it.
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
                        BmsInstance.ReadStatu = String.Empty;


                        var offset = 0;
                        // Layout: an enable byte, then three big-endian 16-bit values, 7 bytes in
                        // all.
                        BmsInstance.BmsCfgs[4].IsEnable = _rpack.Bytes[offset++] != 0;
                        var pack_voltage_equalization_open = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Each value is divided by 10 and rounded to one decimal, so 535 becomes
                        // 53.5.
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(Math.Round(pack_voltage_equalization_open / 10.0, 1));
                        var pack_voltage_equalization_end = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(Math.Round(pack_voltage_equalization_end / 10.0, 1));
                        var equalization_close_time = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue(Math.Round(equalization_close_time / 10.0, 1));
                    }
                    break;
                // Capacity reply: three big-endian 16-bit values that fill SystemCfgs[5]. It does
                // not check num and always flashes success.
                case 0xA6:
                    //画面设置d4 装置配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        var offset = 0;
                        // Each raw capacity is multiplied by 10, so 0x03, 0xE8 is 1000 and is
                        // stored as 10000.
                        var remainingCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // SetValue is a settable property on these SystemCfgs entries, not the
                        // SetValue method used on BmsCfgs.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        var fullCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        var designCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                        // The success flash runs for one second, and num is not checked first.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single 16-bit value is stored unscaled in SystemCfgs[3].Configs[0], and
                // success is flashed regardless of num.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        var offset = 0;
                        // Read high byte first: 0x00, 0x64 gives 100.
                        var startUpCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // Current protocol selection: exactly three bytes give the CAN, RS485 and mode
                // values.
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        var offset = 0;
                        // Any other payload length, including an empty one, sets all three to -1.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                        }
                        else
                        {
                            // -1 marks all three settings as unknown.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol catalogue layout: a CAN count n, then n serial bytes, then an RS485
                // count m, then m serial bytes. The payload 02 01 03 01 05 gives CAN serials 1 and
                // 3 and RS485 serial 5.
                case 0x60:
                    //查询协议列表
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        var offset = 0;
                        // The counts are stored as the protocol numbers exactly as received.
                        var canProtocolCount = _rpack.Bytes[offset++];
                        BmsInstance.CANProtocolNumber = canProtocolCount;
                        for (int i = 0; i < canProtocolCount; i++)
                        {
                            // New items are appended with only a serial number. Names are filled
                            // in later by 0x61. This branch does not clear either list before
                            // adding.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        // The RS485 count byte follows directly after the last CAN serial.
                        var rs485ProtocolCount = _rpack.Bytes[offset++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                        for (int i = 0; i < rs485ProtocolCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                    }
                    break;
                // Protocol name reply: fills ProtocolName for items already listed by 0x60. It
                // does not reset the TaskManager counters.
                case 0x61:
                    //下一个协议条目
                    if (_rpack.Bytes != null)
                    {
                        // RestoreStatus runs before any check, so it runs even for replies whose
                        // count does not match.
                        GlobalMaster.RestoreStatus();
                        var offset = 0;
                        // The first payload byte gives how many serial-and-name entries follow.
                        var protocolCount = _rpack.Bytes[offset++];
                        // PACKCOMMAND[0] chooses the name decoding: 0 means plain ASCII, and
                        // anything else means UTF-8 or GB2312 chosen per name.
                        var isAscii = _rpack.PACKCOMMAND[0] == 0;
                        // Entries are applied only when the count equals PACKCOMMAND[2]; otherwise
                        // the whole reply is ignored.
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] picks the list: 1 selects RS485, and any other value
                            // selects CAN.
                            var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protocolCount; i++)
                            {
                                // Each entry starts with its serial byte. If the payload runs out
                                // before the declared number of entries, this read throws.
                                byte protocolNumber = _rpack.Bytes[offset++];
                                string name = "";
                                if (isAscii)
                                {
                                    // Bytes are read one at a time up to a NUL, which is consumed
                                    // but not added, or up to the end of the payload.
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        name += character;
                                    }
                                }
                                else
                                {
                                    // The raw name bytes are collected up to the NUL terminator so
                                    // they can be decoded as a whole.
                                    List<byte> nameBytes = new List<byte>();
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[offset++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }
                                    // The hex text starts with "E" exactly when the first byte
                                    // lies between 0xE0 and 0xEF, and those names are decoded as
                                    // UTF-8. Other names, including empty ones, are decoded as
                                    // GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = System.Text.Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are matched by ProtocolSerial. A serial not in the chosen
                                // list is skipped, though its bytes are still consumed.
                                var protocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                // Protocol switch reply: two bytes give the CAN and RS485 serials now in effect.
                case 0x62:
                    //切协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;


                        var offset = 0;
                        // Only a payload of exactly two bytes is decoded; any other length falls
                        // to the else branch.
                        if (_rpack.Bytes.Length == 2)
                        {
                            var canSerial = _rpack.Bytes[offset++];
                            // The setting stores the list position, not the serial. With CAN
                            // serials [1, 3, 7] and a reply byte of 3, CanProtocol becomes 1.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    // If no list item has the serial, the previous CanProtocol
                                    // value stays unchanged.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Serial = _rpack.Bytes[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths of this reply, unlike 0xeb, which
                            // reads Mode from the payload.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Both protocol indexes become -1 when the payload is not exactly two
                            // bytes.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                // Error reply code: it always calls RestoreStatus, and flashes only for one
                // specific payload shape.
                case 0xff://错误处理
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero status with more than 25 bytes starting with 0xE5 is
                        // examined; every other 0xff reply ends after RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            // The length check comes before Take(25), so the comparison always has
                            // the full 25 bytes.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                var expected = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98,
                                0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // A match of the first 25 bytes with the fixed table flashes
                                // success; any other prefix flashes the error flag.
                                if (_rpack.Bytes.Take(25).SequenceEqual(expected))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    // Both outcomes return directly and skip the trailing return,
                                    // with no TaskManager counter reset.
                                    return;
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    return;
                                }
                            }
                        }
                    }
                    break;
                // Any unlisted code is treated as a generic acknowledgement: a nonzero num means
                // failure and zero means success.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // On failure, RestoreStatus runs and the error is flashed for two seconds,
                        // but the counters are not reset.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            // Breaks out of the switch early, so the counter reset below runs only
                            // for a zero status.
                            break;
                        }
                        // Success resets the counters for the selected pack, as the listed
                        // branches do.
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>()).SelectPack] = 0;

                        // The success flash lasts one second, the same as in the other success
                        // paths.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }

            // Reached after every break. Paths that return early within a case end at their own
            // return.
            return;
        }
    }
}
