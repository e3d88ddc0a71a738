/*
 * Decodes each reply frame that a battery management system sends over the RS-232 link and pushes
 * the decoded values into the shared BmsInstance model, the TaskManager counters and short-lived
 * UI flags. AnalyseData switches on the frame's command byte. Monitoring replies fill
 * MonitoringData for the 1-based SelectPack and copy it to the Current properties, and record
 * replies append to BoardData. Setting replies fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs and
 * advance a "(n/15)" progress text, while protocol replies fill the CAN and RS485 protocol lists.
 * Collections bound to the UI are changed through the dispatcher, but scalar properties are set on
 * the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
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

namespace LorlaTec.Protocols._232Protocol;

/// <summary>
/// 232协议 PACE通用232 1P-16、1P-32
/// </summary>
public partial class TALREBEX_232_BP_V21_32161 : RS232Protocal
{
    /// <summary>
    /// Dispatches on _rpack.cmd, reading _rpack.Bytes as the payload and _rpack.num as a status
    /// code. In the setting and acknowledgement cases, a nonzero num is shown as a failure. Apart
    /// from ResetBMS, every case does nothing when Bytes is null. Rejected analog and alarm frames
    /// increment TaskManager.errIndex rather than throwing. Most other cases index the payload
    /// directly, so they rely on it being long enough for their layout.
    /// </summary>
    public override void AnalyseData(RecivePack _rpack)
    {
        // Cases compare against BMSCommand values cast to byte. Four codes, 0xD2, 0xED, 0xEB and
        // 0xFF, are written as plain literals because they have no enum member.
        switch (_rpack.cmd)
        {
            case (byte)BMSCommand.ResetBMS:
                // A status of 9 is shown as an error notice on the UI thread, and any other status
                // counts as a successful reset. Neither branch reads Bytes, so this case also runs
                // when the payload is null.
                if (_rpack.num == 9)
                {
                    GlobalMaster.RestoreStatus();

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    // The one-second ShowSuccess flash runs on a thread-pool task, so the Sleep
                    // does not block the reply handler. The task is discarded and never awaited.
                    // The same pattern is used for every success and error flash below.
                    _ = Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case (byte)BMSCommand.ProtocolEdition:
                // A payload shorter than 20 bytes leaves OldProtocol unchanged. The whole payload
                // is decoded, not just the first 20 bytes, and every NUL and space is stripped, so
                // "AB 12" followed by two NULs becomes "AB12".
                if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                {
                    GlobalMaster.RestoreStatus();

                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                }
                break;
            case (byte)BMSCommand.Packs:
                if (_rpack.Bytes != null)
                {
                    // The first payload byte is the pack count passed to InitPACKS. The
                    // TaskManager communication entry for the pack selected in
                    // SerialConnectViewModel is then reset to zero, and Analysed is set to true.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                }
                break;
            case (byte)BMSCommand.Analog:
                if (_rpack.Bytes != null)
                {
                    // PACKAnalog parses the payload using the reply address and InfoLen. Only
                    // packs[0] is read below, so the first parsed pack is the only one that
                    // reaches the model.
                    var analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                    // A null first pack takes the else branch further down, where it is logged as
                    // a length error and counted in errIndex.
                    if (analog != null && analog.packs[0] != null)
                    {
                        double cellSum = 0;
                        // CurrentAdr records the address the reply came from. The values below,
                        // however, go to the SelectPack slot, not to a slot chosen by that
                        // address.
                        BmsInstance.CurrentAdr = _rpack.adr;

                        // 校验电池单体电压之和与整组电压的一致性（误差20%容差）
                        foreach (var cellVoltage in analog.packs[0].SingleBatteryVoltages)
                        {
                            cellSum += cellVoltage;
                        }

                        // Example: 16 cells at 3300 sum to 52800, and a pack value of 52000 gives
                        // a window of 41600 to 62400, so the frame is kept. An empty cell list
                        // sums to 0 and is rejected unless the pack value is also 0.
                        if (cellSum < analog.packs[0].PackAllVoltage * 0.8 ||
                            cellSum > analog.packs[0].PackAllVoltage * 1.2)
                        {
                            // Logging depends on SysConfig.Log, but errIndex is incremented either
                            // way, so rejected frames are counted even when logging is off.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            // Returning skips everything below, so MonitoringData, the Current
                            // copy and RestoreStatus all keep their previous state.
                            return;
                        }

                        // 更新电池包核心监测数据
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                        // SelectPack is 1-based, hence the "- 1" on every index. The current is
                        // divided by 100, so a raw -1250 becomes -12.5. The alarm reply later uses
                        // the sign of this value for the charge and discharge current flags.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                        // SOH, SOC, cycle count and both capacities are copied without scaling.
                        // Only the voltages and currents are divided.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                        // The independent voltage and current use the same divisors as the pack
                        // values: 1000 for voltage and 100 for current.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                        // 单体电压刷新（线程安全写入）
                        if (analog.packs[0].BatteryNum > 0)
                        {
                            // SingleBatteries is an ObservableCollection, so the rebuild goes
                            // through CheckBeginInvokeOnUI. That call runs the action at once when
                            // already on the UI thread and otherwise queues it. The lambda reads
                            // analog when it actually runs.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // 保留旧告警状态数据，防止闪烁
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    // The analog frame carries no alarm or balance flags, because
                                    // the alarm reply writes those into the cell items. They are
                                    // therefore copied out before Clear and handed back to the new
                                    // items by position.
                                    var warning = new ObservableCollection<PACKData.AlarmEnum>();
                                    var equal = new ObservableCollection<bool>();

                                    foreach (SingleBatteryVoltage cell in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        warning.Add(cell.Alarm);
                                        equal.Add(cell.IsBalanced);
                                    }

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        // Old flags are reused only when the old list holds at
                                        // least BatteryNum entries; otherwise every cell starts as
                                        // Normal and unbalanced. Example: 16 old and 16 new cells
                                        // keep all flags, but 15 old and 16 new reset all 16.
                                        // Cells are numbered from 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                            new SingleBatteryVoltage(
                                                i + 1,
                                                analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum <= warning.Count ? warning[i] : PACKData.AlarmEnum.Normal,
                                                analog.packs[0].BatteryNum <= equal.Count ? equal[i] : false,
                                                false
                                            )
                                        );
                                    }
                                }
                                else
                                {
                                    // 首次初始化，无历史数据可用
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    // With no previous items, each cell is created through the
                                    // shorter constructor. It gets its 1-based number and its
                                    // voltage only.
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                            new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i])
                                        );
                                    }
                                }
                            });

                            // 电压统计（主线程外可直接计算）
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                            // These statistics read the decoded array, not the cell collection, so
                            // they do not depend on whether the queued UI rebuild has run yet.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                            // Array.IndexOf returns the first match, so ties report the lowest
                            // cell, and adding 1 makes the result 1-based. Example: voltages 3300,
                            // 3350, 3350 give a max of 3350 at cell 2, a min of 3300 at cell 1 and
                            // a difference of 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }

                        // 温度刷新（线程安全写入）
                        if (analog.packs[0].TemperatureNum > 0)
                        {
                            // Temperatures follow the same keep-old-alarm pattern as cells, but
                            // the check is per index: entry i reuses last[i] whenever the old list
                            // had more than i items, even if the counts differ.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // 保留旧告警状态数据，防止闪烁
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    var last = new ObservableCollection<PACKData.AlarmEnum>();

                                    foreach (TemperatureInfo temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        last.Add(temp.Alarm);
                                    }

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                    // Raw readings are offset by 2730, scaled by 0.1 and rounded
                                    // to one decimal, so 2980 becomes 25.0 and 2700 becomes -3.0.
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        // The last two readings are labelled as the MOS and the
                                        // environment sensor, and the rest are numbered from 1.
                                        // Example: TemperatureNum 6 gives four numbered sensors,
                                        // then MOS at index 4 and environment at index 5. With
                                        // TemperatureNum 1, the only reading gets the environment
                                        // label.
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < last.Count ? last[i] : PACKData.AlarmEnum.Normal
                                                )
                                            );
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < last.Count ? last[i] : PACKData.AlarmEnum.Normal
                                                )
                                            );
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < last.Count ? last[i] : PACKData.AlarmEnum.Normal
                                                )
                                            );
                                        }
                                    }
                                }
                                else
                                {
                                    // 首次初始化，无历史数据可用
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    // The first fill uses the same three labels and the same
                                    // conversion, but the constructor without an alarm argument.
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                )
                                            );
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                )
                                            );
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                )
                                            );
                                        }
                                    }
                                }
                            });
                        }

                        // CurrentMonitoringData is set after the scalar updates. When AnalyseData
                        // runs off the UI thread, the queued cell and temperature rebuilds may
                        // complete after this line.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                        // RestoreStatus is reached only for frames that passed both the first-pack
                        // check and the voltage-sum check.
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        // Reached when the first pack did not parse. The frame is dropped and
                        // counted in errIndex, just like a voltage-sum rejection.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
                break;
            case (byte)BMSCommand.Alarm:
                if (_rpack.Bytes != null)
                {
                    try
                    {
                        // The whole alarm decode sits inside the try, so any parse or index
                        // failure is logged and counted below instead of escaping AnalyseData.
                        var pAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (pAlarm is null || pAlarm.packs[0] is null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            // This break leaves the switch from inside the try and skips
                            // RestoreStatus, the same way the analog return does.
                            break;
                        }

                        BmsInstance.VAlarm = pAlarm.packs[0].PACKAllVoltage;

                        // The two balance state words are expanded by BalancedStatus2Array into
                        // per-cell flags. These flags are read below at the same index as the cell
                        // alarms.
                        var balanceStatus = BalancedStatus2Array(new[] { pAlarm.packs[0].EqualisationStates1, pAlarm.packs[0].EqualisationStates2 });
                        // Flags are written into the existing cell items only when the cell count
                        // from the last analog frame equals the alarm count. A mismatch, such as
                        // an empty list before the first analog reply, skips the loop. The next
                        // analog rebuild carries the written values forward.
                        if (pAlarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pAlarm.packs[0].SingleBatteryAlarms.Length)
                        {
                            for (int i = 0; i < pAlarm.packs[0].SingleBatteryAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pAlarm.packs[0].SingleBatteryAlarms[i];
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceStatus[i];
                            }
                        }

                        // Temperature alarms follow the same exact-count rule, checked against the
                        // current Temperatures list.
                        if (pAlarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pAlarm.packs[0].TemperatureAlarms.Length)
                        {
                            for (int i = 0; i < pAlarm.packs[0].TemperatureAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pAlarm.packs[0].TemperatureAlarms[i];
                            }
                        }

                        // ProtectStates2 bit 0x80 means fully charged. In InstructionsStates, bit
                        // 0x01 is Limit, 0x02 and 0x04 are the charge and discharge MOS states,
                        // 0x20 is ACin and 0x80 is the heater. Example: InstructionsStates 0x26
                        // gives both MOS states on, ACin on, and heater and Limit off.
                        BmsInstance.PackStates.FullyCharge = (pAlarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                        BmsInstance.PackStates.UpdateChargeMOSState((pAlarm.packs[0].InstructionsStates & 0x02) == 0x02);
                        BmsInstance.PackStates.UpdateDisChargeMOSState((pAlarm.packs[0].InstructionsStates & 0x04) == 0x04);
                        BmsInstance.PackStates.UpdateHeaterEnable((pAlarm.packs[0].InstructionsStates & 0x80) == 0x80);
                        BmsInstance.PackStates.ACin = (pAlarm.packs[0].InstructionsStates & 0x20) == 0x20;
                        BmsInstance.PackStates.Limit = (pAlarm.packs[0].InstructionsStates & 0x01) == 0x01;
                        // These two flags come from the sign of SelectCurrent, stored by the last
                        // analog reply, not from this frame. A current of exactly zero clears
                        // both.
                        BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                        BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                        // ControlStates bits 0x20 and 0x10 are inverted, so a set bit disables the
                        // LED alarm or the limit. Bit 0x01 is used as is for the beep alarm.
                        // Example: ControlStates 0x21 gives LED alarm off, limit on and beep on.
                        BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pAlarm.packs[0].ControlStates & 0x20) == 0x20));
                        BmsInstance.PackStates.UpdateLimitEnable(!((pAlarm.packs[0].ControlStates & 0x10) == 0x10));
                        BmsInstance.PackStates.UpdateBeepAlarmEnable((pAlarm.packs[0].ControlStates & 0x01) == 0x01);

                        // Fault, protection and warning texts are built from the state bytes and
                        // stored per pack at SelectPack - 1. They are then copied to the Current
                        // properties, which hold the selected pack's texts.
                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pAlarm.packs[0].ErrStates, pAlarm.packs[0].ErrStates2);
                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pAlarm.packs[0].ProtectStates1, pAlarm.packs[0].ProtectStates2, pAlarm.packs[0].InstructionsStates);
                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pAlarm.packs[0].AlarmStates1, pAlarm.packs[0].AlarmStates2);
                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                        // While DefaultStatus is true, the first successful alarm reply sets
                        // system config 0x99_0809 from ControlStates bit 0x08, inverted. Later
                        // replies leave that config alone for as long as DefaultStatus stays
                        // false.
                        if (DefaultStatus)
                        {
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pAlarm.packs[0].ControlStates & 0x08) != 0x08;
                            DefaultStatus = false;
                        }

                        GlobalMaster.RestoreStatus();
                    }
                    catch (Exception e)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }

                }
                break;
            case (byte)BMSCommand.Model:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Only the first 20 bytes are decoded, so the payload must hold at least 20. A
                    // shorter payload makes GetString throw, and this case has no catch. The
                    // stripped text is stored in SoftWareVersion.
                    var modelStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                    BmsInstance.SoftWareVersion = modelStr;
                }
                break;
            case (byte)BMSCommand.SoftwareVersion:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();

                    // The last 10 bytes carry the hardware version, and everything before them the
                    // software version. Example: a 30-byte payload splits into 20 software bytes
                    // and 10 hardware bytes. A payload under 10 bytes gives a negative count,
                    // which makes GetString throw.
                    int dataLen = _rpack.Bytes.Length - 10;

                    var vStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, dataLen).Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = vStr;
                    var hStr = Encoding.ASCII.GetString(_rpack.Bytes, dataLen, 10).Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = hStr;
                }
                break;
            case (byte)BMSCommand.BMSNamePincode:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();

                    // length is half of InfoLen. The first 20 characters form the BMS text and any
                    // further ones form the pack text. Example: InfoLen 80 gives length 40, split
                    // 20 and 20. InfoLen 40 gives no pack text, so PACKInfo keeps its old value.
                    int length = _rpack.InfoLen / 2;
                    byte[] byteArr = new byte[20];

                    bool hasPackInfo = false;
                    int packInfoLength = length - 20;
                    byte[] byteArrMore = new byte[Math.Max(packInfoLength, 0)];
                    string bmsInfo = string.Empty;
                    string packInfo = string.Empty;

                    for (int i = 0; i < length; i++)
                    {
                        if (i <= 19)
                        {
                            // Substring(i, 1) takes one character of the decoded payload per
                            // position. It throws if the payload decodes to fewer than length
                            // characters.
                            var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            bmsInfo += character;
                        }
                        else
                        {
                            hasPackInfo = true;
                            if (i - 20 < packInfoLength)
                            {
                                var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packInfo += character;
                            }
                        }
                    }

                    bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");

                    if (hasPackInfo)
                    {
                        packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = packInfo;
                    }

                    BmsInstance.BMSInfo = bmsInfo;
                }
                break;
            case (byte)BMSCommand.RecordedData:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();

                    // An empty payload is treated as the end of the record stream: clearing
                    // IsReadBoardRecords stops reading, and the return skips the parse.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    try
                    {
                        // Record layout, read with a running index: six date bytes; a cell count
                        // and big-endian 16-bit cell values; a temperature count and its values;
                        // then current, total voltage, remaining capacity and full capacity as
                        // 16-bit pairs. Four flag bytes, a byte labelled check and an optional
                        // fifth flag follow. The current is signed and divided by 100, so 0xFF
                        // 0x38 reads -2.0. Total voltage is divided by 1000, and the capacities
                        // are multiplied by 10. Every record gets PackNo 1.
                        SinglePackData single = new SinglePackData();
                        single.PackNo = 1;
                        // The date comes first: the year as a byte added to 2000, then month, day,
                        // hour, minute and second. Each part is appended without zero padding, so
                        // a minute byte of 7 shows as 7, not 07.
                        int index = 0;
                        var dataTime = string.Empty;
                        //  5 年 数据
                        dataTime += _rpack.Bytes[index++] + 2000;
                        //  6 月 数据
                        dataTime += ("-");
                        dataTime += _rpack.Bytes[index++];
                        //  7 日 数据
                        dataTime += ("-");
                        dataTime += _rpack.Bytes[index++];
                        //  8 时 数据
                        dataTime += (" ");
                        dataTime += _rpack.Bytes[index++];
                        //  9 分 数据
                        dataTime += (":");
                        dataTime += _rpack.Bytes[index++];
                        //  10 秒 数据
                        dataTime += (":");
                        dataTime += _rpack.Bytes[index++];

                        single.DataTime = dataTime;
                        // Index continues the numbering after the records already in BoardData.
                        // The Add itself is queued to the UI thread further down.
                        single.Index = BmsInstance.BoardData.Count() + 1;
                        // 11 BMS总节数

                        int cellCount = _rpack.Bytes[index++];

                        for (int i = 0; i < cellCount; i++)
                        {
                            // Cell voltages are big-endian 16-bit pairs. There are cellCount of
                            // them, where cellCount is the count byte just read.
                            single.SingleBMSVoltages.Add((ushort)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        }

                        // 温度
                        var tNum = _rpack.Bytes[index++];
                        // Temperatures use the same 2730 offset as the analog reply but divide by
                        // 10, so a raw 2980 reads 25.0.
                        for (int i = 0; i < tNum; i++)
                        {
                            double temperature = (double)(((ushort)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) - 2730) / 10;
                            single.Temperatures.Add(temperature);
                        }

                        // 电流
                        single.Current = (double)((short)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 100;
                        // 总压
                        single.TotalVoltage = ((ushort)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 1000.0;

                        // 剩余容量
                        single.RemainingCapacity = ((ushort)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;

                        // 满充容量
                        single.FullCapacity = ((ushort)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                        // SOC
                        double soc = Math.Round((single.RemainingCapacity / single.FullCapacity) * 100, 0);
                        // SOC is remaining capacity over full capacity as a whole-number
                        // percentage, clamped to the range 0 to 100.
                        if (soc > 100)
                        {
                            soc = 100;
                        }

                        if (soc < 0)
                        {
                            soc = 0;
                        }
                        single.SOC = soc;

                        // Flag1
                        byte flag1 = _rpack.Bytes[index++];
                        // Flag2
                        byte flag2 = _rpack.Bytes[index++];
                        // Flag3
                        byte flag3 = _rpack.Bytes[index++];
                        // Flag4
                        byte flag4 = _rpack.Bytes[index++];

                        // 校验
                        byte check = _rpack.Bytes[index++];

                        byte flag5 = 0;

                        // flag5 is optional. It is read only when at least one byte remains after
                        // the check byte; otherwise 0 is passed to GetProtectStr.
                        if (_rpack.Bytes.Count() >= index + 1)
                        {
                            flag5 = _rpack.Bytes[index++];
                        }

                        // Max and Min throw on an empty list, so a record with a cell count of 0
                        // lands in the catch below and stops reading.
                        single.SingleMaxVoltage = single.SingleBMSVoltages.Max();
                        single.SingleMinVoltage = single.SingleBMSVoltages.Min();
                        single.SingleVoltageDiff = single.SingleMaxVoltage - single.SingleMinVoltage;

                        // The same text builders as the alarm reply are used, fed with the
                        // record's flag bytes. flag3 gives the fault text, flag1, flag2 and flag5
                        // the protection text, and flag4 with the check byte the warning text.
                        single.ErrMsg = GetFaultStr(flag3);
                        single.ProtectMsg = GetProtectStr(flag1, flag2, flag5);
                        single.WarnningMsg = GetAlarmStr(flag4, check);

                        // 动态列
                        if (!BmsInstance.isGenedSaveRecordsCloumn)
                        {
                            Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(single.SingleBMSVoltages.Count(), single.Temperatures.Count()), "GenBoardColumn");
                        }

                        // BoardData is bound to the UI, so the add and the "ScrollLast1" message
                        // are marshalled to the dispatcher together and keep their order.
                        DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                        {
                            BmsInstance.BoardData.Add(single);
                            Messenger.Default.Send<object>(new object(), "ScrollLast1");
                        }));
                    }
                    catch (Exception)
                    {
                        // Any short or malformed record ends up here. It stops the read loop
                        // without logging or touching errIndex.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                }
                else
                {
                    // A null payload also ends record reading.
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    BmsInstance.IsReadBoardRecords = false;
                }
                break;
            case (byte)BMSCommand.SystemTime:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bmsTime = string.Empty;
                    // Unlike the record date, each part after the year is padded to two digits
                    // with D2, so a month byte of 3 shows as 03.
                    bmsTime += _rpack.Bytes[0] + 2000;
                    bmsTime += ("-");
                    bmsTime += _rpack.Bytes[1].ToString("D2");
                    bmsTime += ("-");
                    bmsTime += _rpack.Bytes[2].ToString("D2");
                    bmsTime += (" ");
                    bmsTime += _rpack.Bytes[3].ToString("D2");
                    bmsTime += (":");
                    bmsTime += _rpack.Bytes[4].ToString("D2");
                    bmsTime += (":");
                    bmsTime += _rpack.Bytes[5].ToString("D2");
                    BmsInstance.BMSTime = bmsTime;

                    _ = Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case (byte)BMSCommand.Cells:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // In the numbered setting sequence, a write acknowledgement checks only num. A
                    // nonzero value clears ShowExecuting and raises ShowErr for two seconds, and
                    // ReadStatu advances in both outcomes.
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
                    // Write acknowledgements label their step with the Writing resource, and the
                    // matching read replies use Reading with the same step number. This case is
                    // write step 1.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                }
                break;
            case (byte)BMSCommand.ReadProtection10X:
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

                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    // Read step 1 fills FormCfg1[0]. The payload is an enable byte, three
                    // big-endian 16-bit thresholds for warning, protection and recovery, and a
                    // delay byte. Thresholds are divided by 1000 and shown with three decimals, so
                    // 0x0E 0x74 (3700) shows as 3.700. The delay is multiplied by 100, so 5 shows
                    // as 500.
                    int idx = 0;

                    //1 软件过压报警使能
                    BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 软件过压报警阈值
                    var wvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(((double)wvolt) / 1000, 3).ToString("F3"));

                    //2 硬件过压报警阈值
                    var volt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(((double)volt) / 1000, 3).ToString("F3"));


                    //3 恢复阈值
                    var recvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(((double)recvolt) / 1000, 3).ToString("F3"));

                    //4 过压保护延迟

                    var times = _rpack.Bytes[idx++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((times * 100).ToString());
                }
                break;
            // 0xD2 is the write acknowledgement for step 2, handled as a literal code.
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
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                }
                break;
            case (byte)BMSCommand.ReadProtection11X:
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
                    // Read step 2 uses the same nine-byte layout and scaling as step 1, writing
                    // into FormCfg1[1].
                    int idx = 0;

                    //1 软件过压报警使能
                    BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 软件过压报警阈值
                    var wvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(((double)wvolt) / 1000, 3).ToString("F3"));

                    //2 硬件过压报警阈值
                    var volt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(((double)volt) / 1000, 3).ToString("F3"));

                    //3 恢复阈值
                    var recvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(((double)recvolt) / 1000, 3).ToString("F3"));

                    //4 过压保护延迟
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((times * 100).ToString());
                }
                break;
            case (byte)BMSCommand.ReadProtection13X:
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
                    // This acknowledgement is step 4, while ReadProtection12X below is step 3, so
                    // the case order does not follow the step order.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                }
                break;
            case (byte)BMSCommand.ReadProtection15X:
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
                    // Read step 4 fills FormCfg1[2] with the same layout.
                    int idx = 0;

                    //1 软件过压报警使能
                    BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 软件过压报警阈值
                    var wvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(((double)wvolt) / 1000, 3).ToString("F3"));

                    //2 硬件过压报警阈值
                    var volt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(((double)volt) / 1000, 3).ToString("F3"));

                    //3 恢复阈值
                    var recvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(((double)recvolt) / 1000, 3).ToString("F3"));

                    //4 过压保护延迟
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((times * 100).ToString());
                }
                break;
            case (byte)BMSCommand.ReadProtection12X:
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
                break;
            case (byte)BMSCommand.ReadProtection14X:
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
                    // Read step 3 fills FormCfg1[3]. Across these four reads, the FormCfg1 index
                    // follows the command, not the step number.
                    int idx = 0;

                    //1 软件过压报警使能
                    BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 软件过压报警阈值
                    var wvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(((double)wvolt) / 1000, 3).ToString("F3"));

                    //2 硬件过压报警阈值
                    var volt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(((double)volt) / 1000, 3).ToString("F3"));

                    //3 恢复阈值
                    var recvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(((double)recvolt) / 1000, 3).ToString("F3"));

                    //4 过压保护延迟
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((times * 100).ToString());
                }
                break;
            case (byte)BMSCommand.ReadVoltege10X:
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
                    // Write acknowledgement for step 5, paired with the ReadVoltege11X read reply
                    // below.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege11X:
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
                    // Read step 5 fills BmsCfgs[0]: an enable byte, two 16-bit values stored
                    // unscaled, and a byte multiplied by 100, so 3 becomes 300.
                    int idx = 0;

                    //1 充电允许
                    BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 充电截止电压
                    var volt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(volt);

                    //2 放电截止电压
                    var dvolt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(dvolt);

                    //3 充放电滚动电压
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(times * 100);
                }
                break;
            case (byte)BMSCommand.ReadVoltege13X:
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
                break;
            case (byte)BMSCommand.ReadVoltege15X:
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
                    // Read step 6 fills BmsCfgs[2] with the same layout as step 5. Here the two
                    // 16-bit values are read as signed and stored as magnitudes, so 0xFF 0x38
                    // (-200) is stored as 200.
                    int idx = 0;

                    //1 放电允许
                    BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 充电截止电压
                    var volt = (short)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    // Math.Abs on a short throws OverflowException for 0x8000, because that is the
                    // one value whose magnitude a short cannot hold.
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(volt));

                    //2 放电截止电压
                    var dvolt = (short)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dvolt));

                    //3 充放电滚动电压
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(times * 100);
                }
                break;
            case (byte)BMSCommand.ReadVoltege17X:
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
                    // Write acknowledgement for step 9, answered by ReadVoltege16X below.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege16X:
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
                    // Read step 9 holds one enable byte and six 16-bit temperatures. Each
                    // temperature is raw divided by 10, rounded to two decimals, then minus 273,
                    // so 3230 gives 50.00 and 2530 gives -20.00. The first three go to
                    // FormCfg2[0].
                    int idx = 0;

                    //1 充电高温报警使能
                    BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 充电高温报警阈值
                    var wtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(((double)wtem) / 10, 2) - 273).ToString("F2"));

                    //1 充电高温保护阈值
                    var temp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(((double)temp) / 10, 2) - 273).ToString("F2"));

                    //2 充电高温保护恢复阈值
                    var rectemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(((double)rectemp) / 10, 2) - 273).ToString("F2"));

                    // This reply has no second enable byte, so FormCfg2[2] copies the enable of
                    // FormCfg2[0] and takes the next three thresholds.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    var wdtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(((double)wdtem) / 10, 2) - 273).ToString("F2"));

                    var dtemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(((double)dtemp) / 10, 2) - 273).ToString("F2"));

                    var recdtemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(((double)recdtemp) / 10, 2) - 273).ToString("F2"));
                }
                break;
            case (byte)BMSCommand.ReadVoltege18X:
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
                    // Write acknowledgement for step 10.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege19X:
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
                    // Read step 10 mirrors step 9, with FormCfg2[1] taking the enable and the
                    // first three thresholds and FormCfg2[3] the rest.
                    int idx = 0;

                    // 充电低温报警使能
                    BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 充电低温报警阈值
                    var wtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(((double)wtem) / 10, 2) - 273).ToString("F2"));

                    //1 充电低温保护阈值
                    var temp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(((double)temp) / 10, 2) - 273).ToString("F2"));

                    //2 充电低温保护恢复阈值
                    var rectemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(((double)rectemp) / 10, 2) - 273).ToString("F2"));


                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    var wdtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(((double)wdtem) / 10, 2) - 273).ToString("F2"));

                    var dtemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(((double)dtemp) / 10, 2) - 273).ToString("F2"));

                    var recdtemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(((double)recdtemp) / 10, 2) - 273).ToString("F2"));
                }
                break;
            case (byte)BMSCommand.ReadVoltege18X2:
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
                    // Write acknowledgement for step 7.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege19X2:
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
                    // Read step 7 holds a signed 16-bit value, stored as its magnitude in
                    // BmsCfgs[2].Configs[3], and a byte multiplied by 25 for Configs[4], so 4
                    // becomes 100.
                    int idx = 0;

                    //1 充电最大电流
                    var cv = (short)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(cv));

                    //2 电流高限检测间隔时间
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(times * 25);
                }
                break;
            case (byte)BMSCommand.ReadVoltege19X1:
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
                    // Write acknowledgement for step 11.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege19X3:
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


                    // Read step 11 carries a single byte, multiplied by 25 into
                    // BmsCfgs[2].Configs[5]. This extends the group that steps 6 and 7 fill.
                    int idx = 0;


                    // 1 放电电流高限检测间隔时间
                    var times = _rpack.Bytes[idx++];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(times * 25);
                }
                break;
            case (byte)BMSCommand.ReadVoltege24X:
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
                    // Write acknowledgement for step 13.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege22X:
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
                    // Read step 13 fills BmsCfgs[3]: a 16-bit value divided by 1000 into
                    // Configs[2], so 1500 becomes 1.5, and a 16-bit time stored unscaled into
                    // Configs[3].
                    int idx = 0;

                    // 充电电流阈值
                    var cv = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(((double)cv) / 1000);

                    // 充电电流高限检测间隔时间
                    var times = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(times);
                }
                break;
            case (byte)BMSCommand.ReadVoltege23X:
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
                    // Write acknowledgement for step 12.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege22X2:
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
                    // Read step 12 fills Configs[0] and Configs[1] of the same BmsCfgs[3] group
                    // with the same scaling as step 13.
                    int idx = 0;

                    // 放电电流阈值
                    var dv = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue((((double)dv) / 1000));

                    // 放电电流高限检测间隔时间
                    var times = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(times);
                }
                break;
            case (byte)BMSCommand.ReadVoltege21X:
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

                    // Write acknowledgement for step 8.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                }
                break;
            case (byte)BMSCommand.ReadVoltege21X2:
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
                    // Read step 8 fills BmsCfgs[1]: a threshold divided by 1000, a 16-bit time
                    // left unscaled, and a single difference byte also left unscaled.
                    int idx = 0;

                    //均衡电压启动阈值
                    var cv = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(((double)cv) / 1000);

                    //均衡电压持续检测时间
                    var times = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(times);

                    //均衡电压与包内最低电压差
                    var diff = _rpack.Bytes[idx++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(diff);
                }
                break;
            case (byte)BMSCommand.ReadSystemConfig4X:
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
                    // Write acknowledgement for step 14.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                }
                break;
            case (byte)BMSCommand.ReadSystemConfig9X:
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
                    // Read step 14 fills FormCfg2[4] from an enable byte and three temperature
                    // thresholds, seven bytes in all, using the same temperature conversion.
                    int idx = 0;


                    //1 充电低温报警使能
                    BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 充电低温报警阈值
                    var wtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(((double)wtem) / 10, 2) - 273).ToString("F2"));

                    //1 充电低温保护阈值
                    var temp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(((double)temp) / 10, 2) - 273).ToString("F2"));

                    //2 充电低温保护恢复阈值
                    var rectemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(((double)rectemp) / 10, 2) - 273).ToString("F2"));
                }
                break;
            case (byte)BMSCommand.ReadSystemConfig7X:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Unlike the numbered steps, this acknowledgement clears ShowExecuting even on
                    // success and empties ReadStatu instead of showing a step.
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
                break;
            case (byte)BMSCommand.ReadSystemConfig5X:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The matching read reply also clears ShowExecuting and ReadStatu before
                    // decoding. Its error flash therefore does not clear ShowExecuting again
                    // inside the task.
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

                    // The first block goes to FormCfg2[6]. The second block shares the same enable
                    // byte and goes to FormCfg2[5], the reverse of the index order used by steps 9
                    // and 10.
                    int idx = 0;


                    //1 继电器关闭延迟报警使能
                    BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[idx++] != 0;

                    //1 继电器关闭延迟高温报警阈值
                    var wtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(((double)wtem) / 10, 2) - 273).ToString("F2"));

                    //1 继电器关闭延迟高温报警保护阈值
                    var temp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(((double)temp) / 10, 2) - 273).ToString("F2"));

                    //2 继电器关闭延迟高温报警恢复阈值
                    var rectemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(((double)rectemp) / 10, 2) - 273).ToString("F2"));


                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    var wdtem = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(((double)wdtem) / 10, 2) - 273).ToString("F2"));

                    var dtemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(((double)dtemp) / 10, 2) - 273).ToString("F2"));

                    var recdtemp = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(((double)recdtemp) / 10, 2) - 273).ToString("F2"));
                }
                break;

            case (byte)BMSCommand.ReadSystemConfig3X:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();

                    // Three 16-bit values, each multiplied by 10, go to SystemCfgs[5], so 0x00
                    // 0x64 (100) becomes 1000. num is not checked, so this reply always ends with
                    // the success flash.
                    int idx = 0;

                    // 电流通道系数
                    var sample = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = sample * 10;

                    // 电压校准系数
                    var volt = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = volt * 10;

                    // 电池容量
                    var configs = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = configs * 10;

                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case 0xED:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // A single 16-bit value goes unscaled into SystemCfgs[3].Configs[0], followed
                    // by the success flash. num is not checked here either.
                    int idx = 0;

                    var startUpCurrent = (ushort)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case 0xEB:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int idx = 0;
                    // Exactly three bytes give the CAN protocol, RS485 protocol and mode. Any
                    // other length sets all three to -1.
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
                break;


            case (byte)BMSCommand.ProtocolList:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The layout is a CAN count byte and that many protocol serials, then an RS485
                    // count and its serials. Example: 02 01 05 01 03 gives CAN serials 1 and 5 and
                    // RS485 serial 3. Items are appended to the existing lists, and this case
                    // clears neither list first.
                    int idx = 0;
                    var canNum = _rpack.Bytes[idx++];
                    BmsInstance.CANProtocolNumber = canNum;
                    for (int i = 0; i < canNum; i++)
                    {
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[idx++]));
                    }

                    var rs485Num = _rpack.Bytes[idx++];
                    BmsInstance.RS485ProtocolNumber = rs485Num;
                    for (int i = 0; i < rs485Num; i++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[idx++]));
                    }
                }
                break;
            case (byte)BMSCommand.ProtocolSingle:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int idx = 0;
                    // header : device   模式 device 列表

                    var nameCount = _rpack.Bytes[idx++];

                    // PACKCOMMAND[0] selects the name encoding, where 0 means ASCII.
                    // PACKCOMMAND[1] selects the list, where 1 means RS485 and anything else CAN.
                    // PACKCOMMAND[2] is the expected name count.
                    var isAscii = _rpack.PACKCOMMAND[0] == 0;


                    // A reply whose count byte differs from PACKCOMMAND[2] is ignored entirely,
                    // apart from RestoreStatus.
                    if (nameCount == _rpack.PACKCOMMAND[2])
                    {
                        var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;

                        for (int i = 0; i < nameCount; i++)
                        {
                            // Each entry is a serial byte followed by a name that runs up to a 0
                            // byte or to the end of the payload.
                            var protocolNumber = _rpack.Bytes[idx++];
                            string name = "";

                            if (isAscii)
                            {
                                while (idx < _rpack.Bytes.Length)
                                {
                                    // ASCII names are built one byte at a time. The terminating 0
                                    // is consumed, so idx lands on the next entry's serial byte.
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes, idx++, 1);
                                    if (character == "\0")
                                    {
                                        break;
                                    }

                                    name += character;
                                }
                            }
                            else
                            {
                                var nameBytes = new List<byte>();
                                while (idx < _rpack.Bytes.Length)
                                {
                                    var nameByte = _rpack.Bytes[idx++];
                                    if (nameByte == 0)
                                    {
                                        break;
                                    }
                                    nameBytes.Add(nameByte);
                                }


                                // Non-ASCII names are decoded as UTF-8 when the first byte's high
                                // nibble is E, which is the lead byte of a three-byte UTF-8
                                // sequence, and as GB2312 otherwise. Example: 0xE4 first selects
                                // UTF-8, and 0xC4 first selects GB2312. An empty name gives an
                                // empty hex string and decodes to an empty string.
                                if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                }
                                else
                                {
                                    name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                }
                            }

                            // A name attaches to the already listed item with the same serial, and
                            // unknown serials are dropped. The ProtocolList reply must therefore
                            // have filled the list first.
                            var item = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                            if (item != null)
                            {
                                item.ProtocolName = name;
                            }
                        }
                    }
                }
                break;
            case (byte)BMSCommand.ProtocolCurrent:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int idx = 0;

                    // Exactly two bytes carry the active CAN and RS485 serials, which are turned
                    // into positions in the lists. Example: CAN serials 1 and 5 with a reply byte
                    // of 5 give CanProtocol 1. A serial that is not found leaves the previous
                    // position in place.
                    if (_rpack.Bytes.Length == 2)
                    {
                        // canprotrol
                        var canSerial = _rpack.Bytes[idx++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                        {
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }

                        // 485protrol
                        var rs485Serial = _rpack.Bytes[idx++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                                break;
                            }
                        }

                        // Mode is set to -2 in both outcomes of this reply, whereas the 0xEB reply
                        // uses -1 for a bad length.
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
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Only a success status with more than 25 bytes starting with 0xE5 is checked
                    // further. Any other 0xFF reply ends after RestoreStatus with no flash.
                    if (_rpack.num == 0)
                    {
                        if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                        {
                            byte[] expectedPrefix = new byte[]
                            {
                                0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D,
                                0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98,
                                0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84,
                                0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                            };

                            // The first 25 bytes must equal the fixed table exactly. A match shows
                            // the one-second success flash, and anything else shows the two-second
                            // error flash.
                            if (_rpack.Bytes.Take(25).SequenceEqual(expectedPrefix))
                            {
                                _ = Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });

                                break;
                            }
                            else
                            {
                                _ = Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });

                                break;
                            }
                        }
                    }
                }

                break;
            default:
                if (_rpack.Bytes != null)
                {
                    // Any other command is treated as a plain acknowledgement: a nonzero num
                    // flashes ShowErr for two seconds, and zero flashes ShowSuccess for one
                    // second. A null payload gives no feedback and skips RestoreStatus.
                    if (_rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        _ = Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        _ = Task.Factory.StartNew(() =>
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

    /// <summary>
    /// Command codes of the replies AnalyseData decodes. They are those of the other V2.1 variants, whose cases
    /// decode the same replies and report the same "(n/15)" setting steps.
    /// </summary>
    public enum BMSCommand : byte
    {
        ResetBMS = 0x63,
        /// <summary>
        /// ProtocolEdition is 0x00, so a frame whose command byte is 0 is decoded as the protocol
        /// edition reply.
        /// </summary>
        ProtocolEdition = 0x00,
        Packs = 0x90,
        Analog = 0x42,
        Alarm = 0x44,
        Model = 0xC1,
        SoftwareVersion = 0xC6,
        BMSNamePincode = 0xC2,
        RecordedData = 0xA1,
        SystemTime = 0xB1,
        /// <summary>
        /// The codes run from 0xD0 to 0xDF with 0xD2 left out. 0xD2 is handled in AnalyseData as a
        /// literal write acknowledgement for step 2.
        /// </summary>
        Cells = 0xD0,
        ReadProtection10X = 0xD1,
        ReadProtection11X = 0xD3,
        /// <summary>
        /// Despite the Read prefix, several members are handled as write acknowledgements, such as
        /// ReadProtection13X for step 4 and ReadProtection12X for step 3. The step each code
        /// reports is set in AnalyseData, not by the name.
        /// </summary>
        ReadProtection13X = 0xD4,
        ReadProtection15X = 0xD5,
        ReadProtection12X = 0xD6,
        ReadProtection14X = 0xD7,
        ReadVoltege10X = 0xD8,
        ReadVoltege11X = 0xD9,
        ReadVoltege13X = 0xDA,
        ReadVoltege15X = 0xDB,
        ReadVoltege17X = 0xDC,
        ReadVoltege16X = 0xDD,
        ReadVoltege18X = 0xDE,
        ReadVoltege19X = 0xDF,
        ReadVoltege18X2 = 0xE2,
        ReadVoltege19X2 = 0xE3,
        ReadVoltege19X1 = 0xE4,
        ReadVoltege19X3 = 0xE5,
        ReadVoltege24X = 0xA8,
        ReadVoltege22X = 0xA0,
        ReadVoltege23X = 0xB5,
        ReadVoltege22X2 = 0xB6,
        ReadVoltege21X = 0xAE,
        ReadVoltege21X2 = 0xAF,
        ReadSystemConfig4X = 0xE0,
        ReadSystemConfig9X = 0xE1,
        ReadSystemConfig7X = 0xE6,
        ReadSystemConfig5X = 0xE7,
        ReadSystemConfig3X = 0xA6,
        /// <summary>
        /// The three protocol codes work together: 0x60 lists the serials, 0x61 names them within
        /// one list, and 0x62 reports which serials are active.
        /// </summary>
        ProtocolList = 0x60,
        ProtocolSingle = 0x61,
        ProtocolCurrent = 0x62
    }
}
