/*
 * Decodes response frames from a battery management board on the RS-232 link and pushes the
 * results into the shared BmsInstance model, the TaskManager polling counters and a few UI flags.
 * AnalyseData switches on the frame's command byte. The 0x42 analog frame and the 0x44 alarm frame
 * refresh the selected pack's MonitoringData, and their collection rebuilds are posted to the UI
 * dispatcher. The 0xa0–0xb6 and 0xd0–0xe7 frames either acknowledge a write or return one block of
 * a fifteen-step parameter read, and each one updates the ReadStatu progress label. Most handled
 * frames zero the selected pack's communication and timeout slots and set Analysed, so the poller
 * treats the request as answered; a malformed analog or alarm frame increments errIndex instead.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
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
    public partial class TALREBEX_232_DC_V10 : RS232Protocal
    {
        /// <summary>
        /// Only three kinds of work are posted to the UI dispatcher: the SingleBatteries rebuild,
        /// the Temperatures rebuild and the BoardData append. Every other property write in this
        /// method happens on the thread that calls AnalyseData. A branch that receives a null
        /// payload does nothing for that command, except 0xA1, where a null payload ends the
        /// board-record read.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte decides how _rpack.Bytes is laid out. Every 16-bit field below is
            // read high byte first, so the bytes 0x0C 0xE4 give (0x0C << 8) + 0xE4 = 3300.
            switch (_rpack.cmd)
            {
                case 0: // 获取协议编号
                    // A payload shorter than 20 bytes leaves OldProtocol unchanged. A longer
                    // payload is decoded in full, including bytes past the twentieth.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        // RestoreStatus is also called by the 0x44 branch, the 255 branch and a
                        // failed default reply, but the parameter branches do not call it.
                        GlobalMaster.RestoreStatus();
                        // All NUL bytes and all spaces are removed, so a zero-padded or
                        // blank-padded field shrinks to its printable characters. The ?? fallback
                        // applies only if GetString returns null.
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }

                    break;
                case 0x90: // 初始化电池串数
                    // Apart from setting the pack count, this reply acknowledges the request in
                    // the same way as the parameter replies; it does not touch MonitoringData.
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed to InitPACKS and any further bytes
                        // are ignored. An empty payload throws IndexOutOfRangeException here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These three TaskManager writes are the acknowledgement pattern used
                        // throughout this method: the pack's communication and TimeOutTimes slots
                        // are set to zero and Analysed is set to true. The slot index is
                        // SerialConnectViewModel.SelectPack used as it is, whereas MonitoringData
                        // below is indexed with BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }

                    break;
                case 0x42: // CCP1 版-模拟量
                    // This is the only branch that checks decoded values for plausibility before
                    // storing them.
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true when the first PACKCOMMAND byte equals 0xff.
                        // PACKAnalog splits the payload into packs, and only packs[0] is used
                        // below.
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        int packindex = 0;
                        // A null or empty packs array, or a null first pack, counts as a length
                        // error. The error is logged when logging is enabled, errIndex is
                        // incremented, and the frame is dropped without the acknowledgement
                        // writes.
                        if (analog != null && analog.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null)
                        {
                            // CurrentAdr is written before the voltage check runs, so a frame that
                            // the check rejects still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The cell voltages are summed in the same raw units as
                            // PackAllVoltage, so the two values can be compared directly.
                            var totalVoltage = 0d;
                            foreach (var sv in analog.packs[packindex].SingleBatteryVoltages)
                            {
                                totalVoltage += sv;
                            }

                            // The frame is kept only if the cell sum lies between 80% and 120% of
                            // PackAllVoltage. With PackAllVoltage 52000 the accepted range is
                            // 41600 to 62400, so a sum of 40000 is dropped and errIndex is
                            // incremented. An empty cell array sums to 0 and is rejected whenever
                            // PackAllVoltage is positive.
                            if (totalVoltage < analog.packs[packindex].PackAllVoltage * 0.8 || totalVoltage > analog.packs[packindex].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // This break leaves the switch, so a rejected frame changes
                                // neither MonitoringData nor the TaskManager counters.
                                break;
                            }
                            else
                            {
                                // Pack voltage is scaled by 1/1000 and current by 1/100, so 52000
                                // becomes 52.0 and -1250 becomes -12.5. SOH, SOC, cycles and both
                                // capacities are copied without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;
                                // When BatteryNum is 0, the previous cell list and the max/min
                                // statistics stay as they are.
                                if (analog.packs[packindex].BatteryNum > 0)
                                {
                                    // The SingleBatteries rebuild is posted through
                                    // CheckBeginInvokeOnUI and may run after this method has
                                    // returned. The max/min statistics below are written straight
                                    // away. The lambda captures analog, which is a local of this
                                    // call, so a later frame does not replace what this lambda
                                    // reads.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // 串筒保护
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // The alarm and balance flags set by the last 0x44
                                            // frame are saved before the list is cleared. Without
                                            // this step they would be lost until the next 0x44
                                            // frame arrives.
                                            ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> tempPackAlarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                            ObservableCollection<bool> tempBalanceds = new ObservableCollection<bool>();
                                            foreach (var ch in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                tempPackAlarms.Add(ch.Alarm);
                                                tempBalanceds.Add(ch.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                            {
                                                // Saved flags are carried over only when BatteryNum
                                                // is no larger than the saved cell count. With 16
                                                // saved cells and BatteryNum 16 the flags are kept;
                                                // with 15 saved and 16 reported every cell starts
                                                // with alarm 0 and not balanced. Cells are numbered
                                                // from 1. Voltages come from packs[0], which is the
                                                // same pack as packindex while packindex is 0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (LorlaTec.Interface.PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= tempPackAlarms.Count ? (int)tempPackAlarms[i] : (int)0), analog.packs[0].BatteryNum <= tempBalanceds.Count ? tempBalanceds[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill there are no previous flags to
                                            // keep, so each cell is built with the voltage-only
                                            // constructor.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));

                                            }
                                        }
                                    }));

                                    // Max and Min are taken over the raw array from the frame, not
                                    // over the UI list. That is why they are correct even while
                                    // the list rebuild is still queued.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first position holding the value,
                                    // and 1 is added to match cell numbering. For {3300, 3310,
                                    // 3290, 3310}, the maximum 3310 is reported at cell 2, the
                                    // minimum 3290 at cell 3, and VoltageDifference is 20.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature sensors get the same queued rebuild as the cells.
                                // When TemperatureNum is 0, the previous sensor list stays in
                                // place.
                                if (analog.packs[packindex].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // 温度保护
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Only alarm flags are saved for temperatures. Each
                                            // index is checked against the saved count on its own,
                                            // so when the sensor count grows, only the new sensors
                                            // start at alarm 0.
                                            ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> tempPackAlarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                            foreach (var ch in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                tempPackAlarms.Add(ch.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two readings get fixed labels. With
                                            // TemperatureNum 6, indexes 0 to 3 are labelled with
                                            // the numbered header 1 to 4, index 4 with the MOS
                                            // header and index 5 with the ENV header. With
                                            // TemperatureNum 2 the list is just MOS then ENV, and
                                            // with TemperatureNum 1 the single reading is labelled
                                            // ENV.
                                            for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    // Each reading is the raw value minus 2730, times
                                                    // 0.1, rounded to one decimal. Raw 2980 gives 25.0
                                                    // and raw 2630 gives -10.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((double)(analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (LorlaTec.Interface.PACKData.AlarmEnum)(i < tempPackAlarms.Count() ? (int)tempPackAlarms[i] : (int)0)));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (LorlaTec.Interface.PACKData.AlarmEnum)(i < tempPackAlarms.Count() ? (int)tempPackAlarms[i] : (int)0)));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (LorlaTec.Interface.PACKData.AlarmEnum)(i < tempPackAlarms.Count() ? (int)tempPackAlarms[i] : (int)0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When no sensors exist yet, the same labelling is
                                            // used with the constructor that takes no alarm value.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((double)(analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    }));

                                }

                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // only after its scalar fields are written. The queued list
                                // rebuilds may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Only a frame that passed both the length check and the voltage
                                // check reaches this acknowledgement.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                break;
                            }
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");

                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                    }

                    break;
                case 0x44: // CCP1 版-报警保护
                    // In this branch a decoding failure is reported through errIndex and the log,
                    // not through the acknowledgement counters.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The alarm frame is decoded with the second flag set to false. Any
                            // exception in this block, including an index error from the arrays
                            // below, is caught, logged when logging is enabled, and counted in
                            // errIndex.
                            var alarm = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            // Only packs[0] is used. A null entry there drops the frame through
                            // the same log-and-count path.
                            if (alarm == null || alarm.packs[packindex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");

                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.CurrentAdr = _rpack.adr;
                            BmsInstance.VAlarm = alarm.packs[packindex].PACKAllVoltage;
                            // BalancedStatus2Array turns the two equalisation words into per-cell
                            // flags. These flags are indexed by the same position as
                            // SingleBatteryAlarms below.
                            var bStates = BalancedStatus2Array(new[] { alarm.packs[packindex].EqualisationStates1, alarm.packs[packindex].EqualisationStates2 });
                            // Alarms and balance flags are applied only when the current cell list
                            // has exactly as many entries as the frame reports, which depends on
                            // an earlier 0x42 frame having built the list. On a mismatch the
                            // updates are skipped without logging, and the 0x42 carry-over keeps
                            // the older flags.
                            if (alarm.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[packindex].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[packindex].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bStates[i];
                                }
                            }
                            // Temperature alarms follow the same rule. They are matched by count
                            // against the whole sensor list, including the MOS and ENV entries.
                            if (alarm.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[packindex].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[packindex].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[packindex].TemperatureAlarms[i];
                                }
                            }

                            // The state flags are single-bit tests. Bit 0x80 of ProtectStates2
                            // means full charge. In InstructionsStates, bits 0x02, 0x04, 0x80,
                            // 0x20 and 0x01 drive charge MOS, discharge MOS, heater, ACin and
                            // Limit. For example, InstructionsStates 0x26 sets charge MOS,
                            // discharge MOS and ACin, and clears heater and Limit.
                            BmsInstance.PackStates.FullyCharge = (alarm.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[packindex].InstructionsStates & 2) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[packindex].InstructionsStates & 4) == 4);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[packindex].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarm.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarm.packs[packindex].InstructionsStates & 1) == 1;
                            // The charging and discharging flags come from the sign of the current
                            // stored by the last 0x42 frame, not from this frame. A current of
                            // zero clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm and limit switches are enabled when ControlStates bits
                            // 0x20 and 0x10 are clear, while the beep is enabled when bit 0x01 is
                            // set. So ControlStates 0x21 disables the LED alarm, enables limiting
                            // and enables the beep.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[packindex].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[packindex].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[packindex].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning texts are first stored per pack at
                            // index SelectPack - 1 and then copied into the Current properties.
                            // GetProtectStr takes InstructionsStates as its third argument, the
                            // same position where the 0xA1 record passes its optional end byte.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[packindex].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[packindex].ProtectStates1, alarm.packs[packindex].ProtectStates2, alarm.packs[packindex].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[packindex].AlarmStates1, alarm.packs[packindex].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus works as a one-shot flag. The first 0x44 frame handled
                            // after it is set to true copies the inverted ControlStates bit 0x08
                            // into system config 0x99_0809 and then clears the flag, so later
                            // frames leave that config alone.
                            if (DefaultStatus == true)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only after the whole frame has decoded; an
                            // exception skips it.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                case 0xC1: // 获取版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // GetString with offset 0 and count 20 needs at least 20 payload bytes,
                        // otherwise it throws ArgumentOutOfRangeException. Bytes after the
                        // twentieth are ignored.
                        var value = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = value;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }

                    break;
                case 0xC2: // 读取协议版本
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The character count is taken as half of InfoLen. With InfoLen 80 that
                        // gives 40 characters: characters 0 to 19 become BMSInfo and characters 20
                        // to 39 become PACKInfo.
                        int infoLength = _rpack.InfoLen / 2;
                        // hasPackInfo stays false when the count is 20 or less, and PACKInfo then
                        // keeps its previous value.
                        bool hasPackInfo = false;

                        int packInfoLength = infoLength - 20;

                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // Each step decodes the whole payload and takes one character from it. The
                        // count must not exceed the decoded length, otherwise Substring throws out
                        // of this method, because this branch has no catch.
                        for (int i2 = 0; i2 < infoLength; i2++)
                        {
                            if (i2 <= 19)
                            {
                                string character = (Encoding.ASCII.GetString(_rpack.Bytes)).Substring(i2, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                // (i2 - 20) < infoLength - 20 is true for every index the loop
                                // reaches, so every character after the twentieth goes to
                                // packInfo.
                                if ((i2 - 20) < packInfoLength)
                                {
                                    string character = (Encoding.ASCII.GetString(_rpack.Bytes)).Substring(i2, 1);
                                    packInfo += character;
                                }

                            }
                        }
                        // NUL padding and spaces are removed only after both parts are collected,
                        // so the 20-character BMS slot can end up shorter.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo == true)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }

                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                case 0xc6: // 读取主控板固件型号以及硬件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // The last ten bytes hold the hardware version and all earlier bytes hold
                        // the firmware model, so a 30-byte payload splits into bytes 0–19 and
                        // 20–29. A payload shorter than ten bytes makes this length negative, and
                        // GetString then throws.
                        int softwareVersionLength = _rpack.Bytes.Length - 10;
                        var softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionLength) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softwareVersion;
                        var hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionLength, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                case 0xA1: // 读取BMS板记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload marks the end of the board-record read:
                        // IsReadBoardRecords is cleared and no record is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // The record is read in this order: six time bytes; a cell count
                            // followed by that many 16-bit voltages; a sensor count followed by
                            // that many 16-bit temperatures; 16-bit current, total voltage,
                            // remaining capacity and full capacity; five status bytes; and an
                            // optional end byte.
                            var hex = _rpack.Bytes;
                            LorlaTec.Model.SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string dataTime = string.Empty;
                            // The first byte is offset by 2000. The other five time fields are
                            // written without zero padding, unlike the 0xb1 time string.
                            dataTime += ((hex[index++] + 2000).ToString());
                            dataTime += "-";
                            dataTime += (hex[index++].ToString());
                            dataTime += "-";
                            dataTime += (hex[index++]).ToString();
                            dataTime += " ";
                            dataTime += (hex[index++]).ToString();
                            dataTime += ":";
                            dataTime += (hex[index++]).ToString();
                            dataTime += ":";
                            dataTime += (hex[index++]).ToString();
                            data.DataTime = dataTime;
                            // Index is one more than the current BoardData count. The count is
                            // read here on the calling thread, while the append itself is posted
                            // to the UI dispatcher.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // ssin cell voltages follow, two bytes each. A count of 0 leaves the
                            // list empty, Max below then throws, and the catch treats that as the
                            // end of the read.
                            var ssin = hex[index++];
                            for (int i = 0; i < ssin; i++)
                            {
                                data.SingleBMSVoltages.Add((hex[index++] << 8) + hex[index++]);
                            }
                            var ctem = hex[index++];
                            for (int i = 0; i < ctem; i++)
                            {
                                // This uses the same offset as the analog frame but divides by
                                // 10.0, so raw 2980 gives 25.0.
                                var tem = ((hex[index++] << 8) + hex[index++] - 2730) / 10.0;
                                data.Temperatures.Add(tem);
                            }
                            // The cast to short makes the current signed. The bytes 0xFF 0x9C read
                            // as 65436, which casts to -100 and becomes -1.00.
                            data.Current = (short)((hex[index++] << 8) + hex[index++]) / 100.0;
                            // Total voltage is scaled by 1/1000, and both capacities are
                            // multiplied by 10, so the bytes 0x01 0xF4 (500) become 5000.
                            data.TotalVoltage = ((hex[index++] << 8) + hex[index++]) / 1000.0;
                            data.RemainingCapacity = ((hex[index++] << 8) + hex[index++]) * 10;
                            data.FullCapacity = ((hex[index++] << 8) + hex[index++]) * 10;
                            // SOC is rounded to a whole percent and clamped to the range 0–100, so
                            // a remaining capacity above full capacity shows as 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            data.SOC = soc;
                            // The five status bytes go to the same helpers as the 0x44 fields, by
                            // position. The first two are protection states, the third is the
                            // fault state, and the fourth and fifth are alarm states.
                            var andMsg = hex[index++];
                            var bmsMsg = hex[index++];
                            var canMsg = hex[index++];
                            var chkMsg = hex[index++];
                            var cmdMsg = hex[index++];
                            byte end = 0;
                            // The end byte is read only if at least one more byte remains;
                            // otherwise 0 is passed as the third protection argument.
                            if (hex.Count() >= index + 1)
                            {
                                end = hex[index++];
                            }
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(canMsg);
                            data.ProtectMsg = GetProtectStr(andMsg, bmsMsg, end);
                            data.WarnningMsg = GetAlarmStr(chkMsg, cmdMsg);
                            // The column-generation message carries this record's cell and sensor
                            // counts. The flag is not changed in this method, so the message is
                            // sent for each record until other code sets the flag.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is appended and the list is told to scroll to its end,
                            // both on the UI dispatcher.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            }));

                        }
                        catch (Exception)
                        {
                            // Any exception, such as reading past the end of a short record or
                            // calling Max on an empty list, ends the record read without being
                            // logged.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                case 0xb1: // 设置BMS时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The payload holds six bytes: the year offset by 2000, then month, day,
                        // hour, minute and second. Each field after the year is formatted with two
                        // digits, so 5 becomes 05.
                        var hex = _rpack.Bytes;
                        string time = string.Empty;
                        time += (hex[0] + 2000).ToString();
                        time += "-";
                        time += (hex[1]).ToString("D2");
                        time += "-";
                        time += (hex[2]).ToString("D2");
                        time += " ";
                        time += (hex[3]).ToString("D2");
                        time += ":";
                        time += (hex[4]).ToString("D2");
                        time += ":";
                        time += (hex[5]).ToString("D2");
                        BmsInstance.BMSTime = time;

                        // 设置成功提示
                        Task.Factory.StartNew(() =>
                               {
                                   // The success flag stays up for one second on a thread-pool
                                   // task, and Thread.Sleep holds that pool thread for the whole
                                   // second.
                                   BmsInstance.ShowSuccess = true;
                                   Thread.Sleep(1000);
                                   BmsInstance.ShowSuccess = false;
                               });
                    }

                    break;
                case 0xd0: // 写入参数返回

                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A non-zero num marks the write as failed: the executing indicator is
                        // cleared and the error flag is shown for two seconds. The progress label
                        // below is updated in either case.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // If another reply starts a second banner task within these two
                                // seconds, the first task's reset clears the shared ShowErr flag
                                // early.
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // Each write acknowledgement shares its step number with the matching read
                        // reply. This one, step 1/15, pairs with 0xd1.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }

                    break;
                case 0xd1: // 读取单体过压保护参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        // The label is set before the payload is decoded. A payload that is too
                        // short then throws IndexOutOfRangeException with the label already
                        // advanced and FormCfg1[0] only partly filled.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The payload is one enable byte, then three 16-bit values scaled by
                        // 1/1000 and formatted to three decimals, then one delay byte multiplied
                        // by 100. For example, 0x0E 0x10 gives 3600, shown as 3.600, and a delay
                        // byte of 5 gives 500.
                        BmsInstance.FormCfg1[0].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        // This value is read with explicit offsets and index is advanced by two
                        // afterwards. It lands on the same bytes as the post-increment reads in
                        // the other blocks.
                        var value3 = (bytes[index] << 8) + bytes[index + 1];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        index += 2;
                        byte value4 = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                case 0xd2:
                    // This acknowledges write step 2/15. The payload is not decoded.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xd3: // 读取单体欠压保护参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xd1, stored in FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                case 0xd4:
                    // This acknowledges write step 4/15. The payload is not decoded.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xd5: // 读取SOC欠压保护参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout, stored in FormCfg1[2]. This pair is step 4 and FormCfg1[3]
                        // is step 3, so step numbers do not follow the FormCfg1 index.
                        BmsInstance.FormCfg1[2].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                case 0xd6:
                    // This acknowledges write step 3/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xd7: // 读取ACIN输入参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout, stored in FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                case 0xd8:
                    // This acknowledges write step 5/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xd9: //读取电芯过压保护参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Stored in BmsCfgs[0]. Both 16-bit values go to SetValue without scaling,
                        // unlike the 1/1000 scaling in the FormCfg1 replies. The delay byte is
                        // still multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = (bytes[index++] != 0);

                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value1);
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
                        byte value4 = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value4 * 100);
                    }
                    break;
                case 0xda:
                    // This acknowledges write step 6/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xdb: //获取X12放电参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (bytes[index++] != 0);

                        // The 16-bit values are read as signed and stored as magnitudes. The bytes
                        // 0xFF 0x38 give (short)-200, so SetValue receives 200. A raw 0x8000 casts
                        // to -32768, and Math.Abs of that value throws OverflowException.
                        var value1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value1));
                        var value2 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value2));
                        byte value4 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value4 * 100);
                    }
                    break;
                case 0xdc:
                    // This acknowledges write step 9/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xdd: // 读取温度保护参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // One frame fills two groups. An enable byte and three values go to
                        // FormCfg2[0], then three more values go to FormCfg2[2], which takes the
                        // same enable flag because the frame has only one. Each value is divided
                        // by 10, rounded to two decimals and reduced by 273, so raw 2980 gives
                        // 25.00 and raw 2630 gives -10.00.
                        BmsInstance.FormCfg2[0].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var value4 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                        var value5 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        var value6 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;
                case 0xde:
                    // This acknowledges write step 10/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xdf: // 读取温度保护参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same two-group layout as 0xdd, stored in FormCfg2[1] and FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var value4 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                        var value5 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        var value6 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;
                case 0xe2:
                    // This acknowledges write step 7/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xe3: //获取X14
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This frame has no enable byte. A signed 16-bit value is stored as a
                        // magnitude in BmsCfgs[2].Configs[3], and a byte multiplied by 25 goes to
                        // Configs[4], so 4 becomes 100. Configs[0] to [2] of the same group come
                        // from 0xdb.
                        var value1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value1));
                        byte value2 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value2 * 25);
                    }
                    break;
                case 0xe4:
                    // This acknowledges write step 11/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xe5: //获取X15
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A single byte multiplied by 25 goes to Configs[5] of the BmsCfgs[2]
                        // group that 0xdb and 0xe3 also fill. Index is not advanced because
                        // nothing follows.
                        byte value2 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(value2 * 25);
                    }
                    break;
                case 0xa8:
                    // This acknowledges write step 13/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xa0: //获取X17
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // These values fill BmsCfgs[3].Configs[2] and [3], while 0xb6 fills
                        // Configs[0] and [1]. The first value is scaled by 1/1000, so 3650 becomes
                        // 3.65; the second is passed unscaled.
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value1 / 1000.0);
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value2);
                    }
                    break;
                case 0xb5:
                    // This acknowledges write step 12/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xb6: //获取X16
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same two-value layout as 0xa0, stored in Configs[0] and [1].
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((value1 / 1000.0));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value2);
                    }
                    break;
                case 0xae:
                    // This acknowledges write step 8/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xaf: //获取X18
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Stored in BmsCfgs[1] with no enable byte: a 16-bit value scaled by
                        // 1/1000, an unscaled 16-bit value and an unscaled byte.
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((value1 / 1000.0));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value2);
                        byte value3 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value3);
                    }
                    break;
                case 0xe0:
                    // This acknowledges write step 14/15.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xe1: //获取X20
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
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
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // FormCfg2[4] uses the single-group layout: one enable byte and three
                        // temperature values, converted as in 0xdd.
                        BmsInstance.FormCfg2[4].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // This is the last write acknowledgement. ShowExecuting is cleared right
                        // away whether or not num reports an error, and the progress label is
                        // emptied instead of showing a step 15.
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
                    }
                    break;
                case 0xe7: //获取X21
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常 
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The last read reply clears the executing indicator and the progress
                        // label the same way before it decodes the payload.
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

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The groups are filled in the order FormCfg2[6] then FormCfg2[5], and [5]
                        // takes the enable flag of [6].
                        BmsInstance.FormCfg2[6].IsEnable = (bytes[index++] != 0);
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var value4 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                        var value5 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        var value6 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6:
                    // This branch has no num check, so any reply that decodes shows the success
                    // flag.
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Three 16-bit values, each multiplied by 10, are assigned to the SetValue
                        // property of the SystemCfgs[5] entries. For example, 0x01 0xF4 (500)
                        // becomes 5000.
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (value1 * 10);
                        var value2 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (value2 * 10);
                        var value3 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (value3 * 10);

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A single unscaled 16-bit value goes to SystemCfgs[3].Configs[0] and is
                        // followed by the success flag.
                        var value1 = (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                // 235 is 0xEB.
                case 235: //读取通讯模式
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Only a three-byte payload is decoded: the CAN code, the RS485 code, then
                        // the mode byte. Any other length sets all three settings to -1.
                        if (bytes.Length == 3)
                        {
                            byte can = bytes[index++];
                            byte rs485 = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                            // Each code is turned into a list position by scanning the whole list.
                            // If a code appears twice the later position wins, and a code that is
                            // not in the list leaves the previous CanProtocol in place.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            // Same lookup for the RS485 code list, with the same later-match and
                            // no-match behaviour.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485)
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
                case 255:
                    if (_rpack.Bytes != null)
                    {
                        // RestoreStatus runs for every non-null reply to this command, before num
                        // is checked.
                        GlobalMaster.RestoreStatus();
                        // When num is non-zero nothing else happens: no banner is shown and the
                        // TaskManager counters are not touched.
                        if (_rpack.num == 0)
                        {
                            var num = _rpack.Bytes;
                            // Only a payload longer than 25 bytes that starts with 0xe5 is
                            // examined; any other payload ends this branch without a banner.
                            if (num.Length > 25 && num[0] == 0xe5)
                            {
                                byte[] array = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                // The first 25 bytes are compared with the fixed sequence. A match
                                // shows the success flag for one second; any difference shows the
                                // error flag for two seconds.
                                if (num.Take(25).SequenceEqual(array))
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
                    break;
                default:
                    // Commands not listed above are handled as plain write acknowledgements.
                    if (_rpack.Bytes != null)
                    {
                        // A non-zero num calls RestoreStatus and shows the error flag, and leaves
                        // the TaskManager counters and Analysed unchanged.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //通讯正常
                        BootStrapper.Resolve<TaskManager>().Analysed = true; //已解析命令
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // With num equal to 0, the request is acknowledged and the success flag is
                        // shown for one second.
                        Task.Factory.StartNew(() =>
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
