/*
 * Decodes replies from a battery-pack controller on a serial link and copies their contents into
 * shared application state. AnalyseData receives one received packet, switches on its command
 * code, reads the payload as bytes and big-endian 16-bit fields, and writes the scaled values onto
 * BmsInstance, its configuration rows and GlobalMaster settings. After a successful decode, most
 * branches clear TaskManager's per-pack counters and set its Analysed flag. Outcomes are shown
 * through the ShowSuccess/ShowErr flashes, the ReadStatu progress text or
 * GlobalMaster.RestoreStatus. Collections bound to the UI are changed through DispatcherHelper.
 * Some replies depend on earlier ones: command 68 alarms only attach to rows built by 66, and 97
 * and 98 look up protocol entries listed by 96.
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V16_FFFF : RS232Protocal
    {
        /// <summary>
        /// Handles one received packet by branching on _rpack.cmd and writing the decoded fields
        /// into BmsInstance, its configuration rows and TaskManager. Nothing follows the switch, so
        /// break and return in a branch have the same effect. A branch whose Bytes is null does
        /// nothing, except command 161, which also stops board-record reading in that case.
        /// _rpack.num is the status value that many branches read: a nonzero value usually triggers
        /// the two-second error flash. Codes are decimal, so case 66 is 0x42 and case 68 is 0x44.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Reply that carries only a status in num. Unlike most branches, this one leaves
                // the TaskManager counters untouched and only calls GlobalMaster.RestoreStatus
                // before reporting the result.
                case 99:
                    // A num of 9 is handled as the failure result. Every other value, including 0,
                    // falls through to the success flash below.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice touches UI elements, so it is posted through MvvmLight's
                        // CheckBeginInvokeOnUI. That helper runs the action at once when the
                        // caller is already on the dispatcher thread and otherwise queues it
                        // there.
                        DispatcherHelper.CheckBeginInvokeOnUI(delegate
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // Success flash: a thread-pool task sets ShowSuccess, sleeps 1000 ms and
                    // clears it again. The sleep runs off the receive path, so parsing of the next
                    // packet is not held up. The same pattern, with ShowErr and 2000 ms, is used
                    // for errors throughout the method.
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    return;
                // Reads the whole payload as ASCII into OldProtocol. A payload shorter than 20
                // bytes, or a null one, is ignored and OldProtocol keeps its previous value.
                case 0:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The two Replace calls remove NUL padding and every space, including
                        // spaces inside the text. For example, the bytes of "V1 2" followed by two
                        // NULs become "V12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        return;
                    }
                    break;
                // Passes only the first payload byte to BmsInstance.InitPACKS, so the payload must
                // hold at least one byte. The counters are reset right after.
                case 144:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // This trio recurs after most successful decodes. It sets the selected
                        // pack's communication and TimeOutTimes entries to 0 and sets Analysed to
                        // true. These arrays are indexed by SerialConnectViewModel.SelectPack as
                        // it stands, whereas MonitoringData below is indexed by
                        // BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        return;
                    }
                    break;
                // Analog snapshot of the selected pack: total voltage, current, state values,
                // per-cell voltages and temperatures. The values are decoded into
                // MonitoringData[SelectPack - 1] and then exposed as CurrentMonitoringData.
                case 66:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the raw bytes. Its second argument is true only when
                        // the request's first PACKCOMMAND byte was 255. Only packs[0] is used,
                        // because index is fixed at 0.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 255, _rpack.adr, _rpack.InfoLen);
                        int index = 0;
                        // If parsing yields no first pack, control skips to the length-error log
                        // and errIndex increment further down, and no monitoring data changes.
                        if (packAnalog != null && packAnalog.packs != null && packAnalog.packs.Length > index && packAnalog.packs[index] != null)
                        {
                            // CurrentAdr is updated only once a pack has been decoded, so a packet
                            // that fails to parse leaves the previous address in place.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the raw cell values as a sanity check against the pack total
                            // reported in the same packet.
                            double cellVoltageSum = 0;
                            foreach (double cellVoltage in packAnalog.packs[index].SingleBatteryVoltages)
                            {
                                cellVoltageSum += cellVoltage;
                            }
                            // The cell sum must lie within 80% to 120% of PackAllVoltage, both in
                            // PACKAnalog's raw units. With a total of 52000 the window is 41600 to
                            // 62400: sixteen cells of 3250 sum to 52000 and pass, but a sum of
                            // 30000 is rejected. A total of 0 with no cells passes, because
                            // neither strict comparison holds.
                            if (cellVoltageSum < (packAnalog.packs[index].PackAllVoltage) * 0.8 || cellVoltageSum > (packAnalog.packs[index].PackAllVoltage) * 1.2)
                            {
                                // Logging depends on SysConfig.Log. On rejection, errIndex counts
                                // the discarded frame and the per-pack counters are left as they
                                // were, so this reply does not count as handled.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // The raw total is divided by 1000 and the current by 100. For
                            // example, 52000 becomes 52.0 and 1250 becomes 12.5.
                            // BmsInstance.SelectPack is used 1-based here, so it must be at least
                            // 1 for the index to be valid.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[index].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[index].PackCurrent / 100.0;
                            // SOH, SOC, cycle count and both capacities are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[index].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[index].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[index].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[index].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[index].PackFullyCapacity;
                            // The per-cell rows and the min/max statistics are refreshed only when
                            // the packet reports at least one cell. Otherwise the previous rows
                            // and statistics stay as they were.
                            if (packAnalog.packs[index].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection shown by the UI, so
                                // it is rebuilt on the dispatcher thread. The delegate captures
                                // packAnalog and may run after the min/max lines below have
                                // already executed.
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    // When rows already exist, each row's Alarm and IsBalanced
                                    // (set by command 68) are saved by position and reapplied
                                    // after the rebuild. This way a voltage refresh does not clear
                                    // alarm markings between 68 replies.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(singleBattery.Alarm);
                                            oldBalanced.Add(singleBattery.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < packAnalog.packs[index].BatteryNum; j++)
                                        {
                                            // Saved flags are reused only when the new cell count
                                            // does not exceed the old row count. For example, 16
                                            // old rows and 16 cells keep every flag, while 15 old
                                            // rows and 16 cells reset all rows to Normal and not
                                            // balanced. packs[0] is the same element as
                                            // packs[index] here.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j], (packAnalog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[j] : PACKData.AlarmEnum.Normal, (packAnalog.packs[0].BatteryNum <= oldBalanced.Count) ? oldBalanced[j] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill with no earlier rows: the two-argument
                                        // constructor is used, so alarm and balance start from its
                                        // defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int k = 0; k < packAnalog.packs[index].BatteryNum; k++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(k + 1, packAnalog.packs[index].SingleBatteryVoltages[k]));
                                        }
                                    }
                                });
                                // Max and Min run on the raw cell array right away on the calling
                                // thread, independently of the queued UI rebuild.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[index].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[index].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and +1 turns it into a
                                // 1-based cell number, so ties report the lowest-numbered cell.
                                // For [3300, 3350, 3350] the maximum 3350 gives cell 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is kept in the same raw units as the cell voltages.
                                // It is not scaled like AllVoltage.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // The temperature rows are rebuilt only when the packet reports at
                            // least one sensor. Otherwise the previous list stays.
                            if (packAnalog.packs[index].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    // Saved temperature alarms are reused per position whenever
                                    // that position existed before, so partial reuse is possible.
                                    // With 6 old rows and 8 new sensors, the first 6 keep their
                                    // alarm and the last 2 start as Normal, even though the labels
                                    // at those positions may now differ.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Labelling rule: every entry except the last two gets the
                                        // TemperatureHeader text plus a 1-based number, the
                                        // second-to-last gets the MOS header and the last gets the
                                        // ENV header. For TemperatureNum 6 this gives sensors 1 to
                                        // 4, then MOS, then ENV. For TemperatureNum 1, only the
                                        // ENV entry is produced.
                                        for (int l = 0; l < packAnalog.packs[index].TemperatureNum; l++)
                                        {
                                            if (l < packAnalog.packs[index].TemperatureNum - 2)
                                            {
                                                // Conversion: subtract 2730, multiply by 0.1 and
                                                // round to one decimal. Raw 2980 gives 25.0 and raw
                                                // 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (l + 1), Math.Round((packAnalog.packs[index].Temperatures[l] - 2730) * 0.1, 1), (l < oldAlarms.Count()) ? oldAlarms[l] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (l == packAnalog.packs[index].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[index].Temperatures[l] - 2730) * 0.1, 1), (l < oldAlarms.Count()) ? oldAlarms[l] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (l == packAnalog.packs[index].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[index].Temperatures[l] - 2730) * 0.1, 1), (l < oldAlarms.Count()) ? oldAlarms[l] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill with no earlier rows, so no alarms are
                                        // carried over and the constructor default applies.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int m = 0; m < packAnalog.packs[index].TemperatureNum; m++)
                                        {
                                            if (m < packAnalog.packs[index].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (m + 1), Math.Round((packAnalog.packs[index].Temperatures[m] - 2730) * 0.1, 1)));
                                            }
                                            else if (m == packAnalog.packs[index].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[index].Temperatures[m] - 2730) * 0.1, 1)));
                                            }
                                            else if (m == packAnalog.packs[index].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[index].Temperatures[m] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData points at the same object as the pack's slot,
                            // so later writes to the slot show through it. The queued rebuilds of
                            // its collections may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The counters are reset only on this success path. Rejected or
                            // unparsable 66 replies leave them unchanged.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            return;
                        }
                        // Reached when PACKAnalog produced no usable first pack. The frame is
                        // logged if enabled and counted in errIndex.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        return;
                    }
                    break;
                // Alarm and status reply for the selected pack. Its per-cell and per-sensor alarms
                // attach to the rows built by command 66, and its status bytes drive PackStates
                // and the three status texts.
                case 68:
                    if (_rpack.Bytes != null)
                    {
                        // The whole decode runs inside try, so any exception from PACKAlarms, an
                        // index or a status helper is logged (when enabled) and added to errIndex
                        // instead of escaping.
                        try
                        {
                            // The second constructor argument is always false here, unlike command
                            // 66, which derives it from PACKCOMMAND.
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int index = 0;
                            // A missing first pack is logged and counted, and the break leaves the
                            // method without touching any state or counters.
                            if (packAlarms == null || packAlarms.packs[index] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // VAlarm takes the pack-level total-voltage alarm value as decoded.
                            BmsInstance.VAlarm = packAlarms.packs[index].PACKAllVoltage;
                            // BalancedStatus2Array turns the two equalisation bytes into one flag
                            // per cell position. The loop below reads it by cell index.
                            bool[] balancedArray = BalancedStatus2Array(new byte[2]
                            {
                                packAlarms.packs[index].EqualisationStates1,
                                packAlarms.packs[index].EqualisationStates2
                            });
                            // The cell alarms are applied only when their count equals the number
                            // of rows command 66 built. A 68 reply that arrives before the first
                            // 66, or one whose count differs, leaves the rows unchanged. These row
                            // writes happen on this thread, not the dispatcher.
                            if (packAlarms.packs[index].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[index].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[index].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[index].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedArray[i];
                                }
                            }
                            // The same count rule applies to temperatures. The count includes the
                            // MOS and ENV entries, and Temperatures may still be waiting for a
                            // queued 66 rebuild when this line compares counts.
                            if (packAlarms.packs[index].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[index].TemperatureAlarms.Length)
                            {
                                for (int j = 0; j < packAlarms.packs[index].TemperatureAlarms.Length; j++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = packAlarms.packs[index].TemperatureAlarms[j];
                                }
                            }
                            // The counters are reset after the alarms are applied but before the
                            // status bits below. An exception later in the block therefore leaves
                            // them reset while errIndex is still incremented.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Bit 0x80 of ProtectStates2 marks the pack as fully charged.
                            BmsInstance.PackStates.FullyCharge = (packAlarms.packs[index].ProtectStates2 & 0x80) == 128;
                            // InstructionsStates bits: 0x02 is the charge MOS, 0x04 the discharge
                            // MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit. For example, 0x26
                            // sets charge, discharge and ACin true and heater and Limit false.
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[index].InstructionsStates & 2) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[index].InstructionsStates & 4) == 4);
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[index].InstructionsStates & 0x80) == 128);
                            BmsInstance.PackStates.ACin = (packAlarms.packs[index].InstructionsStates & 0x20) == 32;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[index].InstructionsStates & 1) == 1;
                            // The current-direction flags come from the sign of SelectCurrent from
                            // the latest 66 reply, not from this packet. A current of exactly 0
                            // makes both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                            // ControlStates is partly inverted: a clear 0x20 bit means the LED
                            // alarm is enabled and a clear 0x10 bit means limiting is enabled,
                            // while a set 0x01 bit enables the beeper. For example, 0x21 gives LED
                            // false, limit true and beeper true.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[index].ControlStates & 0x20) != 32);
                            BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[index].ControlStates & 0x10) != 16);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[index].ControlStates & 1) == 1);
                            // The status texts are stored per pack slot through GetFaultStr,
                            // GetProtectStr and GetAlarmStr, then copied into the Current fields
                            // that the selected pack's display reads.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[index].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[index].ProtectStates1, packAlarms.packs[index].ProtectStates2, packAlarms.packs[index].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[index].AlarmStates1, packAlarms.packs[index].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // One-shot initialisation. The first successful 68 reply after
                            // DefaultStatus is set makes the system config "0x99_0809" true when
                            // ControlStates bit 0x08 is clear. Clearing DefaultStatus means later
                            // replies leave that setting alone until it is set again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 8) != 8;
                                DefaultStatus = false;
                            }
                            // Here RestoreStatus is reached only when the whole decode succeeds.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Firmware version reply. The counters are reset before decoding, so they count as
                // reset even if the decode then throws.
                case 193:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Takes exactly the first 20 bytes as ASCII, so the payload must hold at
                        // least 20 bytes. Encoding.GetString throws when the count exceeds the
                        // array. NULs and spaces are then stripped.
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                        BmsInstance.CurrentAdr = _rpack.adr;
                        return;
                    }
                    break;
                // Identification reply. The first 20 characters become BMSInfo and any characters
                // after them become PACKInfo.
                case 194:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Half of InfoLen gives the number of payload characters read. For
                        // example, InfoLen 80 gives 40 characters, split into 20 for BMS and 20
                        // for PACK. InfoLen 40 gives 20, so there is no pack part.
                        int payloadLength = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packInfoLength = payloadLength - 20;
                        byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // Each character is taken by Substring from an ASCII decode of the whole
                        // payload. The payload must therefore decode to at least payloadLength
                        // characters, or Substring throws.
                        for (int i = 0; i < payloadLength; i++)
                        {
                            if (i <= 19)
                            {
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
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the payload is longer than 20 characters.
                        // Otherwise it keeps the value from an earlier reply.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                        return;
                    }
                    break;
                // One stored board record per reply, appended to BoardData. An empty or null
                // payload, or any decode exception, clears IsReadBoardRecords.
                case 161:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload clears IsReadBoardRecords and adds no record.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Every record is tagged as pack 1, whatever pack was selected.
                            SinglePackData singlePackData = new SinglePackData();
                            singlePackData.PackNo = 1;
                            int offset = 0;
                            string dataTime = string.Empty;
                            // Timestamp text: the first byte plus 2000 gives the year, and the
                            // other five fields are appended without zero padding, so a month byte
                            // of 3 shows as "3". The time reply (177) pads with D2 instead.
                            dataTime += (_rpack.Bytes[offset++] + 2000);
                            dataTime += "-";
                            dataTime += _rpack.Bytes[offset++];
                            dataTime += "-";
                            dataTime += _rpack.Bytes[offset++];
                            dataTime += " ";
                            dataTime += _rpack.Bytes[offset++];
                            dataTime += ":";
                            dataTime += _rpack.Bytes[offset++];
                            dataTime += ":";
                            dataTime += _rpack.Bytes[offset++];
                            singlePackData.DataTime = dataTime;
                            // Index is 1-based and taken from BoardData's count at parse time. The
                            // record itself is only added later on the UI thread.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                            // The count byte is followed by that many big-endian 16-bit cell
                            // voltages. Every read advances offset, so the field order below must
                            // match the board's record layout exactly.
                            byte cellCount = _rpack.Bytes[offset++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                singlePackData.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                            }
                            // Temperature records use the same 2730 offset as command 66 but
                            // divide by 10 without rounding. Raw 2985 gives 25.5.
                            byte temperatureCount = _rpack.Bytes[offset++];
                            for (int j = 0; j < temperatureCount; j++)
                            {
                                ushort rawTemperature = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                                double temperature = (rawTemperature - 2730) / 10.0;
                                singlePackData.Temperatures.Add(temperature);
                            }
                            // Current is read as a signed 16-bit value and divided by 100: bytes
                            // 0xFF 0x38 give -200, which becomes -2.0. Total voltage is divided by
                            // 1000, and both capacities are multiplied by 10.
                            singlePackData.Current = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
                            singlePackData.TotalVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
                            singlePackData.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            singlePackData.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            // The ratio is rounded to a whole percent and clamped to the range 0
                            // to 100, so an out-of-range capacity pair cannot push SOC outside it.
                            double soc = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0);
                            if (soc > 100.0)
                            {
                                soc = 100.0;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0.0;
                            }
                            singlePackData.SOC = soc;
                            // Five state bytes follow in fixed order: two protection bytes, one
                            // fault byte and two alarm bytes. The later GetFaultStr, GetProtectStr
                            // and GetAlarmStr calls decode them into text.
                            byte protectState1 = _rpack.Bytes[offset++];
                            byte protectState2 = _rpack.Bytes[offset++];
                            byte faultState = _rpack.Bytes[offset++];
                            byte alarmState1 = _rpack.Bytes[offset++];
                            byte alarmState2 = _rpack.Bytes[offset++];
                            byte instructionState = 0;
                            // The instruction-state byte is optional. Shorter records leave it at 0
                            // instead of throwing.
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                instructionState = _rpack.Bytes[offset++];
                            }
                            // Max and Min need at least one cell. A record with a cell count of 0
                            // makes them throw, which the catch below turns into the end of record
                            // reading.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            singlePackData.ErrMsg = GetFaultStr(faultState);
                            singlePackData.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                            singlePackData.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                            // Until isGenedSaveRecordsCloumn is true, each record sends a
                            // GenBoardColumn message carrying its cell and sensor counts. This
                            // method never sets that flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the UI, so the add happens on the dispatcher
                            // thread. The ScrollLast1 message follows the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                BmsInstance.BoardData.Add(singlePackData);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // Controller clock reply: six bytes for year (plus 2000), month, day, hour, minute
                // and second. Each field after the year is padded to two digits, so a minute byte
                // of 5 shows as "05".
                case 177:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        string bmsTime = string.Empty;
                        bmsTime += (_rpack.Bytes[0] + 2000);
                        bmsTime = bmsTime + "-" + _rpack.Bytes[1].ToString("D2");
                        bmsTime = bmsTime + "-" + _rpack.Bytes[2].ToString("D2");
                        bmsTime = bmsTime + " " + _rpack.Bytes[3].ToString("D2");
                        bmsTime = bmsTime + ":" + _rpack.Bytes[4].ToString("D2");
                        bmsTime = bmsTime + ":" + _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = bmsTime;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;
                // Write acknowledgement for step 1 of a 15-step settings transfer. Writes come
                // back as even codes and their reads as the next odd code, except 168/160 and
                // 230/231. A nonzero num clears ShowExecuting and flashes ShowErr for 2 s, but the
                // step text still advances.
                case 208:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // ReadStatu shows the localised Writing text followed by the step, for
                        // example "(1/15)".
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                        return;
                    }
                    break;
                // Read reply for step 1, decoded into FormCfg1[0]. The layout is 8 bytes: an
                // enable byte, then warning, protect and recovery as big-endian 16-bit values,
                // then one delay byte. The values are parsed even when num is nonzero.
                case 209:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Threshold values are divided by 1000, rounded to three decimals and
                        // formatted with F3. Raw 3650 becomes "3.650". The F3 format uses the
                        // current culture's decimal separator.
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[offset++];
                        // The delay byte is multiplied by 100, so 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        return;
                    }
                    break;
                // Write acknowledgement for step 2, handled the same way as step 1.
                case 210:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                        return;
                    }
                    break;
                // Read reply for step 2, decoded into FormCfg1[1] with the same 8-byte layout and
                // scaling as step 1.
                case 211:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        return;
                    }
                    break;
                // Write acknowledgement labelled step 4. The step labels follow the transfer order
                // rather than code order, so 214 is step 3 and 212 is step 4.
                case 212:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                        return;
                    }
                    break;
                // Read reply for step 4, decoded into FormCfg1[2] with the same 8-byte layout and
                // scaling.
                case 213:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        return;
                    }
                    break;
                // Write acknowledgement for step 3.
                case 214:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                        return;
                    }
                    break;
                // Read reply for step 3, decoded into FormCfg1[3] with the same 8-byte layout and
                // scaling.
                case 215:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        return;
                    }
                    break;
                // Write acknowledgement for step 5.
                case 216:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                        return;
                    }
                    break;
                // Read reply for step 5, decoded into BmsCfgs[0]. The layout is 6 bytes: enable,
                // warning, protect and delay, with no recovery field. Warning and protect are
                // passed to SetValue unscaled.
                case 217:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        int offset = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        var delay = _rpack.Bytes[offset++];
                        // The delay byte is multiplied by 100, as in the FormCfg1 replies.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        return;
                    }
                    break;
                // Write acknowledgement for step 6.
                case 218:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                        return;
                    }
                    break;
                // Read reply for step 6, decoded into BmsCfgs[2]. BmsCfgs[1] is filled by command
                // 175 instead. Both thresholds are read as signed 16-bit values and stored as
                // their magnitude: 0xFF38 gives -200, stored as 200. A raw 0x8000 (-32768) makes
                // Math.Abs throw OverflowException.
                case 219:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        int offset = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        var protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        return;
                    }
                    break;
                // Write acknowledgement for step 9.
                case 220:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                        return;
                    }
                    break;
                // Read reply for step 9. The layout is 13 bytes: one enable byte, then three
                // 16-bit values for FormCfg2[0] and three for FormCfg2[2]. The single enable byte
                // controls both rows.
                case 221:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        var chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Temperature thresholds are divided by 10, rounded to two decimals, then
                        // have 273 subtracted, formatted with F2. Raw 3230 gives "50.00" and raw
                        // 2530 gives "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273.0).ToString("F2"));
                        var chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own, so it mirrors FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273.0).ToString("F2"));
                        var dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
                        return;
                    }
                    break;
                // Write acknowledgement for step 10.
                case 222:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                        return;
                    }
                    break;
                // Read reply for step 10, decoded into FormCfg2[1] and FormCfg2[3] with the same
                // 13-byte layout and temperature scaling as step 9.
                case 223:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        var chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273.0).ToString("F2"));
                        var chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273.0).ToString("F2"));
                        var dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
                        return;
                    }
                    break;
                // Write acknowledgement for step 7.
                case 226:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                        return;
                    }
                    break;
                // Read reply for step 7. The layout is 3 bytes with no enable byte: a signed
                // 16-bit threshold stored as its magnitude in BmsCfgs[2].Configs[3], then a delay
                // byte scaled by 25. For example, 40 becomes 1000.
                case 227:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        int offset = 0;
                        var protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                        return;
                    }
                    break;
                // Write acknowledgement for step 11.
                case 228:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                        return;
                    }
                    break;
                // Read reply for step 11. Only the first byte is read; it is multiplied by 25 and
                // stored in BmsCfgs[2].Configs[5]. offset is not advanced because nothing follows.
                case 229:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        int offset = 0;
                        byte delay = _rpack.Bytes[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                        return;
                    }
                    break;
                // Write acknowledgement for step 13.
                case 168:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                        return;
                    }
                    break;
                // Read reply for step 13. The layout is 4 bytes: a voltage divided by 1000 into
                // BmsCfgs[3].Configs[2] (raw 3400 becomes 3.4), then a raw 16-bit delay into
                // Configs[3].
                case 160:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        int offset = 0;
                        var voltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);
                        var delay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);
                        return;
                    }
                    break;
                // Write acknowledgement for step 12.
                case 181:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                        return;
                    }
                    break;
                // Read reply for step 12. The layout is 4 bytes: a voltage divided by 1000 into
                // BmsCfgs[3].Configs[0], then an unscaled 16-bit difference into Configs[1].
                case 182:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        int offset = 0;
                        var voltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000.0);
                        var voltageDifference = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(voltageDifference);
                        return;
                    }
                    break;
                // Write acknowledgement for step 8.
                case 174:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                        return;
                    }
                    break;
                // Read reply for step 8. The layout is 5 bytes: a cut-off voltage divided by 1000
                // into BmsCfgs[1].Configs[0], a raw 16-bit cut-off current into Configs[1], then
                // one byte into Configs[2].
                case 175:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        int offset = 0;
                        var cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        var cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        var lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                        return;
                    }
                    break;
                // Write acknowledgement for step 14.
                case 224:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                        return;
                    }
                    break;
                // Read reply for step 14, decoded into FormCfg2[4]. The layout is 7 bytes: an
                // enable byte, then three 16-bit temperatures with the divide-by-10, minus-273
                // conversion.
                case 225:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;
                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
                        return;
                    }
                    break;
                // Final write acknowledgement. Unlike earlier steps, it clears ShowExecuting
                // whatever num is, and it empties ReadStatu instead of showing a step number.
                case 230:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        return;
                    }
                    break;
                // Final read reply. It also clears ShowExecuting and the progress text. The layout
                // is 13 bytes: one enable byte, three values for FormCfg2[6], then three for
                // FormCfg2[5]. FormCfg2[5] mirrors FormCfg2[6]'s enable.
                case 231:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        int offset = 0;
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
                        var highWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var highProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273.0).ToString("F2"));
                        var highRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var lowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var lowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273.0).ToString("F2"));
                        var lowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273.0).ToString("F2"));
                        return;
                    }
                    break;
                // Capacity reply. The layout is 6 bytes: remaining, full and design capacity, each
                // a 16-bit value multiplied by 10 and assigned to SystemCfgs[5] through the
                // SetValue property. Raw 500 becomes 5000.
                case 166:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        var remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        var fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        var designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;
                // Start-up current reply. The first two bytes, as an unscaled 16-bit value, go
                // into SystemCfgs[3].Configs[0], followed by the success flash.
                case 237:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        var startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;
                // Protocol selection reply by code. Only an exactly 3-byte payload is decoded: CAN
                // code, RS485 code, then mode. Any other length sets all three settings to -1.
                case 235:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length == 3)
                        {
                            byte canCode = _rpack.Bytes[offset++];
                            byte rs485Code = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                            // Codes are mapped to their position in CANProtocolCodes and
                            // RS485ProtocolCodes. The loops have no break, so the last matching
                            // entry wins, and an unmatched code leaves the previous index
                            // unchanged. The mode byte is stored as received.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
                            {
                                if (RS485ProtocolCodes[j].Code == rs485Code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
                                }
                            }
                            return;
                        }
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                        return;
                    }
                    break;
                // Protocol list reply. The layout is a CAN count, that many serial bytes, an RS485
                // count, then that many serial bytes. The entries are appended without clearing
                // the lists first, so a repeated reply extends them. Names for these serials
                // arrive later through command 97.
                case 96:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        byte canCount = _rpack.Bytes[offset++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        byte rs485Count = _rpack.Bytes[offset++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int j = 0; j < rs485Count; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        return;
                    }
                    break;
                // Protocol name reply for one list. It calls RestoreStatus but does not reset the
                // TaskManager counters. PACKCOMMAND holds the request bytes: [0] selects the
                // decoding, [1] the list and [2] the expected entry count.
                case 97:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        byte nameCount = _rpack.Bytes[offset++];
                        bool isChinese = _rpack.PACKCOMMAND[0] == 0;
                        // The decoded entry count must equal the requested count in
                        // PACKCOMMAND[2]. Otherwise nothing is parsed and control reaches the
                        // final break.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] equal to 1 selects the RS485 list; any other value
                            // selects the CAN list.
                            ObservableCollection<ProtocolItem> protocolList = ((_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
                            for (int i = 0; i < nameCount; i++)
                            {
                                // Each entry is one serial byte followed by name bytes up to a NUL
                                // terminator or the end of the payload. offset therefore stays
                                // aligned only if every name is NUL-terminated.
                                byte protocolNumber = _rpack.Bytes[offset++];
                                string protocolName = "";
                                if (isChinese)
                                {
                                    // When PACKCOMMAND[0] is 0, each byte is decoded on its own as
                                    // ASCII. Encoding.ASCII turns any byte above 0x7F into '?'.
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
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
                                        byte nameByte = _rpack.Bytes[offset++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }
                                    // The hex string starts with "E" exactly when the first byte
                                    // is 0xE0 to 0xEF, the lead byte of a three-byte UTF-8
                                    // sequence. In that case the name is decoded as UTF-8;
                                    // otherwise it is decoded as GB2312. For example, a first byte
                                    // of 0xE5 selects UTF-8 and 0xC4 selects GB2312. An empty name
                                    // goes to GB2312 and yields "".
                                    string hex = BitConverter.ToString(nameBytes.ToArray()).Replace("-", "");
                                    if (hex.StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        Encoding gb2312 = Encoding.GetEncoding("GB2312");
                                        protocolName = gb2312.GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names attach to entries listed by command 96, matched by
                                // ProtocolSerial with the first match winning. A name whose serial
                                // is not in the list is dropped.
                                ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                            return;
                        }
                    }
                    break;
                // Current protocol selection by serial number. Only a 2-byte payload of CAN serial
                // then RS485 serial is decoded; each serial is mapped to its position in the lists
                // built by command 96.
                case 98:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length == 2)
                        {
                            byte canSerial = _rpack.Bytes[offset++];
                            // The first entry with a matching serial wins. An unmatched serial
                            // leaves the previous index unchanged.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = _rpack.Bytes[offset++];
                            for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                            {
                                if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths of this reply, which is distinct
                            // from the -1 and raw byte values that command 235 stores.
                            BmsInstance.ProtocolSetting.Mode = -2;
                            return;
                        }
                        // Any payload length other than 2 sets both protocol indexes to -1.
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -2;
                        return;
                    }
                    break;
                // Calls RestoreStatus for any non-null payload. The payload is examined further
                // only when num is 0, it is longer than 25 bytes and it starts with byte 229.
                case 255:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
                            {
                                byte[] expectedPrefix = new byte[25]
                                {
                                    229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
                                    173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
                                    188, 230, 152, 175, 58
                                };
                                // If the first 25 bytes equal the fixed table, the success flash
                                // is shown. If they differ, the error flash is shown. Payloads of
                                // any other shape produce no flash.
                                if (_rpack.Bytes.Take(25).SequenceEqual(expectedPrefix))
                                {
                                    Task.Factory.StartNew(delegate
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    return;
                                }
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                        }
                    }
                    break;
                // Fallback for all other command codes with a payload. A nonzero num calls
                // RestoreStatus and shows the error flash without resetting counters. A zero num
                // resets the counters and shows the success flash, and RestoreStatus is not called
                // on that path.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }
    }
}
