/*
 * Decodes reply packets from the serial link and writes what they carry into the shared
 * BmsInstance state. AnalyseData dispatches on the reply's command byte to branches that read
 * big-endian fields from the payload, scale them and push them into monitoring rows, alarm and
 * state flags, configuration forms, protocol lists and version strings. Most branches also clear
 * the TaskManager's per-pack counters and set Analysed. Changes to UI-bound lists go through
 * DispatcherHelper, and success or error flags are raised briefly on thread-pool tasks. Order
 * matters: a 0x44 alarm reply only updates cell and temperature lists already built by a 0x42
 * reply, and the 0x61 and 0x62 replies only work against entries that a 0x60 reply added.
 */
namespace LorlaTec.Protocols;

using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public partial class TALREBEX_232_BP_V24 : RS232Protocal
{
    /// <summary>
    /// Single entry point for a received packet. It reads the command byte once and runs at most
    /// one branch. Apart from the reset branch and the 0x00 branch, every branch does nothing when
    /// Bytes is null. The method returns nothing. A bad frame is reported through
    /// TaskManager.errIndex, optional log lines, the ShowErr flag, or by leaving state untouched.
    /// Depending on the branch, a payload shorter than its fixed layout can throw an
    /// IndexOutOfRangeException or an ArgumentOutOfRangeException out of this method.
    /// </summary>
    public override void AnalyseData(RecivePack _rpack)
    {
        byte cmd = _rpack.cmd;

        // The reset reply has no Bytes check. Only _rpack.num decides which feedback the user
        // sees.
        if (cmd == (byte)ProtocolEnums.PACECOMMAND.SOFTRESET)
        {
            // A num of exactly 0x09 takes the error path. Any other value, zero included, counts
            // as success.
            if (_rpack.num == 0x09)
            {
                // RestoreStatus runs on both paths and before any feedback is shown.
                GlobalMaster.RestoreStatus();

                // Notice.Show is a UI call, so it is queued to the dispatcher. The notice text
                // comes from GlobalMaster's resource lookup and the title from
                // ResourceManager.Current. It stays up for 3 seconds with an error icon.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3d, MessageBoxIcon.Error);
                });
            }
            else
            {
                GlobalMaster.RestoreStatus();

                // Pattern for the short success flash, used in several branches. A thread-pool
                // task sets ShowSuccess, blocks its thread for one second, then clears the flag.
                // When two flashes overlap, the first one to finish clears the flag while the
                // second is still sleeping.
                Task.Factory.StartNew(() =>
                {
                    BmsInstance.ShowSuccess = true;
                    Thread.Sleep(1000);
                    BmsInstance.ShowSuccess = false;
                });
            }
        }
        else if (cmd == 0x00)
        {
            // Payloads under 20 bytes, or a null payload, are ignored completely. RestoreStatus is
            // not called for them either.
            if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
            {
                GlobalMaster.RestoreStatus();

                // The whole payload is decoded, not just the first 20 bytes. NUL characters and
                // spaces are then removed everywhere in the string. For example, the bytes of "AB
                // 12" followed by two NULs give "AB12".
                BmsInstance.OldProtocol = Encoding.ASCII
                                .GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)
                                .Replace("\0", "")
                                .Replace(" ", "");
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.PINGQUERY)
        {
            // Bytes[0] is read without a length check. An empty array throws here, before the
            // counters below are reset.
            if (_rpack.Bytes != null)
            {
                BmsInstance.InitPACKS(_rpack.Bytes[0]);

                // Counter reset that recurs in most branches. The two per-pack arrays are indexed
                // by SerialConnectViewModel.SelectPack as it stands. The monitoring rows, by
                // contrast, are indexed by BmsInstance.SelectPack - 1. Analysed is set to true for
                // whatever reads it next.
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.ANALOG)
        {
            if (_rpack.Bytes != null)
            {
                // PACKAnalog parses the raw bytes together with the address and InfoLen. A null
                // packs[0] sends control to the else branch, which logs and counts the frame as an
                // error.
                var result = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                if (result != null && result.packs[0] != null)
                {
                    double cellVoltageSum = 0;
                    // CurrentAdr is updated before the plausibility check, so a frame rejected
                    // below still changes it.
                    BmsInstance.CurrentAdr = _rpack.adr;
                    // cellVoltageSum is the sum of the cell voltages. It is used
                    // only for the plausibility check below.
                    foreach (var item in result.packs[0].SingleBatteryVoltages)
                    {
                        cellVoltageSum += item;
                    }

                    // Plausibility window: the cell sum must lie within 80%–120% of the reported
                    // pack voltage, both in raw units. With PackAllVoltage 53000, the window is
                    // 42400–63600. A cell sum of 52980 passes, and a sum of 40000 rejects the
                    // frame.
                    if (cellVoltageSum < (result.packs[0].PackAllVoltage * 0.8) ||
                        cellVoltageSum > (result.packs[0].PackAllVoltage * 1.2))
                    {
                        // A rejected frame is logged only when logging is enabled in SysConfig,
                        // but it is always counted in errIndex. The early return skips every
                        // monitoring update and the counter reset, so Analysed is not set for it.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                        }

                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        return;
                    }

                    // The row is chosen by BmsInstance.SelectPack - 1, so SelectPack is 1-based
                    // here. A value of 0 would index -1 and throw. Pack voltage is scaled by /1000
                    // and current by /100. For example, 53000 becomes 53.0 and -1250 becomes
                    // -12.5.
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = result.packs[0].PackAllVoltage / 1000.0;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = result.packs[0].PackCurrent / 100.0;
                    // SOH, SOC, cycle count and the pack capacities are copied without scaling.
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = result.packs[0].SOH;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = result.packs[0].SOC;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = result.packs[0].Cycles;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = result.packs[0].PackRemainingCapacity;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = result.packs[0].PackFullyCapacity;
                    // The independent voltage and current use the same /1000 and /100 scaling as
                    // the pack values above.
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = result.packs[0].IndependentVoltage / 1000.0;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = result.packs[0].IndependentCurrent / 100.0;
                    // The all-pack capacity totals are stored unscaled in the same row.
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = result.packs[0].AllFullyCapacity;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = result.packs[0].AllRemainingCapacity;


                    // With BatteryNum 0, the cell list and the max/min/difference fields keep
                    // their previous values.
                    if (result.packs[0].BatteryNum > 0)
                    {
                        // The rebuild is queued to the dispatcher, so the list is changed on the
                        // UI thread. The lambda captures result, and it may run after this method
                        // has returned.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // When a list already exists, the alarm and balance states from the
                            // last 0x44 reply are copied by position before the list is cleared.
                            // These values are not in the 0x42 payload.
                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                            {
                                ObservableCollection<PACKData.AlarmEnum> _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                ObservableCollection<bool> _isBalanced = new ObservableCollection<bool>();

                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                {
                                    _alarms.Add(item.Alarm);
                                    _isBalanced.Add(item.IsBalanced);
                                }

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                // The old states are reused only if the new cell count is no
                                // larger than the old list. For example, 16 old cells and 16 new
                                // cells keep their alarms. With 15 old and 16 new, every cell
                                // starts at alarm 0 and unbalanced until the next 0x44 reply.
                                // Cells are numbered i + 1.
                                for (int i = 0; i < result.packs[0].BatteryNum; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1,
                                                                                   result.packs[0].SingleBatteryVoltages[i],
                                                                                   (result.packs[0].BatteryNum <= _alarms.Count) ? _alarms[i] : 0,
                                                                                   result.packs[0].BatteryNum <= _isBalanced.Count && _isBalanced[i]));
                                }

                            }
                            else
                            {
                                // First fill for this row: cells are created without alarm or
                                // balance information.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                for (int i = 0; i < result.packs[0].BatteryNum; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, result.packs[0].SingleBatteryVoltages[i]));
                                }
                            }
                        });


                        // Max, min and their positions are computed at once on this thread from
                        // the parsed array, not from the list, so they do not wait for the
                        // dispatcher rebuild.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = result.packs[0].SingleBatteryVoltages.Max();
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = result.packs[0].SingleBatteryVoltages.Min();
                        // Array.IndexOf returns the first match, and the +1 makes the position
                        // 1-based. With voltages [3301, 3350, 3350], the max is 3350 at cell 2 and
                        // the min is 3301 at cell 1.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(result.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(result.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                        // The spread is the max minus the min, in raw units. In the example above
                        // it is 3350 - 3301 = 49.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                    }

                    // With TemperatureNum 0, the previous temperature list stays as it was.
                    if (result.packs[0].TemperatureNum > 0)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                            {
                                // Only alarm states are carried over for temperatures. They are
                                // read back by position when the list is rebuilt.
                                ObservableCollection<PACKData.AlarmEnum> _alarms = new ObservableCollection<PACKData.AlarmEnum>();

                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                {
                                    _alarms.Add(item.Alarm);
                                }

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                // Labelling rule: the last two readings are taken as the MOS and
                                // the environment sensor, and the rest are numbered from 1. With 6
                                // readings, indices 0–3 become header+"1" to header+"4", index 4
                                // becomes MOS and index 5 becomes ENV. With 1 reading, only ENV is
                                // produced. With 2 readings, MOS then ENV.
                                for (int i = 0; i < result.packs[0].TemperatureNum; i++)
                                {
                                    if (i < (result.packs[0].TemperatureNum - 2))
                                    {
                                        // Raw values are tenths of a kelvin with offset 2730. For
                                        // example, 2980 gives (2980 - 2730) * 0.1 = 25.0 and 2700
                                        // gives -3.0. Unlike cells, an old alarm is kept per index
                                        // whenever that index existed before.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                                                                                                                     Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                                                     (i < _alarms.Count()) ? _alarms[i] : 0));
                                    }
                                    else if (i == (result.packs[0].TemperatureNum - 2))
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                                                                                                                      Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                                                      (i < _alarms.Count()) ? _alarms[i] : 0));
                                    }
                                    else if (i == (result.packs[0].TemperatureNum - 1))
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                                                                                                                      Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                                                      (i < _alarms.Count()) ? _alarms[i] : 0));
                                    }
                                }

                            }
                            else
                            {
                                // First fill for temperatures: the same labels and conversion,
                                // with no alarm argument.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                for (int i = 0; i < result.packs[0].TemperatureNum; i++)
                                {
                                    if (i < (result.packs[0].TemperatureNum - 2))
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                    }
                                    else if (i == (result.packs[0].TemperatureNum - 2))
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                    }
                                    else if (i == (result.packs[0].TemperatureNum - 1))
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                    }
                                }
                            }
                        });
                    }

                    // CurrentMonitoringData is pointed at the updated row after the scalar fields
                    // are written. The queued list rebuilds may still be pending at this point.
                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                    // The counters are reset only for frames that passed the packs[0] and voltage
                    // checks.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                }
                else
                {
                    // A frame without a parsed first pack is logged when logging is on and is
                    // always counted in errIndex.
                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                    {
                        LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                    }
                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                }
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.ALARMINFO_A1_BQ)
        {
            if (_rpack.Bytes != null)
            {
                // The parse and every update below sit in one try block. Any exception, such as
                // from a short payload or a mismatched index, is logged with its text when logging
                // is on and counted in errIndex.
                try
                {
                    PACKAlarms result = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                    if (result != null && result.packs[0] != null)
                    {
                        // The pack voltage alarm value is stored as parsed, with no scaling.
                        BmsInstance.VAlarm = result.packs[0].PACKAllVoltage;

                        // The two equalisation bytes are expanded into per-cell balance flags.
                        // These flags are read by cell index in the loop below.
                        bool[] isEquliseAlarm = BalancedStatus2Array(new byte[] { result.packs[0].EqualisationStates1, result.packs[0].EqualisationStates2 });

                        // Alarms and balance flags are applied only when the cell list built by
                        // the 0x42 reply has exactly as many entries as this reply. Otherwise the
                        // existing per-cell alarms stay. These writes happen on this thread, not
                        // through the dispatcher.
                        if (result.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == result.packs[0].SingleBatteryAlarms.Length)
                        {
                            for (int i = 0; i < result.packs[0].SingleBatteryAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = result.packs[0].SingleBatteryAlarms[i];
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isEquliseAlarm[i];
                            }
                        }

                        // Temperature alarms are matched by position to the list built from 0x42,
                        // with MOS and ENV as the last two entries. A count mismatch skips them.
                        if (result.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == result.packs[0].TemperatureAlarms.Length)
                        {
                            for (int i = 0; i < result.packs[0].TemperatureAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = result.packs[0].TemperatureAlarms[i];
                            }
                        }

                        // Bit 7 of ProtectStates2 is the full-charge flag.
                        BmsInstance.PackStates.FullyCharge = (result.packs[0].ProtectStates2 & 0x80) == 0x80;

                        // InstructionsStates bits: bit 1 charge MOS, bit 2 discharge MOS, bit 7
                        // heater, bit 5 ACin, bit 0 Limit. For example, 0x26 sets charge MOS,
                        // discharge MOS and ACin.
                        BmsInstance.PackStates.UpdateChargeMOSState((result.packs[0].InstructionsStates & 0x02) == 0x02);
                        BmsInstance.PackStates.UpdateDisChargeMOSState((result.packs[0].InstructionsStates & 0x04) == 0x04);
                        BmsInstance.PackStates.UpdateHeaterEnable((result.packs[0].InstructionsStates & 0x80) == 0x80);
                        BmsInstance.PackStates.ACin = (result.packs[0].InstructionsStates & 0x20) == 0x20;
                        BmsInstance.PackStates.Limit = (result.packs[0].InstructionsStates & 0x01) == 0x01;

                        // Bit 6 of ErrStates2 drives the system-lock state.
                        BmsInstance.PackStates.UpdateSystemLockEnable((result.packs[0].ErrStates2 & 0x40) == 0x40);

                        // The charge and discharge flags come from the sign of the current last
                        // stored by a 0x42 reply, not from this payload. A current of zero clears
                        // both.
                        BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                        BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                        // The LED-alarm and limit enables are inverted bits: a set bit 5 or bit 4
                        // means disabled. Beep uses bit 0 directly.
                        BmsInstance.PackStates.UpdateLEDAlarmEnable(!((result.packs[0].ControlStates & 0x20) == 0x20));
                        BmsInstance.PackStates.UpdateLimitEnable(!((result.packs[0].ControlStates & 0x10) == 0x10));
                        BmsInstance.PackStates.UpdateBeepAlarmEnable((result.packs[0].ControlStates & 0x01) == 0x01);

                        // The fault, protection and warning texts are built per pack at SelectPack
                        // - 1 and then mirrored into the Current* properties shown for the
                        // selected pack.
                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(result.packs[0].ErrStates, result.packs[0].ErrStates2);
                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(result.packs[0].ProtectStates1, result.packs[0].ProtectStates2, result.packs[0].InstructionsStates);
                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(result.packs[0].AlarmStates1, result.packs[0].AlarmStates2);

                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                        // One-shot: while DefaultStatus is true, the inverted bit 3 of
                        // ControlStates is written into the system config item "0x99_0809". The
                        // flag is then cleared, so later replies leave that item alone.
                        if (DefaultStatus)
                        {
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((result.packs[0].ControlStates & 0x08) == 0x08);
                            DefaultStatus = false;
                        }

                        // RestoreStatus runs only on the success path. This branch never resets
                        // the TaskManager counters or sets Analysed.
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        // Missing pack data is logged when logging is on and is always counted.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog($"解析44命令失败,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is included in the log line.
                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                    {
                        LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                    }
                    BootStrapper.Resolve<TaskManager>().errIndex++;
                }
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.SOFT_VERSION)
        {
            if (_rpack.Bytes != null)
            {
                // The counters are reset before decoding, so they are reset even if the decode
                // below throws.
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                // Exactly the first 20 bytes hold the version. Extra bytes are ignored. Fewer than
                // 20 makes GetString throw ArgumentOutOfRangeException.
                var swVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                BmsInstance.SoftWareVersion = swVersion;
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.BOARD_VERSION)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                // Split rule: the last 10 bytes are the hardware version and everything before
                // them is software. A 30-byte payload gives software 0–19 and hardware 20–29.
                // Under 10 bytes makes pos negative, and GetString throws.
                var pos = _rpack.Bytes.Length - 10;
                var swVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, pos).Replace("\0", "").Replace(" ", "");
                BmsInstance.PACESoftWareVersion = swVersion;

                var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, pos, 10).Replace("\0", "").Replace(" ", "");
                BmsInstance.HardwareVersion = hardwareVersion;

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.BMSMANUFACTUREINFO)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                //固定长度为20
                var len = _rpack.InfoLen / 2;
                bool hasPackInfo = false;
                var packInfoLength = len - 20;
                string bmsInfo = string.Empty;
                string packInfo = string.Empty;

                // Bytes 0–19 go to bmsInfo and any bytes from 20 up to len go to packInfo.
                for (int i = 0; i < len; i++)
                {
                    if (i <= 19)
                    {
                        // The whole array is decoded again on every pass and one character is
                        // taken. ASCII maps one byte to one character, so character i is byte i,
                        // with bytes above 0x7F turned into '?'. If len exceeds the payload
                        // length, Substring throws.
                        var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                        bmsInfo += character;
                    }
                    else
                    {
                        hasPackInfo = true;

                        // packInfoLength equals len - 20, so this check is always true within the loop.
                        // It limits packInfo to the same range the loop already covers.
                        if ((i - 20) < packInfoLength)
                        {
                            var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            packInfo += character;
                        }
                    }

                }

                // NULs and spaces are stripped from the 20-character block. For example, a block
                // padded with NULs shrinks to its text.
                bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");

                // PACKInfo changes only when len is over 20. Otherwise it keeps whatever an
                // earlier reply stored, while BMSInfo is replaced every time.
                if (hasPackInfo)
                {
                    packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACKInfo = packInfo;
                }

                BmsInstance.BMSInfo = bmsInfo;
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.READBOARDRECORDS)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                // An empty payload marks the end of the record stream. Reading stops, and the
                // counters above have already been reset.
                if (_rpack.Bytes.Length == 0)
                {
                    BmsInstance.IsReadBoardRecords = false;
                    return;
                }
                try
                {
                    SinglePackData record = new SinglePackData();

                    // Every record is tagged as pack 1.
                    record.PackNo = 1;

                    // idx walks the payload in the fixed record order that follows: timestamp,
                    // cells, temperatures, current, voltage, capacities, status bytes and an
                    // optional trailing byte.
                    int idx = 0;
                    string dataTime = string.Empty;
                    // Six timestamp bytes with the year offset by 2000 and no zero padding. For
                    // example, 24,3,5,9,7,2 becomes "2024-3-5 9:7:2".
                    dataTime += (_rpack.Bytes[idx++] + 2000).ToString();
                    dataTime += "-";
                    dataTime += _rpack.Bytes[idx++].ToString();
                    dataTime += "-";
                    dataTime += _rpack.Bytes[idx++].ToString();
                    dataTime += " ";
                    dataTime += _rpack.Bytes[idx++].ToString();
                    dataTime += ":";
                    dataTime += _rpack.Bytes[idx++].ToString();
                    dataTime += ":";
                    dataTime += _rpack.Bytes[idx++].ToString();

                    record.DataTime = dataTime;

                    // The row number is taken from BoardData's count on this thread, before the
                    // queued Add below has run.
                    record.Index = BmsInstance.BoardData.Count() + 1;

                    // A count byte is followed by two big-endian bytes per cell. For example,
                    // 0x0C,0xE4 gives 3300.
                    var cellCount = _rpack.Bytes[idx++];

                    for (int j = 0; j < cellCount; j++)
                    {
                        record.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]));
                    }

                    // A count byte is followed by two bytes per sensor, converted as (raw - 2730)
                    // / 10. For example, 2980 gives 25.
                    var temperatureCount = _rpack.Bytes[idx++];

                    for (int j = 0; j < temperatureCount; j++)
                    {
                        double temperature = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                        temperature = (temperature - 2730) / 10;

                        record.Temperatures.Add(temperature);
                    }

                    // The current is signed: 0xFB,0x1E is -1250 as Int16, which becomes -12.5
                    // after /100.
                    record.Current = (Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    record.Current /= 100.0;

                    // The total voltage is divided by 1000. For example, 53000 becomes 53.0.
                    record.TotalVoltage = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    record.TotalVoltage /= 1000.0;

                    // Both capacities are scaled by 10. For example, raw 5000 becomes 50000.
                    record.RemainingCapacity = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                    record.RemainingCapacity *= 10;

                    record.FullCapacity = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                    record.FullCapacity *= 10;

                    // SOC is the remaining share of full capacity as a whole percent, clamped to
                    // 0–100. For example, 50000 / 100000 gives 50.
                    double soc = Math.Round(record.RemainingCapacity / record.FullCapacity * 100, 0);

                    if (soc > 100)
                    {
                        soc = 100;
                    }

                    if (soc < 0)
                    {
                        soc = 0;
                    }

                    record.SOC = soc;

                    // Five status bytes follow in fixed order: protect 1, protect 2, fault, alarm
                    // 1, alarm 2.
                    var protectState1 = _rpack.Bytes[idx++];
                    var protectState2 = _rpack.Bytes[idx++];
                    var faultState = _rpack.Bytes[idx++];
                    var alarmState1 = _rpack.Bytes[idx++];
                    var alarmState2 = _rpack.Bytes[idx++];

                    byte recordCmd = 0;


                    // The last byte is optional. If the payload ends right after alarmState2,
                    // recordCmd stays 0.
                    if (_rpack.Bytes.Count() >= (idx + 1))
                    {
                        recordCmd = _rpack.Bytes[idx++];
                    }


                    // With a cell count of 0, Max throws InvalidOperationException. The catch
                    // below then ends record reading.
                    record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                    record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                    record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;

                    // A record carries only one fault byte, so 0 is passed as the second fault
                    // byte.
                    record.ErrMsg = GetFaultStr(faultState, 0);
                    // The record status bytes are passed to the shared fault, protect and alarm
                    // formatters in the argument positions these calls define.
                    record.ProtectMsg = GetProtectStr(protectState1, protectState2, recordCmd);
                    record.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

                    // While isGenedSaveRecordsCloumn is false, the cell and temperature counts of
                    // this record are sent under the "GenBoardColumn" token. This method does not
                    // change that flag.
                    if (!BmsInstance.isGenedSaveRecordsCloumn)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                    }

                    // The Add and the "ScrollLast1" message run on the UI thread, with the record
                    // captured from this call.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        BmsInstance.BoardData.Add(record);

                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(new object(), "ScrollLast1");
                    });
                }
                catch (Exception)
                {
                    BmsInstance.IsReadBoardRecords = false;
                    return;
                }
            }
            else
            {
                // A null payload also ends record reading. Here the counters are not reset.
                BmsInstance.IsReadBoardRecords = false;
                return;
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.READBOARDSTARTTIME)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                // This timestamp pads each part to two digits. For example, 24,3,5,9,7,2 becomes
                // "2024-03-05 09:07:02". At least six bytes are required.
                string bmsTime = string.Empty;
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

                // The one-second success flash.
                Task.Factory.StartNew(() =>
                {
                    BmsInstance.ShowSuccess = true;
                    Thread.Sleep(1000);
                    BmsInstance.ShowSuccess = false;
                });
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                // Write acknowledgement: a non-zero num clears ShowExecuting and shows ShowErr for
                // 2 seconds. The step text below is still updated.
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

                // The step counter shown to the user follows the order of the settings sequence,
                // not the code values. D0/D1 is step 1, D2/D3 step 2, D6/D7 step 3, D4/D5 step 4,
                // D8/D9 step 5, DA/DB step 6, E2/E3 step 7, AE/AF step 8, DC/DD step 9, DE/DF step
                // 10, E4/E5 step 11, B5/B6 step 12, A8/A0 step 13 and E0/E1 step 14.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                // Read replies use the same error flash as writes. Even with a non-zero num, the
                // payload is still parsed below.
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

                // Layout for 0xD1 (8 bytes): enable byte, then warning, protect and recovery
                // thresholds as big-endian UInt16, then one delay byte.
                int idx = 0;

                // Any non-zero enable byte turns the group on.
                BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                // Thresholds are divided by 1000 and passed as three-decimal text. For example,
                // 3650 becomes "3.650".
                UInt16 threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                // The delay byte is in units of 100 and is passed as text. For example, 5 becomes
                // "500".
                byte delay = _rpack.Bytes[idx++];

                BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());


            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET2)
        {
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

                // 0xD2 only acknowledges. No payload fields are read.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET2)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                int idx = 0;

                // 0xD3 uses the 0xD1 layout and fills FormCfg1[1].
                BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                UInt16 threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                byte delay = _rpack.Bytes[idx++];

                BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET4)
        {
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

                // 0xD4 is step 4 even though its code comes before 0xD6, which is step 3.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";


            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET4)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                int idx = 0;

                // 0xD5 uses the 0xD1 layout and fills FormCfg1[2].
                BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                UInt16 threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                byte delay = _rpack.Bytes[idx++];

                BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET3)
        {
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

                // 0xD6 only acknowledges and is step 3.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET3)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                int idx = 0;

                // 0xD7 uses the 0xD1 layout and fills FormCfg1[3].
                BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                UInt16 threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                threshold = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(threshold / 1000.0, 3).ToString("F3"));

                byte delay = _rpack.Bytes[idx++];

                BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET5)
        {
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

                // 0xD8 only acknowledges and is step 5.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET5)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

                int idx = 0;

                // Layout for 0xD9 (6 bytes): enable byte, warning Int16, protect Int16, delay
                // byte. The values go to BmsCfgs[0].
                BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                // Read as signed, then cast back to UInt16, which keeps the same 16 bits. For
                // example, 0xFF38 is -200 and reaches SetValue as 65336, while positive values
                // pass through unchanged.
                var warning = (Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[0].Configs[0].SetValue((UInt16)warning);

                var protect = (Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[0].Configs[1].SetValue((UInt16)protect);

                byte delay = _rpack.Bytes[idx++];

                // The delay is passed as an int in units of 100. For example, 4 becomes 400.
                BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET6)
        {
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

                // 0xDA only acknowledges and is step 6.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET6)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                int idx = 0;

                // 0xDB has the same layout as 0xD9 but fills BmsCfgs[2], which 0xE3 and 0xE5 also
                // fill.
                BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                // The sign is dropped. For example, 0xFF38 (-200) becomes 200. A raw 0x8000
                // (-32768) makes Math.Abs throw OverflowException, which is not caught here.
                var warning = Math.Abs((Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]));

                BmsInstance.BmsCfgs[2].Configs[0].SetValue(warning);

                var protect = Math.Abs((Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]));

                BmsInstance.BmsCfgs[2].Configs[1].SetValue(protect);

                byte delay = _rpack.Bytes[idx++];

                BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET7)
        {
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

                // 0xDC only acknowledges and is step 9.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET7)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                int idx = 0;

                // Layout for 0xDD (13 bytes): one enable byte, then two groups of warning, protect
                // and recovery UInt16 values. The first group fills FormCfg2[0] and the second
                // fills FormCfg2[2].
                BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                var warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                // Values are tenths of a kelvin, shown in °C with two decimals. For example, 3230
                // gives 323.0 - 273 = "50.00", and 2730 gives "0.00".
                BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));

                var protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                var recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                // The second group has no enable byte of its own and takes the first group's
                // state.
                BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));

                protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET8)
        {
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

                // 0xDE only acknowledges and is step 10.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET8)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                int idx = 0;

                // 0xDF uses the 0xDD layout with FormCfg2[1] as the first group and FormCfg2[3] as
                // the second.
                BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                var warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));

                var protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                var recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                // FormCfg2[3] takes its enable state from FormCfg2[1].
                BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));


                protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET14)
        {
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

                // 0xE2 only acknowledges and is step 7.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET14)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                int idx = 0;
                // 0xE3 has no enable byte: a signed protect value, then a delay byte (3 bytes).
                // Both go into BmsCfgs[2] after the three entries filled by 0xDB.
                var protect = (Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                // The sign is dropped as in 0xDB, with the same OverflowException for 0x8000.
                BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect));

                byte delay = _rpack.Bytes[idx++];

                // This delay is in units of 25, not 100. For example, 8 becomes 200.
                BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET15)
        {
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

                // 0xE4 only acknowledges and is step 11.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET15)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                int idx = 0;

                // 0xE5 reads a single byte, scaled by 25, into BmsCfgs[2].Configs[5]. Any further
                // bytes are ignored.
                byte delay = _rpack.Bytes[idx];

                BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET10)
        {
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

                // 0xA8 only acknowledges and is step 13. Its read counterpart is 0xA0.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET10)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                int idx = 0;

                // 0xA0 layout (4 bytes): voltage /1000 into Configs[2], then a raw UInt16 delay
                // into Configs[3]. For example, 0x0E,0x10 is 3600, which becomes 3.6.
                UInt16 voltage = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);

                UInt16 delay = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET11)
        {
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

                // 0xB5 only acknowledges and is step 12.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET11)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                int idx = 0;
                // 0xB6 layout (4 bytes): voltage /1000 into BmsCfgs[3].Configs[0], then the
                // voltage difference unscaled into Configs[1].
                UInt16 voltage = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000.0);

                UInt16 voltageDifference = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[3].Configs[1].SetValue(voltageDifference);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET9)
        {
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

                // 0xAE only acknowledges and is step 8.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET9)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                int idx = 0;

                // 0xAF layout (5 bytes): cut-off voltage /1000, cut-off current unscaled, then a
                // one-byte low warning. All three go to BmsCfgs[1].
                UInt16 cutOffVoltage = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);

                UInt16 cutOffCurrent = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);

                var lowWarning = _rpack.Bytes[idx++];

                BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPSET12)
        {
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

                // 0xE0 only acknowledges and is step 14.
                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";

            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.POWERGROUPGET12)
        {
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

                BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                int idx = 0;

                // 0xE1 layout (7 bytes): enable byte and one warning/protect/recovery group in
                // tenths of a kelvin, converted as in 0xDD, for FormCfg2[4].
                BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                var warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));

                var protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                var recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.Q5SETGET)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                // 0xE6 clears ShowExecuting whatever num is, and empties ReadStatu, which ends the
                // step display.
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
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.Q4SETGET2)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                // 0xE7 also clears ShowExecuting up front. Its error task therefore only toggles
                // ShowErr.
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

                // Like 0xE6, this reply empties ReadStatu instead of showing a step.
                BmsInstance.ReadStatu = string.Empty;

                int idx = 0;

                // 0xE7 uses the 0xDD layout, but the first group fills FormCfg2[6] and the second
                // fills FormCfg2[5], in reverse index order.
                BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[idx++] != 0 ? true : false;

                var warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));

                var protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                var recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));


                // FormCfg2[5] takes its enable state from FormCfg2[6].
                BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                warning = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));


                protect = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                recovery = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.Q6SETGET)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                // 0xA6 has no num check and no error flash. It expects 6 bytes holding three
                // UInt16 capacities.
                int idx = 0;

                var remainingCapacity = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                // Capacities are scaled by 10 and assigned to the SetValue property, not passed to
                // a method. For example, 0x13,0x88 is 5000, which becomes 50000.
                BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;

                var fullCapacity = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;

                var designCapacity = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                // The success flash runs for any non-null payload.
                Task.Factory.StartNew(() =>
                {
                    BmsInstance.ShowSuccess = true;
                    Thread.Sleep(1000);
                    BmsInstance.ShowSuccess = false;
                });
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.D2SG)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                int idx = 0;

                // The start-up current is read as Int16 and stored as UInt16 with the same 16
                // bits, so -200 is stored as 65336.
                var startUpCurrent = (Int16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);

                BmsInstance.SystemCfgs[3].Configs[0].SetValue = (UInt16)startUpCurrent;

                Task.Factory.StartNew(() =>
                {
                    BmsInstance.ShowSuccess = true;
                    Thread.Sleep(1000);
                    BmsInstance.ShowSuccess = false;
                });
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.D2SG2)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                int idx = 0;

                // 0xEB needs exactly 3 bytes: CAN protocol, RS485 protocol, mode. Any other length
                // sets all three to -1.
                if (_rpack.Bytes.Length == 3)
                {
                    BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[idx++];
                    BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[idx++];
                    BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[idx++];
                }
                else
                {
                    BmsInstance.ProtocolSetting.CanProtocol = -1;
                    BmsInstance.ProtocolSetting.RS485Protocol = -1;
                    BmsInstance.ProtocolSetting.Mode = -1;
                }
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.PROTOCOLCFG)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                int idx = 0;

                // 0x60 layout: a CAN count and that many serial bytes, then an RS485 count and its
                // serials. For example, [2,1,5,1,3] gives CAN serials 1 and 5 and RS485 serial 3.
                var canCount = _rpack.Bytes[idx++];

                BmsInstance.CANProtocolNumber = canCount;

                for (int i = 0; i < canCount; i++)
                {
                    // Entries are appended. Nothing in this branch empties either list first, so a
                    // repeated reply adds its entries again after the existing ones.
                    BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(_rpack.Bytes[idx++]));
                }

                var rs485Count = _rpack.Bytes[idx++];

                BmsInstance.RS485ProtocolNumber = rs485Count;

                for (int i = 0; i < rs485Count; i++)
                {
                    BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(_rpack.Bytes[idx++]));
                }
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.PROTOCOLNAMECFG)
        {
            if (_rpack.Bytes != null)
            {
                // 0x61 calls RestoreStatus but does not reset the TaskManager counters.
                GlobalMaster.RestoreStatus();

                int idx = 0;

                byte nameCount = _rpack.Bytes[idx++];

                // PACKCOMMAND[0] equal to 0 selects ASCII names. PACKCOMMAND[1] equal to 1 targets
                // the RS485 list, and any other value targets the CAN list. The first payload byte
                // must equal PACKCOMMAND[2], or the whole reply is ignored.
                bool isAscii = _rpack.PACKCOMMAND[0] == 0x00;
                if (nameCount == _rpack.PACKCOMMAND[2])
                {
                    var target = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                    for (int i = 0; i < nameCount; i++)
                    {
                        // Each entry is a protocol serial byte followed by name bytes up to a NUL
                        // or the end of the payload.
                        var protocolNumber = _rpack.Bytes[idx++];
                        List<byte> buffer = new List<byte>();
                        string name = "";
                        if (isAscii)
                        {
                            while (idx < _rpack.Bytes.Length)
                            {
                                // The ASCII name is built one byte at a time and stops at the
                                // first NUL, which is not included.
                                var character = Encoding.ASCII.GetString(_rpack.Bytes, idx++, 1);
                                if (character == "\0")
                                {
                                    break;
                                }

                                name += character;
                            }
                        }
                        else
                        {
                            // Non-ASCII names are gathered as raw bytes first, so the encoding can
                            // be chosen afterwards.
                            while (idx < _rpack.Bytes.Length)
                            {
                                var nameByte = _rpack.Bytes[idx++];
                                if (nameByte == 0x00)
                                {
                                    break;
                                }
                                buffer.Add(nameByte);
                            }

                            // The hex text starts with "E" exactly when the first byte is
                            // 0xE0–0xEF. Such names are decoded as UTF-8, for example a first byte
                            // of 0xE5, and all others as GB2312, for example 0xC4. An empty buffer
                            // gives "" on either path.
                            if (BitConverter.ToString(buffer.ToArray()).Replace("-", "").StartsWith("E"))
                            {
                                name = Encoding.UTF8.GetString(buffer.ToArray());
                            }
                            else
                            {
                                name = Encoding.GetEncoding("GB2312").GetString(buffer.ToArray());
                            }
                        }
                        // The name goes to the first list entry whose serial matches. A name for a
                        // serial that 0x60 never added is dropped.
                        var protocol = target.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                        if (protocol != null)
                        {
                            protocol.ProtocolName = name;
                        }
                    }
                }
            }
        }
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.D5SG)
        {
            if (_rpack.Bytes != null)
            {
                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                BootStrapper.Resolve<TaskManager>().Analysed = true;
                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                int idx = 0;

                // 0x62 needs exactly 2 bytes: a CAN serial and an RS485 serial. Each serial is
                // turned into its position in the list. For example, CAN serials [1,5] with
                // canSerial 5 give CanProtocol 1. An unknown serial leaves that property
                // unchanged.
                if (_rpack.Bytes.Length == 2)
                {
                    var canSerial = _rpack.Bytes[idx++];

                    for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                    {
                        if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = i;
                            break;
                        }
                    }

                    var rs485Serial = _rpack.Bytes[idx++];

                    for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                    {
                        if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                        {
                            BmsInstance.ProtocolSetting.RS485Protocol = i;
                            break;
                        }
                    }

                    // Mode is set to -2 on both paths. Only the two protocol positions depend on
                    // the payload.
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
        else if (cmd == (byte)ProtocolEnums.PACECOMMAND.LOCKCHARGE)
        {
            if (_rpack.Bytes != null)
            {
                // RestoreStatus runs for any non-null 0xFF payload, before the checks below.
                GlobalMaster.RestoreStatus();

                if (_rpack.num == 0)
                {
                    // Feedback appears only when num is 0, the payload is longer than 25 bytes and
                    // it starts with 0xE5. The first 25 bytes are then compared with a fixed
                    // sequence: a match flashes success and any other prefix flashes the error.
                    // Short payloads and non-zero num show nothing.
                    if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                    {
                        var expectCode = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                        if (_rpack.Bytes.Take(25).SequenceEqual(expectCode))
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
        }
        else
        {
            if (_rpack.Bytes != null)
            {
                // Fallback for any other code. A non-zero num restores status and flashes the
                // error, without touching the counters. A zero num resets the counters and flashes
                // success, without calling RestoreStatus.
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
        }
    }

    /// <summary>
    /// Reply command codes. They are the codes TALREBEX_232_BP_V27 handles the same replies under, in the same
    /// order; 0x60, 0x61 and 0xC6 are also the codes this class's own requests send.
    /// </summary>
    private static class ProtocolEnums
    {
        /// <summary>
        /// The enum is byte-based so that each member can be cast and compared with the command
        /// byte. Code 0x00 has no member and is handled by its literal value.
        /// </summary>
        public enum PACECOMMAND : byte
        {
            PROTOCOLCFG = 0x60,
            PROTOCOLNAMECFG = 0x61,
            D5SG = 0x62,
            SOFTRESET = 0x63,
            ANALOG = 0x42,
            ALARMINFO_A1_BQ = 0x44,
            PINGQUERY = 0x90,
            /// <summary>
            /// 0xA0 reads back what 0xA8 writes. Unlike the D0–E5 range, the two codes are not
            /// neighbours.
            /// </summary>
            POWERGROUPGET10 = 0xA0,
            READBOARDRECORDS = 0xA1,
            Q6SETGET = 0xA6,
            POWERGROUPSET10 = 0xA8,
            POWERGROUPSET9 = 0xAE,
            POWERGROUPGET9 = 0xAF,
            READBOARDSTARTTIME = 0xB1,
            POWERGROUPSET11 = 0xB5,
            POWERGROUPGET11 = 0xB6,
            SOFT_VERSION = 0xC1,
            BMSMANUFACTUREINFO = 0xC2,
            BOARD_VERSION = 0xC6,
            /// <summary>
            /// From 0xD0 to 0xE5, even codes are writes and the next odd code reads the same group
            /// back. The numeric suffixes do not rise with the codes: SET4 is 0xD4 and SET3 is
            /// 0xD6.
            /// </summary>
            POWERGROUPSET = 0xD0,
            POWERGROUPGET = 0xD1,
            POWERGROUPSET2 = 0xD2,
            POWERGROUPGET2 = 0xD3,
            POWERGROUPSET4 = 0xD4,
            POWERGROUPGET4 = 0xD5,
            POWERGROUPSET3 = 0xD6,
            POWERGROUPGET3 = 0xD7,
            POWERGROUPSET5 = 0xD8,
            POWERGROUPGET5 = 0xD9,
            POWERGROUPSET6 = 0xDA,
            POWERGROUPGET6 = 0xDB,
            POWERGROUPSET7 = 0xDC,
            POWERGROUPGET7 = 0xDD,
            POWERGROUPSET8 = 0xDE,
            POWERGROUPGET8 = 0xDF,
            POWERGROUPSET12 = 0xE0,
            POWERGROUPGET12 = 0xE1,
            POWERGROUPSET14 = 0xE2,
            POWERGROUPGET14 = 0xE3,
            POWERGROUPSET15 = 0xE4,
            POWERGROUPGET15 = 0xE5,
            /// <summary>
            /// 0xE6 and 0xE7 are the replies that end the step display by emptying ReadStatu.
            /// </summary>
            Q5SETGET = 0xE6,
            Q4SETGET2 = 0xE7,
            D2SG2 = 0xEB,
            D2SG = 0xED,
            /// <summary>
            /// 0xFF is handled by the 25-byte prefix comparison in AnalyseData.
            /// </summary>
            LOCKCHARGE = 0xFF,
        }
    }
}
