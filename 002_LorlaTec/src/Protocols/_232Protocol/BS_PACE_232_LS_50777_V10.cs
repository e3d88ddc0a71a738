/*
 * Decodes reply frames from a battery management board and copies the values into the shared
 * BmsInstance model, GlobalMaster settings and TaskManager counters. AnalyseData switches on the
 * reply's command byte. Each branch first requires a non-null payload, then reads fields at fixed
 * byte offsets and updates one of these: monitoring data, alarm and state flags, configuration
 * forms, record rows, or status and progress texts. Most accepted replies call
 * GlobalMaster.RestoreStatus. Observable collections are rebuilt through the UI dispatcher, while
 * scalar properties are set on the calling thread. Success and error banners are raised on
 * background tasks that sleep for one or two seconds before clearing them.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 《上位机通讯协议V1.0 50777/50778/50779》
    /// </summary>
    public class BS_PACE_232_LS_50777_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Handles one parsed reply. _rpack.cmd picks the branch, and _rpack.Bytes is the payload
        /// that the branches read at fixed offsets. In the configuration branches and the default
        /// branch, a nonzero _rpack.num raises the error banner. A null payload makes every branch
        /// do nothing, except board records, which then clears IsReadBoardRecords. The Protect
        /// branch has its own try/catch. No other branch catches an exception from a frame that is
        /// too short.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Command bytes are compared against BMSCommandGroup casts and a few literal values
            // such as 0x90 and 0xD2.
            byte command = _rpack.cmd;
            switch (command)
            {
                case (byte)BMSCommandGroup.ProtocolName:          // 通讯协议，采集器名/厂家/ 软件版本
                    // A reply shorter than 20 bytes is ignored, so OldProtocol keeps its previous
                    // text and RestoreStatus is not called.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and both NUL padding and every
                        // space are removed. For example, "AB 12" followed by two NULs becomes
                        // "AB12". Spaces inside the name are lost as well.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Pack-count reply. Only the first payload byte is used, and it is passed to
                // InitPACKS, which sizes the per-pack data.
                case 0x90:          // 读取器件数返回解析
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        //解决读机崩溃问题
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Analog reply. It is parsed by the PACKAnalog helper, and only packs[0] is read,
                // always into the slot of the currently selected pack.
                case (byte)BMSCommandGroup.Measure:          // 模拟量，获取电流、电压等相关监控数据
                    if (_rpack.Bytes != null)
                    {
                        // The first argument is true, and the address and info length come from
                        // the reply itself.
                        PACKAnalog _analog = PACKAnalog(true, _rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null result or a null first pack falls through to the else branch near
                        // the end of this case. That branch logs the failure, when logging is on,
                        // and counts it in errIndex.
                        if (_analog != null && _analog.packs[0] != null)
                        {

                            #region 解析验证

                            // Plausibility check. The cell voltages are summed and compared with
                            // the pack total, which is in the same raw units.
                            double cellsSum = 0;
                            // CurrentAdr is updated before validation, so a frame that is later
                            // rejected still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            foreach (double cell in _analog.packs[0].SingleBatteryVoltages)
                            {
                                cellsSum += cell;
                            }

                            // The accepted window is 80% to 120% of PackAllVoltage. With a total
                            // of 53200, cell sums from 42560 to 63840 pass. A sum of 40000, for
                            // example one with a missing cell reading, is rejected.
                            if (cellsSum < _analog.packs[0].PackAllVoltage * 0.8 || cellsSum > _analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // The message is logged only when the system config enables
                                // logging. The error counter below is incremented either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                //通讯数据错误统计
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // This break leaves the whole switch, so no monitoring field is
                                // written and RestoreStatus is not called for a rejected frame.
                                break;
                            }
                            #endregion
                            // MonitoringData is indexed by SelectPack - 1, so SelectPack is
                            // 1-based and must be at least 1. The raw total is divided by 1000, so
                            // 53200 becomes 53.2.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _analog.packs[0].PackAllVoltage / 1000.0;
                            // The current is divided by 100, so a raw -1050 becomes -10.5. The
                            // sign of this value drives the charge and discharge flags set in the
                            // Protect branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _analog.packs[0].SOC;

                            // Cycles and both capacities are stored as received, without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scales as the pack
                            // values: 1/1000 and 1/100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _analog.packs[0].IndependentCurrent / 100.0;

                            // With a cell count of zero, the cell list, the extremes and the
                            // voltage difference all keep their previous values.
                            if (_analog.packs[0].BatteryNum > 0)
                            {
                                // CheckBeginInvokeOnUI runs the delegate at once on the UI thread,
                                // or queues it from any other thread. The rebuilt cell list can
                                // therefore appear after the extreme values below, which read
                                // _analog directly and not the collection.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {

                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // which come from the Protect reply, are saved before Clear so
                                    // the rebuilt list can keep them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // The saved lists are indexed by cell position, in the
                                        // same order as the old SingleBatteries collection.
                                        ObservableCollection<PACKData.AlarmEnum> cellAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            cellAlarms.Add(item.Alarm);
                                            isBalanced.Add(item.IsBalanced);
                                        }
                                        // Clearing and refilling the collection, instead of
                                        // updating items in place, replaces every
                                        // SingleBatteryVoltage object, so bound views see new
                                        // items.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Cell numbers are 1-based: index 0 is shown as cell 1.
                                        for (int i = 0; i < _analog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the old list had at
                                            // least BatteryNum entries. If it had 16 cells and now
                                            // 16 arrive, all flags are kept. If it had 15 and now
                                            // 16 arrive, every cell starts as Normal and not
                                            // balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add
                                                (new SingleBatteryVoltage(i + 1, _analog.packs[0].SingleBatteryVoltages[i],
                                                (PACKData.AlarmEnum)(_analog.packs[0].BatteryNum <= cellAlarms.Count ? cellAlarms[i] : (int)PACKData.AlarmEnum.Normal),
                                                _analog.packs[0].BatteryNum <= isBalanced.Count ? isBalanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first analog reply for this pack the list is
                                        // empty, so cells are created with the constructor's
                                        // default alarm and balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < _analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add
                                                (new SingleBatteryVoltage(i + 1, _analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                //最大最小电池电压值及索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _analog.packs[0].SingleBatteryVoltages.Max();
                                // The maximum and minimum come from the raw voltage array of this
                                // frame, so they are in the raw units, not the scaled total
                                // voltage.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and the +1 gives a
                                // 1-based cell number. For voltages {3300, 3350, 3350},
                                // MaxSingleIndex is 2 and MinSingleIndex is 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                // The minimum index follows the same first-match rule. When all
                                // cells are equal, both indexes are 1 and the voltage difference
                                // is 0.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                //压差
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }
                            // As with cells, a probe count of zero leaves the temperature list
                            // unchanged.
                            if (_analog.packs[0].TemperatureNum > 0)
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    // Saved probe alarms are reused per index whenever i is below
                                    // the old count. This differs from the cell rule above, which
                                    // needs the whole old list to be long enough.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tempAlarms.Add(item.Alarm);
                                        }
                                        // The list is rebuilt from scratch on every analog reply.
                                        // Only alarms carry over from the previous list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The last two probes are labelled MOS and environment,
                                        // and all earlier ones are numbered. With six probes,
                                        // indexes 0 to 3 become header+1 to header+4, index 4 is
                                        // MOS and index 5 is environment.
                                        for (int i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < _analog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw value minus 2730, times 0.1, rounded to one
                                                // decimal gives degrees. For example, 2980 gives
                                                // 25.0 and 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < tempAlarms.Count() ? tempAlarms[i] : (int)PACKData.AlarmEnum.Normal)));
                                            }
                                            else if (i == (_analog.packs[0].TemperatureNum - 2))
                                            {
                                                // The MOS probe is always the second-to-last entry.
                                                // With a single probe this branch is skipped, and
                                                // that probe is labelled as environment.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < tempAlarms.Count() ? tempAlarms[i] : (int)PACKData.AlarmEnum.Normal)));
                                            }
                                            else if (i == (_analog.packs[0].TemperatureNum - 1))
                                            {
                                                // The environment probe is the last entry. The label
                                                // text comes from the localized resources, so it
                                                // follows the current UI language.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < tempAlarms.Count() ? tempAlarms[i] : (int)PACKData.AlarmEnum.Normal)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no previous probe list, entries are created without
                                        // an alarm argument, so they take the constructor's
                                        // default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Same layout as above: numbered probes first, then
                                            // MOS, then environment.
                                            if (i < _analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (_analog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (_analog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is set to the selected pack's entry itself, so
                            // later changes through MonitoringData are visible through it too.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // Status is restored only after a frame passed validation. A rejected
                            // or unparsed frame leaves it as it was.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This branch is reached when PACKAnalog returned no pack data.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            //通讯数据错误统计
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Protection reply. It updates the per-cell and per-probe alarms, the pack state
                // flags and the three status strings of the selected pack.
                case (byte)BMSCommandGroup.Protect:          // 保护，获取保护、告警状态相关
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while parsing or applying this reply, such as an index
                        // beyond a short array, is caught below, logged and counted in errIndex.
                        try
                        {
                            // The second argument is true only when the first PACKCOMMAND byte of
                            // the reply is 0xFF.
                            PACKAlarms _alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (_alarm != null && _alarm.packs[0] != null)
                            {
                                // VAlarm takes the pack total-voltage alarm value as reported,
                                // without scaling.
                                BmsInstance.VAlarm = _alarm.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one flag per
                                // balance bit, and the flags are used by cell index in the loop
                                // below.
                                bool[] balanceds = BalancedStatus2Array(new byte[] { _alarm.packs[0].EqualisationStates1, _alarm.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the cell list built by an
                                // earlier analog reply has exactly as many entries as this frame
                                // reports. Otherwise they are skipped for this frame. The balance
                                // array must have at least one entry per cell.
                                if (_alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < _alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        // Each flag written here is also the value that the next
                                        // analog reply saves and carries into its rebuilt cell
                                        // list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }
                                // Probe alarms follow the same exact-count rule against the
                                // Temperatures list from the analog reply.
                                if (_alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < _alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Bit 7 of ProtectStates2 marks the pack as fully charged.
                                BmsInstance.PackStates.FullyCharge = ((_alarm.packs[0].ProtectStates2 & 0x80) == 0x80);
                                // InstructionsStates bit 1 gives the charge MOS state and bit 2
                                // the discharge MOS state. For 0x86, both are on, along with the
                                // heater bit 7.
                                BmsInstance.PackStates.UpdateChargeMOSState((_alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((_alarm.packs[0].InstructionsStates & 0x04) == 0x04);

                                // Further InstructionsStates bits: bit 7 is heater, bit 5 is AC
                                // input and bit 0 is limit. For 0x86, only the heater among these
                                // three is set.
                                BmsInstance.PackStates.Heater = ((_alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = ((_alarm.packs[0].InstructionsStates & 0x20) == 0x20);
                                BmsInstance.PackStates.Limit = ((_alarm.packs[0].InstructionsStates & 0x01) == 0x01);
                                // GyroscopeLock reads bit 7 of AlarmStates[10], so AlarmStates
                                // needs at least 11 entries.
                                BmsInstance.PackStates.GyroscopeLock = ((_alarm.packs[0].AlarmStates[10] & 0x80) == 0x80);

                                // The charge and discharge flags come from the current stored by
                                // the latest analog reply, not from this frame. A current of
                                // exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // ControlStates bits 5 (LED alarm) and 4 (limit) are inverted: a
                                // set bit means disabled. Bit 0 (beep) is not inverted. For 0x21,
                                // the LED alarm is disabled, limit is enabled and beep is enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((_alarm.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((_alarm.packs[0].ControlStates & 0x01) == 0x01);
                                // The fault text is built from AlarmStates[4] and [9], the
                                // protection text from [0], [1], [2] and [10], and the warning
                                // text from [7] and [8]. Each is stored in the selected pack's
                                // slot.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_alarm.packs[0].AlarmStates[4], _alarm.packs[0].AlarmStates[9]);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_alarm.packs[0].AlarmStates[0], _alarm.packs[0].AlarmStates[1], _alarm.packs[0].AlarmStates[2], _alarm.packs[0].AlarmStates[10]);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_alarm.packs[0].AlarmStates[7], _alarm.packs[0].AlarmStates[8]);

                                // The Current* properties mirror the selected pack's strings just
                                // written.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus works as a one-shot flag. The first protection
                                // reply after it is set copies the inverted ControlStates bit 3
                                // into the "0x99_0809" system config. Later replies leave that
                                // config alone until the flag is set again elsewhere.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // Status is restored only when alarm data was present. The failure
                                // paths below skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // This branch is reached when PACKAlarms produced no pack data.
                                // Unlike the catch below, it does not include exception details in
                                // the log.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                //通讯数据错误统计
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                // The exception text is appended to the log line so a malformed
                                // frame can be traced.
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            //通讯数据错误统计
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Exactly the first 20 payload bytes are decoded, so the payload must have at
                // least 20 bytes. The cleaned text is stored in SoftWareVersion.
                case (byte)BMSCommandGroup.PACKName:          // 电池包名字,设计容量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // NUL padding and spaces are stripped in the same way as for the protocol
                        // name.
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                // Serial-number reply. The first 20 characters go to BMSInfo, and any characters
                // after them go to PACKInfo.
                case (byte)BMSCommandGroup.PACKSerialNumber:  // 产品序列号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. With InfoLen 80, there are 40
                        // characters: 20 for BMSInfo and 20 for PACKInfo. With InfoLen 40, only
                        // BMSInfo is filled.
                        int dataLen = _rpack.InfoLen / 2;
                        byte[] bytes = new byte[20];
                        bool isPackVersion = false;
                        int packInfoSize = dataLen - 20;

                        byte[] pakcMsg = new byte[Math.Max(packInfoSize, 0)];

                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // The payload must hold at least dataLen bytes for the Substring calls
                        // below to succeed.
                        for (int i = 0; i < dataLen; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on every iteration and one
                                // character is taken at position i.
                                string msg = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += msg;
                            }
                            else
                            {
                                // Any position past 19 marks the reply as carrying pack
                                // information as well.
                                isPackVersion = true;
                                if (i - 20 < packInfoSize)
                                {
                                    string msg = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += msg;
                                }
                            }
                        }
                        // Padding and spaces are removed only after the whole field has been
                        // gathered.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // For a reply with 20 or fewer characters, PACKInfo keeps its previous
                        // value.
                        if (isPackVersion)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;                         // 备用
                        }

                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // One board history record per reply. Each accepted record becomes one row
                // appended to BoardData.
                case (byte)BMSCommandGroup.ReadBoardRecords:   // 读取板子历史记录
                    if (_rpack.Bytes != null)
                    {
                        // Status is restored before the payload is examined, so even an empty
                        // reply restores it.
                        GlobalMaster.RestoreStatus();
                        // An empty payload adds no row and clears IsReadBoardRecords.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        try
                        {
                            // The layout is read in order with pos as the cursor: six time bytes,
                            // a cell count with its values, a probe count with its values, eight
                            // bytes of totals, five status bytes, and an optional balance byte.
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int pos = 0;
                            data.DataTime = string.Empty;
                            // The time is built from six bytes without zero padding: the year is
                            // the first byte plus 2000, then month, day, hour, minute and second.
                            // Hour 9, minute 7 and second 2 render as "9:7:2".
                            data.DataTime += (((int)bytes[pos++]) + 2000).ToString();
                            data.DataTime += "-";
                            data.DataTime += ((int)bytes[pos++]).ToString();
                            data.DataTime += "-";
                            data.DataTime += ((int)bytes[pos++]).ToString();
                            data.DataTime += " ";
                            data.DataTime += ((int)bytes[pos++]).ToString();
                            data.DataTime += ":";
                            data.DataTime += ((int)bytes[pos++]).ToString();
                            data.DataTime += ":";
                            data.DataTime += ((int)bytes[pos++]).ToString();

                            // The row index is one more than the rows already in BoardData. Rows
                            // are added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            {
                                // A count byte is followed by that many big-endian 16-bit cell
                                // values. The bytes 0x0C 0xE4 give 3300.
                                byte cellNum = (byte)bytes[pos++];
                                for (int i = 0; i < cellNum; i++)
                                {
                                    data.SingleBMSVoltages.Add(((bytes[pos++] << 8) + bytes[pos++]));
                                }
                            }

                            {
                                // A probe count byte is followed by 16-bit raw values, converted
                                // like the live temperatures. A raw 2980 becomes 25.0.
                                byte tempNum = (byte)bytes[pos++];
                                for (int i = 0; i < tempNum; i++)
                                {
                                    double temp = (((bytes[pos++] << 8) + bytes[pos++]) - 2730) / 10.0;
                                    data.Temperatures.Add(temp);
                                }
                            }

                            // The current is cast through short, so it is signed. The bytes 0xFC
                            // 0x18 give -1000, stored as -10.0.
                            data.Current = ((short)((bytes[pos++] << 8) + bytes[pos++])) / 100.0;
                            // The total voltage is unsigned and divided by 1000, so 53200 becomes
                            // 53.2.
                            data.TotalVoltage = ((int)((bytes[pos++] << 8) + bytes[pos++])) / 1000.0;
                            // Both capacities are multiplied by 10. A raw 500 is stored as 5000.
                            data.RemainingCapacity = (int)((bytes[pos++] << 8) + bytes[pos++]) * 10;
                            data.FullCapacity = (int)((bytes[pos++] << 8) + bytes[pos++]) * 10;

                            // SOC is the remaining capacity divided by the full capacity, times
                            // 100, rounded to a whole number and clamped to 0..100. Remaining 5000
                            // with full 10000 gives 50. A full capacity of 0 gives infinity,
                            // clamped to 100, or NaN when both are 0, which passes both checks
                            // unchanged.
                            double soc = Math.Round(((double)data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;

                            data.SOC = soc;

                            // Five status bytes follow in a fixed order. They are passed to the
                            // message helpers below in groups that differ from their positions.
                            byte packAlarm = (byte)bytes[pos++];
                            byte packProtect = (byte)bytes[pos++];
                            byte PACKCOMMAND2 = (byte)bytes[pos++];
                            byte PACKCOMMAND3 = (byte)bytes[pos++];
                            byte packStatus = (byte)bytes[pos++];

                            byte balanceStatus = 0;
                            // The balance byte is read only when at least one byte remains after
                            // the status bytes. Otherwise it stays 0 for the protection text.
                            if (bytes.Count() >= pos + 1)
                            {
                                balanceStatus = (byte)bytes[pos++];
                            }

                            // 单体最值
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            // 告警信息
                            data.ErrMsg = GetFaultStr(PACKCOMMAND2);
                            data.ProtectMsg = GetProtectStr(packAlarm, packProtect, balanceStatus);
                            data.WarnningMsg = GetAlarmStr(PACKCOMMAND3, packStatus);

                            // 历史记录的生成，需要第一次知道单体数量和温度探头数量，才能定动态列
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // The message carries the cell count and probe count of this
                                // record to "GenBoardColumn" recipients. The flag is not set here,
                                // so the message is sent for every record until the flag is set
                                // elsewhere.
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is added and then ScrollLast1 is sent inside the same
                            // UI-thread delegate, so the scroll request follows the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                BmsInstance.BoardData.Add(data);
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
                        // This clears IsReadBoardRecords when the payload is null.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Time reply. The six bytes are formatted with zero padding. Hour 9, minute 7 and
                // second 2 render as "09:07:02", and the year is the first byte plus 2000.
                case (byte)BMSCommandGroup.WriteBMSTime:     // 写板子时间，获取当前板子时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] bytes = _rpack.Bytes;
                        string date = string.Empty;
                        date += (((int)bytes[0]) + 2000).ToString();
                        date += "-";
                        date += ((int)bytes[1]).ToString("D2");
                        date += "-";
                        date += ((int)bytes[2]).ToString("D2");
                        date += " ";
                        date += ((int)bytes[3]).ToString("D2");
                        date += ":";
                        date += ((int)bytes[4]).ToString("D2");
                        date += ":";
                        date += ((int)bytes[5]).ToString("D2");

                        // BMSTime holds only the formatted string. The raw bytes are not kept.
                        BmsInstance.BMSTime = date;
                        // The success banner is shown for one second on a thread-pool task.
                        // Thread.Sleep blocks that worker, not the caller.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // This is the acknowledgement for the first step of the 16-step configuration
                // write.
                case (byte)BMSCommandGroup.BMSConfigStepNumber:        // 板子配置步骤
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num means the board rejected the step. Execution is marked
                        // finished and the error banner shows for two seconds. The progress text
                        // below is still updated.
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
                        // Each write acknowledgement sets the localized "Writing" text with its
                        // step number.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/16)";
                    }
                    break;

                #region 读取  16  配置项
                // Read of configuration item 1. The layout shared by the FormCfg1 reads is: an
                // enable byte, three big-endian unsigned 16-bit values (warning, protect,
                // recovery), and a delay byte.
                case (byte)BMSCommandGroup.ReadConfig1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/16)";

                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var overVolWarnning = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        // Values are divided by 1000 and shown with three decimals, so 3650
                        // becomes "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(overVolWarnning / 1000.0, 3)).ToString("F3"));
                        var overVol = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(overVol / 1000.0, 3)).ToString("F3"));
                        var overVolRestore = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(overVolRestore / 1000.0, 3)).ToString("F3"));
                        byte overVolDelay = (byte)bytes[pos++];
                        // The delay byte is multiplied by 100, so 20 is shown as "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((overVolDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2. It has the same shape as the other write
                // acknowledgements.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/16)";
                    }
                    break;
                // Read of item 2. It uses the same layout and scaling as item 1 but fills
                // FormCfg1[1].
                case (byte)BMSCommandGroup.ReadConfig2:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/16)";

                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var lowVolWarnning = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(lowVolWarnning / 1000.0, 3)).ToString("F3"));
                        var lowVol = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(lowVol / 1000.0, 3)).ToString("F3"));
                        var lowVolRestore = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(lowVolRestore / 1000.0, 3)).ToString("F3"));
                        byte lowVolDelay = (byte)bytes[pos++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((lowVolDelay * 100).ToString());
                    }
                    break;
                // Despite its name, this case only acknowledges a write and reports step 4.
                case (byte)BMSCommandGroup.ReadConfig3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/16)";
                    }
                    break;
                // Read of step 4 into FormCfg1[2]. It uses the same /1000 and three-decimal
                // formatting, so a raw 1000 is shown as "1.000".
                case (byte)BMSCommandGroup.ReadConfig4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var soh = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(soh / 1000.0, 3)).ToString("F3"));
                        var sohProtect = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(sohProtect / 1000.0, 3)).ToString("F3"));
                        var sohSet = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(sohSet / 1000.0, 3)).ToString("F3"));
                        byte sohDelay = (byte)bytes[pos++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((sohDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement that reports step 3.
                case (byte)BMSCommandGroup.ReadConfig5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/16)";
                    }
                    break;
                // Read of step 3 into FormCfg1[3], with the same layout. The delay byte is again
                // multiplied by 100.
                case (byte)BMSCommandGroup.ReadConfig6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var soc = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(soc / 1000.0, 3)).ToString("F3"));
                        var socProtect = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(socProtect / 1000.0, 3)).ToString("F3"));
                        var socSet = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(socSet / 1000.0, 3)).ToString("F3"));
                        byte socDelay = (byte)bytes[pos++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((socDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5.
                case (byte)BMSCommandGroup.ReadConfig7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/16)";
                    }
                    break;
                // Read of step 5. After the enable byte, three unsigned 16-bit values go unscaled
                // into BmsCfgs[0] slots 0 to 2.
                case (byte)BMSCommandGroup.ReadConfig8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var cur1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(cur1);
                        var cur2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(cur2);
                        var cur3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(cur3);
                    }
                    break;
                // Write acknowledgement for step 6.
                case (byte)BMSCommandGroup.ReadConfig9:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/16)";
                    }
                    break;
                // Read of step 6 into BmsCfgs[2]. The values are read as signed 16-bit and stored
                // as magnitudes: the bytes 0xFF 0x9C give -100, stored as 100. The bytes 0x80 0x00
                // give -32768, for which Math.Abs throws OverflowException.
                case (byte)BMSCommandGroup.ReadConfig10:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var cur1 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(cur1));
                        var cur2 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(cur2));
                        var cur3 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Math.Abs(cur3));
                    }
                    break;

                // Write acknowledgement for step 9.
                case (byte)BMSCommandGroup.ReadConfig13:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/16)";
                    }
                    break;
                // Read of step 9. One frame fills two forms, FormCfg2[0] and then FormCfg2[2],
                // from one enable byte and six 16-bit values. It needs 13 bytes.
                case (byte)BMSCommandGroup.ReadConfig14:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var high1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        // The raw value is divided by 10, rounded to two decimals, then 273 is
                        // subtracted. A raw 3280 becomes "55.00" and 2630 becomes "-10.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(high1 / 10.0, 2)) - 273).ToString("F2"));
                        var high2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(high2 / 10.0, 2)) - 273).ToString("F2"));
                        var high3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(high3 / 10.0, 2)) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own. It copies the enable state of
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var high4 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(high4 / 10.0, 2)) - 273).ToString("F2"));
                        var high5 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(high5 / 10.0, 2)) - 273).ToString("F2"));
                        var high6 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(high6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
                case (byte)BMSCommandGroup.ReadConfig15:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/16)";
                    }
                    break;
                // Read of step 10. Like step 9, it fills FormCfg2[1] and then FormCfg2[3] with the
                // same temperature conversion and a shared enable byte.
                case (byte)BMSCommandGroup.ReadConfig16:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var low1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(low1 / 10.0, 2)) - 273).ToString("F2"));
                        var low2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(low2 / 10.0, 2)) - 273).ToString("F2"));
                        var low3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(low3 / 10.0, 2)) - 273).ToString("F2"));

                        // FormCfg2[3] takes the enable state just read for FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var low4 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(low4 / 10.0, 2)) - 273).ToString("F2"));
                        var low5 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(low5 / 10.0, 2)) - 273).ToString("F2"));
                        var low6 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(low6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;

                // Write acknowledgement for step 7.
                case (byte)BMSCommandGroup.ReadConfig19:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/16)";
                    }
                    break;
                // Read of step 7. It has no enable byte. Four signed values are stored as
                // magnitudes: the first two go to BmsCfgs[2] slots 3 and 4, the last two to
                // BmsCfgs[0] slots 3 and 4.
                case (byte)BMSCommandGroup.ReadConfig20:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        var cur1 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(cur1));
                        var cur2 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Math.Abs(cur2));
                        var cur3 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(cur3));
                        var cur4 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(Math.Abs(cur4));
                    }
                    break;
                // Write acknowledgement for step 11.
                case (byte)BMSCommandGroup.ReadConfig22:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/16)";
                    }
                    break;
                // Read of step 11. Only the first byte is used, multiplied by 25, so 4 becomes 100
                // in BmsCfgs[2] slot 7.
                case (byte)BMSCommandGroup.ReadConfig23:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        byte cur4 = (byte)bytes[pos];
                        BmsInstance.BmsCfgs[2].Configs[7].SetValue((cur4) * 25);
                    }
                    break;
                // Acknowledgement of the final write step. Instead of a step number, it clears
                // ShowExecuting on this thread and empties the progress text.
                case (byte)BMSCommandGroup.ReadConfig26:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            BmsInstance.ShowExecuting = false;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ShowExecuting = false;
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read step. It sets no "Reading" text, and clears the progress text and the
                // executing flag once the values are stored.
                case (byte)BMSCommandGroup.ReadConfig27:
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
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;

                        // The layout is a signed 16-bit value, a byte times 25, another signed
                        // 16-bit value, and another byte times 25. A byte of 8 gives 200. The
                        // first pair fills BmsCfgs[2] slots 5 and 6, the second pair BmsCfgs[0]
                        // slots 5 and 6.
                        var cur1 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Math.Abs(cur1));
                        byte cur2 = (byte)bytes[pos++];
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(Math.Abs(cur2 * 25));
                        var cur3 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[5].SetValue(Math.Abs(cur3));
                        byte cur4 = (byte)bytes[pos++];
                        BmsInstance.BmsCfgs[0].Configs[6].SetValue(Math.Abs(cur4 * 25));

                        BmsInstance.ShowExecuting = false;
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;

                #endregion

                // Write acknowledgement for step 13.
                case (byte)BMSCommandGroup.ReadConfig12:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/16)";
                    }
                    break;
                // Read of step 13. The first unsigned value is divided by 1000 into BmsCfgs[3]
                // slot 2, so 30 becomes 0.03. The second value is stored raw in slot 3.
                case (byte)BMSCommandGroup.ReadConfig11:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        var volDiff = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(volDiff / 1000.0);
                        var socDiff = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(socDiff);
                    }
                    break;
                // Write acknowledgement for step 12.
                case (byte)BMSCommandGroup.ReadConfig13_1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/16)";
                    }
                    break;
                // Read of step 12. It has the same two-value layout as step 13 but fills
                // BmsCfgs[3] slots 0 and 1.
                case (byte)BMSCommandGroup.ReadConfig14_1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        var volDiff = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((volDiff / 1000.0));
                        var socDiff = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(socDiff);
                    }
                    break;

                // Write acknowledgement for step 8.
                case (byte)BMSCommandGroup.ReadConfig8_1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/16)";
                    }
                    break;

                // Read of step 8 into BmsCfgs[1]. The first unsigned value is divided by 1000, the
                // second is stored raw, and a single byte is stored raw in slot 2. It needs 5
                // bytes.
                case (byte)BMSCommandGroup.ReadConfig9_1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;

                        var cur1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cur1 / 1000.0);
                        var cur2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cur2);
                        byte cur3 = (byte)bytes[pos++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(cur3);
                    }
                    break;

                // Write acknowledgement for step 14.
                case (byte)BMSCommandGroup.ReadConfig17:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/16)";
                    }
                    break;
                // Read of step 14 into FormCfg2[4]: an enable byte and three temperature values,
                // converted with the /10 minus 273 rule.
                case (byte)BMSCommandGroup.ReadConfig18:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var emv = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(emv / 10.0, 2)) - 273).ToString("F2"));
                        var sn2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(sn2 / 10.0, 2)) - 273).ToString("F2"));
                        var sn3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(sn3 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 15. Unlike most acknowledgements, its error task
                // leaves ShowExecuting unchanged.
                case (byte)BMSCommandGroup.ReadConfig21:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(15/16)";
                    }
                    break;
                // Read of step 15. FormCfg2[6] is filled first, then FormCfg2[5], which shares its
                // enable byte. Both use the temperature conversion.
                case (byte)BMSCommandGroup.ReadConfig22_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Its error task also leaves ShowExecuting unchanged, the same as the step
                        // 15 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(15/16)";
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var lowVolDiff1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(lowVolDiff1 / 10.0, 2)) - 273).ToString("F2"));
                        var lowVolDiff2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(lowVolDiff2 / 10.0, 2)) - 273).ToString("F2"));
                        var lowVolDiff3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(lowVolDiff3 / 10.0, 2)) - 273).ToString("F2"));

                        // FormCfg2[5] mirrors the enable state read for FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var highVolDiff1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(highVolDiff1 / 10.0, 2)) - 273).ToString("F2"));
                        var highVolDiff2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(highVolDiff2 / 10.0, 2)) - 273).ToString("F2"));
                        var highVolDiff3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(highVolDiff3 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // System configuration read. Three unsigned 16-bit values are each multiplied by
                // 10 into SystemCfgs[5] slots 0 to 2, so 500 becomes 5000. A success banner
                // follows. This branch does not check num.
                case (byte)BMSCommandGroup.ReadSystemConfig2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        var lowVolDiff1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = lowVolDiff1 * 10;
                        var lowVolDiff2 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = lowVolDiff2 * 10;
                        var lowVolDiff3 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = lowVolDiff3 * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // System configuration read with a single unsigned 16-bit value stored unscaled in
                // SystemCfgs[3] slot 0, followed by a success banner.
                case (byte)BMSCommandGroup.ReadSystemConfig1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        var lowVolDiff1 = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = lowVolDiff1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol settings reply. Exactly 3 bytes carry the CAN protocol code, the RS485
                // protocol code and the mode. Any other length sets all three settings to -1.
                case (byte)BMSCommandGroup.WriteParameter:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;
                        if (bytes.Length == 3)
                        {
                            var canProtocol = bytes[pos++];
                            var rs485protocol = bytes[pos++];
                            BmsInstance.ProtocolSetting.Mode = bytes[pos++];

                            // Each code is mapped to its position in the code list by a linear
                            // search. If no entry matches, the setting keeps its previous index.
                            // If codes are duplicated, the last matching position wins.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Encrypted-transfer reply. It is handled only when num is 0 and the payload is
                // not empty, and its first byte selects the sub-command.
                case (byte)BMSCommandGroup.Encryption:    //应用层加密数据传输
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            byte[] bytes = _rpack.Bytes;

                            switch (bytes[0])
                            {
                                case (byte)CommandPasswordAndCommLock.CheckPassword:
                                    //为 “复位寄存器的值是:” 的UTF-8编码
                                    if (bytes.Length > 25)
                                    {
                                        byte[] byteV = new byte[25] {
                                            0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5,
                                            0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                        };

                                        byte[] byteKeyStore = bytes.Take(25).ToArray();  //成功返回以 “复位寄存器的值是:” 开头

                                        // A match of the first 25 bytes shows the success banner
                                        // for one second. Any difference shows the error banner
                                        // for two seconds.
                                        if (byteKeyStore.SequenceEqual(byteV))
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
                                case (byte)CommandPasswordAndCommLock.CommlockEnable:
                                    // A byte of 1 at position 1 stores "Enable", and any other
                                    // value stores "Disable". The reply needs at least 2 bytes.
                                    GlobalMaster.GetSystemConfig("CommlockEnableEnabledStatus").SetStrValue = bytes[1] == 1 ? "Enable" : "Disable";
                                    break;
                                case (byte)CommandPasswordAndCommLock.ReadingCommAntiTheftConfig:
                                    // The threshold is big-endian from bytes 1 and 2, so 0x01 0x2C
                                    // gives 300. Bytes 3 and 4 map 1 to "Enable" and anything else
                                    // to "Disable". The reply needs at least 5 bytes.
                                    CommunicationAntiTheftThreshold = (bytes[1] << 8) + bytes[2];
                                    CommunicationAntiTheftEnableState = bytes[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = bytes[4] == 1 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // An unrecognised sub-command with exactly 6 bytes passes the
                                    // whole frame, including its first byte, to
                                    // GlobalMaster.Jiami, and the result is stored in RandomChar.
                                    // Other lengths are ignored.
                                    if (bytes.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(bytes).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                // Any other command is treated as a plain acknowledgement. Status is restored
                // either way, then a num of zero shows success for one second and a nonzero num
                // shows the error banner for two seconds.
                default:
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
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }

    }
}
