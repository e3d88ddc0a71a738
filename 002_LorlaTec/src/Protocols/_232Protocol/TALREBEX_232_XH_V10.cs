/*
 * Decodes reply frames from a battery management unit received over the serial link and writes the
 * decoded values into the shared BmsInstance state the views read. AnalyseData switches on the
 * frame's command byte. Most branches first zero the selected pack's entries in
 * TaskManager.communication and TaskManager.TimeOutTimes and set TaskManager.Analysed, then walk
 * _rpack.Bytes with a running offset, reading 16-bit words high byte first. Collections the view
 * shows are rebuilt through DispatcherHelper so they change on the UI thread, while scalar values
 * are assigned on the calling thread. Short success and error flags are pulsed from background
 * tasks, and the 0xD0–0xE7 replies plus several 0xAx/0xBx replies step a fifteen-part progress
 * text in ReadStatu.
 */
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

namespace LorlaTec.Protocols._232Protocol;
public partial class TALREBEX_232_XH_V10 : RS232Protocal
{
    /// <summary>
    /// Handles one received frame. The command byte picks the case, and _rpack.num carries a
    /// status: in most setting replies a nonzero num triggers the error pulse instead of success. A
    /// null Bytes buffer makes nearly every case do nothing except break. Commands not listed fall
    /// to the default case, which only reports success or failure.
    /// </summary>
    public override void AnalyseData(RecivePack _rpack)
    {
        // Each case ends with break. Only 0x42 can leave early, through a return when its voltage
        // check fails, which skips all its later updates.
        switch (_rpack.cmd)
        {
            // Reply to a switching command. num 0x09 is treated as failure and shows an error
            // notice, and any other num counts as success and pulses ShowSuccess.
            case 0x63:
                if (_rpack.num == 0x09)
                {
                    // RestoreStatus runs in both branches before any feedback is shown, so the
                    // busy state ends whether the device accepted or refused.
                    GlobalMaster.RestoreStatus();
                    // Notice.Show is a UI call, so it is routed through CheckBeginInvokeOnUI,
                    // which runs it at once when already on the UI thread and otherwise queues it
                    // on the dispatcher. The header text comes from GlobalMaster and the title
                    // from ResourceManager.
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    // The success flag is raised, held for 1000 ms on a pool thread and lowered
                    // again. The Sleep therefore never blocks the thread that is decoding frames.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            // Accepted only when at least 20 bytes arrived. Shorter or null buffers leave
            // OldProtocol as it was.
            case 0x00:
                if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                {
                    GlobalMaster.RestoreStatus();
                    // The whole buffer is read as ASCII and every NUL and space removed, so a
                    // padded "AB 1" followed by NULs becomes "AB1".
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                }
                break;
            case 0x90:
                #region Analysis software protocol
                // Only the first payload byte is used. It is handed to InitPACKS, and the
                // TaskManager bookkeeping is updated only when a buffer is present.
                if (_rpack.Bytes != null)
                {
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // communication is indexed by SerialConnectViewModel.SelectPack directly,
                    // while MonitoringData below is indexed by BmsInstance.SelectPack minus one.
                    // The two indexes come from different objects.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                }
                break;
            #endregion
            // Live analog data for the selected pack: total values, per-cell voltages and
            // temperatures. A frame is rejected when the cell voltages do not add up to roughly
            // the reported total.
            case 0x42:
                if (_rpack.Bytes != null)
                {
                    // PACKAnalog does the byte-level decoding from the payload, the frame address
                    // and InfoLen. Only packs[0] is read below.
                    PACKAnalog PACKAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    // A null packs[0] counts as a length error. The else branch logs it when
                    // logging is on and increments errIndex, and no pack state is touched.
                    if (PACKAnalog != null && PACKAnalog.packs[0] != null)
                    {
                        // Fv sums the raw per-cell values in the same units as PackAllVoltage, so
                        // the two can be compared before any scaling.
                        var Fv = 0d;
                        // CurrentAdr is set before the plausibility check, so even a frame
                        // rejected below updates it.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (var item in PACKAnalog.packs[0].SingleBatteryVoltages)
                        {
                            Fv = Fv + item;
                        }
                        // The sum must lie within 80%–120% of the reported total. For example, 16
                        // cells at 3300 give Fv = 52800; a total of 53000 allows 42400–63600, so
                        // the frame passes. A total of 70000 would need at least 56000 and is
                        // rejected.
                        if (Fv < PACKAnalog.packs[0].PackAllVoltage * 0.8 || Fv > PACKAnalog.packs[0].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                // The log line is written only when SysConfig.Log is true, and
                                // errIndex grows either way.
                                LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                            }
                            // errIndex counts rejected frames. The return skips every update
                            // below, including the TaskManager resets at the end of this case.
                            BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                            return;
                        }
                        // MonitoringData is zero-based while SelectPack starts at 1, hence
                        // SelectPack - 1 throughout. The raw total is divided by 1000: 53000
                        // becomes 53.0.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = PACKAnalog.packs[0].PackAllVoltage / 1000.0;
                        // The current keeps its sign after division by 100: raw -250 becomes -2.5.
                        // The 0x44 branch later reads this value to set the charge and discharge
                        // direction flags.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = PACKAnalog.packs[0].PackCurrent / 100.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = PACKAnalog.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = PACKAnalog.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = PACKAnalog.packs[0].Cycles;
                        // Capacities, cycles, SOC and SOH are copied as decoded, with no scaling.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = PACKAnalog.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = PACKAnalog.packs[0].PackFullyCapacity;
                        // The independent voltage and current use the same /1000 and /100 scaling
                        // as the pack totals.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = PACKAnalog.packs[0].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = PACKAnalog.packs[0].IndependentCurrent / 100.0;
                        // With zero cells, the cell list, extremes and voltage difference keep
                        // their values from the previous frame.
                        if (PACKAnalog.packs[0].BatteryNum > 0)
                        {
                            // The rebuild is queued on the UI thread and captures PACKAnalog, so
                            // it can run after the extremes below have already been assigned on
                            // this thread.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When a list already exists, each cell's Alarm and IsBalanced are
                                // saved first. This lets the values set by the last 0x44 reply
                                // survive the rebuild.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    var balances = new ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        alarms.Add(item.Alarm);
                                        balances.Add(item.IsBalanced);
                                    }
                                    // The existing collection is cleared and refilled rather than
                                    // replaced, giving one entry per reported cell, numbered from
                                    // 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < PACKAnalog.packs[0].BatteryNum; i++)
                                    {
                                        // Saved alarm and balance values are reused only when
                                        // BatteryNum is no more than the old count. For example,
                                        // 16 saved entries and 16 cells keeps them, while 15 saved
                                        // and 16 new resets every cell to alarm 0 and not
                                        // balanced.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, PACKAnalog.packs[0].SingleBatteryVoltages[i], PACKAnalog.packs[0].BatteryNum <= alarms.Count ? (PACKData.AlarmEnum)alarms[i] : 0, PACKAnalog.packs[0].BatteryNum <= balances.Count ? balances[i] : false, false));
                                    }
                                }
                                else
                                {
                                    // First fill: cells get default alarm and balance values from
                                    // the shorter constructor.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < PACKAnalog.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, PACKAnalog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                }
                            });
                            // The extremes come straight from the decoded array, not the rebuilt
                            // list, so they do not depend on when the queued UI work runs.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = PACKAnalog.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = PACKAnalog.packs[0].SingleBatteryVoltages.Min();
                            // IndexOf returns the first matching position, and plus one gives a
                            // one-based cell number. For [3300, 3310, 3290], the max is 3310 at
                            // cell 2, the min is 3290 at cell 3, and the difference is 20.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(PACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(PACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        // With zero sensors the temperature list keeps its previous entries.
                        if (PACKAnalog.packs[0].TemperatureNum > 0)
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // As with cells, old temperature alarms are saved. Here each index
                                // i reuses its alarm whenever i is below the saved count, with no
                                // check on the total.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        alarms.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < PACKAnalog.packs[0].TemperatureNum; i++)
                                    {
                                        // Sensor order is fixed: all but the last two are numbered
                                        // sensors, the second-to-last is MOS and the last is ENV.
                                        // With 6 sensors, indices 0–3 get headers 1–4, index 4 MOS
                                        // and index 5 ENV.
                                        if (i < PACKAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            // Raw minus 2730, times 0.1, rounded to one decimal:
                                            // 2980 gives 25.0 and 2700 gives -3.0. The same
                                            // conversion is used for all three sensor kinds.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((PACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? (PACKData.AlarmEnum)alarms[i] : 0));
                                        }
                                        else if (i == PACKAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? (PACKData.AlarmEnum)alarms[i] : 0));
                                        }
                                        else if (i == PACKAnalog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? (PACKData.AlarmEnum)alarms[i] : 0));
                                        }
                                    }
                                }
                                else
                                {
                                    // Fresh list: same naming and conversion, with alarms left at
                                    // their constructor default.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < PACKAnalog.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < PACKAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((PACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == PACKAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == PACKAnalog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }
                        // The selected pack's entry is published as CurrentMonitoringData after
                        // all scalar fields are set.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        // These TaskManager updates are reached only when the frame passed both
                        // the length and the voltage checks.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    else
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                    }
                }
                break;
            case 0x44:
                if (_rpack.Bytes != null)
                {
                    // Any exception while decoding alarms is caught below, logged when enabled,
                    // and counted in errIndex like a rejected frame.
                    try
                    {
                        // PACKAlarms decodes the status frame. Only packs[0] is used, mirroring
                        // the 0x42 branch.
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (alarms != null && alarms.packs[0] != null)
                        {
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                            // BalancedStatus2Array turns the two equalisation bytes into per-cell
                            // flags, indexed in step with the cell list.
                            var oldBalancedStatus = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Alarms and balance flags are applied only when the cell count
                            // matches the list built by 0x42. Before the first 0x42 reply, or
                            // after the cell count changes, they are skipped until the counts
                            // agree again.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = oldBalancedStatus[i];
                                }
                            }
                            // Temperature alarms follow the same rule: the list from 0x42 must
                            // have exactly as many sensors as the alarm array.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit 7 of ProtectStates2 alone sets FullyCharge: 0x80 or 0x81 give
                            // true, 0x7F gives false.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80 ? true : false;
                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin, 0x01 Limit. For example, 0x86 turns on charge
                            // MOS, discharge MOS and heater, and leaves ACin and Limit off.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02 ? true : false);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04 ? true : false);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20 ? true : false;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x1) == 0x1 ? true : false;
                            // Direction comes from the current stored by the last 0x42 reply, not
                            // from this frame: positive means charge, negative means discharge,
                            // and zero sets neither flag.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // In ControlStates, bits 0x20 and 0x10 are inverted (set means
                            // disabled) while bit 0x01 is used as is. For example, 0x21 gives LED
                            // alarm off, limit on and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) == 0x20 ? false : true);
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) == 0x10 ? false : true);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x1) == 0x1);
                            // Fault, protection and warning texts are stored per pack, then copied
                            // to the Current* properties for the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            // GetProtectStr takes InstructionsStates as a third byte besides the
                            // two protect bytes.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus acts as a one-shot. The system config entry is filled
                            // from ControlStates bit 0x08 (inverted) on the first successful
                            // reply, then the flag is cleared so later replies leave it alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 0x08) == 0x08 ? false : true;
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only on this success path; a failed decode leaves
                            // the busy state as it was.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    catch (Exception e)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog($"解析44命令失败,丢弃，" + e);
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                }
                break;
            case 0xC1:
                // 应答版本号
                if (_rpack.Bytes != null)
                {
                    // Firmware version reply.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // Exactly the first 20 bytes are decoded, with NULs and spaces removed. The
                    // payload must hold at least that many bytes.
                    var version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = version;
                }
                break;
            case 0xC6:
                // 应答版本号
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // The last 10 bytes are the hardware string and everything before them is the
                    // software string. A 30-byte reply splits 20 + 10, and the payload needs at
                    // least 10 bytes.
                    var version = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length - 10).Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = version;
                    var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, _rpack.Bytes.Length - 10, 10).Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = hardwareVersion;
                }
                break;
            case 0xC2:
                //应答BMS信息，兼容PBMS信息
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // InfoLen / 2 is taken as the number of characters to read. For example,
                    // InfoLen 80 gives 40 characters: 20 for bmsInfo and 20 for packInfo.
                    var valueUnit = _rpack.InfoLen / 2;
                    byte[] BMSBytes = new byte[20];
                    var flag = false;
                    var packLenght = valueUnit - 20;
                    byte[] packBytes = new byte[Math.Max(packLenght, 0)];
                    string bmsInfo = string.Empty;
                    string packInfo = string.Empty;
                    for (int i = 0; i < valueUnit; i++)
                    {
                        // The first 20 characters go to bmsInfo. The payload must decode to at
                        // least valueUnit characters, because Substring(i, 1) reads up to index
                        // valueUnit - 1.
                        if (i <= 19)
                        {
                            var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            bmsInfo += temp;
                        }
                        else
                        {
                            // flag records that the reply went past the 20 BMS characters.
                            flag = true;
                            if (i - 20 < packLenght)
                            {
                                var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packInfo += temp;
                            }
                        }
                    }
                    bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                    // PACKInfo is replaced only when flag is set, so a reply of 20 characters or
                    // fewer keeps the previous pack text while BMSInfo is always overwritten.
                    if (flag)
                    {
                        packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = packInfo;
                    }
                    BmsInstance.BMSInfo = bmsInfo;
                }
                break;
            #region Board Records
            case 0xA1:
                if (_rpack.Bytes != null)
                {
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    tm.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    tm.Analysed = true;
                    tm.TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // An empty payload ends the record download by clearing IsReadBoardRecords;
                    // the TaskManager updates above still happen.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    // A record shorter than its own counts say throws while indexing. The catch
                    // handles that the same way as the empty case, ending the download.
                    try
                    {
                        var bytes = _rpack.Bytes;
                        SinglePackData data = new SinglePackData();
                        // PackNo is fixed at 1 for every board record.
                        data.PackNo = 1;
                        int offset = 0;
                        string dt = string.Empty;
                        // The record starts with six bytes: year offset from 2000, then month,
                        // day, hour, minute and second. They are appended as plain numbers without
                        // zero padding, unlike 0xB1.
                        dt += bytes[offset++] + 2000;
                        dt += "-";
                        dt += bytes[offset++];
                        dt += "-";
                        dt += bytes[offset++];
                        dt += " ";
                        dt += bytes[offset++];
                        dt += ":";
                        dt += bytes[offset++];
                        dt += ":";
                        dt += bytes[offset++];
                        data.DataTime = dt;
                        // The index is the current BoardData count plus one, read before this
                        // record is added on the UI thread.
                        data.Index = BmsInstance.BoardData.Count() + 1;
                        {
                            // Cell block: a count byte, then that many 16-bit words, high byte
                            // first. C# evaluates the left offset++ first, so 0x0C 0xE4 gives
                            // 3300.
                            var len = bytes[offset++];
                            for (int i = 0; i < len; i++)
                            {
                                data.SingleBMSVoltages.Add((bytes[offset++] << 8) + bytes[offset++]);
                            }
                        }
                        {
                            // Temperature block: a count byte, then words converted as (raw -
                            // 2730) / 10.0, so 2980 gives 25.0.
                            var len = bytes[offset++];
                            for (int i = 0; i < len; i++)
                            {
                                var temp = ((bytes[offset++] << 8) + bytes[offset++] - 2730) / 10.0;
                                data.Temperatures.Add(temp);
                            }
                        }
                        // The cast to short makes the current signed before scaling: 0xFF38 gives
                        // -200, which becomes -2.0.
                        data.Current = (short)((bytes[offset++] << 8) + bytes[offset++]) / 100.0;
                        // The total voltage word is divided by 1000: 53000 gives 53.0.
                        data.TotalVoltage = ((bytes[offset++] << 8) + bytes[offset++]) / 1000.0;
                        // Both capacity words are multiplied by 10 before storage.
                        data.RemainingCapacity = ((bytes[offset++] << 8) + bytes[offset++]) * 10;
                        data.FullCapacity = ((bytes[offset++] << 8) + bytes[offset++]) * 10;
                        // SOC is remaining over full capacity as a rounded percentage: 3000*10
                        // over 5000*10 gives 60.
                        var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                        // SOC is clamped to the 0–100 range.
                        if (soc > 100)
                        {
                            soc = 100;
                        }
                        if (soc < 0)
                        {
                            soc = 0;
                        }
                        data.SOC = soc;
                        // Five status bytes follow. Their local names do not match their use: adr,
                        // and and the optional cmd feed GetProtectStr; bms feeds GetFaultStr with
                        // 0 as the second byte; can and chk feed GetAlarmStr.
                        var adr = bytes[offset++];
                        var and = bytes[offset++];
                        var bms = bytes[offset++];
                        var can = bytes[offset++];
                        var chk = bytes[offset++];
                        byte cmd = 0;
                        // The sixth status byte is optional. When the record ends before it, 0 is
                        // passed to GetProtectStr.
                        if (bytes.Count() >= offset + 1)
                        {
                            cmd = bytes[offset++];
                        }
                        // Max and Min need at least one cell. A record with a zero cell count
                        // throws here and ends the download through the catch.
                        data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                        data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                        data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                        data.ErrMsg = GetFaultStr(bms, 0);
                        data.ProtectMsg = GetProtectStr(adr, and, cmd);
                        data.WarnningMsg = GetAlarmStr(can, chk);
                        // Column generation is requested with the cell and temperature counts
                        // whenever isGenedSaveRecordsCloumn is false; this method never sets the
                        // flag.
                        if (!BmsInstance.isGenedSaveRecordsCloumn)
                        {
                            //生成必须的表格列
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                        }
                        // The record is added, then ScrollLast1 is sent, both on the UI thread and
                        // in that order.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            BmsInstance.BoardData.Add(data);
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                        });
                    }
                    catch (Exception)
                    {
                        // Any decoding exception stops the download and discards the partial
                        // record.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                }
                else
                {
                    // A null buffer also ends the download; the TaskManager counters are not
                    // touched in this branch.
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    BmsInstance.IsReadBoardRecords = false;
                }
                break;
            #endregion
            case 0xB1:
                //应答数据修正时间
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    var bytes = _rpack.Bytes;
                    string dt = string.Empty;
                    // The BMS clock reply uses the same six-byte order as board records, with year
                    // = byte 0 + 2000.
                    dt += bytes[0] + 2000;
                    dt += "-";
                    // Each field after the year is padded to two digits with "D2": 5 becomes "05".
                    dt += bytes[1].ToString("D2");
                    dt += "-";
                    dt += bytes[2].ToString("D2");
                    dt += " ";
                    dt += bytes[3].ToString("D2");
                    dt += ":";
                    dt += bytes[4].ToString("D2");
                    dt += ":";
                    dt += bytes[5].ToString("D2");
                    BmsInstance.BMSTime = dt;
                    // The clock reply always pulses ShowSuccess; num is not checked here.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case 0xD0:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // A nonzero num marks the step as failed. ShowExecuting is dropped and ShowErr
                    // pulsed for 2000 ms, but ReadStatu below still advances.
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
                    // In this group, even commands acknowledge a write and show the "Writing"
                    // text; this is step 1 of 15.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                }
                break;
            case 0xD1:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Odd commands in this group carry the values just read and show the "Reading"
                    // text for the same step as their write partner.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Layout: an enable byte (nonzero means enabled), three big-endian words for
                    // warning, protect and recovery, then one delay byte.
                    BmsInstance.FormCfg1[0].IsEnable = bytes[offset++] != 0;
                    UInt16 BBWarn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    // Words are divided by 1000 and formatted with three decimals: 0x0E74 = 3700
                    // becomes "3.700".
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)BBWarn / 1000, 3).ToString("F3"));
                    UInt16 UBProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)UBProt / 1000, 3).ToString("F3"));
                    UInt16 UBProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(((double)UBProtLifting / 1000), 3).ToString("F3"));
                    byte UBProtDelay = bytes[offset++];
                    // The delay byte is multiplied by 100 and passed as text: 5 becomes "500".
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((UBProtDelay * 100).ToString());
                }
                break;
            case 0xD2:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 2 acknowledgement; it only updates status, with no payload decoding.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                }
                break;
            case 0xD3:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Same layout and scaling as 0xD1, stored in FormCfg1[1].
                    BmsInstance.FormCfg1[1].IsEnable = bytes[offset++] != 0;
                    UInt16 BBWarn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)BBWarn / 1000, 3).ToString("F3"));
                    UInt16 UBProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)UBProt / 1000, 3).ToString("F3"));
                    UInt16 UBProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(((double)UBProtLifting / 1000), 3).ToString("F3"));
                    byte UBProtDelay = bytes[offset++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((UBProtDelay * 100).ToString());
                }
                break;
            case 0xD4:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step numbers do not follow command order: 0xD4/0xD5 show step 4 and
                    // 0xD6/0xD7 show step 3.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                }
                break;
            case 0xD5:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Same layout as 0xD1, stored in FormCfg1[2].
                    BmsInstance.FormCfg1[2].IsEnable = bytes[offset++] != 0;
                    UInt16 BBWarn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)BBWarn / 1000, 3).ToString("F3"));
                    UInt16 UBProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)UBProt / 1000, 3).ToString("F3"));
                    UInt16 UBProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)UBProtLifting / 1000, 3).ToString("F3"));
                    byte UBProtDelay = bytes[offset++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((UBProtDelay * 100).ToString());
                }
                break;
            case 0xD6:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 3 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                }
                break;
            case 0xD7:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Same layout as 0xD1, stored in FormCfg1[3].
                    BmsInstance.FormCfg1[3].IsEnable = bytes[offset++] != 0;
                    UInt16 BBWarn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)BBWarn / 1000, 3).ToString("F3"));
                    UInt16 UBProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)UBProt / 1000, 3).ToString("F3"));
                    UInt16 UBProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)UBProtLifting / 1000, 3).ToString("F3"));
                    byte UBProtDelay = bytes[offset++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((UBProtDelay * 100).ToString());
                }
                break;
            case 0xD8:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 5 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                }
                break;
            case 0xD9:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // 0xD9 layout: an enable byte, two words passed unscaled to Configs[0] and
                    // [1], and a delay byte multiplied by 100 into Configs[2].
                    BmsInstance.BmsCfgs[0].IsEnable = bytes[offset++] != 0;
                    UInt16 temp = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);
                    temp = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp);
                    var delay = bytes[offset++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                }
                break;
            case 0xDA:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 6 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                }
                break;
            case 0xDB:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // This reply fills BmsCfgs[2] with the same enable, two-word and delay layout
                    // as 0xD9.
                    BmsInstance.BmsCfgs[2].IsEnable = bytes[offset++] != 0;
                    // Words are read as signed 16-bit and only their magnitude is stored: 0xFF38
                    // gives -200, stored as 200.
                    Int16 temp = (Int16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                    temp = (Int16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp));
                    var delay = bytes[offset++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                }
                break;
            case 0xDC:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 9 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                }
                break;
            case 0xDD:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Temperature thresholds: each word is divided by 10, rounded to two decimals,
                    // reduced by 273 and formatted with two decimals. For example, 3230 gives
                    // 323.0, which becomes "50.00".
                    BmsInstance.FormCfg2[0].IsEnable = bytes[offset++] != 0;
                    UInt16 warn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warn / 10, 2) - 273).ToString("F2"));
                    UInt16 BCProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)BCProt / 10, 2) - 273).ToString("F2"));
                    UInt16 BCProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)BCProtLifting / 10, 2) - 273).ToString("F2"));

                    // One reply fills two forms. The second triple of words goes to FormCfg2[2],
                    // which takes FormCfg2[0]'s enable flag because only one enable byte is sent.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    UInt16 warn1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)warn1 / 10, 2) - 273).ToString("F2"));
                    UInt16 BCProt1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)BCProt1 / 10, 2) - 273).ToString("F2"));
                    UInt16 BCProtLifting1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)BCProtLifting1 / 10, 2) - 273).ToString("F2"));
                }
                break;
            case 0xDE:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 10 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                }
                break;
            case 0xDF:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Same two-form layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3].
                    BmsInstance.FormCfg2[1].IsEnable = bytes[offset++] != 0;
                    UInt16 warn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warn / 10, 2) - 273).ToString("F2"));
                    UInt16 BDProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)BDProt / 10, 2) - 273).ToString("F2"));
                    UInt16 BDProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)BDProtLifting / 10, 2) - 273).ToString("F2"));

                    // FormCfg2[3] shares the single enable byte read into FormCfg2[1].
                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    UInt16 warn1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)warn1 / 10, 2) - 273).ToString("F2"));
                    UInt16 BDProt1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)BDProt1 / 10, 2) - 273).ToString("F2"));
                    UInt16 BDProtLifting1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)BDProtLifting1 / 10, 2) - 273).ToString("F2"));
                }
                break;
            case 0xE2:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 7 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                }
                break;
            case 0xE3:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // 0xE3 has no enable byte. A signed word's magnitude goes to Configs[3], then
                    // a delay byte multiplied by 25 goes to Configs[4]: 4 becomes 100.
                    Int16 temp = (Int16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));
                    var delay = bytes[offset++];
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                }
                break;
            case 0xE4:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 11 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                }
                break;
            case 0xE5:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // 0xE5 carries one byte; offset is not advanced since nothing follows it. The
                    // byte is multiplied by 25 as in 0xE3.
                    var delay = bytes[offset];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                }
                break;
            case 0xA8:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 13 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                }
                break;
            case 0xA0:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // The first word is divided by 1000.0 (4000 becomes 4.0) and the second is
                    // stored raw, into BmsCfgs[3] Configs[2] and [3].
                    UInt16 BLvl = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(BLvl / 1000.0);
                    UInt16 BNum = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(BNum);
                }
                break;
            case 0xB5:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 12 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                }
                break;
            case 0xB6:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Same two-word decoding as 0xA0, stored in BmsCfgs[3] Configs[0] and [1].
                    UInt16 BLvl = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(BLvl / 1000.0);
                    UInt16 BNum = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(BNum);
                }
                break;
            case 0xAE:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 8 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                }
                break;
            case 0xAF:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Same two-word decoding as 0xA0, stored in BmsCfgs[1].
                    UInt16 BLvl = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(BLvl / 1000.0);
                    UInt16 BNum = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(BNum);
                    // This delay byte is stored unscaled, unlike the ×100 and ×25 delays of the
                    // other replies.
                    var delayTime = bytes[offset++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(delayTime);
                }
                break;
            case 0xE0:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    // Step 14 write acknowledgement.
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                }
                break;
            case 0xE1:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Single-form temperature layout as in 0xDD's first half, stored in
                    // FormCfg2[4].
                    BmsInstance.FormCfg2[4].IsEnable = bytes[offset++] != 0;
                    UInt16 warn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warn / 10, 2) - 273).ToString("F2"));
                    UInt16 BCTProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)BCTProt / 10, 2) - 273).ToString("F2"));
                    UInt16 BCTProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)BCTProtLifting / 10, 2) - 273).ToString("F2"));
                }
                break;
            case 0xE6:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // 0xE6 ends the write sequence. ShowExecuting is dropped at once and ReadStatu
                    // is cleared instead of showing a step.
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
            case 0xE7:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // 0xE7 ends the read sequence the same way. Its error pulse only raises
                    // ShowErr, since ShowExecuting was already dropped above.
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
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // The first triple goes to FormCfg2[6] and the second to FormCfg2[5], the
                    // reverse of the index order used by 0xDD and 0xDF.
                    BmsInstance.FormCfg2[6].IsEnable = bytes[offset++] != 0;
                    UInt16 warn = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warn / 10, 2) - 273).ToString("F2"));
                    UInt16 BDCProt = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)BDCProt / 10, 2) - 273).ToString("F2"));
                    UInt16 BDCProtLifting = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)BDCProtLifting / 10, 2) - 273).ToString("F2"));

                    // FormCfg2[5] shares the single enable byte read into FormCfg2[6].
                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    UInt16 warn1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)warn1 / 10, 2) - 273).ToString("F2"));
                    UInt16 BDCProt1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)BDCProt1 / 10, 2) - 273).ToString("F2"));
                    UInt16 BDCProtLifting1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)BDCProtLifting1 / 10, 2) - 273).ToString("F2"));
                }
                break;
            case 0xA6:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    UInt16 conf1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    // Three words, each multiplied by 10, go into SystemCfgs[5] Configs 0–2
                    // through the SetValue property: 150 becomes 1500. A success pulse follows
                    // without checking num.
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = conf1 * 10;
                    UInt16 conf2 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = conf2 * 10;
                    UInt16 conf3 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = conf3 * 10;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case 0xED:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // A single word is stored unscaled in SystemCfgs[3].Configs[0], followed by a
                    // success pulse.
                    UInt16 conf1 = (UInt16)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = conf1;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case 0xEB:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Exactly three bytes are expected: CAN protocol, RS485 protocol and mode. Any
                    // other length marks all three settings as -1.
                    if (bytes.Length == 3)
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = bytes[offset++];
                        BmsInstance.ProtocolSetting.RS485Protocol = bytes[offset++];
                        BmsInstance.ProtocolSetting.Mode = bytes[offset++];
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                }
                break;
            case 0x60:
                //应答读取协议列表
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Layout: a CAN count, that many CAN serial bytes, an RS485 count, then that
                    // many RS485 serial bytes. For example, 02 01 05 01 03 gives CAN serials 1 and
                    // 5 and RS485 serial 3.
                    var caCount = bytes[offset++];
                    BmsInstance.CANProtocolNumber = caCount;
                    for (int i = 0; i < caCount; i++)
                    {
                        // One ProtocolItem is appended per serial byte; names are filled in later
                        // by 0x61 replies.
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[offset++]));
                    }
                    var rsCount = bytes[offset++];
                    BmsInstance.RS485ProtocolNumber = rsCount;
                    for (int i = 0; i < rsCount; i++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[offset++]));
                    }
                }
                break;
            case 0x61:
                //应答获取协议
                if (_rpack.Bytes != null)
                {
                    // RestoreStatus runs before decoding, and the TaskManager counters are not
                    // updated for this reply.
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    var protocolCount = bytes[offset++];
                    // PACKCOMMAND drives decoding. Byte 0 equal to 0x00 selects plain ASCII names.
                    // Byte 1 equal to 0x01 selects the RS485 list and any other value the CAN
                    // list. Byte 2 is the expected name count.
                    var cn = _rpack.PACKCOMMAND[0] == 0x00;
                    // If the count byte differs from PACKCOMMAND[2], the whole reply is ignored
                    // and no names change.
                    if (protocolCount == _rpack.PACKCOMMAND[2])
                    {
                        var list = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int i = 0; i < protocolCount; i++)
                        {
                            // Each entry is a serial byte followed by a name that ends at a NUL
                            // byte or the buffer end. For example, 03 41 42 00 gives serial 3 with
                            // name "AB".
                            var sn = bytes[offset++];
                            var protocol = string.Empty;
                            if (cn)
                            {
                                while (offset < bytes.Length)
                                {
                                    var chr = Encoding.ASCII.GetString(bytes, offset++, 1);
                                    if (chr == "\0")
                                    {
                                        break;
                                    }
                                    protocol += chr;
                                }
                            }
                            else
                            {
                                List<byte> byteList = new List<byte>();
                                while (offset < bytes.Length)
                                {
                                    byte currentByte = bytes[offset++];
                                    if (currentByte == 0)
                                    {
                                        break;
                                    }
                                    byteList.Add(currentByte);
                                }
                                // The hex text of the first name byte starts with "E" only for
                                // bytes 0xE0–0xEF, which selects UTF-8. Any other first byte, and
                                // an empty name, goes to GB2312.
                                if (BitConverter.ToString(byteList.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    // UTF-8编码                                
                                    protocol = Encoding.UTF8.GetString(byteList.ToArray());
                                }
                                else
                                {
                                    // GB2312编码                                
                                    protocol = Encoding.GetEncoding("GB2312").GetString(byteList.ToArray());
                                }
                            }
                            // Names attach only to items already listed by a 0x60 reply with the
                            // same serial. Unknown serials are read past and dropped.
                            var item = list.FirstOrDefault(n => n.ProtocolSerial == sn);
                            if (item != null)
                            {
                                item.ProtocolName = protocol;
                            }
                        }
                    }
                }
                break;
            case 0x62:
                //应答读取协议
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    var bytes = _rpack.Bytes;
                    int offset = 0;
                    // Exactly two bytes are expected: a CAN serial, then an RS485 serial. Each is
                    // converted to its position in the matching list, and a serial not found
                    // leaves that setting unchanged.
                    if (bytes.Length == 2)
                    {
                        var can = bytes[offset++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                        {
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }
                        var rs485 = bytes[offset++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                                break;
                            }
                        }
                        // Mode is set to -2 in both branches of this reply, unlike 0xEB, which
                        // reads it from the payload.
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
            case 0xFF:
                //应答读取系统参数
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Only a zero status with a non-empty payload is decoded, and its first byte
                    // selects the form.
                    if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                    {
                        var bytes = _rpack.Bytes;
                        //字符串返回
                        switch (bytes[0])
                        {
                            case 0xE5:
                                // Needs more than 25 bytes. The first 25 are compared with a fixed
                                // byte prefix: a match pulses ShowSuccess and anything else pulses
                                // ShowErr. A shorter payload produces no feedback.
                                if (bytes.Length > 25)
                                {
                                    byte[] success = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    if (bytes.Take(25).SequenceEqual(success))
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
                                break;
                            case 0xEF:
                                // The threshold is bytes 1–2, high byte first: 0x01 0x2C gives
                                // 300. Bytes 3 and 4 equal to 0x01 give "Enable", and any other
                                // value gives "Disable". The payload needs at least five bytes.
                                CommunicationAntiTheftThreshold = (bytes[1] << 8) + bytes[2];
                                CommunicationAntiTheftEnableState = bytes[3] == 0x01 ? "Enable" : "Disable";
                                CommunicationAntiTheftProtectedState = bytes[4] == 0x01 ? "Enable" : "Disable";
                                break;
                            default:
                                //返回加密信息
                                if (bytes.Length == 6)
                                {
                                    // A payload of exactly six bytes is passed to
                                    // GlobalMaster.Jiami and the result stored in RandomChar as an
                                    // array; other lengths are ignored.
                                    RandomChar = GlobalMaster.Jiami(bytes).ToArray();
                                }
                                break;
                        }
                    }
                }
                break;
            default:
                #region Default
                if (_rpack.Bytes != null)
                {
                    // For unlisted commands, a nonzero num ends the busy state and pulses ShowErr
                    // for 2000 ms without touching the TaskManager counters.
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
                        // A zero num updates the selected pack's TaskManager entries and pulses
                        // ShowSuccess for 1000 ms; RestoreStatus is not called on this path.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                }
                #endregion
                break;
        }

    }
}
