/*
 * Decodes each reply frame from a serial-connected battery management board and writes the results
 * into the shared BmsInstance state that the monitoring and settings screens bind to. AnalyseData
 * switches on the command code. Read branches parse big-endian fields from the payload into live
 * monitoring data, configuration forms, protocol lists or board records. Write acknowledgements
 * check the status number, flash an error banner on failure and advance a "(n/15)" progress text.
 * Most branches also reset TaskManager's per-pack counters and set Analysed. Collection changes go
 * through the UI dispatcher, and short status flags are raised and cleared by background tasks.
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
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_DC_V10_FFFF : RS232Protocal
    {
        /// <summary>
        /// Handles one framed reply: _rpack.cmd picks the branch, _rpack.Bytes carries the payload,
        /// _rpack.num is the status the acknowledgement branches test, and adr, InfoLen and
        /// PACKCOMMAND feed some parsers. Apart from the restart branch, every branch first checks
        /// that Bytes is non-null, and a null payload falls through to break without touching
        /// state. Multi-byte fields are read with DataIndex++ twice in one expression. This works
        /// because C# evaluates operands left to right, so the first increment gives the high byte.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd) {
                    #region 重启系统
                // Restart reply: this branch reads no payload and does not test Bytes for null, so
                // only num decides the outcome.
                case 0x63:
                    // Only a status of exactly 9 is treated as failure here. Any other value,
                    // including non-zero ones, takes the success path below.
                    if (_rpack.num == 9) {
                        //写入失败
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates a UI element, so it is queued onto the dispatcher;
                        // CheckBeginInvokeOnUI runs it directly when already on the UI thread and
                        // posts it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        // Returning here leaves the method at once, so the success flash below is
                        // never started for a failed restart.
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // Success flash: a pool task sets ShowSuccess, blocks for one second, then
                    // clears it. AnalyseData does not wait for it. A second reply within that
                    // second starts another task, and the flag can be cleared by whichever task
                    // finishes first.
                    Task.Factory.StartNew(() => {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                #endregion
                #region 读取主控旧协议版本
                case 0x00:
                    // The reply is used only when it carries at least 20 bytes; a shorter one is
                    // dropped without calling RestoreStatus or changing OldProtocol.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20) {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, then NUL and space characters are
                        // removed, e.g. bytes for "AB 12" followed by NULs become "AB12".
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                #endregion
                #region 读取模拟量包数
                case 0x90:
                    if (_rpack.Bytes != null) {
                        // Only the first payload byte is used and passed to InitPACKS; any further
                        // bytes are ignored. An empty but non-null payload would throw here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These three writes, repeated in most branches, mark a reply as handled
                        // for the pack chosen in SerialConnectViewModel: communication and
                        // TimeOutTimes are reset to 0 and Analysed is set. The index is SelectPack
                        // as is, while MonitoringData below is indexed with BmsInstance.SelectPack
                        // - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                #endregion
                #region 读取模拟量
                case 0x42:
                    if (_rpack.Bytes != null) {
                        // The first PACKCOMMAND byte chooses the boolean flag given to PACKAnalog:
                        // 0xFF passes true, any other value passes false. The payload, address and
                        // InfoLen go to the parser unchanged.
                        PACKAnalog analog = _rpack.PACKCOMMAND[0] == 0xFF ? new PACKAnalog(_rpack.Bytes, true, _rpack.adr, _rpack.InfoLen) : new PACKAnalog(_rpack.Bytes, false,_rpack.adr,_rpack.InfoLen);
                        // Only the first decoded pack is used; packindex stays 0, so packs[0]
                        // further down is the same entry.
                        int packindex = 0;
                        // Guards against a parser that produced no packs or an empty first entry.
                        // Such replies skip to the length-error log and errIndex increment after
                        // this block.
                        if (analog != null && analog.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null) {
                            // CurrentAdr is updated before the voltage check, so it changes even
                            // for a frame that is discarded next.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            //总电压校验
                            double Sum = 0;
                            // The cell voltages are summed in the same raw units as
                            // PackAllVoltage, so the two can be compared without scaling.
                            foreach (double item in analog.packs[packindex].SingleBatteryVoltages) {
                                Sum = Sum + item;
                            }
                            // Plausibility check: the cell sum must lie within 80 % to 120 % of
                            // the reported pack voltage. Example: PackAllVoltage 53000 accepts
                            // sums from 42400 to 63600, so 16 cells of 3300 (52800) pass and a sum
                            // of 40000 is rejected.
                            if (Sum < analog.packs[packindex].PackAllVoltage * 0.8 || Sum > analog.packs[packindex].PackAllVoltage * 1.2) {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) {
                                    // Logging depends on the Log switch in the system
                                    // configuration; errIndex below is incremented either way.
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded 42 replies; it is read elsewhere.
                                BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                                // This break leaves the whole switch, since no loop encloses it. A
                                // rejected frame therefore changes no monitoring value and does
                                // not reset the TaskManager counters at the end of this branch.
                                break;
                            }
                            //总压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000d;
                            //电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100d;
                            //SOH
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                            //SOC
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                            //循环
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;
                            // Capacities are stored unscaled, unlike the pack voltage and current
                            // just above, which are divided by 1000 and 100. For example, a raw
                            // 53000 becomes 53.0, a raw 1250 becomes 12.5 and a raw -300 becomes
                            // -3.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;
                            //单体电压
                            if (analog.packs[packindex].BatteryNum > 0) {
                                //记录告警信息
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    // When the cell list already exists, its per-cell alarm and
                                    // balance flags are copied before Clear so they can be carried
                                    // into the rebuilt list. These flags come from the 44 reply,
                                    // not from this one.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0) {
                                        // Snapshots are kept in local collections because the
                                        // bound list is cleared before the new cells are added.
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> Balanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries) {
                                            alarms.Add(item.Alarm);
                                            Balanced.Add(item.IsBalanced);
                                        }
                                        // Clearing and refilling, rather than updating in place,
                                        // lets the list change length when the cell count in the
                                        // reply differs from the previous one.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++) {
                                            // Saved flags are reused only when the new cell count
                                            // is not larger than the saved count. Example: 16
                                            // saved and 16 new keeps each cell's alarm and balance
                                            // state by index, while 15 saved and 16 new gives
                                            // every cell AlarmEnum.None and not balanced. The
                                            // final argument is always false.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.None, analog.packs[0].BatteryNum <= Balanced.Count && Balanced[i], false));
                                        }
                                    }
                                    else {
                                        // First fill: no earlier list exists, so cells are created
                                        // with the constructor's default alarm and balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++) {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                }));
                                // These statistics run on the calling thread straight away, while
                                // the list rebuild above is only queued. For a moment the maximum
                                // and minimum can describe a newer frame than the displayed cell
                                // list.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, so with equal
                                // extremes the lower cell number wins. The +1 makes it one-based:
                                // voltages [3300, 3310, 3290] give max 3310 at cell 2 and min 3290
                                // at cell 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the raw cell unit; with the example
                                // above it is 3310 - 3290 = 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //温度
                            if (analog.packs[packindex].TemperatureNum > 0) {
                                //温度
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    // Temperatures reuse alarm flags the same way as cells, but
                                    // per index: an index inside the saved list keeps its flag,
                                    // and a new index beyond it gets AlarmEnum.None.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0) {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures) {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++) {
                                            // Labels depend on position counted from the end. The
                                            // last reading is environment, the one before it MOS,
                                            // and all earlier ones are numbered from 1. Example: 6
                                            // readings give numbered probes 1 to 4, index 4 as MOS
                                            // and index 5 as environment. With 2 readings only MOS
                                            // and environment appear, and with 1 only environment.
                                            if (i < analog.packs[packindex].TemperatureNum - 2) {
                                                // Conversion subtracts 2730 from the raw value,
                                                // multiplies by 0.1 and rounds to one decimal: raw
                                                // 2980 gives (2980 - 2730) × 0.1 = 25.0, and raw
                                                // 2700 gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.None));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2) {
                                                // Second-to-last reading, labelled with the MOS
                                                // resource string and converted the same way.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.None));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1) {
                                                // Last reading, labelled with the environment
                                                // resource string.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.None));
                                            }
                                        }
                                    }
                                    else {
                                        // First fill: the same positional labelling and
                                        // conversion, without carried-over alarm flags.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++) {
                                            if (i < analog.packs[packindex].TemperatureNum - 2) {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2) {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1) {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                }));
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry, so
                            // screens bound to it follow this pack.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The counters are reset only after a frame has passed the voltage
                            // check and been applied.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // This break skips the length-error log below, which is reached only
                            // when the guard at the top of the block fails.
                            break;
                        }
                        // Reached when the parser gave no usable first pack; the frame is logged
                        // (if logging is on) and counted as an error.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                    }
                    break;
                #endregion
                #region 读取模拟量告警
                case 0x44:
                    if (_rpack.Bytes != null) {
                        try {
                            // The alarm parser is always called with false as its flag, unlike the
                            // analog branch, which derives it from PACKCOMMAND.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            // Only the object and its first pack are tested here. A null packs
                            // array or an empty one throws and is handled by the catch below.
                            if (alarm != null && alarm.packs[packindex] != null) {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                //故障
                                BmsInstance.VAlarm = alarm.packs[packindex].PACKAllVoltage;
                                // The two equalisation bytes are packed into one bool array that
                                // is indexed by cell position in the loop below.
                                bool[] Balanced = BalancedStatus2Array(new byte[] { alarm.packs[packindex].EqualisationStates1, alarm.packs[packindex].EqualisationStates2 });
                                if (alarm.packs[packindex].SingleBatteryAlarms != null) {
                                    // Per-cell alarms are applied only when the list built by the
                                    // analog branch has exactly as many cells as this reply
                                    // reports alarms. Until the queued rebuild has run, or if
                                    // counts differ, the alarms are not written.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[packindex].SingleBatteryAlarms.Length) {
                                        for (int i = 0; i < alarm.packs[packindex].SingleBatteryAlarms.Length; i++) {
                                            // This writes directly into the bound collection items
                                            // from the calling thread; the lists themselves are
                                            // not replaced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[packindex].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Balanced[i];
                                        }
                                    }
                                }
                                if (alarm.packs[packindex].TemperatureAlarms != null) {
                                    // Temperature alarms follow the same rule: written only when
                                    // the displayed count equals the alarm count.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[packindex].TemperatureAlarms.Length) {
                                        for (int i = 0; i < alarm.packs[packindex].TemperatureAlarms.Length; i++) {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[packindex].TemperatureAlarms[i];
                                        }
                                    }
                                }
                                //满充标示
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                                //MOS
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                // Bits of InstructionsStates used here and just around: 0x02
                                // charge MOS, 0x04 discharge MOS, 0x80 heater, 0x20 ACin, 0x01
                                // Limit. Example: 0x26 sets both MOS states and ACin, and leaves
                                // heater and Limit false. Bit 0x80 of ProtectStates2 sets
                                // FullyCharge.
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                //加热
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[packindex].InstructionsStates & 0x80) == 0x80);
                                //AC进线
                                BmsInstance.PackStates.ACin = (alarm.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                //限流点
                                BmsInstance.PackStates.Limit = (alarm.packs[packindex].InstructionsStates & 0x01) == 0x01;
                                //正常充电电流
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                //正常放电电流
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                //LED报警
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[packindex].ControlStates & 0x20) == 0x20));
                                //限流
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[packindex].ControlStates & 0x10) == 0x10));
                                //鸣叫
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[packindex].ControlStates & 0x01) == 0x01);
                                //故障告警保护
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[packindex].ErrStates);
                                // The protection text is built from three bytes, fault text from
                                // ErrStates and warning text from the two alarm bytes. Each is
                                // stored per pack at SelectPack - 1 and then copied into the
                                // Current properties for the screen.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[packindex].ProtectStates1, alarm.packs[packindex].ProtectStates2, alarm.packs[packindex].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[packindex].AlarmStates1, alarm.packs[packindex].AlarmStates2);
                                // Copying after the per-pack stores keeps the displayed state
                                // equal to the selected pack's entry.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot initialisation: while DefaultStatus is set, the first
                                // successful 44 reply loads setting 0x99_0809 from bit 0x08 of
                                // ControlStates, inverted, then clears the flag. Example:
                                // ControlStates 0x08 stores false and 0x00 stores true.
                                if (DefaultStatus) {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus is called only when the alarm data was applied;
                                // the failure and exception paths below skip it.
                                GlobalMaster.RestoreStatus();
                                break;
                            }
                            // Reached when the parser returned no first pack; the frame is logged
                            // and counted like a rejected 42 reply.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                        }
                        catch (Exception ex) {
                            // Any exception during parsing or while writing the results is logged
                            // with its details and counted in errIndex. State written before the
                            // exception stays in place.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                        }
                    }
                    break;
                #endregion
                #region 读取软件版本
                case 0xC1:
                    // The counters are reset before decoding, so they are reset even if the decode
                    // below throws.
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Exactly the first 20 bytes are decoded as ASCII, so the payload must
                        // hold at least 20; NUL and space characters are then stripped.
                        string version = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                #endregion
                #region 读取BMS信息
                case 0xC2:
                    if (_rpack.Bytes != null) {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Half of InfoLen is used as the character count, and the first 20
                        // characters form the board text. Example: InfoLen 80 gives 40 characters,
                        // 20 for BMS info and 20 for PACK info. InfoLen 40 gives only BMS info.
                        int packInfoLen = _rpack.InfoLen / 2;
                        bool packInfoHas = false;
                        int packInfoLen2 = packInfoLen - 20;
                        string bmsInfo2 = string.Empty;
                        string packInfo2 = string.Empty;
                        // Splits the decoded text by position: characters 0 to 19 go to the BMS
                        // string and the rest to the PACK string.
                        for (int i = 0; i < packInfoLen; i++) {
                            if (i <= 19) {
                                // The whole payload is decoded again on each pass, and one
                                // character is taken at index i. The decoded text must be at least
                                // packInfoLen characters long, or Substring throws.
                                string Word = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo2 = bmsInfo2 + Word;
                            }
                            else {
                                // Set on the first character past index 19, so PACK info counts as
                                // present only when more than 20 characters were requested.
                                packInfoHas = true;
                                if (i - 20 < packInfoLen2) {
                                    string Word = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo2 = packInfo2 + Word;
                                }
                            }
                        }
                        bmsInfo2 = bmsInfo2.Replace("\0", "").Replace(" ", "");
                        // With 20 or fewer characters, PACKInfo keeps its previous value while
                        // BMSInfo is always replaced.
                        if (packInfoHas) {
                            packInfo2 = packInfo2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo2;
                        }
                        BmsInstance.BMSInfo = bmsInfo2;
                    }
                    break;
                #endregion
                #region 读取BMS开发信息
                case 0xC6:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The payload ends with a fixed 10-byte field. Everything before it is the
                        // software text and the last 10 bytes are the hardware text. Example: 30
                        // bytes split into 20 and 10. A payload under 10 bytes throws.
                        int MCULen = _rpack.Bytes.Length - 10;
                        string MCU = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, MCULen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = MCU;
                        string MCUHardware = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, MCULen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = MCUHardware;
                    }
                    break;
                #endregion
                #region 读取BMS板卡记录
                case 0xA1:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty record ends the board-record read by clearing
                        // IsReadBoardRecords; the same happens for a null payload or a record that
                        // cannot be parsed.
                        if (_rpack.Bytes.Length == 0) {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try {
                            byte[] DataSource = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // PackNo is fixed at 1 for every record read through this command.
                            data.PackNo = 1;
                            // Record layout, read in order: 6 timestamp bytes; a cell count byte
                            // and 2 bytes per cell; a temperature count byte and 2 bytes per
                            // probe; signed current; total voltage; remaining and full capacity (2
                            // bytes each); five status bytes and one optional byte. Current is
                            // cast to short first, so bytes 0xFF 0x38 give -200 and then -2.0.
                            int DataIndex = 0;
                            //时间戳
                            string DateTimeString = string.Empty;
                            // The first byte is a year offset added to 2000. The other parts are
                            // written without zero padding, so a month of 3 stays "3", unlike the
                            // BMS time reply, which pads to "03".
                            DateTimeString += (DataSource[DataIndex++] + 2000);
                            DateTimeString += "-";
                            DateTimeString += DataSource[DataIndex++].ToString();
                            DateTimeString += "-";
                            DateTimeString += DataSource[DataIndex++].ToString();
                            DateTimeString += " ";
                            DateTimeString += DataSource[DataIndex++].ToString();
                            DateTimeString += ":";
                            DateTimeString += DataSource[DataIndex++].ToString();
                            DateTimeString += ":";
                            DateTimeString += DataSource[DataIndex++].ToString();
                            data.DataTime = DateTimeString;
                            //Index
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体
                            int BMSLen = DataSource[DataIndex++];
                            for (int num = 0; num < BMSLen; num++) {
                                // Each cell is a big-endian pair: bytes 0x0C 0xE4 give 12 × 256 +
                                // 228 = 3300, stored unscaled.
                                data.SingleBMSVoltages.Add((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                            }
                            //温度
                            int TemLen = DataSource[DataIndex++];
                            for (int num = 0; num < TemLen; num++) {
                                // Same conversion as the live temperatures: subtract 2730 and
                                // divide by 10, so 0x0B 0xA4 (2980) gives 25.0.
                                double tem = (((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++])) - 2730) / 10d;
                                data.Temperatures.Add(tem);
                            }
                            //电流
                            data.Current = (short)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++])) / 100d;
                            //总压
                            data.TotalVoltage = ((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++])) / 1000d;
                            //剩余容量
                            data.RemainingCapacity = ((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++])) * 10;
                            //总容量
                            data.FullCapacity = ((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++])) * 10;

                            // SOC is the remaining-to-full ratio times 100, rounded to a whole
                            // number and limited to the range 0 to 100. The clamps cover a
                            // remaining value above full or a negative result.
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100) {
                                soc = 100;
                            }
                            if (soc < 0) {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Status bytes follow the capacities. 56, 57 and the optional 61 feed
                            // the protection text, 58 the fault text, and 59 and 60 the warning
                            // text.
                            byte Byte56 = DataSource[DataIndex++];
                            byte Byte57 = DataSource[DataIndex++];
                            byte Byte58 = DataSource[DataIndex++];
                            byte Byte59 = DataSource[DataIndex++];
                            byte Byte60 = DataSource[DataIndex++];
                            byte Byte61 = 0x00;
                            // The sixth status byte is read only if one byte remains. A record
                            // that lacks it passes 0 in its place.
                            if (DataSource.Count() >= DataIndex + 1) {
                                Byte61 = DataSource[DataIndex++];
                            }
                            //单体MaxVoltage
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            //单体MinVoltage
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            //单体压差
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The same helpers as the live alarm branch build these texts, so
                            // stored records show messages in the same form as the monitoring
                            // screen.
                            data.ErrMsg = GetFaultStr(Byte58);
                            data.ProtectMsg = GetProtectStr(Byte56, Byte57, Byte61);
                            data.WarnningMsg = GetAlarmStr(Byte59, Byte60);
                            // Until the record columns have been generated, a message carrying the
                            // cell and temperature counts is sent so the table can build its
                            // columns before the first row is added.
                            if (!BmsInstance.isGenedSaveRecordsCloumn) { Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn"); }
                            // The record is added on the UI thread because BoardData is bound to a
                            // list, and the follow-up message scrolls the view to the new last
                            // row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception) {
                            // A payload shorter than its own counts implies throws on an array
                            // index. That ends the record read the same way an empty record does.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    else {
                        // A null payload also stops the board-record read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion
                #region 读取BMS时间
                case 0xB1:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The six time bytes are read at fixed offsets, year as an offset to 2000
                        // and the rest zero-padded to two digits: bytes 7 and 9 become "07" and
                        // "09".
                        byte[] DataSource = _rpack.Bytes;
                        //时间戳
                        string DateTimeString = string.Empty;
                        DateTimeString += (DataSource[0] + 2000);
                        DateTimeString += "-";
                        DateTimeString += DataSource[1].ToString("D2");
                        DateTimeString += "-";
                        DateTimeString += DataSource[2].ToString("D2");
                        DateTimeString += " ";
                        DateTimeString += DataSource[3].ToString("D2");
                        DateTimeString += ":";
                        DateTimeString += DataSource[4].ToString("D2");
                        DateTimeString += ":";
                        DateTimeString += DataSource[5].ToString("D2");
                        BmsInstance.BMSTime = DateTimeString;
                        // A successful time read also flashes the success flag for one second.
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 设置均衡
                // Write acknowledgement for the first settings step. The payload is not parsed,
                // only num is checked.
                case 0xD0:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A non-zero status stops the executing indicator and shows the error flag
                        // for two seconds on a pool thread.
                        if (_rpack.num != 0) {
                            //写入失败
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The progress text is advanced even when the status reported failure.
                        // Steps are numbered by the settings sequence, not by command code.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                #endregion
                #region 读取均衡
                // Read of settings step 1 into FormCfg1[0]; a non-zero status shows the error flag
                // but the payload is still parsed below.
                case 0xD1:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // Layout shared by the FormCfg1 reads: one enable byte, three big-endian
                        // words divided by 1000 with three decimals, and a delay byte times 100.
                        // Example: 01 0D 48 0D 16 0C E4 0A gives enabled, "3.400", "3.350",
                        // "3.300" and delay "1000".
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        // Any non-zero byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(Data1 / 1000d, 3).ToString("F3"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(Data2 / 1000d, 3).ToString("F3"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(Data3 / 1000d, 3).ToString("F3"));
                        byte Data4 = DataSource[DataIndex++];
                        // The delay byte is scaled by 100 and passed on as an integer string, e.g.
                        // 10 becomes "1000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((Data4 * 100).ToString());
                    }
                    break;
                #endregion
                #region 设置静置均衡
                // Write acknowledgement for step 2; same status handling as step 1.
                case 0xD2:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                #endregion
                #region 读取静置均衡
                // Read of step 2 with the same layout as step 1, stored in FormCfg1[1].
                case 0xD3:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(Data1 / 1000d, 3).ToString("F3"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(Data2 / 1000d, 3).ToString("F3"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(Data3 / 1000d, 3).ToString("F3"));
                        byte Data4 = DataSource[DataIndex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((Data4 * 100).ToString());
                    }
                    break;
                #endregion
                #region 设置ACIN
                // Write acknowledgement labelled step 4; the AC-off pair below is step 3, so the
                // step numbers do not follow command-code order.
                case 0xD4:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                #endregion
                #region 读取ACIN
                // Read of step 4 with the FormCfg1 layout, stored in FormCfg1[2].
                case 0xD5:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.FormCfg1[2].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(Data1 / 1000d, 3).ToString("F3"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(Data2 / 1000d, 3).ToString("F3"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(Data3 / 1000d, 3).ToString("F3"));
                        byte Data4 = DataSource[DataIndex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((Data4 * 100).ToString());
                    }
                    break;
                #endregion
                #region 设置AC断
                // Write acknowledgement for step 3.
                case 0xD6:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                #endregion
                #region 读取AC断
                // Read of step 3 with the FormCfg1 layout, stored in FormCfg1[3].
                case 0xD7:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.FormCfg1[3].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(Data1 / 1000d, 3).ToString("F3"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(Data2 / 1000d, 3).ToString("F3"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(Data3 / 1000d, 3).ToString("F3"));
                        byte Data4 = DataSource[DataIndex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((Data4 * 100).ToString());
                    }
                    break;
                #endregion
                #region 设置BMS
                // Write acknowledgement for step 5.
                case 0xD8:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                #endregion
                #region 读取BMS
                // Read of step 5 into BmsCfgs[0]: an enable byte, two unsigned words passed on
                // unscaled and a byte times 100. Example: 00 03 E8 00 64 05 gives disabled, 1000,
                // 100 and 500.
                case 0xD9:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Data1);
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Data2);
                        byte Data3 = DataSource[DataIndex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(Data3 * 100);
                    }
                    break;
                #endregion
                #region 设置BMS配置
                // Write acknowledgement for step 6.
                case 0xDA:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                #endregion
                #region 读取BMS配置
                // Read of step 6 into BmsCfgs[2] with the BmsCfgs[0] layout, except that the two
                // words are signed.
                case 0xDB:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        // Words are read as signed shorts and stored as absolute values, so 0xFF
                        // 0x38 (-200) and 0x00 0xC8 (200) both give 200.
                        short Data1 = (short)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Data1));
                        short Data2 = (short)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Data2));
                        byte Data3 = DataSource[DataIndex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Data3 * 100);
                    }
                    break;
                #endregion
                #region 设置测量准确度
                // Write acknowledgement for step 9.
                case 0xDC:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                #endregion
                #region 读取测量准确度
                // Read of step 9. One enable byte is followed by two groups of three words: the
                // first goes to FormCfg2[0] and the second to FormCfg2[2].
                case 0xDD:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.FormCfg2[0].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        // Each word is divided by 10, rounded to two decimals, reduced by 273 and
                        // shown with two decimals: 3230 gives 323.0 - 273 = "50.00", and 2630
                        // gives "-10.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(Data1 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(Data2 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(Data3 / 10d, 2) - 273d).ToString("F2"));
                        // The second group has no enable byte of its own and copies the first
                        // group's state.
                        BmsInstance.FormCfg2[2].IsEnable = (BmsInstance.FormCfg2[0].IsEnable);
                        ushort Data4 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(Data4 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data5 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(Data5 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data6 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(Data6 / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                #endregion
                #region 设置温度保护
                // Write acknowledgement for step 10.
                case 0xDE:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                #endregion
                #region 读取温度保护
                // Read of step 10 with the step 9 layout; the groups go to FormCfg2[1] and
                // FormCfg2[3].
                case 0xDF:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.FormCfg2[1].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(Data1 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(Data2 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(Data3 / 10d, 2) - 273d).ToString("F2"));
                        // As in step 9, the second group reuses the first group's enable state.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort Data4 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(Data4 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data5 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(Data5 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data6 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(Data6 / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                #endregion
                #region 设置温度
                // Write acknowledgement for step 7.
                case 0xE2:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                #endregion
                #region 读取温度
                // Read of step 7: a signed word stored as its absolute value in
                // BmsCfgs[2].Configs[3], then a byte times 25 in Configs[4]. Example: 00 64 04
                // gives 100 and 100.
                case 0xE3:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        short Data1 = (short)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Data1));
                        byte Data2 = DataSource[DataIndex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Data2 * 25);
                    }
                    break;
                #endregion
                #region 设置可放电低温
                // Write acknowledgement for step 11.
                case 0xE4:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                #endregion
                #region 读取可放电低温
                // Read of step 11: one byte times 25 into BmsCfgs[2].Configs[5], so 2 becomes 50.
                case 0xE5:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        byte Data1 = DataSource[DataIndex++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Data1 * 25);
                    }
                    break;
                #endregion
                #region 设置运行配置
                // Write acknowledgement for step 13.
                case 0xA8:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                #endregion
                #region 读取运行配置
                // Read of step 13 into BmsCfgs[3].Configs[2] and [3]. The first word is divided by
                // 1000 and the second is passed on unscaled. Example: 0x0D 0x48 gives 3.4.
                case 0xA0:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(Data1 / 1000d);
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(Data2);
                    }
                    break;
                #endregion
                #region 设置诊断配置
                // Write acknowledgement for step 12.
                case 0xB5:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                #endregion
                #region 读取诊断配置
                // Read of step 12 with the step 13 layout, filling BmsCfgs[3].Configs[0] and [1].
                case 0xB6:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Data1 / 1000d);
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(Data2);
                    }
                    break;
                #endregion
                #region 设置SOC
                // Write acknowledgement for step 8.
                case 0xAE:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                #endregion
                #region 读取SOC
                // Read of step 8 into BmsCfgs[1]: a word divided by 1000, a word and a byte, the
                // last two unscaled.
                case 0xAF:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(Data1 / 1000d);
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(Data2);
                        byte Data3 = DataSource[DataIndex++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Data3);
                    }
                    break;
                #endregion
                #region 设置高温
                // Write acknowledgement for step 14.
                case 0xE0:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                #endregion
                #region 读取高温
                // Read of step 14: an enable byte and three temperature words converted as in step
                // 9, all stored in FormCfg2[4].
                case 0xE1:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        BmsInstance.FormCfg2[4].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(Data1 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(Data2 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(Data3 / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                #endregion
                #region 设置低温
                // Last write step of the sequence. The executing indicator is switched off before
                // the status test, so it clears whether or not the write succeeded.
                case 0xE6:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // An empty progress text marks the end of the sequence instead of a
                        // "(15/15)" label.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                #endregion
                #region 读取低温
                // Last read step: the indicator and progress text are cleared as in the matching
                // write, then the payload is parsed.
                case 0xE7:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        // The first group is stored in FormCfg2[6] and the second in FormCfg2[5],
                        // the reverse of the index order used by steps 9 and 10.
                        BmsInstance.FormCfg2[6].IsEnable = DataSource[DataIndex++] == 0x00 ? false : true;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(Data1 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(Data2 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(Data3 / 10d, 2) - 273d).ToString("F2"));
                        // The second group copies the enable state of FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort Data4 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(Data4 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data5 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(Data5 / 10d, 2) - 273d).ToString("F2"));
                        ushort Data6 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(Data6 / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                #endregion
                #region 读取SOC配置
                // SOC configuration read: three big-endian words, each times 10, assigned to the
                // SetValue property of SystemCfgs[5]. Example: 0x01 0xF4 (500) becomes 5000.
                // Success is flashed afterwards.
                case 0xA6:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = Data1 * 10;
                        ushort Data2 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = Data2 * 10;
                        ushort Data3 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = Data3 * 10;
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 读取电流配置
                // Current configuration read: one unscaled word into SystemCfgs[3].Configs[0],
                // followed by a success flash.
                case 0xED:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        ushort Data1 = (ushort)((DataSource[DataIndex++] << 8) + (DataSource[DataIndex++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Data1;
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 读取保护板配置
                case 0xEB:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        // Only a 3-byte reply is parsed: CAN code, RS485 code, then the mode byte.
                        // Any other length sets all three settings to -1.
                        if (DataSource.Length == 3) {
                            byte CANPro = DataSource[DataIndex++];
                            byte RS485Pro = DataSource[DataIndex++];
                            BmsInstance.ProtocolSetting.Mode = DataSource[DataIndex++];
                            // Codes are matched by searching CANProtocolCodes without breaking, so
                            // with duplicate codes the last matching index wins. With no match the
                            // previous selection is kept.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++) {
                                if (CANProtocolCodes[i].Code == CANPro) {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            // Same lookup for RS485; it runs separately, so one list can match
                            // while the other keeps its old index.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++) {
                                if (RS485ProtocolCodes[i].Code == RS485Pro) {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion
                #region 获取设备协议列表
                // Protocol list read: a CAN count with that many serial bytes, then an RS485 count
                // with its serials. Example: 02 01 05 01 03 gives CAN serials 1 and 5 and RS485
                // serial 3.
                case 0x60:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        byte CAN = DataSource[DataIndex++];
                        BmsInstance.CANProtocolNumber = CAN;
                        for (int i = 0; i < CAN; i++) {
                            // Items are appended to the existing lists; this branch does not clear
                            // them, so earlier entries stay. Names are filled in later by the 0x61
                            // reply.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(DataSource[DataIndex++]));
                        }
                        byte RS485 = DataSource[DataIndex++];
                        BmsInstance.RS485ProtocolNumber = RS485;
                        for (int i = 0; i < RS485; i++) {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(DataSource[DataIndex++]));
                        }
                    }
                    break;
                #endregion
                #region 获取设备协议名称
                case 0x61:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        // The first byte is the number of names in this reply. The reply is
                        // processed only when it equals the third PACKCOMMAND byte.
                        byte TOTAL = DataSource[DataIndex++];
                        // A first PACKCOMMAND byte of 0x00 selects plain ASCII names; any other
                        // value selects the byte decoding with encoding detection below.
                        bool APP2BMSProtocol1 = _rpack.PACKCOMMAND[0] == 0x00 ? true : false;
                        if (TOTAL == _rpack.PACKCOMMAND[2]) {
                            // A second PACKCOMMAND byte of 0x01 targets the RS485 list; any other
                            // value targets the CAN list.
                            ObservableCollection<ProtocolItem> ProtocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < TOTAL; i++) {
                                // Each entry starts with a serial byte that matches
                                // ProtocolSerial, followed by a NUL-terminated name.
                                byte I = DataSource[DataIndex++];
                                string ProtocolText = "";
                                // ASCII names are read one byte at a time until a NUL byte or the
                                // end of the payload; the terminator is consumed and not added.
                                if (APP2BMSProtocol1) {
                                    while (DataIndex < DataSource.Length) {
                                        string Word = System.Text.Encoding.ASCII.GetString(DataSource, DataIndex++, 1);
                                        if (Word == "\0") {
                                            break;
                                        }
                                        ProtocolText = ProtocolText + Word;
                                    }
                                }
                                else {
                                    // Non-ASCII names are collected as raw bytes up to the NUL
                                    // terminator and decoded together afterwards.
                                    List<byte> utf8Bytes = new List<byte>();
                                    while (DataIndex < DataSource.Length) {
                                        byte Word = DataSource[DataIndex++];
                                        if (Word == 0x00) {
                                            break;
                                        }
                                        utf8Bytes.Add(Word);
                                    }
                                    // The encoding is chosen by the first hex digit of the bytes.
                                    // A first byte of 0xE0 to 0xEF selects UTF-8, any other
                                    // GB2312. Example: a name starting with 0xE4 is read as UTF-8,
                                    // one starting with 0xC4 as GB2312.
                                    if (BitConverter.ToString(utf8Bytes.ToArray()).Replace("-", "").StartsWith("E")) {
                                        ProtocolText = System.Text.Encoding.UTF8.GetString(utf8Bytes.ToArray());
                                    }
                                    else {
                                        // GB2312 is looked up by name through
                                        // Encoding.GetEncoding, so that code page must be
                                        // available at runtime.
                                        ProtocolText = System.Text.Encoding.GetEncoding("GB2312").GetString(utf8Bytes.ToArray());
                                    }
                                }
                                // A name whose serial matches no listed item is dropped; a
                                // matching item gets its name replaced.
                                ProtocolItem item = ProtocolList.FirstOrDefault(n => n.ProtocolSerial == I);
                                if (item != null) {
                                    item.ProtocolName = ProtocolText;
                                }
                            }
                        }
                    }
                    break;
                #endregion
                #region 获取设备选用协议
                case 0x62:
                    if (_rpack.Bytes != null) {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] DataSource = _rpack.Bytes;
                        int DataIndex = 0;
                        // Only a 2-byte reply is parsed, as the selected CAN serial and the
                        // selected RS485 serial. Other lengths set both selections to -1.
                        if (DataSource.Length == 2) {
                            byte CANPro = DataSource[DataIndex++];
                            // The serial is mapped to its position in the list read by 0x60,
                            // stopping at the first match. With no match the previous selection
                            // stays.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++) {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CANPro) {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            // The second byte is matched against the RS485 list in the same way.
                            byte ReCANPro = DataSource[DataIndex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++) {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == ReCANPro) {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths, which keeps this reply apart from
                            // the 0xEB branch, which sets -1 or a real mode byte.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                #endregion
                #region 手动休眠
                case 0xFF:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        //写入成功
                        if (_rpack.num == 0) {
                            byte[] DataSource = _rpack.Bytes;
                            //判断是否是休眠指令
                            if (DataSource.Length > 25 && DataSource[0] == 0xE5) {
                                byte[] SleepArr = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes must equal the fixed byte sequence exactly
                                // for the reply to count as a successful sleep; bytes after them
                                // are not examined.
                                if (DataSource.Take(25).SequenceEqual(SleepArr)) {
                                    //休眠成功
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else {
                                    // A payload that starts with 0xE5 but differs from the
                                    // sequence shows the error flag for two seconds.
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                #endregion
                    #region 其他
                default:
                    if (_rpack.Bytes != null) {
                        // Any other command is treated as a plain acknowledgement. A non-zero
                        // status calls RestoreStatus and shows the error flag, without resetting
                        // the TaskManager counters.
                        if (_rpack.num != 0) {
                            GlobalMaster.RestoreStatus();
                            //写入失败
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else {
                            // A zero status resets the counters and flashes success, but does not
                            // call RestoreStatus, unlike the failure path above.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                    #endregion
            }
        }
    }
}
