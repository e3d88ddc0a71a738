/*
 * Decodes each reply frame from a battery management board and copies the decoded values into the
 * shared BmsInstance state that the monitoring and settings views read. AnalyseData switches on
 * the frame's cmd byte. Each branch takes its fields from the payload at fixed positions, with
 * multi-byte values sent high byte first, and converts them into the model's units. The branches
 * cover live readings, alarm and state bits, version and serial strings, history records, a
 * numbered chain of parameter read and write replies, protocol selection and network status. Most
 * accepted replies also zero the TaskManager counters for the selected pack, set its Analysed
 * flag, and pulse a success or error flag for one or two seconds on a background task.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Protocols._232Protocol;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V26 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Handles one received frame, whose cmd, num, adr, InfoLen, Bytes and PACKCOMMAND the
        /// parser has already filled in. Nearly every branch stops at once when Bytes is null.
        /// Branch 0x63 instead decides only on num, and branch 0xA1 also clears IsReadBoardRecords.
        /// Branches 0x00, 0x42, 0x44, 0x61, 0x63 and 0xFF do not reset the TaskManager counters in
        /// the usual way, so a frame handled there does not count as answered in the same sense.
        /// Most branches raise no exception of their own, except where an index runs past a payload
        /// that is too short. Only 0x44 and 0xA1 catch such exceptions.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The cmd byte alone picks the branch. Any code not listed here falls through to the
            // default case, which treats the frame as a plain acknowledgement.
            switch (_rpack.cmd)
            {
                // The reply to the switch into upgrade mode. The payload is never checked here, so
                // a null Bytes still reaches the num test.
                case 0x63:
                    // 切换到升级模式应答(0x63)后，需重启PACK
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus runs before the notice is queued, so the status is
                        // restored even though the notice shows up later on the UI thread.
                        GlobalMaster.RestoreStatus();
                        // The notice is posted through CheckBeginInvokeOnUI because it creates UI
                        // elements, and AnalyseData may run on the receiving thread. Its text
                        // comes from the GlobalMaster resource pair and its title from the
                        // SoftwareSetting resource key.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            LorlaTec.Model.ResourceManager resourceManager = LorlaTec.Model.ResourceManager.Current;
                            Notice.Show(GlobalMaster.GetStringResourceByKey(("Toggle"), ("Fault")), resourceManager.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Shows the success flag for about one second. The flag is set and cleared
                        // from a thread-pool task that blocks in Thread.Sleep, so the receiving
                        // thread is not held up.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Version reply. Payloads shorter than 20 bytes are ignored completely:
                // OldProtocol keeps its value and RestoreStatus is not called.
                case 0x00:     // 获取Software's Verison
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    if (_rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Decodes the whole payload as ASCII, not just the first 20 bytes, and
                        // then removes every NUL and every space. For example, a padded "AB
                        // 12\0\0" becomes "AB12".
                        string oldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = oldProtocol;
                        break;
                    }
                    // Reached only when there are fewer than 20 bytes. Nothing changes.
                    break;
                case 0x90:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    // The first payload byte goes to InitPACKS. An empty payload throws
                    // IndexOutOfRangeException, and this branch has no try block to catch it.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // This three-step reset recurs in most branches below. It zeroes the
                    // communication and TimeOutTimes entries for the pack selected in
                    // SerialConnectViewModel and sets Analysed. Note that these arrays are indexed
                    // with SelectPack as it is, while MonitoringData is indexed with
                    // BmsInstance.SelectPack - 1.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    break;
                case 0x42:     //获取模拟数据
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    else
                    {
                        double cellVoltageSum;
                        // PACKAnalog parses the payload using the frame's address and InfoLen. If
                        // packs[0] is null, the frame goes to the else branch below and is logged
                        // as a length error.
                        LorlaTec.Interface.PACKAnalog analog = new LorlaTec.Interface.PACKAnalog(_rpack.Bytes,
                                _rpack.adr, _rpack.InfoLen);
                        if (analog.packs[0] != null)
                        {
                            cellVoltageSum = 0;

                            // CurrentAdr is updated before the voltage sanity check, so it still
                            // changes when the frame is then thrown away.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums every reported cell voltage. The sum is later checked against
                            // the pack total that the board reports in the same frame.
                            foreach (var cellVoltage in analog.packs[0].SingleBatteryVoltages)
                            {
                                cellVoltageSum += cellVoltage;
                            }
                            // Rejects the frame when the cell sum differs from the reported total
                            // by more than 20 percent. For example, with PackAllVoltage 52800 the
                            // sum must lie between 42240 and 63360. Sixteen cells of 3300 sum to
                            // exactly 52800 and pass.
                            if (cellVoltageSum < analog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//日志开关打开，则入库
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // Counts the rejected frame. The break leaves the whole switch, so
                                // the counter reset at the end of this branch is skipped and the
                                // frame is not marked Analysed.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // BmsInstance.SelectPack is one-based, so slot 0 is pack 1. The total
                            // voltage is divided by 1000 and the current by 100. A raw current of
                            // -520 becomes -5.20, and its sign later drives the charge and
                            // discharge flags in 0x44.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values above. The capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                            // When BatteryNum is zero, the cell list and the max, min and
                            // difference fields keep their previous values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The collection is rebuilt on the UI thread because bound
                                // ObservableCollections must be changed there. The lambda captures
                                // analog and runs later than the max and min lines below.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {

                                    // When cells are already shown, their alarm and balance flags
                                    // are saved first. The list is then rebuilt from the new
                                    // voltages and does not lose the state that the last 0x44
                                    // frame wrote.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> oldAlarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(singleBattery.Alarm);
                                            oldBalanced.Add(singleBattery.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the new cell count is
                                        // no larger than the old one. With 16 old entries and 15
                                        // new cells, indices 0 to 14 keep their flags. With 17 new
                                        // cells, every cell starts with alarm 0 and balanced
                                        // false.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                    analog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, analog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First population, when the list is still empty: cells
                                        // are numbered from 1 and built with the shorter
                                        // constructor, so there is no alarm or balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Computed from the raw array on the calling thread, not from the
                                // UI collection. Array.IndexOf returns the first match and one is
                                // added to make it one-based. For voltages 3300, 3350 and 3280,
                                // the max is 3350 at cell 2, the min is 3280 at cell 3, and the
                                // difference is 70.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Same rebuild pattern as the cells, for temperature sensors. When
                            // TemperatureNum is zero, the temperature list stays as it was.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only the alarm state is saved for temperatures. An index
                                    // keeps its old alarm when it existed in the previous list,
                                    // whatever the new count is.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> oldAlarms = new ObservableCollection<AlarmEnum>();
                                        foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are labelled MOS and ambient,
                                            // and all earlier ones are numbered. With
                                            // TemperatureNum 6, indices 0 to 3 become the header
                                            // plus 1 to 4, index 4 is MOS and index 5 is ambient.
                                            // With TemperatureNum 1, only the ambient entry is
                                            // made.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0)
                                        );
                                            else
                                            if (i == analog.packs[0].TemperatureNum - 2)
                                                //"MOSTemperature"
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0)
                                        );
                                            else
                                            if (i == analog.packs[0].TemperatureNum - 1)
                                                //"ENVTemperature"
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0)
                                        );
                                        }
                                    }
                                    else
                                    {
                                        // First population of the temperature list, with the same
                                        // labels and without alarm values.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Raw temperatures are in tenths with an offset of
                                            // 2730, so a raw 2980 gives (2980 - 2730) × 0.1 =
                                            // 25.0, rounded to one decimal.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                );
                                            else
                                            if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                );
                                            else
                                            if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                );
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData refers to the same slot object, so values that
                            // the dispatcher writes later to its collections still show up through
                            // it.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // The counters are reset only after a frame has passed both the length
                            // check and the voltage check.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack. The message is
                            // logged only if the log switch is on, but errIndex is always
                            // incremented.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//日志开关打开，则入库
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and state reply. The whole decode runs inside try, so a short or malformed
                // payload is logged and counted instead of being thrown.
                case 0x44:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    try
                    {
                        LorlaTec.Interface.PACKAlarms packAlarms = new LorlaTec.Interface.PACKAlarms(_rpack.Bytes,
                                _rpack.adr, _rpack.InfoLen);
                        if (packAlarms.packs[0] != null)
                        {

                            BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are passed in this order, and the
                            // resulting array is indexed by cell below.
                            bool[] balanceFlags = BalancedStatus2Array(new byte[]{ packAlarms.packs[0].EqualisationStates1,
                                                                            packAlarms.packs[0].EqualisationStates2});
                            // Alarms are copied only when the cell count shown in the UI matches
                            // the alarm array exactly. Until a 0x42 frame has built the list with
                            // that count, the cell alarms and balance flags in this frame are
                            // dropped.
                            if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                    // balanceFlags is read with the same index as the cell alarms.
                                    // The code assumes the decoded array covers every cell.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];
                                }
                            }
                            // The same exact-count rule applies to temperature alarms: they are
                            // applied only if the temperature list has as many entries as the
                            // frame.
                            if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Single status bits: bit 0x80 of ProtectStates2 means fully charged.
                            // In InstructionsStates, 0x02 and 0x04 are the charge and discharge
                            // MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit.
                            BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // Bit 0x40 of ControlStates drives the system lock flag.
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);

                            // These two flags come from the sign of the current stored by the last
                            // 0x42 frame, not from this payload. A current of exactly zero leaves
                            // both false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // These two bits are inverted: a set 0x20 or 0x10 bit disables the LED
                            // alarm or the limit, while the beep bit 0x01 is taken as it is.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                            // The decoded fault, protection and warning texts are stored in the
                            // slot of the current pack. They are then copied into the Current
                            // properties that the view shows.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2,
                                packAlarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus acts as a one-shot. The first accepted 0x44 frame
                            // after it is set writes the inverted 0x08 bit into system config
                            // 0x99_0809. The flag is then cleared, so later frames leave that
                            // config untouched.
                            if (DefaultStatus)
                            {
                                var AlarmLedDefault = GlobalMaster.GetSystemConfig("0x99_0809");
                                AlarmLedDefault.BValue = (packAlarms.packs[0].ControlStates & 0x08) == 0x08 ? false : true;
                                DefaultStatus = false;
                            }

                            // RestoreStatus runs only on a decoded frame. This branch never
                            // touches the TaskManager counters.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // PACKAlarms gave no first pack. The frame is logged if the log switch
                            // is on and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//日志开关打开，则入库
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception during the decode, such as an index past a short payload,
                        // ends here. The log line also includes the exception text.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//日志开关打开，则入库
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                    break;
                // Software version reply. Exactly the first 20 bytes are decoded, so the payload
                // must hold at least 20, otherwise GetString throws.
                case 0xC1:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // NUL padding and all spaces are removed, the same as for the 0x00 reply.
                    string softWareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = softWareVersion;
                    break;
                case 0xC6:
                    if (_rpack.Bytes is null) { break; }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // The last ten bytes hold the hardware version and everything before them the
                    // software version. A 30-byte payload splits into 20 and 10. A payload shorter
                    // than ten bytes makes len negative, and GetString throws.
                    int len = _rpack.Bytes.Length - 10;
                    string paceSoftwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = paceSoftwareVersion;
                    string hardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = hardwareVersion;
                    break;

                case 0xC2:
                    if (_rpack.Bytes is null) { break; }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    // The character count is half of InfoLen. The first 20 characters are the BMS
                    // serial and any further ones the pack serial. For example, InfoLen 80 gives
                    // 40 characters: 20 for the BMS and 20 for the pack.
                    int length = _rpack.InfoLen / 2;
                    byte[] bmsInfoBytes = new byte[20];
                    bool hasPackInfo = false;
                    int packInfoLength = length - 20;
                    byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
                    string? serial_bms = string.Empty;
                    string? serial_pack = string.Empty;
                    // Every iteration decodes the whole payload again and takes one character.
                    // Bytes must therefore hold at least length bytes, or Substring throws, and
                    // this branch catches nothing.
                    for (int i = 0; i < length; i++)
                    {
                        if (i <= 19)
                        {
                            string? character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            serial_bms += character;
                        }
                        else
                        {
                            hasPackInfo = true;
                            if (i - 20 < packInfoLength)
                            {
                                string? character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                serial_pack += character;
                            }
                        }
                    }
                    serial_bms = serial_bms.Replace("\0", "").Replace(" ", "");
                    // The pack serial is stored only when more than 20 characters arrived.
                    // Otherwise PACKInfo keeps its previous value, while BMSInfo is always
                    // replaced.
                    if (hasPackInfo)
                    {
                        serial_pack = serial_pack.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = serial_pack;

                    }
                    BmsInstance.BMSInfo = serial_bms;
                    break;
                // One stored history record per frame. A null or empty payload clears
                // IsReadBoardRecords, which ends the record read.
                case 0xA1:
                    if (_rpack.Bytes is null)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    try
                    {
                        // Record layout: six time bytes, a cell count followed by two bytes per
                        // cell, a temperature count followed by two bytes per sensor, then
                        // current, total voltage, remaining and full capacity at two bytes each,
                        // five status bytes, and an optional instruction byte.
                        SinglePackData singlePackData = new SinglePackData();
                        singlePackData.PackNo = 1;
                        int offset = 0;
                        string dataTime = string.Empty;
                        // The time text adds 2000 to the first byte and joins the other bytes
                        // without zero padding, unlike the 0xB1 reply.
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
                        // The row number is read from BoardData on this thread, but the row is
                        // added later on the UI thread. Two frames that are handled before either
                        // add runs would get the same number.
                        singlePackData.Index = BmsInstance.BoardData.Count() + 1;

                        int cellCount = _rpack.Bytes[offset++];
                        for (int j = 0; j < cellCount; j++)
                        {
                            // Big-endian cell voltage. For example, bytes 0x0C and 0xE4 give 3300.
                            singlePackData.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                        }
                        int temperatureCount = _rpack.Bytes[offset++];
                        for (int j = 0; j < temperatureCount; j++)
                        {
                            // Same offset of 2730 in tenths as the live readings, so a raw 3030
                            // gives 30.0.
                            double temperature = ((UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / 10.0;
                            singlePackData.Temperatures.Add(temperature);
                        }
                        // The current is signed. Bytes 0xFF and 0x38 give -200, which is -2.00
                        // after dividing by 100.
                        singlePackData.Current = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
                        singlePackData.TotalVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
                        // Both capacities are scaled by ten from the raw word, so a raw 1000 gives
                        // 10000.
                        singlePackData.RemainingCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                        singlePackData.FullCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                        // The ratio is turned into a percentage, rounded to a whole number, then
                        // clamped to 0 to 100. Both capacities come from the same frame.
                        double soc = Math.Round((singlePackData.RemainingCapacity / singlePackData.FullCapacity) * 100, 0);
                        if (soc > 100)
                            soc = 100;
                        if (soc < 0)
                            soc = 0;

                        singlePackData.SOC = soc;
                        // These five bytes are read by position. They feed the protect, fault and
                        // warning decoders below.
                        byte protectState1 = _rpack.Bytes[offset++];
                        byte protectState2 = _rpack.Bytes[offset++];
                        byte faultState = _rpack.Bytes[offset++];
                        byte alarmState1 = _rpack.Bytes[offset++];
                        byte alarmState2 = _rpack.Bytes[offset++];
                        // The instruction byte is read only when one more byte is left after the
                        // five status bytes. With 16 cells and 4 sensors the fixed part is 61
                        // bytes, so a 62-byte record carries it and a 61-byte record leaves it at
                        // 0.
                        byte instructionState = 0;
                        //兼容旧板子
                        if (_rpack.Bytes.Count() >= offset + 1)
                            instructionState = _rpack.Bytes[offset++];

                        singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                        singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                        singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                        // The record has only one fault byte, so the second fault argument is
                        // passed as 0.
                        singlePackData.ErrMsg = GetFaultStr(faultState, 0);
                        singlePackData.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                        singlePackData.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

                        // Asks the view to build its columns for these cell and temperature
                        // counts. The message is sent with every record until
                        // isGenedSaveRecordsCloumn is set, and it is not set here.
                        if (!BmsInstance.isGenedSaveRecordsCloumn)
                        {
                            Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(),
                            singlePackData.Temperatures.Count()), "GenBoardColumn");
                        }

                        // The record is appended and the scroll message is sent on the UI thread,
                        // so the bound grid changes only there and scrolls after the new row
                        // exists.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            BmsInstance.BoardData.Add(singlePackData);
                            Messenger.Default.Send(new object(), "ScrollLast1");
                        });
                    }
                    catch (Exception ex)
                    {
                        // Any exception halfway through the parse drops the partial record and
                        // stops the record read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // BMS clock reply. The year is the first byte plus 2000, and the other five fields
                // are zero-padded to two digits, so a month byte of 3 gives 03.
                case 0xB1:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    string bmsTime = string.Empty;
                    bmsTime += (_rpack.Bytes[0] + 2000);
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
                    // Shows the success flag for one second after the clock has been read. Its
                    // result does not depend on num.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // Acknowledgement of the first write in the numbered parameter chain. Each write
                // reply from here on resets the counters, raises the error flag for two seconds
                // when num is nonzero, and moves the status text to its step.
                case 0xD0:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // Even on an error status the step text below still advances. Only the error
                    // and executing flags show that the write failed.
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    break;
                // First read in the chain. Decoded values from here on overwrite the matching
                // setting slot even when num reported an error.
                case 0xD1:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                    // Layout for FormCfg1 reads: an enable byte, three big-endian words for
                    // warning, protection and recovery, and a delay byte, eight bytes in all. The
                    // enable byte is true for any nonzero value.
                    int idx1 = 0;
                    BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[idx1++] != 0;
                    // Voltage words are shown in volts with three decimals. Bytes 0x0E and 0x74
                    // give 3700, which is shown as "3.700".
                    UInt16 cellOverChargeWarning = (UInt16)((_rpack.Bytes[idx1++] << 8) + _rpack.Bytes[idx1++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(cellOverChargeWarning / 1000.0, 3)).ToString("F3"));
                    UInt16 cellOverChargeProtect = (UInt16)((_rpack.Bytes[idx1++] << 8) + _rpack.Bytes[idx1++]);
                    BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(cellOverChargeProtect / 1000.0, 3)).ToString("F3"));
                    UInt16 cellOverChargeRecovery = (UInt16)((_rpack.Bytes[idx1++] << 8) + _rpack.Bytes[idx1++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(cellOverChargeRecovery / 1000.0, 3)).ToString("F3"));
                    // The delay byte is multiplied by 100 before display, so 20 gives "2000".
                    byte cellOverChargeDelay = _rpack.Bytes[idx1++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((cellOverChargeDelay * 100).ToString());
                    break;
                // Write acknowledgement for chain step 2. It uses the same ack pattern as step 1.
                case 0xD2:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 2. It fills FormCfg1[1] with the same eight-byte layout and
                // scaling as step 1.
                case 0xD3:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                    int idx1_P = 0;
                    BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[idx1_P++] != 0;
                    UInt16 cellOverDischargeWarning = (UInt16)((_rpack.Bytes[idx1_P++] << 8) + _rpack.Bytes[idx1_P++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(cellOverDischargeWarning / 1000.0, 3)).ToString("F3"));
                    UInt16 cellOverDischargeProtect = (UInt16)((_rpack.Bytes[idx1_P++] << 8) + _rpack.Bytes[idx1_P++]);
                    BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(cellOverDischargeProtect / 1000.0, 3)).ToString("F3"));
                    UInt16 cellOverDischargeRecovery = (UInt16)((_rpack.Bytes[idx1_P++] << 8) + _rpack.Bytes[idx1_P++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(cellOverDischargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte cellOverDischargeDelay = _rpack.Bytes[idx1_P++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((cellOverDischargeDelay * 100).ToString());
                    break;
                // The step numbers do not follow the command codes: this pair, 0xD4 and 0xD5, is
                // step 4, while 0xD6 and 0xD7 below are step 3.
                case 0xD4:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 4. It fills FormCfg1[2] with the same layout and scaling.
                case 0xD5:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                    int idx1_S = 0;
                    BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[idx1_S++] != 0;
                    UInt16 packOverDischargeWarning = (UInt16)((_rpack.Bytes[idx1_S++] << 8) + _rpack.Bytes[idx1_S++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(packOverDischargeWarning / 1000.0, 3)).ToString("F3"));
                    UInt16 packOverDischargeProtect = (UInt16)((_rpack.Bytes[idx1_S++] << 8) + _rpack.Bytes[idx1_S++]);
                    BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(packOverDischargeProtect / 1000.0, 3)).ToString("F3"));
                    UInt16 packOverDischargeRecovery = (UInt16)((_rpack.Bytes[idx1_S++] << 8) + _rpack.Bytes[idx1_S++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(packOverDischargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte packOverDischargeDelay = _rpack.Bytes[idx1_S++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((packOverDischargeDelay * 100).ToString());
                    break;
                // Write acknowledgement for step 3.
                case 0xD6:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 3. It fills FormCfg1[3] with the same layout and scaling.
                case 0xD7:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                    int idx1_A = 0;
                    BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[idx1_A++] != 0;
                    UInt16 packOverChargeWarning = (UInt16)((_rpack.Bytes[idx1_A++] << 8) + _rpack.Bytes[idx1_A++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(packOverChargeWarning / 1000.0, 3)).ToString("F3"));
                    UInt16 packOverChargeProtect = (UInt16)((_rpack.Bytes[idx1_A++] << 8) + _rpack.Bytes[idx1_A++]);
                    BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(packOverChargeProtect / 1000.0, 3)).ToString("F3"));
                    UInt16 packOverChargeRecovery = (UInt16)((_rpack.Bytes[idx1_A++] << 8) + _rpack.Bytes[idx1_A++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(packOverChargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte packOverChargeDelay = _rpack.Bytes[idx1_A++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((packOverChargeDelay * 100).ToString());
                    break;
                // Write acknowledgement for step 5.
                case 0xD8:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 5. It fills BmsCfgs[0]: an enable byte, two unsigned words passed
                // on unscaled, and a delay byte, seven bytes in all.
                case 0xD9:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_DSG_CFG = 0;
                    BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[idx_DSG_CFG++] != 0;
                    UInt16 chargeCurrentWarning = (UInt16)((_rpack.Bytes[idx_DSG_CFG++] << 8) + _rpack.Bytes[idx_DSG_CFG++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(chargeCurrentWarning);
                    UInt16 chargeCurrentProtect = (UInt16)((_rpack.Bytes[idx_DSG_CFG++] << 8) + _rpack.Bytes[idx_DSG_CFG++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(chargeCurrentProtect);
                    // The delay byte is multiplied by 100, the same as in the FormCfg1 delays.
                    byte chargeCurrentDelay = _rpack.Bytes[idx_DSG_CFG++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(chargeCurrentDelay * 100);
                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 6. It fills slots 0 to 2 of BmsCfgs[2] from signed words. Slots 3
                // to 5 of the same group come from the steps 7 and 11 reads.
                case 0xDB:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                    int idx_cur_port = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[idx_cur_port++] != 0;
                    // The words are read as Int16 and stored as absolute values. Bytes 0xFE and
                    // 0x0C give -500, which is stored as 500.
                    Int16 dischargeCurrentWarning = (Int16)((_rpack.Bytes[idx_cur_port++] << 8) + _rpack.Bytes[idx_cur_port++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(dischargeCurrentWarning));
                    Int16 dischargeCurrentProtect = (Int16)((_rpack.Bytes[idx_cur_port++] << 8) + _rpack.Bytes[idx_cur_port++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dischargeCurrentProtect));
                    byte dischargeCurrentDelay = _rpack.Bytes[idx_cur_port++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(dischargeCurrentDelay * 100);
                    break;
                // Write acknowledgement for step 9.
                case 0xDC:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 9. A single enable byte is followed by six words, 13 bytes in all.
                // The first three fill FormCfg2[0] and the last three FormCfg2[2], which copies
                // the same enable flag. There is no delay field.
                case 0xDD:   // 充放电温度
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_BCFG2 = 0;
                    BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[idx_BCFG2++] != 0;
                    UInt16 chargeHighTempWarning = (UInt16)((_rpack.Bytes[idx_BCFG2++] << 8) + _rpack.Bytes[idx_BCFG2++]);
                    // Temperature limits are in tenths of kelvin, shown in Celsius with two
                    // decimals. A raw 3230 gives 323.0 - 273 = "50.00".
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeHighTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 chargeHighTempProtect = (UInt16)((_rpack.Bytes[idx_BCFG2++] << 8) + _rpack.Bytes[idx_BCFG2++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeHighTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 chargeHighTempRecovery = (UInt16)((_rpack.Bytes[idx_BCFG2++] << 8) + _rpack.Bytes[idx_BCFG2++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeHighTempRecovery / 10.0, 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    UInt16 dischargeHighTempWarning = (UInt16)((_rpack.Bytes[idx_BCFG2++] << 8) + _rpack.Bytes[idx_BCFG2++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeHighTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 dischargeHighTempProtect = (UInt16)((_rpack.Bytes[idx_BCFG2++] << 8) + _rpack.Bytes[idx_BCFG2++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeHighTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 dischargeHighTempRecovery = (UInt16)((_rpack.Bytes[idx_BCFG2++] << 8) + _rpack.Bytes[idx_BCFG2++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeHighTempRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 10. It fills FormCfg2[1] and FormCfg2[3], which share one enable
                // byte, with the same 13-byte layout. A raw 2630 gives "-10.00".
                case 0xDF:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_CFG5 = 0;
                    BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[idx_CFG5++] != 0;
                    UInt16 chargeLowTempWarning = (UInt16)((_rpack.Bytes[idx_CFG5++] << 8) + _rpack.Bytes[idx_CFG5++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeLowTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 chargeLowTempProtect = (UInt16)((_rpack.Bytes[idx_CFG5++] << 8) + _rpack.Bytes[idx_CFG5++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeLowTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 chargeLowTempRecovery = (UInt16)((_rpack.Bytes[idx_CFG5++] << 8) + _rpack.Bytes[idx_CFG5++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeLowTempRecovery / 10.0, 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    UInt16 dischargeLowTempWarning = (UInt16)((_rpack.Bytes[idx_CFG5++] << 8) + _rpack.Bytes[idx_CFG5++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeLowTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 dischargeLowTempProtect = (UInt16)((_rpack.Bytes[idx_CFG5++] << 8) + _rpack.Bytes[idx_CFG5++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeLowTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 dischargeLowTempRecovery = (UInt16)((_rpack.Bytes[idx_CFG5++] << 8) + _rpack.Bytes[idx_CFG5++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeLowTempRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 7. There is no enable byte: one signed word and one delay byte
                // fill slots 3 and 4 of BmsCfgs[2].
                case 0xE3:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_cur_limit = 0;

                    Int16 dischargeCurrent2Protect = (Int16)((_rpack.Bytes[idx_cur_limit++] << 8) + _rpack.Bytes[idx_cur_limit++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrent2Protect));
                    byte dischargeCurrent2Delay = _rpack.Bytes[idx_cur_limit++];
                    // This delay is multiplied by 25, not 100, so a byte of 8 gives 200.
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrent2Delay * 25);
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 11. A single byte, also multiplied by 25, fills slot 5 of
                // BmsCfgs[2]. A byte of 4 gives 100.
                case 0xE5:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_cur_limit2 = 0;
                    byte shortCircuitDelay = _rpack.Bytes[idx_cur_limit2];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    break;
                // Write acknowledgement for step 13. Its read counterpart is 0xA0, not the next
                // code.
                case 0xA8:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 13. Two words fill slots 2 and 3 of BmsCfgs[3]. Slots 0 and 1 come
                // from the step 12 read.
                case 0xA0:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_BCFG_2 = 0;
                    // Divided by 1000, so bytes 0x0B and 0xB8, which give 3000, become 3.0. The
                    // second word is passed on unscaled.
                    UInt16 hibernateVoltage = (UInt16)((_rpack.Bytes[idx_BCFG_2++] << 8) + _rpack.Bytes[idx_BCFG_2++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(hibernateVoltage / 1000.0);
                    UInt16 hibernateDelay = (UInt16)((_rpack.Bytes[idx_BCFG_2++] << 8) + _rpack.Bytes[idx_BCFG_2++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(hibernateDelay);
                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 12. A voltage divided by 1000 and an unscaled difference word fill
                // slots 0 and 1 of BmsCfgs[3].
                case 0xB6:   // 充放电电流
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_BCFG = 0;

                    UInt16 balanceVoltage = (UInt16)((_rpack.Bytes[idx_BCFG++] << 8) + _rpack.Bytes[idx_BCFG++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                    UInt16 balanceVoltageDifference = (UInt16)((_rpack.Bytes[idx_BCFG++] << 8) + _rpack.Bytes[idx_BCFG++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDifference);
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 8. It fills BmsCfgs[1] from a voltage word divided by 1000, an
                // unscaled current word and one raw byte, five bytes in all.
                case 0xAF:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_DSG_CFG2 = 0;
                    UInt16 cutOffVoltage = (UInt16)((_rpack.Bytes[idx_DSG_CFG2++] << 8) + _rpack.Bytes[idx_DSG_CFG2++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                    UInt16 cutOffCurrent = (UInt16)((_rpack.Bytes[idx_DSG_CFG2++] << 8) + _rpack.Bytes[idx_DSG_CFG2++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                    byte lowWarning = _rpack.Bytes[idx_DSG_CFG2++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Read for step 14. It fills FormCfg2[4] with an enable byte and three temperature
                // words, using the same kelvin-to-Celsius conversion.
                case 0xE1:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    int idx_CFG4 = 0;
                    BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[idx_CFG4++] != 0;
                    UInt16 mosHighTempWarning = (UInt16)((_rpack.Bytes[idx_CFG4++] << 8) + _rpack.Bytes[idx_CFG4++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(mosHighTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 mosHighTempProtect = (UInt16)((_rpack.Bytes[idx_CFG4++] << 8) + _rpack.Bytes[idx_CFG4++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(mosHighTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 mosHighTempRecovery = (UInt16)((_rpack.Bytes[idx_CFG4++] << 8) + _rpack.Bytes[idx_CFG4++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(mosHighTempRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                // Final write acknowledgement. ShowExecuting is cleared whatever num says, and the
                // step text is emptied to end the chain.
                case 0xE6:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    break;
                // Final read. It clears the executing flag and the step text in the same way as
                // 0xE6.
                case 0xE7:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // No need to clear ShowExecuting inside the task, because it was
                            // already cleared before the task started.
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = string.Empty;
                    int idx_CFG6 = 0;
                    // A single enable byte is followed by six words. The first three fill
                    // FormCfg2[6], the last three fill FormCfg2[5], which copies the same enable
                    // flag.
                    BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[idx_CFG6++] != 0;
                    UInt16 ambientHighTempWarning = (UInt16)((_rpack.Bytes[idx_CFG6++] << 8) + _rpack.Bytes[idx_CFG6++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(ambientHighTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 ambientHighTempProtect = (UInt16)((_rpack.Bytes[idx_CFG6++] << 8) + _rpack.Bytes[idx_CFG6++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(ambientHighTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 ambientHighTempRecovery = (UInt16)((_rpack.Bytes[idx_CFG6++] << 8) + _rpack.Bytes[idx_CFG6++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(ambientHighTempRecovery / 10.0, 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    UInt16 ambientLowTempWarning = (UInt16)((_rpack.Bytes[idx_CFG6++] << 8) + _rpack.Bytes[idx_CFG6++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(ambientLowTempWarning / 10.0, 2) - 273).ToString("F2"));
                    UInt16 ambientLowTempProtect = (UInt16)((_rpack.Bytes[idx_CFG6++] << 8) + _rpack.Bytes[idx_CFG6++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ambientLowTempProtect / 10.0, 2) - 273).ToString("F2"));
                    UInt16 ambientLowTempRecovery = (UInt16)((_rpack.Bytes[idx_CFG6++] << 8) + _rpack.Bytes[idx_CFG6++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(ambientLowTempRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                // Capacity reply. Each word is multiplied by ten and assigned to the SetValue
                // property of SystemCfgs[5]. The success flag is shown whatever num says.
                case 0xA6:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    int idx_sys5 = 0;
                    UInt16 remainingCapacity = (UInt16)((_rpack.Bytes[idx_sys5++] << 8) + _rpack.Bytes[idx_sys5++]);
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                    UInt16 fullCapacity = (UInt16)((_rpack.Bytes[idx_sys5++] << 8) + _rpack.Bytes[idx_sys5++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                    UInt16 designCapacity = (UInt16)((_rpack.Bytes[idx_sys5++] << 8) + _rpack.Bytes[idx_sys5++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // A single unscaled word goes into slot 0 of SystemCfgs[3], followed by the
                // one-second success flag.
                case 0xED:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    int idx_sys3 = 0;
                    UInt16 startUpCurrent = (UInt16)((_rpack.Bytes[idx_sys3++] << 8) + _rpack.Bytes[idx_sys3++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // Only a payload of exactly three bytes is taken, as CAN protocol, RS485 protocol
                // and mode. Any other length sets all three to -1.
                case 0xEB:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    int idx_mode = 0;
                    if (_rpack.Bytes.Length == 3)
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[idx_mode++];
                        BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[idx_mode++];
                        BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[idx_mode++];
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                    break;
                // Protocol catalogue: a count byte and that many serials for CAN, then the same
                // for RS485. The items are appended to the existing lists, and nothing in this
                // branch clears them first.
                case 0x60:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    int idx_protocols = 0;
                    byte canCount = _rpack.Bytes[idx_protocols++];
                    BmsInstance.CANProtocolNumber = canCount;
                    for (int j = 0; j < canCount; j++)
                    {
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[idx_protocols++]));
                    }
                    byte rs485Count = _rpack.Bytes[idx_protocols++];
                    BmsInstance.RS485ProtocolNumber = rs485Count;
                    for (int j = 0; j < rs485Count; j++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[idx_protocols++]));
                    }
                    break;
                // Protocol names. In PACKCOMMAND, byte 0 equal to 0 selects ASCII decoding, byte 1
                // equal to 1 selects the RS485 list and any other value the CAN list, and byte 2
                // must equal the count byte in the payload, or the whole frame is ignored.
                case 0x61:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    int idx_names = 0;
                    byte nameCount = _rpack.Bytes[idx_names++];
                    bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                    if (nameCount == _rpack.PACKCOMMAND[2])
                    {
                        ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int j = 0; j < nameCount; j++)
                        {
                            // Each entry is a serial byte followed by a name that ends at a NUL
                            // byte or at the end of the payload.
                            byte protocolNumber = _rpack.Bytes[idx_names++];
                            string protocolName = "";
                            if (isAscii)
                            {
                                // ASCII names are built one byte at a time. The terminating NUL is
                                // consumed but not added.
                                while (idx_names < _rpack.Bytes.Length)
                                {
                                    string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx_names++, 1);
                                    if (character == "\0")
                                        break;
                                    protocolName += character;
                                }
                            }
                            else
                            {
                                List<byte> nameBytes = new List<byte>();
                                while (idx_names < _rpack.Bytes.Length)
                                {
                                    byte nameByte = _rpack.Bytes[idx_names++];
                                    if (nameByte == 0)
                                        break;
                                    nameBytes.Add(nameByte);
                                }
                                // The first byte's high nibble chooses the encoding. A name whose
                                // first byte is 0xE0 to 0xEF, the lead byte of a three-byte UTF-8
                                // sequence, is decoded as UTF-8, and any other name as GB2312. An
                                // empty name gives an empty hex string and goes to the GB2312 path
                                // as an empty string.
                                if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    protocolName = System.Text.Encoding.UTF8.GetString(nameBytes.ToArray());
                                else
                                    protocolName = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                            }
                            // The name is matched to an item by serial. A name whose serial is not
                            // in the chosen list is dropped.
                            ProtocolItem protocolItem = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                            if (protocolItem != null)
                                protocolItem.ProtocolName = protocolName;
                        }
                    }
                    break;
                // Current protocol selection. Exactly two bytes give a CAN serial and an RS485
                // serial, each turned into its index in the catalogue. Mode becomes -2 on both
                // paths.
                case 0x62:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    int idx_current = 0;
                    if (_rpack.Bytes.Length == 2)
                    {
                        byte canSerial = _rpack.Bytes[idx_current++];
                        // When no catalogue item has the serial, CanProtocol keeps its previous
                        // value. The RS485 search below works the same way.
                        for (int k = 0; k < BmsInstance.CANProtocolList.Count(); k++)
                        {
                            if (BmsInstance.CANProtocolList[k].ProtocolSerial == canSerial)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = k;
                                break;
                            }
                        }
                        byte rs485Serial = _rpack.Bytes[idx_current++];
                        for (int k = 0; k < BmsInstance.RS485ProtocolList.Count(); k++)
                        {
                            if (BmsInstance.RS485ProtocolList[k].ProtocolSerial == rs485Serial)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = k;
                                break;
                            }
                        }
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                    break;
                // Network status reply. Only communication and Analysed are reset here;
                // TimeOutTimes is left as it is. A nonzero num shows the error flag and skips the
                // decode.
                case 0x64:
                    if (_rpack.Bytes is null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    int idx_net = 0;
                    // The first byte chooses the outcome: 1 means status data follows, 0 shows the
                    // unsupported flag, and any other value shows the error flag.
                    if (_rpack.Bytes[idx_net++] == 1)
                    {
                        byte netState = _rpack.Bytes[idx_net++];
                        // States 0 to 4 map to localized texts. Any other value shows the literal
                        // text "Unknown", which is not localized.
                        switch (netState)
                        {
                            case 0:
                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                break;
                            case 1:
                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                break;
                            case 2:
                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                break;
                            case 3:
                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                break;
                            case 4:
                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                break;
                            default:
                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                break;
                        }
                        // Six raw bytes are shown as 12 uppercase hex characters with the dashes
                        // from BitConverter removed.
                        byte[] macBytes = new byte[6];
                        Array.Copy(_rpack.Bytes, idx_net, macBytes, 0, 6);
                        string mac = BitConverter.ToString(macBytes).Replace("-", "");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                        idx_net += 6;
                        // The fields that follow are length-prefixed. A length byte of 5 takes the
                        // next five bytes as ASCII and moves idx_net past them. NUL bytes are
                        // removed and the ends trimmed.
                        byte fieldLen1 = _rpack.Bytes[idx_net++];
                        string field1 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx_net, fieldLen1).Replace("\0", "").Trim();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = field1;
                        idx_net += fieldLen1;
                        byte fieldLen2 = _rpack.Bytes[idx_net++];
                        string field2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx_net, fieldLen2).Replace("\0", "").Trim();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = field2;
                        idx_net += fieldLen2;
                        // This field has no length prefix: it is a single byte shown as a decimal
                        // number.
                        byte field3 = _rpack.Bytes[idx_net++];
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = field3.ToString();
                        byte fieldLen4 = _rpack.Bytes[idx_net++];
                        string field4 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx_net, fieldLen4).Replace("\0", "").Trim();
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = field4;
                        idx_net += fieldLen4;
                        byte fieldLen5 = _rpack.Bytes[idx_net++];
                        // Unlike the earlier fields, this one has every space removed, not just
                        // the ends trimmed.
                        string field5 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx_net, fieldLen5).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = field5;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else if (_rpack.Bytes[0] == 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowUnSup = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowUnSup = false;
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
                    break;
                // Generic reply. Success or error is shown only when num is 0, the payload is
                // longer than 25 bytes and it starts with 229. Any other payload here gives no
                // feedback, apart from RestoreStatus.
                case 0xFF:
                    if (_rpack.Bytes is null)
                        break;
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
                        {
                            byte[] resetPrefix = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                            // The first 25 bytes must match the fixed prefix exactly for the
                            // success flag. Any mismatch shows the error flag for two seconds.
                            if (_rpack.Bytes.Take(25).SequenceEqual(resetPrefix))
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
                    break;
                // Any command without its own case is treated as an acknowledgement. A nonzero num
                // restores status and shows the error flag without resetting the counters. A zero
                // num resets them and shows success.
                default:
                    if (_rpack.Bytes is null)
                        break;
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
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        Task.Factory.StartNew(() =>
                       {
                           BmsInstance.ShowSuccess = true;
                           System.Threading.Thread.Sleep(1000);
                           BmsInstance.ShowSuccess = false;
                       });
                    }
                    break;
            }
        }

    }
}
