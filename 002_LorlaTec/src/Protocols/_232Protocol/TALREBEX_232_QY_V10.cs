/*
 * Decodes one reply from a battery management board on a serial link and writes the results into
 * the shared BmsInstance model, the GlobalMaster status and TaskManager counters. AnalyseData
 * switches on the reply's command byte. Each branch parses the payload, mostly as high-byte-first
 * 16-bit words, scales the values and stores them in monitoring data, pack states, configuration
 * forms, version strings or protocol lists. Changes to bound collections are posted to the UI
 * thread, and the ShowSuccess and ShowErr flags are pulsed from background tasks. Some replies
 * depend on earlier ones: 0x44 alarms need the lists built by 0x42, and 0x61 and 0x62 search the
 * lists filled by 0x60.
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

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// v1.0协议
    /// </summary>
    public partial class TALREBEX_232_QY_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one parsed reply. Nothing follows the switch, so return and break both end the
        /// call; they differ only in which work ran before them. Most branches call
        /// GlobalMaster.RestoreStatus on success. Rejected 0x42 and 0x44 frames skip it and raise
        /// TaskManager.errIndex instead, and 0x90 never calls it. Multi-byte fields are read high
        /// byte first, so the pair 0x0C, 0xE4 becomes 0x0CE4 = 3300.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte picks the branch. A code without its own case falls to default,
            // which reads num only as a result code and pulses success or error.
            byte cmd = _rpack.cmd;
            // Sum of all cell voltages in a 0x42 reply. It is checked against the reported pack
            // voltage before anything is stored.
            double single_voltage_all;
            switch (cmd)
            {
                // Reply whose result is carried in num. A value of 9 counts as failure and raises
                // a warning notice. Any other value counts as success and pulses ShowSuccess. The
                // status is restored on both paths.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is UI work, so it is posted to the UI thread. The call
                        // returns at once, and the return below does not wait for the notice to
                        // appear.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // Both the title and the message text come from resource lookups, not
                            // from the payload.
                            Notice.Show($"{GlobalMaster.GetStringResourceByKey("Toggle", "Fault")}", $"{ResourceManager.Current.GetStringResourceByKey("SoftwareSetting")}", 3, MessageBoxIcon.Warning);
                        });
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // This pattern recurs through the method. A background task sets the flag,
                    // sleeps for one second on a pool thread and then clears it, so the thread
                    // that parses replies is never blocked by the sleep.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // Only a payload of at least 20 bytes is used. The whole payload is decoded as
                // ASCII, then NUL padding and spaces are removed. A shorter or missing payload
                // leaves OldProtocol and the status unchanged.
                case (byte)0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Both replacements run on the full decoded string. For example, "AB 12"
                        // followed by NUL bytes yields "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");

                    }
                    break;
                // This reply needs at least one byte, and the first byte goes to
                // BmsInstance.InitPACKS. The branch then zeroes a TaskManager communication slot
                // and sets Analysed, without restoring the global status.
                case 0x90:
                    //LEDState 返回
                    if (_rpack.Bytes != null)
                    {
                        byte[] datas = _rpack.Bytes;
                        BmsInstance.InitPACKS(datas[0]);
                        // The slot index comes from SerialConnectViewModel.SelectPack. That value
                        // is read separately from BmsInstance.SelectPack, which the other branches
                        // use.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }

                    break;
                // PACKAnalog parses the payload using the frame's address and InfoLen, and only
                // packs[0] is used. The frame is kept only if its cell voltages add up to within
                // 20 percent of the reported pack voltage.
                case 0x42://模拟量 8cell 2temperature
                    if (_rpack.Bytes != null)
                    {
                        // The decoder gets InfoLen along with the bytes, so the frame's length
                        // field and the payload are both passed on to it.
                        PACKAnalog recive = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null packs[0] means parsing produced no pack. In that case the else
                        // branch logs the frame (when logging is enabled) and counts it as lost.
                        if (recive != null && recive.packs[0] != null)
                        {
                            single_voltage_all = 0.0;
                            // CurrentAdr is set before the plausibility check, so a frame rejected
                            // below still updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;//更新当前地址

                            // Plausibility check example: with PackAllVoltage 52000, the accepted
                            // sum is 41600 to 62400. Sixteen cells at 3250 sum to 52000 and pass.
                            // A frame with half its cells read as zero sums to about 26000 and is
                            // dropped. Both sides are in the raw units PACKAnalog returns; no
                            // scaling is applied before the comparison.
                            foreach (double vol in recive.packs[0].SingleBatteryVoltages)
                            {
                                single_voltage_all += vol;
                            }
                            //数据异常
                            if (single_voltage_all < recive.packs[0].PackAllVoltage * 0.8 || single_voltage_all > recive.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog(string.Format("解析42命令失败，总电压:" + recive.packs[0].PackAllVoltage + "单体电压:" + single_voltage_all + ",丢弃"));
                                }
                                // For a rejected frame, errIndex grows by one, and the return
                                // skips RestoreStatus and every store below.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            //Deal With Data
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)recive.packs[0].PackAllVoltage / 1000;//总电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)recive.packs[0].PackCurrent / 100;//当前总电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = recive.packs[0].SOH;//健康状态
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = recive.packs[0].SOC;//荷电状态
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = recive.packs[0].Cycles;//循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = recive.packs[0].PackRemainingCapacity;//剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = recive.packs[0].PackFullyCapacity;//满充容量
                            // The d suffix also makes these divisions floating point. They use the
                            // same 1000 and 100 scales as the pack voltage and current above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = recive.packs[0].IndependentVoltage / 1000d;//独立电池组电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = recive.packs[0].IndependentCurrent / 100d;//独立充放电流
                            //单体电压
                            if (recive.packs[0].BatteryNum > 0)//单体电压
                            {
                                // The cell list and its extremes are updated only when the frame
                                // reports at least one cell, so a count of zero keeps the previous
                                // cells. SingleBatteries is an ObservableCollection, so it is
                                // rebuilt on the UI thread. That lambda may run after this method
                                // has moved on, which is why the extremes below are computed from
                                // the frame's array rather than from the rebuilt list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // If cells already exist, their Alarm and IsBalanced values
                                    // (written by 0x44) are copied out first. This keeps the
                                    // rebuild from resetting them to defaults.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balances = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balances.Add(item.IsBalanced);
                                        }
                                        // The list is emptied and refilled, so its count always
                                        // matches BatteryNum from the latest frame.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < recive.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused by position only if the old
                                            // list had at least as many cells as the new frame.
                                            // Otherwise every cell starts as Normal and not
                                            // balanced. Example: 16 old cells and 16 new keeps all
                                            // flags, while 8 old and 16 new resets all 16. The
                                            // last argument is always false here.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, recive.packs[0].SingleBatteryVoltages[i], recive.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.Normal, recive.packs[0].BatteryNum <= balances.Count ? balances[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < recive.packs[0].BatteryNum; i++)
                                        {
                                            // On the first fill, cells get the constructor's
                                            // default alarm and balance state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, recive.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Extremes use the raw cell values. Array.IndexOf returns the
                                // first match, so a tie reports the lowest-numbered cell, and the
                                // +1 makes the index 1-based. Example: [3300, 3310, 3290] gives a
                                // max of 3310 at cell 2, a min of 3290 at cell 3, and a difference
                                // of 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = recive.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = recive.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(recive.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(recive.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;//单体压差


                            }
                            //温度
                            if (recive.packs[0].TemperatureNum > 0)
                            {
                                // The temperature list is also rebuilt on the UI thread. The last
                                // two readings are labelled as the MOS and environment sensors,
                                // and the ones before them as numbered sensors. Example:
                                // TemperatureNum 6 gives four numbered sensors, then MOS, then
                                // environment. Each raw value becomes (raw - 2730) × 0.1, rounded
                                // to one decimal, so 2981 becomes 25.1.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing alarms are kept by position. Unlike the cell
                                    // branch, each index is checked on its own. A longer new list
                                    // therefore keeps alarms for its first entries and gives
                                    // Normal to the rest.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < recive.packs[0].TemperatureNum; i++)
                                        {
                                            // An index below count - 2 marks an ordinary sensor.
                                            // Its label is the resource header followed by a
                                            // number starting at 1.
                                            if (i < recive.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round(((double)recive.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == recive.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round(((double)recive.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == recive.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round(((double)recive.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // With no previous sensors, entries are created without an
                                        // alarm argument and use the constructor's default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < recive.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < recive.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round(((double)recive.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == recive.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round(((double)recive.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == recive.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round(((double)recive.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // The selected pack's entry becomes the current monitoring record once
                            // all scalar fields for this frame are set. The list rebuilds may
                            // still be waiting on the UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];//当前监控信息

                            // The status is restored only after a frame has passed every check.
                            GlobalMaster.RestoreStatus();
                            return;
                        }
                        else
                        {
                            // packs[0] was null, so the frame is logged (when the Log setting is
                            // on) and counted as lost. RestoreStatus is not called.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog(string.Format("解析42命令失败，数据长度有误,丢弃"));
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Parsing and all updates run inside a try. Any exception from PACKAlarms or from
                // indexing is therefore logged and counted as a lost frame instead of escaping the
                // method.
                case 0x44://信息 8cell 2temperature
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // PACKAlarms receives the same address and InfoLen inputs that
                                // PACKAnalog uses for 0x42.
                                PACKAlarms recive = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                // If packs[0] is null, the branch counts a lost frame and leaves
                                // through break, skipping RestoreStatus.
                                if (recive == null || recive.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog(string.Format("解析44命令失败,丢弃"));
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;//丢包
                                    break;
                                }
                                // BalancedStatus2Array turns the two equalisation status bytes
                                // into one flag per cell. Index i of that array is applied to cell
                                // i below.
                                BmsInstance.VAlarm = recive.packs[0].PACKAllVoltage;//当前告警电压
                                //均衡状态
                                bool[] balancedStatus = BalancedStatus2Array(new byte[] { recive.packs[0].EqualisationStates1, recive.packs[0].EqualisationStates2 });
                                //Deal With Data
                                if (recive.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == recive.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Per-cell alarms apply only when the alarm array is as long
                                    // as the cell list built by the last 0x42. A 0x44 that arrives
                                    // before any 0x42, or with a different cell count, leaves the
                                    // cell flags unchanged. Cell i receives alarm i and balance
                                    // flag i.
                                    for (int i = 0; i < recive.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = recive.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStatus[i];
                                    }
                                }
                                // Temperature alarms follow the same length rule against the
                                // sensor list, which includes the MOS and environment entries at
                                // its end.
                                if (recive.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == recive.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < recive.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = recive.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Each flag comes from a single bit. In ProtectStates2, bit 7 is
                                // full charge. In InstructionsStates, bit 1 is the charge MOS, bit
                                // 2 the discharge MOS, bit 7 the heater, bit 5 ACin and bit 0
                                // limit. Example: InstructionsStates 0x06 turns both MOS flags on
                                // and heater, ACin and limit off.
                                BmsInstance.PackStates.FullyCharge = (recive.packs[0].ProtectStates2 & 0x80) == 0x80;//是否满充
                                BmsInstance.PackStates.UpdateChargeMOSState((recive.packs[0].InstructionsStates & 0x2) == 0x2);//充电Mos
                                BmsInstance.PackStates.UpdateDisChargeMOSState((recive.packs[0].InstructionsStates & 0x4) == 0x4);//放电Mos
                                BmsInstance.PackStates.UpdateHeaterEnable((recive.packs[0].InstructionsStates & 0x80) == 0x80);//加热带
                                BmsInstance.PackStates.ACin = (recive.packs[0].InstructionsStates & 0x20) == 0x20;//充电激活
                                BmsInstance.PackStates.Limit = (recive.packs[0].InstructionsStates & 0x01) == 0x01;//限流模式
                                // In ControlStates, bit 6 drives the system lock and bit 0 the
                                // beeper alarm. Bits 5 and 4 are inverted below, so a set bit
                                // turns the LED alarm or limit enable off.
                                BmsInstance.PackStates.UpdateSystemLockEnable((recive.packs[0].ControlStates & 0x40) == 0x40);//微功耗
                                // Charging and discharging come from the sign of SelectCurrent
                                // stored by the last 0x42, not from this frame. A current of
                                // exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;//充电中
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;//放电中
                                // The inversion means ControlStates 0x20 disables the LED alarm,
                                // and 0x00 enables it.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((recive.packs[0].ControlStates & 0x20) == 0x20));//LED告警
                                BmsInstance.PackStates.UpdateLimitEnable(!((recive.packs[0].ControlStates & 0x10) == 0x10));//限流
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((recive.packs[0].ControlStates & 0x01) == 0x01);//蜂鸣器告警
                                // GetFaultStr, GetProtectStr and GetAlarmStr turn the raw status
                                // bytes into text stored per pack. The three Current properties
                                // then mirror the selected pack's entries.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(recive.packs[0].ErrStates, recive.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(recive.packs[0].ProtectStates1, recive.packs[0].ProtectStates2, recive.packs[0].ProtectStates3, recive.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(recive.packs[0].AlarmStates1, recive.packs[0].AlarmStates2);
                                //当前模块状态信息
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //上电打开微功耗
                                if (DefaultStatus)
                                {
                                    // This runs once, on the first 0x44 while DefaultStatus is
                                    // set. The system setting keyed "0x99_0809" gets the inverse
                                    // of ControlStates bit 3, then the flag is cleared, so later
                                    // frames leave that setting as it is.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((recive.packs[0].ControlStates & 0x08) == 0x08);//默认打开微功耗
                                    DefaultStatus = false;
                                }

                                // On the success path, the return leaves the method, and the catch
                                // handler below does not run.
                                GlobalMaster.RestoreStatus();
                                return;
                            }
                            catch (Exception eee)
                            {
                                // The exception text goes into the log only when logging is
                                // enabled. The lost-frame counter grows either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃，{eee}");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;//丢包
                                break;
                            }
                        }
                        break;
                    }
                // Exactly the first 20 bytes are decoded as ASCII, with NUL and spaces removed, so
                // the payload must hold at least 20 bytes.
                case 0xc1://软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                // The last 10 bytes are the hardware version, and everything before them is the
                // software version. Example: a 30-byte payload gives bytes 0 to 19 as software and
                // 20 to 29 as hardware. The payload must hold at least 10 bytes.
                case 0xc6://Pace软件版本+硬件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // softlen is the payload length minus the fixed 10-byte hardware field, so
                        // it marks where the software text ends and the hardware text begins.
                        int softlen = _rpack.Bytes.Length - 10;
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, softlen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = version;
                        string hardversion = Encoding.ASCII.GetString(_rpack.Bytes, softlen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardversion;
                    }
                    break;
                // totalLen is half of InfoLen. The first 20 characters form BMSInfo. Characters
                // from 20 up to totalLen form PACKInfo, which is replaced only when totalLen
                // exceeds 20. Example: InfoLen 80 gives totalLen 40, so each field gets 20
                // characters.
                case 0xc2://出厂信息+产地
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int totalLen = _rpack.InfoLen / 2;
                        byte[] factortyBytes = new byte[20];
                        bool second = false;
                        int secondLen = totalLen - 20;
                        byte[] factory = new byte[Math.Max(secondLen, 0)];
                        string bmsInfo = string.Empty;
                        string factortInfo = string.Empty;
                        for (int i = 0; i < totalLen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each pass decodes the whole payload and takes the single
                                // character at index i, so the payload must hold at least totalLen
                                // bytes.
                                string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += temp;
                            }
                            else
                            {
                                second = true;
                                if (i - 20 < secondLen)
                                {
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    factortInfo += temp;
                                }

                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // second becomes true only if the loop reached index 20. Otherwise
                        // PACKInfo keeps its previous value, while BMSInfo is always replaced.
                        if (second)
                        {
                            factortInfo = factortInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = factortInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // Each frame carries one board record. An empty payload marks the end of reading
                // and clears IsReadBoardRecords. A running cursor reads the fields in order: six
                // time bytes, a cell count and its 16-bit values, a sensor count and its values,
                // current, total voltage, two capacities, five status bytes and one optional byte.
                case 0xa1://BMS板数据记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        // A read past the end of a short record throws inside this try. The catch
                        // then stops reading instead of storing a partial record.
                        try
                        {
                            byte[] datas = _rpack.Bytes;
                            SinglePackData single_data = new SinglePackData();
                            // PackNo is fixed at 1 for every record stored here.
                            single_data.PackNo = 1;
                            int point = 0;
                            string time = string.Empty;
                            // The year is stored as an offset from 2000. The other parts are
                            // written without zero padding, unlike the 0xb1 time, so a month of 3
                            // appears as "3".
                            time += (datas[point++] + 2000).ToString();
                            time += "-";
                            time += datas[point++].ToString();
                            time += "-";
                            time += datas[point++].ToString();
                            time += " ";
                            time += datas[point++].ToString();
                            time += ":";
                            time += datas[point++].ToString();
                            time += ":";
                            time += datas[point++].ToString();
                            single_data.DataTime = time;
                            // Index is a 1-based row number, taken from the list count before this
                            // record is added.
                            single_data.Index = BmsInstance.BoardData.Count() + 1;
                            // Each cell takes two bytes, so a count of N is followed by 2N bytes
                            // of cell voltages.
                            int cell_num = datas[point++];
                            for (int i = 0; i < cell_num; i++)
                            {
                                // C# evaluates the left operand first, so the first byte read is
                                // the high byte: 0x0C, 0xE4 gives 3300.
                                single_data.SingleBMSVoltages.Add((ushort)(datas[point++] << 8 | datas[point++]));
                            }
                            // The sensor count comes right after the last cell byte, so a wrong
                            // cell count shifts every field that follows.
                            int temp_num = datas[point++];
                            for (int i = 0; i < temp_num; i++)
                            {
                                // The temperature is (raw - 2730) / 10, so a raw 2981 gives 25.1
                                // and a raw 2730 gives 0.
                                double tempVlue = (double)((ushort)(datas[point++] << 8 | datas[point++]) - 2730) / 10;
                                single_data.Temperatures.Add(tempVlue);  //单位0.1开尔文
                            }
                            // The Int16 cast makes values with the top bit set negative. For
                            // example, 0xFF, 0x38 is -200, which becomes -2.0 after dividing by
                            // 100.
                            single_data.Current = ((double)(Int16)(datas[point++] << 8 | datas[point++])) / 100;
                            // Total voltage is divided by 1000: 0xCB, 0x20 is 52000 and is stored
                            // as 52.0.
                            single_data.TotalVoltage = (double)(ushort)(datas[point++] << 8 | datas[point++]) / 1000;
                            // Both capacities are multiplied by 10, so a raw 1000 is stored as
                            // 10000.
                            single_data.RemainingCapacity = ((ushort)(datas[point++] << 8 | datas[point++]) * 10);
                            single_data.FullCapacity = ((ushort)(datas[point++] << 8 | datas[point++]) * 10);
                            // SOC is the remaining share of full capacity times 100, rounded to a
                            // whole number and then clamped to 0 through 100. A ratio that would
                            // give 105 is stored as 100.
                            double soc = Math.Round(single_data.RemainingCapacity / single_data.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            single_data.SOC = soc;
                            // The five status bytes follow the capacities in this fixed order, and
                            // each is passed unchanged to the text helpers below.
                            byte alarm = datas[point++];
                            byte protect1 = datas[point++];
                            byte protect2 = datas[point++];
                            byte status = datas[point++];
                            byte equalisation = datas[point++];
                            // The last status byte is optional. It is read only if at least one
                            // byte remains after the equalisation byte; otherwise 0 is passed on.
                            byte slowProtect = 0;
                            if (datas.Count() >= point + 1)
                            {
                                slowProtect = datas[point++];
                            } 
                            // With a cell count of zero the list is empty, so Max throws
                            // InvalidOperationException and the catch ends the reading.
                            single_data.SingleMaxVoltage = single_data.SingleBMSVoltages.Max();
                            single_data.SingleMinVoltage = single_data.SingleBMSVoltages.Min();
                            single_data.SingleVoltageDiff = single_data.SingleMaxVoltage - single_data.SingleMinVoltage;
                            // These record bytes go to the same text helpers as the 0x44 fields,
                            // but in other argument positions. protect2 is passed as the fault
                            // byte; alarm, protect1 and slowProtect as protection input; status
                            // and equalisation as alarm input.
                            single_data.ErrMsg = GetFaultStr(protect2, 0);
                            single_data.ProtectMsg = GetProtectStr(alarm, protect1, 0, slowProtect);
                            single_data.WarnningMsg = GetAlarmStr(status, equalisation);

                            // Until the record columns exist, each record sends its cell and
                            // sensor counts under the "GenBoardColumn" token. This method never
                            // sets isGenedSaveRecordsCloumn, so every record sends the message
                            // while it stays false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //发出信号生成智能记录列
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(single_data.SingleBMSVoltages.Count(), single_data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is added to BoardData on the UI thread, and "ScrollLast1"
                            // is sent inside the same lambda, after the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(single_data);//先存储数据
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends reading, and in that case the status is not
                        // restored.
                        BmsInstance.IsReadBoardRecords = false;//电池组数据异常
                        break;
                    }

                    break;
                // The board time is six bytes: the year as an offset from 2000, and the rest
                // padded to two digits. Bytes 5 and 9 become "05" and "09". The payload must hold
                // at least six bytes, and success is pulsed after the time is stored.
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        string time = string.Empty;

                        time += (datas[0] + 2000).ToString();
                        time += "-";
                        time += datas[1].ToString("D2");
                        time += "-";
                        time += datas[2].ToString("D2");
                        time += " ";
                        time += datas[3].ToString("D2");
                        time += ":";
                        time += datas[4].ToString("D2");
                        time += ":";
                        time += datas[5].ToString("D2");

                        BmsInstance.BMSTime = time;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The cases from here through 0xe7 form a fifteen-step parameter sequence. Each
                // step has one command that acknowledges a write and shows Writing, and one that
                // carries read-back values and shows Reading. A nonzero num means failure: the
                // executing indicator is hidden and ShowErr is pulsed for two seconds, but the
                // status text is still updated. This code is the write acknowledgement for step 1.
                case 0xd0://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 1 of 15 is shown even when num reported a failure.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                case 0xd1://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";

                        // Layout shared by 0xd1, 0xd3, 0xd5 and 0xd7: an enable byte, three 16-bit
                        // values (warning, protection, recovery) each divided by 1000 and shown
                        // with three decimals, then a delay byte multiplied by 100. Example: 0x0E,
                        // 0x10 is 3600 and shows "3.600", and a delay byte of 20 shows "2000".
                        // Nine bytes are read, even when num reported failure.
                        byte[] cell_ov = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[0].IsEnable = cell_ov[n++] != 0;
                        UInt16 Ov_Warn = ((UInt16)((cell_ov[n++]) << 8));
                        Ov_Warn |= ((UInt16)(cell_ov[n++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(Ov_Warn / 1000.0, 3)).ToString("F3"));
                        UInt16 Ov_Protect = ((UInt16)((cell_ov[n++]) << 8));
                        Ov_Protect |= ((UInt16)(cell_ov[n++]));
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(Ov_Protect / 1000.0, 3)).ToString("F3"));
                        UInt16 Ov_Recover = ((UInt16)((cell_ov[n++]) << 8));
                        Ov_Recover |= ((UInt16)(cell_ov[n++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(Ov_Recover / 1000.0, 3)).ToString("F3"));
                        byte Ov_Delay = cell_ov[n++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((Ov_Delay * 100).ToString());
                    }

                    break;
                case 0xd2://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 2.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;

                case 0xd3://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";

                        // Step 2 read-back. It uses the nine-byte layout of 0xd1 and fills
                        // FormCfg1[1].
                        byte[] cell_uv = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[1].IsEnable = cell_uv[n++] != 0;
                        UInt16 Uv_Warn = ((UInt16)((cell_uv[n++]) << 8));
                        Uv_Warn |= ((UInt16)(cell_uv[n++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(Uv_Warn / 1000.0, 3)).ToString("F3"));
                        UInt16 Uv_Protect = ((UInt16)((cell_uv[n++]) << 8));
                        Uv_Protect |= ((UInt16)(cell_uv[n++]));
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(Uv_Protect / 1000.0, 3)).ToString("F3"));
                        UInt16 Uv_Recover = ((UInt16)((cell_uv[n++]) << 8));
                        Uv_Recover |= ((UInt16)(cell_uv[n++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(Uv_Recover / 1000.0, 3)).ToString("F3"));
                        byte Uv_Delay = cell_uv[n++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((Uv_Delay * 100).ToString());
                    }

                    break;
                case 0xd4://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement shown as step 4. The step 3 pair is 0xd6 and 0xd7,
                        // so the progress numbers follow the steps, not the command codes.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                case 0xd5://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";

                        // Step 4 read-back into FormCfg1[2], with the same divide-by-1000 and
                        // times-100 scaling. A raw 200 shows "0.200".
                        byte[] SOC = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[2].IsEnable = SOC[n++] != 0;
                        UInt16 soc_low_warn = ((UInt16)((SOC[n++]) << 8));
                        soc_low_warn |= ((UInt16)(SOC[n++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(soc_low_warn / 1000.0, 3)).ToString("F3"));
                        UInt16 soc_low = ((UInt16)((SOC[n++]) << 8));
                        soc_low |= ((UInt16)(SOC[n++]));
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(soc_low / 1000.0, 3)).ToString("F3"));
                        UInt16 soc_low_recover = ((UInt16)((SOC[n++]) << 8));
                        soc_low_recover |= ((UInt16)(SOC[n++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(soc_low_recover / 1000.0, 3)).ToString("F3"));
                        byte soc_low_delay = SOC[n++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((soc_low_delay * 100).ToString());
                    }

                    break;
                case 0xd6://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 3.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                case 0xd7://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";

                        // Step 3 read-back into FormCfg1[3]. It uses the same nine-byte layout: an
                        // enable byte, three values divided by 1000, then a delay times 100.
                        byte[] acin = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[3].IsEnable = acin[n++] != 0;
                        UInt16 acin_detect = ((UInt16)((acin[n++]) << 8));
                        acin_detect |= ((UInt16)(acin[n++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(acin_detect / 1000.0, 3)).ToString("F3"));
                        UInt16 acin_active = ((UInt16)((acin[n++]) << 8));
                        acin_active |= ((UInt16)(acin[n++]));
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(acin_active / 1000.0, 3)).ToString("F3"));
                        UInt16 acin_reverse = ((UInt16)((acin[n++]) << 8));
                        acin_reverse |= ((UInt16)(acin[n++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(acin_reverse / 1000.0, 3)).ToString("F3"));
                        byte acin_wait = acin[n++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((acin_wait * 100).ToString());
                    }
                    break;
                case 0xd8://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 5.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                case 0xd9://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";

                        // Step 5 read-back into BmsCfgs[0]. It holds an enable byte, two unsigned
                        // 16-bit values stored unscaled, then one byte multiplied by 100, for six
                        // bytes in total. Example: 0x00, 0x64 stores 100, and a last byte of 30
                        // stores 3000.
                        byte[] cur_chg_oc = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = cur_chg_oc[n++] != 0;
                        UInt16 cur_chg_oc_warn = ((UInt16)((cur_chg_oc[n++]) << 8));
                        cur_chg_oc_warn |= ((UInt16)(cur_chg_oc[n++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(cur_chg_oc_warn);

                        UInt16 cur_chg_oc_protect = ((UInt16)((cur_chg_oc[n++]) << 8));
                        cur_chg_oc_protect |= ((UInt16)(cur_chg_oc[n++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(cur_chg_oc_protect);
                        byte cur_chg_oc_recover = cur_chg_oc[n++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(cur_chg_oc_recover * 100);
                    }
                    break;
                case 0xda://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 6.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                case 0xdb://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";

                        // Step 6 read-back into BmsCfgs[2]. Both words are read as signed Int16
                        // and stored as absolute values, so 0xFF, 0x38 (-200) is stored as 200. A
                        // raw 0x8000 (-32768) has no positive Int16, so Math.Abs throws
                        // OverflowException, and nothing in this branch catches it.
                        byte[] cur_dis_oc = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = cur_dis_oc[n++] != 0;
                        Int16 cur_dischg_oc_warn = ((Int16)((cur_dis_oc[n++]) << 8));
                        cur_dischg_oc_warn |= ((Int16)(cur_dis_oc[n++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(cur_dischg_oc_warn));

                        Int16 cur_dischg_oc_protect = ((Int16)((cur_dis_oc[n++]) << 8));
                        cur_dischg_oc_protect |= ((Int16)(cur_dis_oc[n++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(cur_dischg_oc_protect));
                        byte cur_dischg_oc_recover = cur_dis_oc[n++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(cur_dischg_oc_recover * 100);
                    }
                    break;

                case 0xdc://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 9.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                case 0xdd://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";

                        // Step 9 read-back: an enable byte, then six 16-bit temperatures. Each is
                        // divided by 10, rounded to two decimals and reduced by 273, which matches
                        // the (raw - 2730) / 10 used for live readings. Example: 3231 gives 323.1
                        // - 273 = "50.10". The first three values fill FormCfg2[0], the last three
                        // FormCfg2[2], for 13 bytes read.
                        byte[] TempCharge = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[0].IsEnable = TempCharge[n++] != 0;
                        UInt16 temp_charge_high_warn = ((UInt16)((TempCharge[n++]) << 8));
                        temp_charge_high_warn |= ((UInt16)(TempCharge[n++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(temp_charge_high_warn / 10.0, 2))-273).ToString("F2"));
                        UInt16 temp_charge_high = ((UInt16)((TempCharge[n++]) << 8));
                        temp_charge_high |= ((UInt16)(TempCharge[n++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp_charge_high / 10.0, 2)-273).ToString("F2"));
                        UInt16 temp_charge_high_recover = ((UInt16)((TempCharge[n++]) << 8));
                        temp_charge_high_recover |= ((UInt16)(TempCharge[n++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp_charge_high_recover / 10.0, 2)-273).ToString("F2"));

                        // The second group has no enable byte of its own, so it takes the first
                        // group's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        UInt16 temp_charge_low_warn = ((UInt16)((TempCharge[n++]) << 8));
                        temp_charge_low_warn |= ((UInt16)(TempCharge[n++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp_charge_low_warn / 10.0, 2)-273).ToString("F2"));
                        UInt16 temp_charge_low = ((UInt16)((TempCharge[n++]) << 8));
                        temp_charge_low |= ((UInt16)(TempCharge[n++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp_charge_low / 10.0, 2)-273).ToString("F2"));
                        UInt16 temp_charge_low_recover = ((UInt16)((TempCharge[n++]) << 8));
                        temp_charge_low_recover |= ((UInt16)(TempCharge[n++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp_charge_low_recover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 10.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                case 0xdf://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";

                        // Step 10 read-back, using the same 13-byte layout as 0xdd. FormCfg2[1]
                        // gets the first three temperatures and FormCfg2[3] the last three.
                        byte[] TempDischarge = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[1].IsEnable = TempDischarge[n++] != 0;
                        UInt16 temp_discharge_high_warn = ((UInt16)((TempDischarge[n++]) << 8));
                        temp_discharge_high_warn |= ((UInt16)(TempDischarge[n++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(temp_discharge_high_warn / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 temp_discharge_high = ((UInt16)((TempDischarge[n++]) << 8));
                        temp_discharge_high |= ((UInt16)(TempDischarge[n++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp_discharge_high / 10.0, 2) - 273).ToString("F2"));
                        UInt16 temp_discharge_high_recover = ((UInt16)((TempDischarge[n++]) << 8));
                        temp_discharge_high_recover |= ((UInt16)(TempDischarge[n++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp_discharge_high_recover / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[3] shares the enable flag read for FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        UInt16 temp_discharge_low_warn = ((UInt16)((TempDischarge[n++]) << 8));
                        temp_discharge_low_warn |= ((UInt16)(TempDischarge[n++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp_discharge_low_warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 temp_discharge_low = ((UInt16)((TempDischarge[n++]) << 8));
                        temp_discharge_low |= ((UInt16)(TempDischarge[n++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp_discharge_low / 10.0, 2)  - 273).ToString("F2"));
                        UInt16 temp_discharge_low_recover = ((UInt16)((TempDischarge[n++]) << 8));
                        temp_discharge_low_recover |= ((UInt16)(TempDischarge[n++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp_discharge_low_recover / 10.0, 2)  - 273).ToString("F2"));
                    }
                    break;
                case 0xe2://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 7.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                case 0xe3://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        // Step 7 read-back, with no enable byte. A signed word is stored as its
                        // absolute value in BmsCfgs[2].Configs[3], then one byte times 25 goes to
                        // Configs[4], so a byte of 4 stores 100. Three bytes are read, and the
                        // same Math.Abs limit applies to a raw 0x8000.
                        byte[] cur_chg_soc = _rpack.Bytes;
                        int n = 0;
                        Int16 cur_charge_soc_threshold = ((Int16)((cur_chg_soc[n++]) << 8));
                        cur_charge_soc_threshold |= ((Int16)(cur_chg_soc[n++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(cur_charge_soc_threshold));

                        byte cur_raise_recover = cur_chg_soc[n++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(cur_raise_recover * 25);
                    }
                    break;
                case 0xe4://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 11.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                case 0xe5://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        // Step 11 read-back. Only the first byte is used; it is multiplied by 25
                        // and stored in BmsCfgs[2].Configs[5], so a byte of 8 stores 200.
                        byte[] cur_drop_recover = _rpack.Bytes;
                        int n = 0;
                        byte cur_drop_soc_threshold = cur_drop_recover[n];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(cur_drop_soc_threshold * 25);
                    }
                    break;
                case 0xA8://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 13.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                case 0xA0://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        // Step 13 read-back into BmsCfgs[3]. The first word divided by 1000 goes
                        // to Configs[2] (1500 stores 1.5), and the second goes unscaled to
                        // Configs[3]. Four bytes are read.
                        byte[] pre_charge_mos = _rpack.Bytes;
                        int n = 0;
                        UInt16 pre_charge_to_delay = ((UInt16)((pre_charge_mos[n++]) << 8));
                        pre_charge_to_delay |= ((UInt16)(pre_charge_mos[n++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(pre_charge_to_delay/1000.0);
                        UInt16 pre_charge_to_cur = ((UInt16)((pre_charge_mos[n++]) << 8));
                        pre_charge_to_cur |= ((UInt16)(pre_charge_mos[n++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(pre_charge_to_cur);
                    }
                    break;
                case 0xB5://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 12.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                case 0xB6://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        // Step 12 read-back into BmsCfgs[3]. The first word divided by 1000 goes
                        // to Configs[0], and the second goes unscaled to Configs[1]. Together with
                        // 0xA0, this fills Configs 0 through 3.
                        byte[] pre_charge_voltage = _rpack.Bytes;
                        int n = 0;
                        UInt16 pre_charge_to_voltage = ((UInt16)((pre_charge_voltage[n++]) << 8));
                        pre_charge_to_voltage |= ((UInt16)(pre_charge_voltage[n++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(pre_charge_to_voltage / 1000.0);
                        UInt16 cell_onebalance_to_vol = ((UInt16)((pre_charge_voltage[n++]) << 8));
                        cell_onebalance_to_vol |= ((UInt16)(pre_charge_voltage[n++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(cell_onebalance_to_vol);
                    }
                    break;
                case 0xAE://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 8.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                case 0xAF://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        // Step 8 read-back into BmsCfgs[1], with no enable byte. A word divided by
                        // 1000 goes to Configs[0], a word unscaled to Configs[1], and one byte
                        // unscaled to Configs[2], for five bytes read.
                        byte[] avg_cell_volt = _rpack.Bytes;
                        int n = 0;
                        UInt16 avg_cell_volt_threshold = ((UInt16)((avg_cell_volt[n++]) << 8));
                        avg_cell_volt_threshold |= ((UInt16)(avg_cell_volt[n++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(avg_cell_volt_threshold / 1000.0);
                        UInt16 avg_cell_volt_equalvol = ((UInt16)((avg_cell_volt[n++]) << 8));
                        avg_cell_volt_equalvol |= ((UInt16)(avg_cell_volt[n++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(avg_cell_volt_equalvol);
                        byte avg_cell_volt_blance_recover = avg_cell_volt[n++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(avg_cell_volt_blance_recover);
                    }
                    break;
                case 0xe0://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 14.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                case 0xe1://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";

                        // Step 14 read-back: an enable byte and three temperatures, converted by
                        // dividing by 10 and subtracting 273, into FormCfg2[4]. Seven bytes are
                        // read.
                        byte[] TempEnv = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[4].IsEnable = TempEnv[n++] != 0;
                        UInt16 temp_env_high_warn = ((UInt16)((TempEnv[n++]) << 8));
                        temp_env_high_warn |= ((UInt16)(TempEnv[n++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(temp_env_high_warn / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 temp_env_high = ((UInt16)((TempEnv[n++]) << 8));
                        temp_env_high |= ((UInt16)(TempEnv[n++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp_env_high / 10.0, 2) - 273).ToString("F2"));
                        UInt16 temp_env_high_recover = ((UInt16)((TempEnv[n++]) << 8));
                        temp_env_high_recover |= ((UInt16)(TempEnv[n++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp_env_high_recover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. It hides the executing indicator at once and clears
                // the progress text instead of showing a step number.
                case 0xe6://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;//隐藏
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;//隐藏
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read-back. The executing indicator is hidden before the failure check, so
                // the failure task only pulses ShowErr. The layout matches 0xdd: an enable byte,
                // then six temperatures, the first three for FormCfg2[6] and the last three for
                // FormCfg2[5].
                case 0xe7://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;//隐藏
                        if (_rpack.num != 0)
                        {
                            //执行失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;

                        byte[] TempMos = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[6].IsEnable = TempMos[n++] != 0;
                        UInt16 temp_mos_high_warn = ((UInt16)((TempMos[n++]) << 8));
                        temp_mos_high_warn |= ((UInt16)(TempMos[n++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(temp_mos_high_warn / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 temp_mosfet_high = ((UInt16)((TempMos[n++]) << 8));
                        temp_mosfet_high |= ((UInt16)(TempMos[n++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp_mosfet_high / 10.0, 2) - 273).ToString("F2"));
                        UInt16 temp_mosfet_high_recover = ((UInt16)((TempMos[n++]) << 8));
                        temp_mosfet_high_recover |= ((UInt16)(TempMos[n++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp_mosfet_high_recover / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[5] has no enable byte of its own, so it copies the flag read
                        // for FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        UInt16 temp_mos_low_warn = ((UInt16)((TempMos[n++]) << 8));
                        temp_mos_low_warn |= ((UInt16)(TempMos[n++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp_mos_low_warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 temp_mosfet_low = ((UInt16)((TempMos[n++]) << 8));
                        temp_mosfet_low |= ((UInt16)(TempMos[n++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp_mosfet_low / 10.0, 2) - 273).ToString("F2"));
                        UInt16 temp_mosfet_low_recover = ((UInt16)((TempMos[n++]) << 8));
                        temp_mosfet_low_recover |= ((UInt16)(TempMos[n++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp_mosfet_low_recover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three 16-bit values are stored in SystemCfgs[5], each multiplied by 10, so a raw
                // 45 stores 450. num is not checked here, and success is always pulsed after six
                // bytes are read.
                case 0xa6://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] ArhMode = _rpack.Bytes;
                        int n = 0;
                        UInt16 allow_chg_mintemp = ((UInt16)((ArhMode[n++]) << 8));
                        allow_chg_mintemp |= ((UInt16)(ArhMode[n++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = allow_chg_mintemp*10;
                        UInt16 allow_chg_maxtemp = ((UInt16)((ArhMode[n++]) << 8));
                        allow_chg_maxtemp |= ((UInt16)(ArhMode[n++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = allow_chg_maxtemp * 10;
                        UInt16 float_charge_time = ((UInt16)((ArhMode[n++]) << 8));
                        float_charge_time |= ((UInt16)(ArhMode[n++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = float_charge_time*10; 

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A two-byte value is stored unscaled in SystemCfgs[3].Configs[0], followed by a
                // success pulse. num is not checked.
                case 0xed://journery 读取  版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] eprom = _rpack.Bytes;
                        int n = 0;
                        UInt16 version = ((UInt16)((eprom[n++]) << 8));
                        version |= ((UInt16)(eprom[n++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (version);

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // Only a payload of exactly three bytes is accepted. Any other length sets the
                // CAN, RS485 and mode fields to -1, which 0x62 distinguishes with its own mode
                // value.
                case 0xeb://传输协议读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] pack = _rpack.Bytes;
                        int n = 0;
                        // The three bytes are taken in order as CAN protocol, RS485 protocol and
                        // mode, stored as raw numbers.
                        if (pack.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = pack[n++];
                            BmsInstance.ProtocolSetting.RS485Protocol = pack[n++];
                            BmsInstance.ProtocolSetting.Mode = pack[n++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                    }
                    break;

                // The payload holds a count byte and that many serial bytes for CAN, then the same
                // for RS485. Example: the payload 2, 5, 6, 1, 3 adds CAN serials 5 and 6 and RS485
                // serial 3. Items are appended, and entries already in the lists are not removed
                // here.
                case 0x60://journery 读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] pack = _rpack.Bytes;
                        int n = 0;
                        //执行机种
                        byte CAN_num = pack[n++];
                        // The CAN loop consumes exactly CAN_num serial bytes before the RS485
                        // count byte. The payload must therefore hold 2 + CAN count + RS485 count
                        // bytes.
                        BmsInstance.CANProtocolNumber = CAN_num;
                        for (int i = 0; i < CAN_num; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(pack[n++]));
                        }
                        byte RS_num = pack[n++];
                        BmsInstance.RS485ProtocolNumber = RS_num;
                        for (int i = 0; i < RS_num; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(pack[n++]));
                        }
                    }
                    break;
                // Protocol names are filled into the lists from 0x60. Each entry is a serial byte
                // followed by a NUL-terminated name.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] pack = _rpack.Bytes;
                        int n = 0;
                        byte num = pack[n++];
                        // PACKCOMMAND[0] picks the text decoding. A value of 0 means byte-by-byte
                        // ASCII; any other value means the GB2312 or UTF-8 path below.
                        bool coding = _rpack.PACKCOMMAND[0] == 0;//0是ASCII 1 是GB2312编码
                        // The reply is ignored unless its count byte equals PACKCOMMAND[2].
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] equal to 1 selects the RS485 list, and any other
                            // value selects the CAN list.
                            ObservableCollection<ProtocolItem> protocols = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num; i++)
                            {
                                // The cursor n runs across all entries, so each name must end in a
                                // NUL for the next serial byte to be found.
                                byte serial_num = pack[n++];
                                string protocol_name = "";
                                if (coding == true)
                                {
                                    //ASCII
                                    while (n < pack.Length)
                                    {
                                        // The name is built one byte at a time until a NUL or the
                                        // end of the payload. The NUL is consumed, so n then
                                        // points at the next serial byte.
                                        string info = Encoding.ASCII.GetString(pack, n++, 1);
                                        if (info == "\0")
                                        {
                                            break;
                                        }
                                        protocol_name += info;
                                    }
                                }
                                else
                                {
                                    //GB2312
                                    List<byte> temp_byte_list = new List<byte>();
                                    // This is the same NUL-terminated scan, but it collects raw
                                    // bytes for multi-byte decoding.
                                    while (n < pack.Length)
                                    {
                                        byte info = pack[n++];
                                        if (info == 0)
                                        {
                                            break;
                                        }
                                        temp_byte_list.Add(info);
                                    }
                                    //去判断是不是UTF
                                    if (BitConverter.ToString(temp_byte_list.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        // The hex string starts with "E" only when the first byte
                                        // is 0xE0 to 0xEF, the lead-byte range of three-byte UTF-8
                                        // sequences. Such names are decoded as UTF-8 and all
                                        // others as GB2312. An empty name has an empty hex string,
                                        // takes the GB2312 path and yields "".
                                        protocol_name = Encoding.UTF8.GetString(temp_byte_list.ToArray());
                                    }
                                    else
                                    {
                                        protocol_name = Encoding.GetEncoding("GB2312").GetString(temp_byte_list.ToArray());
                                    }
                                }
                                // Names are matched to the list from the 0x60 reply by serial
                                // number, not by position. A serial with no item is skipped.
                                ProtocolItem item = protocols.FirstOrDefault(p => p.ProtocolSerial == serial_num);
                                if (item != null)
                                {
                                    item.ProtocolName = protocol_name;
                                }
                            }

                        }
                    }
                    break;
                // A two-byte payload holds the selected CAN and RS485 serials. Each serial is
                // turned into its position in the list from 0x60. Example: CAN serials 3, 7, 9 and
                // a reply of 7 set CanProtocol to 1. A serial with no match leaves the previous
                // setting, and any other length sets both protocols to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] pack = _rpack.Bytes;
                        int n = 0;
                        if (pack.Length == 2)
                        {
                            //返回两个自己已经设置的通讯机种
                            byte can_protocolnum = pack[n++];
                            // The search stops at the first match, so a serial listed twice
                            // resolves to its earliest position.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can_protocolnum)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485_protocolnum = pack[n++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485_protocolnum)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode -2 marks a result from this reply, as opposed to 0xeb, which
                            // stores a real mode or -1.
                            BmsInstance.ProtocolSetting.Mode = -2; //新协议

                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }

                    }
                    break;
                // Only num 0 with more than 25 bytes starting with 0xe5 is examined. A match on
                // the prefix pulses success, and any other content in that case pulses an error.
                // All other payloads only restore the status.
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            //返回内容 “设备已存储的值是” 和 地址
                            byte[] bytes = _rpack.Bytes;
                            // The length check guarantees that the 25-byte comparison below has
                            // enough data.
                            if (bytes.Length > 25 && bytes[0] == (byte)0xe5)
                            {
                                byte[] addText = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                // The first 25 payload bytes are compared with the fixed sequence
                                // above, byte for byte and in order.
                                if (bytes.Take(25).SequenceEqual(addText))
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
                    break;
                // Any other command with a payload is treated as an acknowledgement. A nonzero num
                // pulses ShowErr for two seconds, and zero pulses ShowSuccess for one second. A
                // null payload does nothing, not even restoring the status.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            //编码错误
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
                    break;
            }
        }
    }
}
