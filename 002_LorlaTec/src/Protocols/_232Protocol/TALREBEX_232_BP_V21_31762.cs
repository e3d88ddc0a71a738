/*
 * Decodes each reply frame from the BMS on the RS232 link and updates the shared BmsInstance
 * model, choosing a branch by the command byte. The model receives live measurements, alarm and
 * state flags, version and info strings, stored board records, the device clock, protection
 * parameters and protocol choices. A reply arrives as a RecivePack: cmd selects the branch, Bytes
 * holds the payload, num is compared against 0 or 9 in many branches, and adr, InfoLen and
 * PACKCOMMAND are read by a few. Scalar properties are written directly, while changes to
 * ObservableCollections bound to the view are queued on the UI thread, and short success or error
 * flags are raised and lowered on pool threads. Order matters: 0x44 fills per-cell and
 * per-temperature alarms only when their counts equal the lists built by the last 0x42 reply, 0x61
 * and 0x62 resolve serials against the lists filled by 0x60, and the parameter transfer walks
 * fifteen numbered steps.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Protocols;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Converters;
using static LorlaTec.Common.GlobalMaster;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V21_31762 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Entry point for one parsed reply. The switch on cmd picks a handler; each handler reads
        /// the payload in Bytes, writes into BmsInstance, and queues any change to a UI-bound list
        /// on the dispatcher. Most branches leave at once when Bytes is null, so a reply without
        /// payload leaves the model untouched. Nothing is returned; failures show up through
        /// errIndex on TaskManager, the log, or the ShowErr flag.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                #region -- 恢复通信 --
                case 0x63: // 恢复通信 99
                    // When num is 9 the reply takes the failure path, which shows a notice built
                    // from the Toggle and Fault resource strings instead of the success flash
                    // below.
                    if (_rpack.num == 9)
                    {
                        RestoreStatus();
                        // CheckBeginInvokeOnUI runs the notice at once when already on the UI
                        // thread and otherwise queues it there, so the popup is always created on
                        // the UI thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        // Leaving here keeps the success flash below from also appearing after a
                        // failure notice.
                        break;
                    } 
                    RestoreStatus();
                    // 显示显示成功
                    Task.Factory.StartNew(() =>
                    {
                        // The flag is raised for one second on a pool thread, so AnalyseData
                        // returns without waiting; the same pattern with 2000 ms is used for
                        // ShowErr in the branches below.
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                    #endregion
                    #region --获取协议--
                case 0x00: // 获取协议版本 0
                    // The version reply must carry at least 20 bytes; a shorter or missing payload
                    // is ignored and OldProtocol keeps its previous text.
                    if (_rpack.Bytes == null || _rpack.Bytes.Length < 20) break;
                    // RestoreStatus is called only after the length check passes.
                    RestoreStatus();
                    // All payload bytes are decoded as ASCII and every NUL and space is removed,
                    // so padding anywhere in the text disappears; for example "V2.1" followed by
                    // NULs and spaces becomes "V2.1".
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                    break;
                case 0x90: // 切换PACK号 144
                    if (_rpack.Bytes == null)
                        break;
                    // Only the first payload byte is used, as the argument to InitPACKS.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // The communication entry is indexed by the SelectPack of
                    // SerialConnectViewModel, whereas the rest of this method indexes by
                    // BmsInstance.SelectPack; both TaskManager fields are written after InitPACKS
                    // has run.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    break;
                #endregion
                #region --获取模拟量--
                case 0x42: // 获取模拟量(实时数据) 66
                    if (_rpack.Bytes == null)
                        break;
                    // 解析小总数据
                    PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    // When packs[0] is null the frame is dropped, logged only when SysConfig.Log
                    // is on, and counted by adding one to errIndex.
                    if (analog == null || analog.packs[0] == null)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        break;
                    }
                    // 判断总电压是否有误
                    // 分析单体电压总和和总电压是否匹配
                    double _checkSum = 0;
                    // CurrentAdr is set before the voltage plausibility check, so a frame rejected
                    // by that check below still updates it.
                    BmsInstance.CurrentAdr = _rpack.adr;
                    // The cell voltages are summed to be compared against the PackAllVoltage
                    // reported in the same frame.
                    foreach (double vol in analog.packs[0].SingleBatteryVoltages)
                        _checkSum += vol;
                    // The frame is accepted only when the cell sum lies within ±20 % of the
                    // reported total. Example: PackAllVoltage 52000 accepts sums from 41600 to
                    // 62400; a sum of 40000 is rejected, logged when enabled and counted in
                    // errIndex. An empty cell array sums to 0 and passes only when the total is 0
                    // as well.
                    if (_checkSum < analog.packs[0].PackAllVoltage * 0.8 || _checkSum > analog.packs[0].PackAllVoltage * 1.2)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        break;
                    }
                    // 数据放置总表
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                    // 电流
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                    // Results go into the MonitoringData slot of BmsInstance.SelectPack; the −1
                    // turns the 1-based pack number into a list index, so SelectPack must be at
                    // least 1. Total voltage was divided by 1000 and current by 100 just above,
                    // e.g. 52000 gives 52.0 and −1250 gives −12.5; SOH, SOC, cycles and the two
                    // capacities are stored unscaled.
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                    // Independent voltage and current use the same scales as the pack values:
                    // divided by 1000 and by 100.
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                    // 有模拟量
                    if (analog.packs[0].BatteryNum > 0)
                    {
                        // The cell collection is rebuilt on the UI thread because it is an
                        // ObservableCollection bound to the view. The lambda reads
                        // BmsInstance.SelectPack when it runs, not when it is queued, and uses the
                        // captured analog for the new voltages.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // When cells already exist, their Alarm and IsBalanced values, which
                            // the 0x44 reply sets, are saved first so the rebuild does not blank
                            // them until the next alarm reply arrives.
                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                            {
                                ObservableCollection<PACKData.AlarmEnum> old_alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                ObservableCollection<bool> old_equlibrium = new ObservableCollection<bool>();
                                foreach (var alarm in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                {
                                    old_alarms.Add(alarm.Alarm);
                                    old_equlibrium.Add(alarm.IsBalanced);
                                }
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                // The saved lists are indexed only when BatteryNum does not exceed
                                // their count, which keeps old_alarms[i] and old_equlibrium[i] in
                                // range.
                                for (int i = 0; i < analog.packs[0].BatteryNum; ++i)
                                {
                                    // Saved values are reused only when the new cell count is not
                                    // larger than the saved count. Example: 16 saved and 16 new
                                    // keeps all values; 16 saved and 15 new keeps the first 15; 16
                                    // saved and 17 new starts every cell, not only the new one,
                                    // with alarm 0 and not balanced.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                        i + 1,
                                        analog.packs[0].SingleBatteryVoltages[i],
                                        (PACKData.AlarmEnum)(analog.packs[0].BatteryNum > old_alarms.Count ? 0 : old_alarms[i]),
                                        (analog.packs[0].BatteryNum > old_equlibrium.Count ? false : old_equlibrium[i]),
                                        false
                                    ));
                                }
                            }
                            else
                            {
                                // First fill: cells are built with the two-argument constructor,
                                // so alarm and balance take whatever that constructor sets.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                for (int i = 0; i < analog.packs[0].BatteryNum; ++i)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                        i + 1,
                                        analog.packs[0].SingleBatteryVoltages[i]
                                    ));
                                }
                            }
                        });
                        // 单体电压信息收集
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                        // Max and min are taken directly from the parsed array on the calling
                        // thread, so these statistics do not wait for the rebuild queued above.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                        // Array.IndexOf finds the first cell holding the extreme value and +1
                        // makes it 1-based; with cells {3300, 3350, 3350} the max index is 2, not
                        // 3.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                        // VoltageDifference is max minus min, in the same units as the cell
                        // voltages.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                    }
                    // 温度信息收集
                    if (analog.packs[0].TemperatureNum > 0)
                    {
                        // Temperatures are rebuilt on the UI thread in the same way as cells,
                        // keeping earlier alarms where possible.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // Saved temperature alarms are reused per index: entry i keeps its old
                            // alarm when the old list had more than i entries, else 0. Unlike the
                            // cell list, a longer temperature list still keeps the alarms of the
                            // entries that existed before.
                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                            {
                                ObservableCollection<PACKData.AlarmEnum> old_alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                foreach (var alarm in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                {
                                    old_alarms.Add(alarm.Alarm);
                                }
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                for (int i = 0; i < analog.packs[0].TemperatureNum; ++i)
                                {
                                    // The last two channels are labelled apart: all but the final
                                    // two get the numbered TemperatureHeader label, the
                                    // second-to-last gets MOSTemperatureHeader and the last
                                    // ENVTemperatureHeader. Example: 6 channels give labels 1 to
                                    // 4, then MOS, then ENV; 2 channels give MOS and ENV; a single
                                    // channel becomes ENV only.
                                    if (i < analog.packs[0].TemperatureNum - 2)
                                    {
                                        // Raw values are converted as (raw − 2730) × 0.1 and
                                        // rounded to one decimal, e.g. 2981 gives 25.1 and 2730
                                        // gives 0.0.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                            (PACKData.AlarmEnum)(i < old_alarms.Count() ? old_alarms[i] : 0)
                                        ));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                    {
                                        // Second-to-last channel; its label gets no number
                                        // appended.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                            (PACKData.AlarmEnum)(i < old_alarms.Count() ? old_alarms[i] : 0)
                                        ));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                    {
                                        // Last channel, converted the same way.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                            (PACKData.AlarmEnum)(i < old_alarms.Count() ? old_alarms[i] : 0)
                                        ));
                                    }
                                }
                            }
                            else
                            {
                                // First fill of temperatures: same labels and conversion, with no
                                // alarm argument.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                for (int i = 0; i < analog.packs[0].TemperatureNum; ++i)
                                {
                                    if (i < analog.packs[0].TemperatureNum - 2)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                        ));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                        ));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                        ));
                                    }
                                }
                            }
                        });
                    }
                    // CurrentMonitoringData is pointed at the selected pack's entry after all
                    // scalar fields are written; the queued collection rebuilds may still be
                    // pending at this point.
                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                    // RestoreStatus is reached only when the frame passed both checks; rejected
                    // frames leave through the earlier breaks.
                    RestoreStatus();
                    break;
                #endregion
                #region --获取报警--
                case 0x44: // 获取报警 68
                    if (_rpack.Bytes == null)
                        break;
                    // The whole handler is wrapped so that any exception while applying the alarm
                    // frame is logged and counted in errIndex instead of leaving AnalyseData.
                    try
                    {
                        // 解析报警数据
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // As with 0x42, a null packs[0] drops the frame and adds one to errIndex.
                        if (alarms == null || alarms.packs[0] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            break;
                        }
                        // 接收总表报警数据
                        // 总电压报警数据
                        BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                        // The two balance-state bytes are expanded by BalancedStatus2Array into a
                        // bool array that is indexed by cell position below.
                        bool[] bln = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2});
                        // Per-cell alarms are applied only when the cell count built by the last
                        // 0x42 reply equals the alarm count; a mismatch, including an empty cell
                        // list before any 0x42 reply, skips them without any log. This is why 0x42
                        // must be handled before 0x44 for the same pack.
                        if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                        {
                            // 单体电压报警
                            for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; ++i)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bln[i];
                            }
                        }
                        // Same count guard for temperatures: the list from 0x42, including its MOS
                        // and ENV entries, must have exactly as many items as TemperatureAlarms.
                        if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                        {
                            // 温度报警
                            for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; ++i)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                            }
                        }
                        // 状态报警
                        BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80);
                        // State bits are tested with masks: ProtectStates2 bit 7 sets FullyCharge;
                        // in InstructionsStates bit 1 is the charge MOS, bit 2 the discharge MOS,
                        // bit 7 the heater, bit 5 ACin and bit 0 Limit. Example:
                        // InstructionsStates 0x06 turns both MOS states on and the other three
                        // off.
                        BmsInstance.PackStates.UpdateChargeMOSState(((alarms.packs[0].InstructionsStates & 0x02) == 0x02));
                        BmsInstance.PackStates.UpdateDisChargeMOSState(((alarms.packs[0].InstructionsStates & 0x04) == 0x04));
                        BmsInstance.PackStates.UpdateHeaterEnable(((alarms.packs[0].InstructionsStates & 0x80) == 0x80));
                        BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20);
                        BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01);
                        // Charge and discharge direction come from the sign of SelectCurrent
                        // stored by the last 0x42 reply, not from this frame; a current of exactly
                        // zero sets both to false.
                        BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                        BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                        // ControlStates bits 5 and 4 are inverted, so a set bit disables the LED
                        // alarm or the limit; bit 0 is taken as it is for the beep alarm.
                        BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                        BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                        BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarms.packs[0].ControlStates & 0x01) == 0x01));
                        // 告警提示信息
                        // 状态警告信息
                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = this.GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                        // Fault, protection and warning texts are built from the raw state bytes
                        // and stored per pack, so each pack keeps the last texts received for it;
                        // the protection text also takes InstructionsStates.
                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = this.GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = this.GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                        // 实际显示
                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                        // The Current properties copy the selected pack's texts for display.
                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                        // DefaultStatus makes this step run once: the first alarm reply that gets
                        // this far copies ControlStates bit 3, inverted, into the 0x99_0809 system
                        // config, and later replies leave that config alone while DefaultStatus
                        // stays false.
                        if (DefaultStatus)
                        {
                            GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                            DefaultStatus = false;
                        }
                        // RestoreStatus is reached only when the whole alarm frame was applied
                        // without an exception.
                        RestoreStatus();
                    }
                    catch (Exception e)
                    {
                        // The exception text is logged only when SysConfig.Log is on; errIndex is
                        // increased in every case.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                    break;
                    #endregion
                    #region -- 信息记录 --
                case 0xC1: // 获取PACK软件版本 193
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // Exactly the first 20 payload bytes are decoded as ASCII, any further bytes
                    // are ignored, and NULs and spaces are stripped.
                    string pacK_SoftVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = $"{pacK_SoftVersion}";
                    break;
                case 0xC6: // 获取BMS版本 198
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // 固件版本
                    int PACESoftwareIndex = _rpack.Bytes.Length - 10;
                    string PACE_SoftVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, PACESoftwareIndex)?.Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = $"{PACE_SoftVersion}";
                    // 硬件板级版本
                    string HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, PACESoftwareIndex, 10)?.Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = $"{HardwareVersion}";
                    break;
                case 0xC2: // 获取BMS信息 194
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // len is half of InfoLen and sets how many characters are taken from the
                    // decoded payload: the first 20 become BMSInfo and the following len − 20
                    // become PACKInfo. Example: InfoLen 80 gives len 40, so characters 0 to 19 and
                    // 20 to 39.
                    int len = _rpack.InfoLen / 2;
                    byte[] arrayPackInfo = new byte[20];
                    // write records whether any character past index 19 was reached; PACKInfo is
                    // replaced only then, so a short reply keeps the earlier PACKInfo.
                    bool write = false;
                    // pLen is clamped at 0 so that a len of 20 or less gives an empty array
                    // instead of a negative size.
                    int pLen = Math.Max(len - 20, 0);
                    byte[] arrayConstantInfo = new byte[pLen];
                    string PackInfo = string.Empty, ConstantInfo = string.Empty;
                    for (int i = 0; i < len; ++i)
                    {
                        if (i <= 19)
                        {
                            // Each character is taken from an ASCII decode of the whole payload,
                            // one position at a time; ASCII decoding yields one character per
                            // byte, so position i is payload byte i.
                            string hex_ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            PackInfo += hex_ch;
                        }
                        else
                        {
                            write = true;
                            if (i - 20 < pLen)
                            {
                                string hex_ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                ConstantInfo += hex_ch;
                            }
                        }
                    }
                    // NULs and spaces are removed from both fields before they are stored.
                    PackInfo = PackInfo.Replace("\0", "").Replace(" ", "");
                    if (write)
                    {
                        ConstantInfo = ConstantInfo.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = ConstantInfo;
                    }
                    // BMSInfo is always replaced, even when it is empty after stripping.
                    BmsInstance.BMSInfo = PackInfo;
                    break;
                    #endregion
                    #region -- 板端测量 --
                case 0xA1: // 读板端测量记录 161
                    // A record reply without payload clears IsReadBoardRecords, which ends the
                    // board-record read.
                    if (_rpack.Bytes == null)
                    {
                        LorlaTec.Service.BootStrapper.Resolve<TaskManager>();
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    RestoreStatus();
                    // An empty payload likewise clears IsReadBoardRecords and adds no record.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    try
                    {
                        // Each reply carries one record, parsed in sequence with curr as the read
                        // cursor; all two-byte fields are big-endian, high byte first.
                        byte[] hexs = _rpack.Bytes;
                        SinglePackData singlePackData = new SinglePackData();

                        // PackNo is fixed at 1 for every record.
                        singlePackData.PackNo = 1;
                        int curr = 0;
                        singlePackData.DataTime = string.Empty;
                        // The timestamp is six bytes: year offset from 2000, month, day, hour,
                        // minute and second, joined without zero padding. Example: 24, 3, 5, 9, 7,
                        // 2 gives "2024-3-5 9:7:2".
                        singlePackData.DataTime += (hexs[curr++] + 2000);
                        singlePackData.DataTime += "-";
                        singlePackData.DataTime += hexs[curr++];
                        singlePackData.DataTime += "-";
                        singlePackData.DataTime += hexs[curr++];
                        singlePackData.DataTime += " ";
                        singlePackData.DataTime += hexs[curr++];
                        singlePackData.DataTime += ":";
                        singlePackData.DataTime += hexs[curr++];
                        singlePackData.DataTime += ":";
                        singlePackData.DataTime += hexs[curr++];

                        // Records are numbered from 1 using the count already in BoardData; the
                        // record itself is added later on the UI thread.
                        singlePackData.Index = BmsInstance.BoardData.Count() + 1;

                        // BMS电压 start_addr 两字节
                        int voltageNum = hexs[curr++];
                        // A count byte comes before the cell voltages, each two bytes kept raw as
                        // a ushort. Example: count 2 followed by 0C E4 0C F0 gives 3300 and 3312.
                        for (int i = 0; i < voltageNum; ++i)
                        {
                            // C# evaluates the operands of + left to right, so the first curr++
                            // reads the high byte and the second the low byte.
                            ushort temp = (ushort)((hexs[curr++] << 8) + hexs[curr++]);
                            singlePackData.SingleBMSVoltages.Add(temp);
                        }
                        // 温度通道数 start_addr 两字节
                        int temperatureNum = hexs[curr++];
                        // A second count byte comes before the temperatures, converted as (raw −
                        // 2730) / 10. Example: 0B A5 is 2981, giving 25.1.
                        for (int i = 0; i < temperatureNum; ++i)
                        {
                            ushort temp = (ushort)((hexs[curr++] << 8) + hexs[curr++]);
                            double voltage = (temp - 2730) / 10.0;
                            singlePackData.Temperatures.Add(voltage);
                        }
                        // Bms电流 start_addr 两字节
                        singlePackData.Current = ((short)((hexs[curr++] << 8) + hexs[curr++])) / 100.0;
                        // Bms总压 start_addr 两字节
                        singlePackData.TotalVoltage = ((ushort)((hexs[curr++] << 8) + hexs[curr++])) / 1000.0;
                        // 剩余容量 start_addr 两字节
                        singlePackData.RemainingCapacity = ((ushort)((hexs[curr++] << 8) + hexs[curr++])) * 10;
                        // 满充容量 start_addr 两字节
                        singlePackData.FullCapacity = ((ushort)((hexs[curr++] << 8) + hexs[curr++])) * 10;
                        // SOC start_addr 两字节
                        double _s = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100, 0);
                        // Current is cast to short and so is signed, while total voltage and both
                        // capacities are unsigned; they are scaled by 1/100, 1/1000 and ×10. SOC
                        // is remaining over full capacity times 100, rounded to zero decimals and
                        // clamped to the range 0 to 100.
                        if (_s > 100)
                        {
                            _s = 100;
                        }
                        if (_s < 0)
                        {
                            _s = 0;
                        }
                        singlePackData.SOC = _s;
                        // 四个数据 start_addr 各一字节
                        byte adrr = hexs[curr++];
                        byte and = hexs[curr++];
                        byte bms = hexs[curr++];
                        byte can = hexs[curr++];
                        byte chk = hexs[curr++];
                        byte cmdState = 0;
                        // cmdState is read only when at least one byte remains, otherwise it stays
                        // 0, so tails of five or six bytes both parse.
                        if (hexs.Count() >= curr + 1)
                        {
                            cmdState = hexs[curr++];
                        }
                        // Max and Min throw on an empty sequence, so a record with a cell count of
                        // 0 ends in the catch below, which stops the read.
                        singlePackData.SingleMaxVoltage =  singlePackData.SingleBMSVoltages.Max();
                        singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                        singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                        // The state bytes are turned into text by the same helpers as the live
                        // 0x44 alarms: bms with 0 as the second byte for faults, adrr, and and
                        // cmdState for protections, can and chk for warnings.
                        singlePackData.ErrMsg = GetFaultStr(bms, 0);
                        singlePackData.ProtectMsg = GetProtectStr(adrr, and, cmdState);
                        singlePackData.WarnningMsg = GetAlarmStr(can, chk);
                        // While isGenedSaveRecordsCloumn is false, a GenBoardColumn message
                        // carries this record's cell and temperature counts so the grid columns
                        // can be built; the flag is only read here.
                        if (BmsInstance.isGenedSaveRecordsCloumn == false)
                        {
                            Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                        }
                        // The record is added on the UI thread because BoardData is bound to the
                        // view, then ScrollLast1 is sent so the view can move to the newest row.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            BmsInstance.BoardData.Add(singlePackData);
                            Messenger.Default.Send<object>(new object(), "ScrollLast1");
                        });
                    }
                    catch(Exception e)
                    {
                        // Any parsing exception, such as a record shorter than its counts require,
                        // stops the board-record read; nothing is logged.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                    #endregion
                    #region -- 读取下位机时钟 --
                case 0xB1: // 读取下位机时钟
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // The clock reply uses the same six-byte layout as a record timestamp, but
                    // every part after the year is zero-padded to two digits. Example: 24, 3, 5,
                    // 9, 7, 2 gives "2024-03-05 09:07:02".
                    byte[] timestamp = _rpack.Bytes;
                    string time = string.Empty;
                    time += (timestamp[0] + 2000).ToString();
                    time += "-";
                    time += timestamp[1].ToString("D2");
                    time += "-";
                    time += timestamp[2].ToString("D2");
                    time += " ";
                    time += timestamp[3].ToString("D2");
                    time += ":";
                    time += timestamp[4].ToString("D2");
                    time += ":";
                    time += timestamp[5].ToString("D2");
                    BmsInstance.BMSTime = time;
                    // A successful clock read also flashes ShowSuccess for one second.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                    #endregion
                    #region -- 参数设置 --
                case 0xD0: // 写入BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // The parameter set is moved in fifteen steps, each a write command (0xD0,
                    // 0xD2, …) or a read command (0xD1, 0xD3, …) whose reply updates ReadStatu
                    // with its step number. A nonzero num hides the executing indicator and
                    // flashes ShowErr for two seconds; the step text is still updated.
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
                    // Step number by command pair: D0/D1 is 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5,
                    // DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13,
                    // E0/E1 14, and E6/E7 ends the sequence by clearing ReadStatu.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    break;
                case 0xD1: // 读取BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Read replies are parsed even after a nonzero num, so the payload must still
                    // have the full layout.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    // Layout for this and the next three reads: one enable byte where any nonzero
                    // value means on, three big-endian two-byte values, then one delay byte.
                    // Values are divided by 1000 and shown with three decimals; the delay is
                    // multiplied by 100. Example: 0E 42 is 3650, shown as "3.650"; a delay byte of
                    // 10 gives "1000".
                    byte[] rData15 = _rpack.Bytes;
                    int rIndex15 = 0;
                    // 单体过压报警
                    BmsInstance.FormCfg1[0].IsEnable = rData15[rIndex15++] != 0x00;
                    // The three values are taken in the order warning, protection, recovery; the
                    // rs numbering does not follow that order.
                    ushort rs3 = (ushort)((rData15[rIndex15++] << 8) + rData15[rIndex15++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(rs3 / 1000.0, 3).ToString("F3")));
                    ushort rs4 = (ushort)((rData15[rIndex15++] << 8) + rData15[rIndex15++]);
                    BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(rs4 / 1000.0, 3).ToString("F3")));
                    ushort rs2 = (ushort)((rData15[rIndex15++] << 8) + rData15[rIndex15++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(rs2 / 1000.0, 3).ToString("F3")));
                    byte rs1 = rData15[rIndex15++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((rs1 * 100).ToString());
                    break;
                case 0xD2: // 写入BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xD3: // 读取BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Same layout as 0xD1, written into FormCfg1[1].
                    byte[] rData14 = _rpack.Bytes;
                    int rIndex14 = 0;
                    // 单体过压报警
                    BmsInstance.FormCfg1[1].IsEnable = rData14[rIndex14++] != 0x00;
                    ushort rs7 = (ushort)((rData14[rIndex14++] << 8) + rData14[rIndex14++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(rs7 / 1000.0, 3).ToString("F3")));
                    ushort rs8 = (ushort)((rData14[rIndex14++] << 8) + rData14[rIndex14++]);
                    BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(rs8 / 1000.0, 3).ToString("F3")));
                    ushort rs6 = (ushort)((rData14[rIndex14++] << 8) + rData14[rIndex14++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(rs6 / 1000.0, 3).ToString("F3")));
                    byte rs5 = rData14[rIndex14++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((rs5 * 100).ToString());
                    break;
                case 0xD4: // 写入BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xD5: // 读取BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Same layout, written into FormCfg1[2]; this is step 4, while FormCfg1[3] is
                    // filled by step 3 through 0xD7.
                    byte[] rData13 = _rpack.Bytes;
                    int rIndex13 = 0;
                    // 单体过压报警
                    BmsInstance.FormCfg1[2].IsEnable = rData13[rIndex13++] != 0x00;
                    ushort rs11 = (ushort)((rData13[rIndex13++] << 8) + rData13[rIndex13++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(rs11 / 1000.0, 3).ToString("F3")));
                    ushort rs12 = (ushort)((rData13[rIndex13++] << 8) + rData13[rIndex13++]);
                    BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(rs12 / 1000.0, 3).ToString("F3")));
                    ushort rs10 = (ushort)((rData13[rIndex13++] << 8) + rData13[rIndex13++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(rs10 / 1000.0, 3).ToString("F3")));
                    byte rs9 = rData13[rIndex13++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((rs9 * 100).ToString());
                    break;
                case 0xD6: // 写入BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xD7: // 读取BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Same layout, written into FormCfg1[3].
                    byte[] rData12 = _rpack.Bytes;
                    int rIndex12 = 0;
                    // 单体过压报警
                    BmsInstance.FormCfg1[3].IsEnable = rData12[rIndex12++] != 0x00;
                    ushort rs15 = (ushort)((rData12[rIndex12++] << 8) + rData12[rIndex12++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(rs15 / 1000.0, 3).ToString("F3")));
                    ushort rs16 = (ushort)((rData12[rIndex12++] << 8) + rData12[rIndex12++]);
                    BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(rs16 / 1000.0, 3).ToString("F3")));
                    ushort rs14 = (ushort)((rData12[rIndex12++] << 8) + rData12[rIndex12++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(rs14 / 1000.0, 3).ToString("F3")));
                    byte rs13 = rData12[rIndex12++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((rs13 * 100).ToString());
                    break;
                case 0xD8: // 写入BMS信息(3项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xD9: // 读取BMS信息(3项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Three-value layout: enable byte, two unsigned big-endian values stored
                    // unscaled in Configs[0] and Configs[1], then a byte multiplied by 100 in
                    // Configs[2]. Example: a delay byte of 5 gives 500.
                    byte[] rData11 = _rpack.Bytes;
                    int rIndex11 = 0;
                    // 单体过压报警
                    BmsInstance.BmsCfgs[0].IsEnable = rData11[rIndex11++] != 0x00;
                    ushort rs17 = (ushort)((rData11[rIndex11++] << 8) + rData11[rIndex11++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(rs17);
                    ushort rs18 = (ushort)((rData11[rIndex11++] << 8) + rData11[rIndex11++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(rs18);
                    byte rs19 = rData11[rIndex11++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(rs19 * 100);
                    break;
                case 0xDA: // 写入BMS信息(3项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xDB: // 读取BMS信息(3项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Same shape as 0xD9 but written into BmsCfgs[2], and the two values are read
                    // as signed 16-bit and stored as their magnitude.
                    byte[] rData10 = _rpack.Bytes;
                    int rIndex10 = 0;
                    // 单体过压报警
                    BmsInstance.BmsCfgs[2].IsEnable = rData10[rIndex10++] != 0x00;
                    // Example: FF 38 is −200 as a short and is stored as 200.
                    short rs20 = (short)((rData10[rIndex10++] << 8) + rData10[rIndex10++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(rs20));
                    short rs21 = (short)((rData10[rIndex10++] << 8) + rData10[rIndex10++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(rs21));
                    byte rs22 = rData10[rIndex10++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(rs22 * 100);
                    break;
                case 0xDC: // 写入BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xDD: // 读取BMS信息(4项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Temperature thresholds: enable byte, then two triples of big-endian values,
                    // each converted as raw / 10 − 273 and shown with two decimals. Example: 0C 9F
                    // is 3231, giving "50.10". The first triple goes to FormCfg2[0], the second to
                    // FormCfg2[2].
                    byte[] rData9 = _rpack.Bytes;
                    int rIndex9 = 0;
                    // 单体过温报警
                    BmsInstance.FormCfg2[0].IsEnable = rData9[rIndex9++] != 0x00;
                    ushort rs23 = (ushort)((rData9[rIndex9++] << 8) + rData9[rIndex9++]);
                    BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((double)rs23 / 10, 2) - 273).ToString("F2")));
                    ushort rs24 = (ushort)((rData9[rIndex9++] << 8) + rData9[rIndex9++]);
                    BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((double)rs24 / 10, 2) - 273).ToString("F2")));
                    ushort rs25 = (ushort)((rData9[rIndex9++] << 8) + rData9[rIndex9++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((double)rs25 / 10, 2) - 273).ToString("F2")));
                    // 三极管过温报警
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    // FormCfg2[2] has no enable byte of its own; it copies the one just read for
                    // FormCfg2[0].
                    ushort rs26 = (ushort)((rData9[rIndex9++] << 8) + rData9[rIndex9++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round((double)rs26 / 10, 2) - 273).ToString("F2")));
                    ushort rs27 = (ushort)((rData9[rIndex9++] << 8) + rData9[rIndex9++]);
                    BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round((double)rs27 / 10, 2) - 273).ToString("F2")));
                    ushort rs28 = (ushort)((rData9[rIndex9++] << 8) + rData9[rIndex9++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round((double)rs28 / 10, 2) - 273).ToString("F2")));
                    break;
                case 0xDE: // 写入BMS信息(8项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xDF: // 读取BMS信息(8项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Same temperature layout: enable byte plus three values into FormCfg2[1],
                    // then three more into FormCfg2[3], which shares that enable flag.
                    byte[] rData8 = _rpack.Bytes;
                    int rIndex8 = 0;
                    // 三极管过温报警
                    BmsInstance.FormCfg2[1].IsEnable = rData8[rIndex8++] != 0x00;
                    ushort rs29 = (ushort)((rData8[rIndex8++] << 8) + rData8[rIndex8++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((double)rs29 / 10, 2) - 273).ToString("F2")));
                    ushort rs30 = (ushort)((rData8[rIndex8++] << 8) + rData8[rIndex8++]);
                    BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((double)rs30 / 10, 2) - 273).ToString("F2")));
                    ushort rs31 = (ushort)((rData8[rIndex8++] << 8) + rData8[rIndex8++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((double)rs31 / 10, 2) - 273).ToString("F2")));
                    // 三极管过温报警
                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    ushort rs32 = (ushort)((rData8[rIndex8++] << 8) + rData8[rIndex8++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round((double)rs32 / 10, 2) - 273).ToString("F2")));
                    ushort rs33 = (ushort)((rData8[rIndex8++] << 8) + rData8[rIndex8++]);
                    BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round((double)rs33 / 10, 2) - 273).ToString("F2")));
                    ushort rs34 = (ushort)((rData8[rIndex8++] << 8) + rData8[rIndex8++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round((double)rs34 / 10, 2) - 273).ToString("F2")));
                    break;
                case 0xE2: // 写入BMS信息(2项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xE3: // 读取BMS信息(2项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // No enable byte here: a signed two-byte value stored as its magnitude in
                    // Configs[3], then a byte multiplied by 25 in Configs[4]. Example: byte 4
                    // gives 100.
                    byte[] rData7 = _rpack.Bytes;
                    int rIndex7 = 0;
                    // 单体过压报警
                    short rs35 = (short)((rData7[rIndex7++] << 8) + rData7[rIndex7++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(rs35));
                    byte rs36 = rData7[rIndex7++];
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(rs36 * 25);
                    break;
                case 0xE4: // 写入BMS信息(1项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xE5: // 读取BMS信息(1项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Only the first byte is used, multiplied by 25 into Configs[5]; rIndex6 is
                    // never advanced.
                    byte[] rData6 = _rpack.Bytes;
                    int rIndex6 = 0;
                    // 单体过压报警
                    byte rs37 = rData6[rIndex6];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(rs37 * 25);
                    break;
                case 0xA8: // 写入BMS信息（2项）
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xA0: // 读取BMS信息（2项）
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Two unsigned values: the first divided by 1000 as a double into Configs[2]
                    // of BmsCfgs[3], the second unscaled into Configs[3]. Example: 13 88 is 5000
                    // and gives 5.0.
                    byte[] rData5 = _rpack.Bytes;
                    int rIndex5 = 0;
                    // 单体过压报警
                    ushort rs38 = (ushort)((rData5[rIndex5++] << 8) + rData5[rIndex5++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(Convert.ToDouble(rs38 / 1000d));
                    ushort rs39 = (ushort)((rData5[rIndex5++] << 8) + rData5[rIndex5++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(rs39);
                    break;
                case 0xB5: // 写入BMS信息（2项）
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xB6: // 读取BMS信息（2项）
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    byte[] rData4 = _rpack.Bytes;
                    int rIndex4 = 0;
                    // 单体过压报警
                    ushort rs40 = (ushort)((rData4[rIndex4++] << 8) + rData4[rIndex4++]);
                    // Same two-value layout as 0xA0, but into Configs[0] and Configs[1] of
                    // BmsCfgs[3].
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(Convert.ToDouble(rs40 / 1000d));
                    ushort rs41 = (ushort)((rData4[rIndex4++] << 8) + rData4[rIndex4++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(rs41);
                    break;
                case 0xAE: // 写入BMS信息(3项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xAF: // 读取BMS信息(3项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    // Into BmsCfgs[1]: a value divided by 1000, an unscaled value, then one byte
                    // stored unscaled, unlike the delay bytes of the other reads, which are
                    // multiplied by 100.
                    byte[] rData3 = _rpack.Bytes;
                    int rIndex3 = 0;
                    // 单体过压报警
                    ushort rs42 = (ushort)((rData3[rIndex3++] << 8) + rData3[rIndex3++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(Convert.ToDouble(rs42 / 1000d));
                    ushort rs43 = (ushort)((rData3[rIndex3++] << 8) + rData3[rIndex3++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(rs43);
                    byte rs44 = rData3[rIndex3++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(rs44);
                    break;
                case 0xE0: // 写入BMS信息（2项）
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    break;
                case 0xE1: // 读取BMS信息（2项）
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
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
                    byte[] rData2 = _rpack.Bytes;
                    int rIndex2 = 0;
                    // Enable byte plus three temperature values, each raw / 10 − 273, into
                    // FormCfg2[4].
                    BmsInstance.FormCfg2[4].IsEnable = rData2[rIndex2++] != 0x00;
                    ushort rs45 = (ushort)((rData2[rIndex2++] << 8) + rData2[rIndex2++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((double)rs45 / 10, 2) - 273).ToString("F2")));
                    ushort rs46 = (ushort)((rData2[rIndex2++] << 8) + rData2[rIndex2++]);
                    BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((double)rs46 / 10, 2) - 273).ToString("F2")));
                    ushort rs47 = (ushort)((rData2[rIndex2++] << 8) + rData2[rIndex2++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((double)rs47 / 10, 2) - 273).ToString("F2")));
                    break;
                case 0xE6: // 写入BMS信息(15项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // As the last write step, ShowExecuting is cleared whatever num holds, and the
                    // empty ReadStatu below removes the progress text.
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
                    break;
                case 0xE7: // 读取BMS信息(15项)
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // As the last read step, ShowExecuting is cleared before the payload is
                    // parsed, even when num is nonzero.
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
                    // Same temperature layout, filling FormCfg2[6] first and then FormCfg2[5],
                    // which reuses that enable flag.
                    byte[] rData = _rpack.Bytes;
                    int rIndex = 0;
                    // 总过温报警
                    BmsInstance.FormCfg2[6].IsEnable = rData[rIndex++] != 0x00;
                    ushort rs52 = (ushort)((rData[rIndex++] << 8) + rData[rIndex++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((double)rs52 / 10, 2) - 273).ToString("F2")));
                    ushort rs53 = (ushort)((rData[rIndex++] << 8) + rData[rIndex++]);
                    BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((double)rs53 / 10, 2) - 273).ToString("F2")));
                    ushort rs54 = (ushort)((rData[rIndex++] << 8) + rData[rIndex++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((double)rs54 / 10, 2) - 273).ToString("F2")));
                    // 总过温报警
                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    ushort rs55 = (ushort)((rData[rIndex++] << 8) + rData[rIndex++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round((double)rs55 / 10, 2) - 273).ToString("F2")));
                    ushort rs56 = (ushort)((rData[rIndex++] << 8) + rData[rIndex++]);
                    BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round((double)rs56 / 10, 2) - 273).ToString("F2")));
                    ushort rs57 = (ushort)((rData[rIndex++] << 8) + rData[rIndex++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round((double)rs57 / 10, 2) - 273).ToString("F2")));
                    break;
                case 0xA6: // 读取额定容量、标称电压、标称电流>
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    byte[] rData16 = _rpack.Bytes;
                    int rIndex16 = 0;
                    // Three big-endian unsigned values, each multiplied by 10, fill Configs 0 to 2
                    // of SystemCfgs[5]; here SetValue is assigned rather than called. Example: 00
                    // 64 is 100, stored as 1000.
                    ushort rs48 = (ushort)((rData16[rIndex16++] << 8) + rData16[rIndex16++]);
                    // 额定容量
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = rs48 * 10;
                    ushort rs49 = (ushort)((rData16[rIndex16++] << 8) + rData16[rIndex16++]);
                    // 标称电压
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = rs49 * 10;
                    ushort rs50 = (ushort)((rData16[rIndex16++] << 8) + rData16[rIndex16++]);
                    // 标称电流
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = rs50 * 10;
                    // 显示成功
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0xED: // 读取应用场景
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // 读取应用场景
                    byte[] rData17 = _rpack.Bytes;
                    // 初始索引
                    int rIndex17 = 0;
                    // One unsigned two-byte value is stored unscaled in Configs[0] of
                    // SystemCfgs[3], followed by the one-second success flash.
                    ushort rs51 = (ushort)((rData17[rIndex17++] << 8) + rData17[rIndex17++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = rs51;
                    // 显示成功
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0xEB: // 读取协议信息
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // 读取CAN 485当前模式
                    byte[] rData18 = _rpack.Bytes;
                    // 初始索引
                    int rIndex18 = 0;
                    // Exactly three bytes are expected and stored in the order CanProtocol,
                    // RS485Protocol, Mode; any other length sets all three to −1.
                    if (rData18.Length == 3)
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = rData18[rIndex18++];
                        BmsInstance.ProtocolSetting.RS485Protocol = rData18[rIndex18++];
                        BmsInstance.ProtocolSetting.Mode = rData18[rIndex18++];
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                    break;
                case 0x60: // 获取协议个数
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // 读取协议个数
                    byte[] rData19 = _rpack.Bytes;
                    // 初始索引
                    int rIndex19 = 0;
                    // Payload: a CAN count byte and that many serial bytes, then an RS485 count
                    // byte and its serials. Example: 02 01 05 01 03 gives CAN serials 1 and 5 and
                    // RS485 serial 3. Entries are added to whatever the lists already hold.
                    byte cancount = rData19[rIndex19++];
                    BmsInstance.CANProtocolNumber = cancount;
                    for (int i = 0; i < cancount; ++i)
                    {
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(rData19[rIndex19++]));
                    }
                    byte rs485count = rData19[rIndex19++];
                    BmsInstance.RS485ProtocolNumber = rs485count;
                    for (int i = 0; i < rs485count; ++i)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(rData19[rIndex19++]));
                    }
                    break;
                case 0x61: // 获取协议名称
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // 读取协议名称
                    byte[] rData20 = _rpack.Bytes;
                    int rIndex20 = 0;
                    string ruleName = string.Empty;
                    // The reply starts with a name count that must equal PACKCOMMAND[2]; on a
                    // mismatch no name is changed.
                    byte num = rData20[rIndex20++];
                    // PACKCOMMAND[0] of 0 selects plain ASCII names, any other value the
                    // byte-based decoding below; PACKCOMMAND[1] of 1 selects the RS485 list and
                    // any other value the CAN list.
                    bool isASCII = _rpack.PACKCOMMAND[0] == 0x00;
                    if (num == _rpack.PACKCOMMAND[2])
                    {
                        ObservableCollection<ProtocolItem> current_protocolList = ((_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
                        for (int i = 0; i < num; ++i)
                        {
                            // Each entry is a serial byte followed by a name that ends at a zero
                            // byte or at the end of the payload.
                            byte protocolNumber = rData20[rIndex20++];
                            string protocolName = "";
                            if (isASCII)
                            {
                                while (rIndex20 < rData20.Length)
                                {
                                    string asciiChar = Encoding.ASCII.GetString(rData20, rIndex20++, 1);
                                    if (asciiChar == "\0")
                                    {
                                        break;
                                    }
                                    protocolName += asciiChar;
                                }
                            }
                            else
                            {
                                List<byte> bytes = new List<byte>();
                                while (rIndex20 < rData20.Length)
                                {
                                    byte b = rData20[rIndex20++];
                                    if (b == 0)
                                    {
                                        break;
                                    }
                                    bytes.Add(b);
                                }
                                // The hex text of the name bytes starts with "E" only when the
                                // first byte is 0xE0 to 0xEF, which in UTF-8 opens a three-byte
                                // character; such names are decoded as UTF-8 and all others as
                                // GB2312. An empty name gives an empty hex string and takes the
                                // GB2312 path.
                                if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    protocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                }
                                else
                                {
                                    protocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                }
                            }

                            // Names are matched by serial, so their order in the reply need not
                            // follow the list; serials not present in the list filled by 0x60 are
                            // skipped.
                            ProtocolItem item = current_protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                            if (item != null) item.ProtocolName = protocolName;
                        }
                    }
                    break;
                case 0x62: // 柜机读取模块设置的CAN/485协议模式
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    // 读取CAN 485当前模式
                    byte[] rData21 = _rpack.Bytes;
                    // 初始索引
                    int rIndex21 = 0;
                    // Two bytes are expected: the active CAN serial and the active RS485 serial.
                    // Each is turned into the position of the matching item in the list filled by
                    // 0x60; if no item matches, the previous setting stays. Example: CAN serials
                    // {1, 5} and byte 5 give CanProtocol 1.
                    if (rData21.Length == 2)
                    {
                        // 然后选择当前协议;
                        byte currentCAN = rData21[rIndex21++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); ++i)
                        {
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == currentCAN)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }
                        byte current485 = rData21[rIndex21++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); ++i)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == current485)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                                break;
                            }
                        }
                        // Mode is set to −2 in both branches, whereas 0xEB reads a mode or sets
                        // −1.
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                    break;
                case 0xFF: // 固件升级
                    if (_rpack.Bytes == null)
                        break;
                    RestoreStatus();
                    //判定一下是否是请求升级的
                    if (_rpack.num == 0)
                    {
                        byte[] upgradeBytes = _rpack.Bytes;
                        // Only replies with num 0, more than 25 bytes and a first byte of 0xE5 are
                        // checked further; all others leave without any flash.
                        if (upgradeBytes.Length > 25 && upgradeBytes[0] == 0xe5)
                        {
                            byte[] waitUpStatus = { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                            // The first 25 bytes are compared with the fixed table above; a match
                            // flashes ShowSuccess for one second, anything else ShowErr for two
                            // seconds.
                            if (upgradeBytes.Take(25).SequenceEqual(waitUpStatus))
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
                            break;
                        }
                    }                    
                    break;
                default:
                    // Any other command with a payload is handled as a plain acknowledgement:
                    // nonzero num flashes ShowErr and zero flashes ShowSuccess. A reply without
                    // payload is ignored and RestoreStatus is not called.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            // RestoreStatus runs on both outcomes, before the flash is started.
                            RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        RestoreStatus();
                        // 显示显示成功
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                    #endregion
            }
        }
    }
}
