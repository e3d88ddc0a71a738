/*
 * Decodes reply frames from a battery management system over a serial link and writes the values
 * into the shared BmsInstance model and the UI. AnalyseData switches on the frame's command code.
 * Live analog and alarm frames refresh the MonitoringData entry chosen by BmsInstance.SelectPack,
 * history frames append rows to BoardData, and paired write/read parameter frames report progress
 * through ReadStatu and fill the configuration collections. Most branches call
 * GlobalMaster.RestoreStatus once a reply is accepted, while rejected analog or alarm frames
 * increment TaskManager.errIndex instead. Per-cell alarm and balance flags from a 0x44 frame are
 * applied only after a 0x42 frame has built cell and temperature lists of matching length.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V13 : RS232Protocal
    {
        /// <summary>
        /// Runs the base initialisation, then turns on the display flag for the passive
        /// current-limit state, whose value the 0x44 branch later updates through
        /// UpdateCommPassiveEnableLimitCurrent1.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
        }

        /// <summary>
        /// Dispatches one received frame on its command byte. Every branch first checks Bytes for
        /// null and otherwise does nothing. The early returns inside branches end the whole method,
        /// because nothing follows the switch. A non-zero _rpack.num is treated as a failed reply
        /// in the parameter write/read branches and in the default branch, which show an error
        /// pulse for it.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0://协议版本
                    if (_rpack.Bytes != null)
                    {
                        // Requires at least 20 bytes, yet the whole payload is decoded as ASCII,
                        // not just 20 bytes. NUL and space characters are stripped anywhere in the
                        // text, so "AB 12\0\0" is stored as "AB12".
                        if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 20))
                        {
                            // Status is restored before the version string is stored, and only
                            // when the length check passes.
                            GlobalMaster.RestoreStatus();
                            var ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = ver;
                        }
                    }
                    break;
                case 0x90://2个PACK
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // The first payload byte is the pack count passed to InitPACKS. The
                        // communication-failure and timeout counters for the pack selected in
                        // SerialConnectViewModel are then reset to 0, and Analysed is set to true.
                        // A payload with no bytes changes none of these.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload. The second argument is true when the
                        // first PACKCOMMAND byte is 0xFF. Only the first parsed pack (packindex 0)
                        // is used. It is written into the MonitoringData slot for
                        // BmsInstance.SelectPack, which is 1-based, hence the -1 on every index
                        // below.
                        var data = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        int packindex = 0;
                        // A parse that yields no first pack falls through to the else branch,
                        // which logs the frame and counts it in errIndex.
                        if (data != null && data.packs != null && data.packs.Length > packindex && data.packs[packindex] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Plausibility check: the sum of the cell voltages must lie between 80
                            // % and 120 % of the reported pack voltage, both in the same raw unit.
                            // For example, 16 cells of 3300 sum to 52800. With a pack voltage of
                            // 53000 the window is 42400 to 63600, so the frame is kept. A pack
                            // voltage of 70000 gives a window of 56000 to 84000, and the frame is
                            // rejected.
                            double cellVoltageSum = 0;
                            foreach (var item in data.packs[packindex].SingleBatteryVoltages)
                            {
                                cellVoltageSum += item;
                            }

                            if (cellVoltageSum < data.packs[packindex].PackAllVoltage * 0.8 || cellVoltageSum > data.packs[packindex].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame is logged only when SysConfig.Log is true, but
                                // it is always counted in errIndex.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // Returning here leaves every MonitoringData value from the
                                // previous frame in place. CurrentMonitoringData and RestoreStatus
                                // are also skipped for the rejected frame.
                                return;
                            }

                            // Raw values are scaled on assignment: voltages are divided by 1000
                            // and currents by 100. A raw voltage of 53000 therefore becomes 53.0,
                            // and a raw current of -1250 becomes -12.5. SOH, SOC, cycles and both
                            // capacities are copied unscaled. The independent voltage and current
                            // use the same divisors.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[packindex].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[packindex].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[packindex].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[packindex].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[packindex].IndependentCurrent / 100d;
                            // The cell list and its statistics are refreshed only when the frame
                            // reports at least one cell. With zero cells the previous list and
                            // statistics stay as they were.
                            if (data.packs[packindex].BatteryNum > 0)
                            {
                                // The bound SingleBatteries collection is rebuilt through
                                // CheckBeginInvokeOnUI. This runs at once when the code is already
                                // on the UI thread and is queued otherwise. In the queued case,
                                // the statistics assigned after this block can be set before the
                                // list changes.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // When a list already exists, the alarm and balance flags
                                        // written by earlier 0x44 frames are saved by position
                                        // before the list is cleared, so they carry over into the
                                        // rebuilt list.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> IsBalanced = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(item.Alarm);
                                                IsBalanced.Add(item.IsBalanced);
                                            }

                                            // Clear raises one reset notification, and each
                                            // following Add raises its own, so bound views redraw
                                            // the whole cell list for every analog frame.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int idx = 0; idx < data.packs[packindex].BatteryNum; idx++)
                                            {
                                                // Saved flags are reused only when the new cell
                                                // count does not exceed the saved count; otherwise
                                                // every cell starts with alarm 0 and not balanced.
                                                // For example, 16 saved cells and 16 new cells keep
                                                // all their flags, while 15 saved and 16 new reset
                                                // all of them. Cells are numbered from 1.
                                                // data.packs[0] is the same pack as packindex.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                    idx + 1,
                                                    data.packs[0].SingleBatteryVoltages[idx],
                                                    (PACKData.AlarmEnum)(data.packs[0].BatteryNum <= alarms.Count() ? alarms[idx] : 0),
                                                    data.packs[0].BatteryNum <= IsBalanced.Count() ? IsBalanced[idx] : false,
                                                    false));
                                            }
                                        }
                                        else
                                        {
                                            // With an empty list, cells are created from their
                                            // voltages alone, so they carry no alarm or balance
                                            // state until a 0x44 frame arrives.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int idx = 0; idx < data.packs[packindex].BatteryNum; idx++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(idx + 1, data.packs[packindex].SingleBatteryVoltages[idx]));
                                            }
                                        }
                                    }));
                                // The statistics are read from the parsed array on the calling
                                // thread, not from the rebuilt list. Array.IndexOf returns the
                                // first match, so voltages {3300, 3350, 3350} give a
                                // MaxSingleIndex of 2 and a MinSingleIndex of 1 (both 1-based) and
                                // a VoltageDifference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[packindex].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // The temperature list follows the same rebuild pattern as the cells.
                            // It is skipped entirely when the frame reports no sensors.
                            if (data.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // Saved temperature alarms are reused by position whenever
                                        // the index is below the saved count. This differs from
                                        // the cell list, where a larger new count resets every
                                        // flag.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(item.Alarm);
                                            }

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two readings are labelled as the MOS and
                                            // environment sensors, and the rest are numbered
                                            // sensors. With a TemperatureNum of 6, indexes 0 to 3
                                            // become TemperatureHeader1 to TemperatureHeader4,
                                            // index 4 the MOS entry and index 5 the environment
                                            // entry. With a count of 1, the single reading is
                                            // labelled as the environment sensor.
                                            for (int idx = 0; idx < data.packs[packindex].TemperatureNum; idx++)
                                            {
                                                if (idx < (data.packs[packindex].TemperatureNum - 2))
                                                {
                                                    // Raw values are offset by 2730 and scaled by 0.1,
                                                    // then rounded to one decimal. A raw 2980 therefore
                                                    // gives (2980 - 2730) * 0.1 = 25.0, and a raw 2700
                                                    // gives -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (idx + 1), Math.Round(((data.packs[packindex].Temperatures[idx] - 2730) * 0.1), 1), (PACKData.AlarmEnum)(idx < alarms.Count() ? alarms[idx] : 0)));
                                                }
                                                else if (idx == data.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((data.packs[packindex].Temperatures[idx] - 2730) * 0.1), 1), (PACKData.AlarmEnum)(idx < alarms.Count() ? alarms[idx] : 0)));
                                                }
                                                else if (idx == data.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((data.packs[packindex].Temperatures[idx] - 2730) * 0.1), 1), (PACKData.AlarmEnum)(idx < alarms.Count() ? alarms[idx] : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no existing list, entries are created without
                                            // an alarm value. Labels and scaling are the same as
                                            // in the branch above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int idx = 0; idx < data.packs[packindex].TemperatureNum; idx++)
                                            {
                                                if (idx < (data.packs[packindex].TemperatureNum - 2))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (idx + 1), Math.Round(((data.packs[packindex].Temperatures[idx] - 2730) * 0.1), 1)));
                                                }
                                                else if (idx == data.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((data.packs[packindex].Temperatures[idx] - 2730) * 0.1), 1)));
                                                }
                                                else if (idx == data.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((data.packs[packindex].Temperatures[idx] - 2730) * 0.1), 1)));
                                                }
                                            }
                                        }
                                    }));
                            }

                            // The selected pack's entry is published as the current one, and
                            // status is restored, only after the frame has passed the pack and
                            // voltage checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parse yields no usable first pack. The frame is
                            // logged when logging is enabled and is counted in errIndex. The
                            // displayed values are not touched.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44://告警量
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while parsing or applying the alarm frame is caught here.
                        // It is logged with its details when logging is enabled and counted in
                        // errIndex, so it does not propagate out of AnalyseData.
                        try
                        {
                            // PACKAlarms parses the payload. As in the 0x42 branch, only pack 0 is
                            // applied, to the selected pack's slot, and CurrentAdr records the
                            // replying address.
                            var data = new PACKAlarms(_rpack.Bytes,_rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            if (data != null && data.packs[packindex] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                BmsInstance.VAlarm = data.packs[packindex].PACKAllVoltage;
                                // BalancedStatus2Array expands the two equalisation status bytes
                                // into one flag per cell. The flags are indexed in the same order
                                // as SingleBatteries.
                                bool[] IsBalanced = BalancedStatus2Array(new byte[] { data.packs[packindex].EqualisationStates1, data.packs[packindex].EqualisationStates2 });
                                // Per-cell alarms and balance flags are written only when the
                                // alarm array has exactly as many entries as the cell list built
                                // by the last 0x42 frame. A mismatch, or a 0x44 frame that arrives
                                // before any 0x42, skips the per-cell update without error.
                                if (data.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[packindex].SingleBatteryAlarms.Length)
                                {
                                    for (int idx = 0; idx < data.packs[packindex].SingleBatteryAlarms.Length; idx++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[idx].Alarm = data.packs[packindex].SingleBatteryAlarms[idx];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[idx].IsBalanced = IsBalanced[idx];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are applied only
                                // when their count equals the current Temperatures list.
                                if (data.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[packindex].TemperatureAlarms.Length)
                                {
                                    for (int idx = 0; idx < data.packs[packindex].TemperatureAlarms.Length; idx++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[idx].Alarm = data.packs[packindex].TemperatureAlarms[idx];
                                    }
                                }

                                // Status bits are decoded with masks. ProtectStates2 bit 7 means
                                // fully charged, and EqualisationStates2 bit 7 is the system lock.
                                // In InstructionsStates, bit 1 is the charge MOS, bit 2 the
                                // discharge MOS, bit 7 the heater, bit 5 AC input and bit 0 the
                                // limit. For example, InstructionsStates 0x26 gives charge MOS on,
                                // discharge MOS on and AC input on, with heater and limit off.
                                BmsInstance.PackStates.FullyCharge = (data.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((data.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.Heater = (data.packs[packindex].InstructionsStates & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateSystemLockEnable((data.packs[0].EqualisationStates2 & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (data.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = ((data.packs[packindex].InstructionsStates & 0x01) == 0x01);
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last 0x42 frame, not from this frame. A current of
                                // exactly zero sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates, 0x40 sets the passive limit state and 0x01 the
                                // beep alarm. For 0x20 (LED alarm) and 0x10 (limit), a set bit
                                // means disabled, so each of those results is negated.
                                BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((data.packs[packindex].ControlStates & 0x40) == 0x40);
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((data.packs[packindex].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((data.packs[packindex].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[packindex].ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning texts are built from the status
                                // bytes and stored per pack. They are then copied to the Current
                                // properties for the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack-1] = GetFaultStr(data.packs[packindex].ErrStates, data.packs[packindex].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[packindex].ProtectStates1, data.packs[packindex].ProtectStates2, data.packs[packindex].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[packindex].AlarmStates1, data.packs[packindex].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus is consumed once. The first accepted alarm frame
                                // sets system config 0x99_0809 from ControlStates bit 3, where a
                                // cleared bit gives true, and then clears the flag. Later frames
                                // leave that config unchanged.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((data.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // Status is restored only after a successful parse. The else and
                                // catch paths leave it as it was.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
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
                case 193: //软件版本
                    if (_rpack.Bytes != null)
                    {
                        // The version is accepted only when exactly 20 bytes arrive. It is decoded
                        // as ASCII with NUL and space characters removed, and any other length is
                        // ignored without touching status.
                        if (_rpack.Bytes.Length == 20)
                        {
                            GlobalMaster.RestoreStatus();
                            var bmsver = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = bmsver;
                            BmsInstance.CurrentAdr = _rpack.adr;
                        }
                    }
                    break;
                case 194: //BMS信息
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        // The payload is split into a BMS text (the first 20 characters) and a
                        // pack text (the rest). The usable length is the smaller of half of
                        // InfoLen and the byte count. With an InfoLen of 80 and 40 bytes,
                        // characters 0 to 19 form BMSInfo and 20 to 39 form PACKInfo.
                        int len = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        // IsPackInfo becomes true only when the usable length exceeds 20. At 20 or
                        // less, PACKInfo keeps its previous value, while BMSInfo is always
                        // overwritten.
                        bool IsPackInfo = false;
                        int packInfoLength = len - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                IsPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }
                            }
                        }

                        // Spaces inside the text are removed as well as padding, so "PACK 01" is
                        // stored as "PACK01".
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (IsPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }

                        BmsInstance.BMSInfo = bmsInfo;
                    }

                    break;
                case 0xA1: //读板级数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Board history records arrive one per frame. An empty payload marks the
                        // end of the readout by clearing IsReadBoardRecords, as does a null
                        // payload further down.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            // The record layout, from byte 0, is as follows: six timestamp bytes
                            // (year offset from 2000, month, day, hour, minute, second); a cell
                            // count and that many big-endian 16-bit voltages; a temperature count
                            // and that many big-endian temperatures; current, total voltage,
                            // remaining capacity and full capacity as 16-bit words; and five
                            // status bytes, with an optional sixth.
                            var Data = new SinglePackData();
                            Data.PackNo = 1;
                            int ptr = 0;
                            string time = string.Empty;
                            // Adding 2000 to the byte yields an int, which the concatenation turns
                            // into digits. The remaining fields are printed without zero padding,
                            // unlike the 0xB1 branch, so an hour byte of 9 appears as "9".
                            time += _rpack.Bytes[ptr++] + 2000;
                            time += "-";
                            time += _rpack.Bytes[ptr++].ToString();
                            time += "-";
                            time += _rpack.Bytes[ptr++].ToString();
                            time += " ";
                            time += _rpack.Bytes[ptr++].ToString();
                            time += ":";
                            time += _rpack.Bytes[ptr++].ToString();
                            time += ":";
                            time += _rpack.Bytes[ptr++].ToString();
                            Data.DataTime = time;
                            // Rows are numbered from 1, based on how many rows BoardData already
                            // holds.
                            Data.Index = BmsInstance.BoardData.Count() + 1;

                            // With 16 cells and 4 temperatures, a record needs 6 + 1 + 32 + 1 + 8
                            // + 8 + 5 = 61 bytes, or 62 with the sixth status byte. A shorter
                            // payload throws IndexOutOfRangeException, and the catch below turns
                            // that into the end of the readout.
                            int volsCount = _rpack.Bytes[ptr++];
                            for (int i = 0; i < volsCount; i++)
                            {
                                // Each voltage is read high byte first and stored unscaled.
                                // SingleMaxVoltage, SingleMinVoltage and the difference below use
                                // the same raw unit. With a cell count of 0, Max throws, and the
                                // catch ends the readout.
                                Data.SingleBMSVoltages.Add(((_rpack.Bytes[ptr++] << 8) + (_rpack.Bytes[ptr++])));
                            }

                            int tmpCount = _rpack.Bytes[ptr++];
                            for (int i = 0; i < tmpCount; i++)
                            {
                                // Temperatures use the same 2730 offset and tenths scale as the
                                // live data: 0x0BA4 (2980) becomes 25.0.
                                var temperature = ((((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) - 2730) / 10.0);
                                Data.Temperatures.Add((temperature));
                            }

                            // The current word is reinterpreted as a signed 16-bit value before
                            // scaling, so 0xFB2E (-1234) gives -12.34. Total voltage is divided by
                            // 1000, and both capacities are multiplied by 10.
                            Data.Current = (Int16)((_rpack.Bytes[ptr++] << 8) + (_rpack.Bytes[ptr++])) / 100.0;
                            Data.TotalVoltage = ((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) / 1000.0;
                            Data.RemainingCapacity = ((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) * 10;
                            Data.FullCapacity = ((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) * 10;
                            // SOC is remaining capacity as a percentage of full capacity, rounded
                            // to a whole number and then clamped to the range 0 to 100.
                            var soc = Math.Round(Data.RemainingCapacity / Data.FullCapacity * 100.0, 0);
                            if (soc > 100) { soc = 100; }

                            if (soc < 0) { soc = 0; }
                            Data.SOC = soc;
                            byte state1 = _rpack.Bytes[ptr++];//状态1：充放电状态
                            byte state2 = _rpack.Bytes[ptr++];//状态2：保护状态
                            byte adr = _rpack.Bytes[ptr++]; //ADDR
                            byte state4 = _rpack.Bytes[ptr++];//状态4：告警状态
                            byte state5 = _rpack.Bytes[ptr++];//状态5：告警状态
                            byte state6 = 0;
                            // The sixth status byte is read only when one more byte is left.
                            // Otherwise it stays 0 and is passed to GetProtectStr as 0.
                            if (_rpack.Bytes.Count() >= (ptr + 1))
                            {
                                state6 = _rpack.Bytes[ptr++];
                            }

                            Data.SingleMaxVoltage = Data.SingleBMSVoltages.Max();
                            Data.SingleMinVoltage = Data.SingleBMSVoltages.Min();
                            Data.SingleVoltageDiff = Data.SingleMaxVoltage - Data.SingleMinVoltage;
                            // The third status byte, held in adr, is passed to GetFaultStr
                            // together with a second fault byte of 0. state1, state2 and state6
                            // form the protection text, and state4 and state5 form the warning
                            // text.
                            Data.ErrMsg = GetFaultStr(adr, 0);
                            Data.ProtectMsg = GetProtectStr(state1, state2, state6);
                            Data.WarnningMsg = GetAlarmStr(state4, state5);
                            // While isGenedSaveRecordsCloumn is false, the record's cell and
                            // temperature counts are sent to GenBoardColumn listeners, ahead of
                            // the row itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(Data.SingleBMSVoltages.Count(), Data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is appended, and ScrollLast1 is sent, on the UI thread
                            // through the dispatcher, after all parsing has succeeded. A record
                            // that fails part-way is therefore never added.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(Data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                }));
                        }
                        catch (Exception)
                        {
                            // Any parse failure ends the readout instead of propagating the
                            // exception. The partly filled record is discarded.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the readout. Unlike the other branches, it does
                        // not restore status.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Device clock reply. At least six bytes are required; a shorter payload
                        // still restores status but leaves BMSTime unchanged.
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        var timeStr = string.Empty;
                        timeStr += _rpack.Bytes[0] + 2000;
                        timeStr += "-";
                        // D2 pads each field to two digits, so a month byte of 3 becomes "03". The
                        // year is the first byte plus 2000.
                        timeStr += _rpack.Bytes[1].ToString("D2");
                        timeStr += "-";
                        timeStr += _rpack.Bytes[2].ToString("D2");
                        timeStr += " ";
                        timeStr += _rpack.Bytes[3].ToString("D2");
                        timeStr += ":";
                        timeStr += _rpack.Bytes[4].ToString("D2");
                        timeStr += ":";
                        timeStr += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = timeStr;
                        // ShowSuccess is pulsed for one second on a thread-pool task. The Sleep
                        // blocks that pool thread, not the frame handler. Overlapping pulses share
                        // one flag, so an earlier task can clear it while a later one is still
                        // inside its second.
                        Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                    }

                    break;
                // Write acknowledgement reported as step 1 of the 15-step parameter sequence.
                case 0xD0://参数方案写
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num hides the executing indicator and shows ShowErr for two
                        // seconds on a background task. The progress text below is updated either
                        // way, so the step count advances even after a rejected write.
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
                    }
                    break;
                // Read reply for FormCfg1[0]. The layout is an enable byte, then warning,
                // protection and recovery as big-endian 16-bit words divided by 1000 and printed
                // with three decimals, then a delay byte multiplied by 100.
                case 0xD1://参数方案读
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
                        // Exactly eight bytes are consumed (1 + 2 + 2 + 2 + 1). A shorter payload
                        // leaves FormCfg1[0] unchanged after the progress text has been set.
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[ptr++] != 0;
                        // For example, the bytes 0x0E 0x10 (3600) become "3.600". Any value above
                        // 65535 cannot occur because the word is cast to ushort.
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[ptr++];
                        // The delay byte is multiplied by 100 before formatting, so 5 becomes
                        // "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }

                    break;
                // Write acknowledgement reported as step 2, with the same status handling as 0xD0.
                case 0xD2://成组充电方案写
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
                // Same eight-byte layout and scaling as 0xD1, applied to FormCfg1[1] and reported
                // as step 2.
                case 0xD3://成组充电方案读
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
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[ptr++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[ptr++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }

                    break;
                // Reported as step 4, while the 0xD6/0xD7 pair that follows in code reports step
                // 3.
                case 0xD4://成组放电方案写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Same layout as 0xD1, applied to FormCfg1[2] and reported as step 4.
                case 0xD5://成组放电方案读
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
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[ptr++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[ptr++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }

                    break;
                // Write acknowledgement reported as step 3.
                case 0xD6://保护方案写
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
                // Same layout as 0xD1, applied to FormCfg1[3] and reported as step 3.
                case 0xD7://保护方案读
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
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[ptr++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[ptr++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement reported as step 5.
                case 0xD8://均衡方案写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Reads the BmsCfgs[0] group: an enable byte, two big-endian words stored unscaled
                // in Configs[0] and Configs[1], and a delay byte multiplied by 100 in Configs[2].
                // These total six bytes, matching the length check.
                case 0xD9://均衡方案读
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
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[ptr++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                        byte delay = _rpack.Bytes[ptr++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement reported as step 6.
                case 0xDA://充电器电流方案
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
                // Like 0xD9, but for BmsCfgs[2]. Both words are read as signed 16-bit values and
                // stored as magnitudes, so the bytes 0xFF 0x38 (-200) store 200.
                case 0xDB://充电器电流方案读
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
                                    BmsInstance.ShowErr = false; ;
                                });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[ptr++] != 0;
                        Int16 warning = (Int16)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        Int16 protection = (Int16)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                        byte delay = _rpack.Bytes[ptr++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }

                    break;
                // Write acknowledgement reported as step 9.
                case 0xDC://温度报警阈值写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Fills two temperature forms from one frame: FormCfg2[0] from the first three
                // words and FormCfg2[2] from the next three. The single enable byte is shared by
                // both. The 13 bytes are one enable byte plus six words.
                case 0xDD://温度报警阈值读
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
                                    BmsInstance.ShowErr = false; ;
                                });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[ptr++] != 0;//电池高温警告
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        // These thresholds are divided by 10 and offset by 273, not by the 2730
                        // used for live data. A raw 3231 therefore becomes 323.1 - 273 = 50.10,
                        // printed with two decimals.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[2] takes its enable flag from FormCfg2[0], and ptr continues at
                        // byte 7 for its three words.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;//电池低温警告
                        ushort secondWarning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;
                // Write acknowledgement reported as step 10.
                case 0xDE://充电器启停条件写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Same two-form, 13-byte layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3],
                // which shares FormCfg2[1]'s enable flag.
                case 0xDF://充电器启停条件读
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
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[ptr++] != 0;//温度充电启动警告
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;//温度充电停止警告
                        ushort secondWarning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;
                // Write acknowledgement reported as step 7.
                case 0xE2://充电器线损参数写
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
 
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Three bytes. A signed 16-bit word is stored as its magnitude in
                // BmsCfgs[2].Configs[3]. Then a delay byte, multiplied by 25 rather than 100, goes
                // into Configs[4], so 4 becomes 100.
                case 0xE3://充电器线损参数读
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
                        if (_rpack.Bytes.Length < 3)
                        {
                            break;
                        }
                        int ptr = 0;
                        Int16 protection = (Int16)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                        byte delay = _rpack.Bytes[ptr++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                // Write acknowledgement reported as step 11.
                case 0xE4://电源循环充电充电器电流限制写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // A single byte multiplied by 25 goes into BmsCfgs[2].Configs[5], so 8 stores 200.
                // An empty payload leaves it unchanged.
                case 0xE5://电源循环充电充电器电流限制读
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
                        if (_rpack.Bytes.Length < 1)
                        {
                            break;
                        }
                        int ptr = 0;
                        byte shortCircuitDelay = _rpack.Bytes[ptr++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }

                    break;
                // Write acknowledgement reported as step 13.
                case 0xA8://内阻参数写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }

                    break;
                // Two big-endian words. The first is divided by 1000 into BmsCfgs[3].Configs[2]
                // (3000 gives 3.0). The second is stored unscaled in Configs[3].
                case 0xA0://内阻参数读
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
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        int ptr = 0;
                        ushort sleepVoltage = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        ushort sleepDelay = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                // Write acknowledgement reported as step 12.
                case 0xB5://SOH标定写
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
 
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }

                    break;
                // Same two-word shape as 0xA0, filling BmsCfgs[3].Configs[0] (divided by 1000) and
                // Configs[1] (unscaled).
                case 0xB6://SOH标定读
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
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        int ptr = 0;
                        ushort balanceStartVoltage = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000.0);
                        ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                // Write acknowledgement reported as step 8.
                case 0xAE://BMS通用参数写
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Five bytes: a word divided by 1000 into BmsCfgs[1].Configs[0], an unscaled word
                // into Configs[1], and a single byte into Configs[2].
                case 0xAF://BMS通用参数读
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
                        if (_rpack.Bytes.Length < 5)
                        {
                            break;
                        }
                        int ptr = 0;
                        ushort cutOffVoltage = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        ushort cutOffCurrent = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowSocWarning = _rpack.Bytes[ptr++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                    }

                    break;
                // Write acknowledgement reported as step 14.
                case 0xE0:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // One enable byte and three words go into FormCfg2[4], with the same
                // divide-by-10-minus-273 scaling as 0xDD. That is seven bytes in total.
                case 0xE1://放电温度阈值读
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
                        if (_rpack.Bytes.Length < 7)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[ptr++] != 0;//电池低温放电警告
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Reply to the final write step. ShowExecuting is cleared whatever the status, and
                // ReadStatu is emptied instead of showing a step number, which ends the progress
                // display.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                    }

                    break;
                // Final read step. It clears the progress text and busy indicator, then fills
                // FormCfg2[6] and FormCfg2[5] with the 0xDD layout. FormCfg2[6]'s enable flag is
                // copied to FormCfg2[5].
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        int ptr = 0;
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[ptr++] != 0;//环境温度充电警告
                        ushort warning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort secondWarning = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // There is no status check here. At least six bytes give three words, each
                // multiplied by 10, into SystemCfgs[5] Configs 0 to 2, followed by a success
                // pulse. For example, 0x03E8 (1000) stores 10000.
                case 0xA6://告警阈值方案写
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        int ptr = 0;
                        ushort remainingCapacity = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        ushort fullCapacity = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        ushort designCapacity = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                        Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                    }

                    break;
                // At least two bytes are required. One unscaled word goes into
                // SystemCfgs[3].Configs[0], followed by a success pulse. Shorter payloads skip
                // both.
                case 0xED://BMS报警阈值写
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length < 2)
                        {
                            break;
                        }
                        int ptr = 0;
                        ushort startUpCurrent = (ushort)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                    }

                    break;
                case 0xEB://BMS协议设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int ptr = 0;
                        // The protocol settings reply must be exactly three bytes: a CAN code, an
                        // RS485 code and a mode byte. The mode is stored directly, and the two
                        // codes are device codes, not list indexes.
                        if (_rpack.Bytes.Length == 3)
                        {
                            var CanProtocol = _rpack.Bytes[ptr++];
                            var RS485Protocol = _rpack.Bytes[ptr++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[ptr++];
                            // Each code is translated into a list index by scanning the code list.
                            // With duplicate codes the last match wins, and an unknown code leaves
                            // the previous index in place.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == CanProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == RS485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            // Any other length marks all three settings as unknown by setting them
                            // to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A generic reply whose first payload byte selects the kind of answer. It
                        // is handled only when num is 0, and an empty payload is ignored after
                        // status is restored.
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length == 0)
                            {
                                break;
                            }
                            switch (_rpack.Bytes[0])
                            {
                                case 0xE5:
                                    // Reset reply. More than 25 bytes are required, and the first
                                    // 25 must match the stored prefix byte for byte to give the
                                    // success pulse. Any other content gives the error pulse, and
                                    // 25 bytes or fewer give neither.
                                    if (_rpack.Bytes.Length > 25)
                                    {
                                        byte[] resetReplyPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A }; //"复位寄存器的值是:"
                                        if (_rpack.Bytes.Take(25).SequenceEqual(resetReplyPrefix))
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

                                    break;
                                case 0xEF:
                                    if (_rpack.Bytes.Length < 5)
                                    {
                                        break;
                                    }
                                    // Anti-theft status: bytes 1 and 2 form a big-endian threshold
                                    // (0x01 0x2C gives 300). Bytes 3 and 4 give "Enable" when
                                    // equal to 1 and "Disable" for any other value.
                                    CommunicationAntiTheftThreshold = (_rpack.Bytes[1] << 8) + _rpack.Bytes[2];
                                    CommunicationAntiTheftEnableState = _rpack.Bytes[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = _rpack.Bytes[4] == 1 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // Any other first byte with exactly six bytes is passed to
                                    // GlobalMaster.Jiami, and the result is stored in RandomChar.
                                    // Other lengths are ignored. A six-byte payload starting with
                                    // 0xE5 or 0xEF is taken by those cases instead.
                                    if (_rpack.Bytes.Length == 6)//随机加密密钥6字节
                                    {
                                        RandomChar = GlobalMaster.Jiami(_rpack.Bytes).ToArray();
                                    }

                                    break;
                            }
                        }
                    }

                    break;
                // Any other command is treated as a bare acknowledgement. Both paths restore
                // status first. A non-zero num pulses ShowErr for two seconds, and zero pulses
                // ShowSuccess for one second.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            // Returning here skips the success pulse below.
                            return;
                        }
                        GlobalMaster.RestoreStatus();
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
