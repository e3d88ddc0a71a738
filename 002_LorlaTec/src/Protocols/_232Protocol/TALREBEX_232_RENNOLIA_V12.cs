/*
 * Decodes each reply frame from a battery management board on the RS-232 link and copies its
 * values into the shared BmsInstance model, the per-pack monitoring collections and the settings
 * forms. AnalyseData switches on the frame's command byte. Most branches require a non-null
 * payload, call GlobalMaster.RestoreStatus, then read big-endian fields at a running offset and
 * scale them. Live data follows 0x90 (pack count), 0x42 (analog values) and 0x44 (alarm and state
 * bits); 0x44 relies on the cell and temperature lists and the current left by 0x42. Settings
 * replies come in write/read pairs that report a step out of 15.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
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

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232协议
    /// </summary>
    public partial class TALREBEX_232_RENNOLIA_V12 : Abstract.RS232Protocal
    {
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_rpack">返回帧</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte selects the branch, and any code without its own case falls to
            // default. Branches that reject a frame return or break without calling
            // GlobalMaster.RestoreStatus, as does the 0x80 branch on every path.
            switch (_rpack.cmd)
            {
                case PC_UpdateCMD:
                    // A num of 9 is the only value treated as a failed update. Every other value,
                    // including zero, takes the success path. Both paths call RestoreStatus first.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show builds a UI element, so it is marshalled to the dispatcher.
                        // CheckBeginInvokeOnUI runs the lambda at once when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The notice takes its text from the Toggle/Fault resource, its title
                            // from the SoftwareSetting resource, and uses an error icon.
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                   3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised and lowered on a thread-pool task so the
                        // Sleep does not block the reply handler. The same pattern recurs
                        // throughout, holding ShowSuccess for 1000 ms and ShowErr for 2000 ms.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case RequestOldVersion:
                    // A null payload, or one shorter than 20 bytes, is ignored entirely:
                    // OldProtocol is left unchanged and RestoreStatus is not called.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload, not just its first 20 bytes, is decoded as ASCII, and
                        // every NUL and space is removed, including any between words, so a padded
                        // field collapses to its printable characters.
                        var _protocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)
                                        .Replace("\0", "")
                                        .Replace(" ", "");
                        BmsInstance.OldProtocol = _protocol;
                    }
                    break;
                case RT_ReadPackInfo://获取模块数
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is the pack count passed to InitPACKS. An empty
                        // but non-null payload makes this index throw IndexOutOfRangeException.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication and timeout counters are indexed by
                        // SerialConnectViewModel.SelectPack, not by BmsInstance.SelectPack - 1 as
                        // the monitoring arrays are. Both are reset to 0 for the selected pack,
                        // and TaskManager.Analysed is raised for TaskManager to read.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case RT_ReadAnalog:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the frame address and InfoLen. Only
                        // its first pack entry is read below, so even a reply holding several
                        // packs updates just the selected pack.
                        PACKAnalog _packAnaloh = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        //判断包数值
                        if (_packAnaloh != null && _packAnaloh.packs[0] != null)
                        {
                            double _voltageSum = 0;

                            // CurrentAdr is set before the voltage check, so it follows the last
                            // 0x42 reply even when that reply is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // Summing the individual cell voltages gives an independent check on
                            // the pack total reported in the same frame.
                            foreach (double _voltage in _packAnaloh.packs[0].SingleBatteryVoltages)
                            {
                                _voltageSum += _voltage;
                            }

                            // A frame is accepted only when the cell sum lies between 80% and 120%
                            // of PackAllVoltage. Example: a reported total of 52000 accepts sums
                            // from 41600 to 62400, while a sum of 40000 is logged, counted in
                            // errIndex, and leaves all monitoring data untouched.
                            if (_voltageSum < _packAnaloh.packs[0].PackAllVoltage * 0.8 ||
                                _voltageSum > _packAnaloh.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging is gated on SysConfig.Log. The errIndex counter is
                                // incremented whether or not the message is written.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                // Returning here skips RestoreStatus and every update below, so
                                // the selected pack keeps the values from the last accepted frame.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // SelectPack is one-based, hence the - 1 on every MonitoringData
                            // index. Voltages are scaled by 1/1000 and currents by 1/100 on the
                            // way in, so 52000 becomes 52.0 and 1250 becomes 12.5. SOH, SOC,
                            // cycles and both capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _packAnaloh.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _packAnaloh.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _packAnaloh.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _packAnaloh.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _packAnaloh.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _packAnaloh.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _packAnaloh.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same 1/1000 and 1/100
                            // scales as the pack totals above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _packAnaloh.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _packAnaloh.packs[0].IndependentCurrent / 100.0;

                            // Cell values are refreshed only when the reply reports at least one
                            // cell, so a zero count keeps the previous cell list and extremes.
                            if (_packAnaloh.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection, so it is rebuilt on
                                // the UI thread. The extremes computed after this block are
                                // written on the calling thread and may land before a queued
                                // rebuild runs.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // are saved by position before clearing. Those come from the
                                    // 0x44 reply and would otherwise be blank until the next 0x44
                                    // arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> _isBalanceds = new ObservableCollection<bool>();

                                        // States are copied in collection order, so position i in
                                        // the saved lists matches cell number i + 1.
                                        foreach (SingleBatteryVoltage _item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _alarms.Add(_item.Alarm);
                                            _isBalanceds.Add(_item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved states are carried over only when the new cell
                                        // count is not larger than the saved count; otherwise
                                        // every cell starts as AlarmEnum.NULL and not balanced.
                                        // Example: 16 saved and 16 received keeps all states, but
                                        // 15 saved and 16 received resets all 16. Cell numbers
                                        // start at 1.
                                        for (int i = 0; i < _packAnaloh.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                i + 1,
                                                _packAnaloh.packs[0].SingleBatteryVoltages[i],
                                                _packAnaloh.packs[0].BatteryNum <= _alarms.Count ? _alarms[i] : PACKData.AlarmEnum.NULL,
                                                _packAnaloh.packs[0].BatteryNum <= _isBalanceds.Count ? _isBalanceds[i] : false,
                                                false));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous cells, the list is built from voltages
                                        // alone, numbered from 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < _packAnaloh.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                i + 1,
                                                _packAnaloh.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Max and Min are taken from the parsed voltage array, not from
                                // the UI collection, so they do not wait for the queued rebuild.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _packAnaloh.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _packAnaloh.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so on a tie the lowest
                                // cell wins, and + 1 turns it into the one-based cell number.
                                // Example: voltages 3300, 3350, 3350 give the maximum at cell 2
                                // and the minimum at cell 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_packAnaloh.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_packAnaloh.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is the maximum minus the minimum of the stored
                                // values; for the example above, 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures follow the same rebuild-on-UI-thread pattern, but the
                            // last two sensors are labelled separately. Index TemperatureNum - 2
                            // gets the MOS header, index TemperatureNum - 1 gets the environment
                            // header, and all earlier indices get the numbered header. Example: 6
                            // sensors give entries 1 to 4, then MOS, then ENV.
                            if (_packAnaloh.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Saved temperature alarms are reused position by position
                                    // whenever i is below the saved count. This differs from the
                                    // cell branch, which keeps states only when the whole new
                                    // count fits.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo _item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            // Only the alarm is saved per sensor; names and values
                                            // are rebuilt from the new frame.
                                            _alarms.Add(_item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _packAnaloh.packs[0].TemperatureNum; i++)
                                        {
                                            // Raw readings are offset by 2730, scaled by 0.1 and
                                            // rounded to one decimal: a raw 2980 becomes 25.0 and
                                            // a raw 2730 becomes 0.0.
                                            if (i < _packAnaloh.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round(((_packAnaloh.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < _alarms.Count() ? _alarms[i] : PACKData.AlarmEnum.NULL));
                                            }
                                            else if (i == _packAnaloh.packs[0].TemperatureNum - 2)
                                            {
                                                // With a TemperatureNum of 1, the MOS index is -1
                                                // and is never reached, so the single sensor is
                                                // labelled as environment. With 2, the sensors
                                                // become MOS and environment with no numbered
                                                // entries.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((_packAnaloh.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < _alarms.Count() ? _alarms[i] : PACKData.AlarmEnum.NULL));
                                            }
                                            else if (i == _packAnaloh.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((_packAnaloh.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < _alarms.Count() ? _alarms[i] : PACKData.AlarmEnum.NULL));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Without previous entries, the same labelling and scaling
                                        // apply with no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _packAnaloh.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < _packAnaloh.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round(((_packAnaloh.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == _packAnaloh.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((_packAnaloh.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == _packAnaloh.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((_packAnaloh.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }

                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry, and
                            // RestoreStatus is called only on this accepted path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            GlobalMaster.RestoreStatus();
                            return;
                        }
                        // Reached when PACKAnalog produced no first pack. The frame is logged,
                        // counted in errIndex and dropped, without RestoreStatus.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                        return;
                    }
                    break;
                case RT_ReadProtectStatus:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The whole 0x44 decode runs inside try, so any exception from
                            // PACKAlarms or from the indexing below is logged when enabled and
                            // counted in errIndex instead of leaving AnalyseData.
                            PACKAlarms states = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (states != null && states.packs[0] != null)
                            {
                                // VAlarm takes the pack total-voltage alarm. The two equalisation
                                // bytes are then expanded by BalancedStatus2Array into an array
                                // read by cell position.
                                BmsInstance.VAlarm = states.packs[0].PACKAllVoltage;
                                //根据位计算均衡状态
                                bool[] _balanceds = BalancedStatus2Array(new byte[] { states.packs[0].EqualisationStates1, states.packs[0].EqualisationStates2 });

                                // Cell alarms are applied only when the list built by the last
                                // 0x42 reply has exactly as many entries as this reply has cell
                                // alarms. A count mismatch, or a 0x44 before any 0x42, leaves cell
                                // states unchanged. _balanceds is read at the same indices, so it
                                // must be at least that long.
                                if (states.packs[0].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == states.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int _index = 0; _index < states.packs[0].SingleBatteryAlarms.Length; _index++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[_index].Alarm = states.packs[0].SingleBatteryAlarms[_index];
                                        // These writes change existing items in place rather than
                                        // rebuilding the collection, so they are done on the
                                        // calling thread.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[_index].IsBalanced = _balanceds[_index];
                                    }
                                }

                                // Temperature alarms follow the same equal-count rule against the
                                // Temperatures collection, whose last two entries are the MOS and
                                // environment sensors.
                                if (states.packs[0].TemperatureAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == states.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int _index = 0; _index < states.packs[0].TemperatureAlarms.Length; _index++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[_index].Alarm = states.packs[0].TemperatureAlarms[_index];
                                    }
                                }

                                // Mask 0x80 of ProtectStates2 marks the pack fully charged.
                                BmsInstance.PackStates.FullyCharge = (states.packs[0].ProtectStates2 & 0x80) == 0x80;

                                // Each state here tests one InstructionsStates bit: 0x02, 0x04,
                                // 0x80, 0x20 and 0x01. The whole byte is also passed to
                                // GetProtectStr below.
                                BmsInstance.PackStates.UpdateChargeMOSState((states.packs[0].InstructionsStates & 0x02) == 0x02);//充电MOS状态，1为开启，0为关闭
                                BmsInstance.PackStates.UpdateDisChargeMOSState((states.packs[0].InstructionsStates & 0x04) == 0x04);//放电MOS状态，1为开启，0为关闭
                                BmsInstance.PackStates.UpdateHeaterEnable((states.packs[0].InstructionsStates & 0x80) == 0x80);//加热开启状态，1开启0关闭
                                BmsInstance.PackStates.ACin = (states.packs[0].InstructionsStates & 0x20) == 0x20;//AC在位，1在位,0不在
                                BmsInstance.PackStates.Limit = (states.packs[0].InstructionsStates & 0x01) == 0x01;//1,限流开0,关

                                // The system lock comes from mask 0x40 of the second error byte,
                                // not from InstructionsStates.
                                BmsInstance.PackStates.UpdateSystemLockEnable((states.packs[0].ErrStates2 & 0x40) == 0x40);

                                // Charge and discharge direction come from the sign of the current
                                // stored by the last 0x42 reply, not from this frame. A current of
                                // exactly 0 sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // The LED and current-limit enables are inverted, so a set 0x20 or
                                // 0x10 bit passes false. The buzzer bit 0x01 is passed as is.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((states.packs[0].ControlStates & 0x20) == 0x20));//灯使能:6-灯使能：1使能，0不使能
                                BmsInstance.PackStates.UpdateLimitEnable(!((states.packs[0].ControlStates & 0x10) == 0x10));//限流使能:5-限流极使能：1使能，0不使能
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((states.packs[0].ControlStates & 0x01) == 0x01);//1为开启0关闭，蜂鸣器

                                // The fault, protection and warning bytes are turned into text and
                                // stored per pack under SelectPack - 1. The fault text takes both
                                // error bytes, the protection text takes two protection bytes plus
                                // InstructionsStates, and the warning text takes both alarm bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(states.packs[0].ErrStates, states.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(states.packs[0].ProtectStates1, states.packs[0].ProtectStates2, states.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(states.packs[0].AlarmStates1, states.packs[0].AlarmStates2);

                                // The Current* properties are then copied from the selected pack's
                                // entries, so the displayed state follows that pack.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus makes this a one-shot. Only the first decoded 0x44
                                // after the flag is set copies the inverted 0x08 ControlStates bit
                                // into system config 0x99_0809. Clearing the flag then leaves that
                                // config alone on later replies.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((states.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only after a complete decode; both failure
                                // paths below skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // PACKAlarms produced no first pack, so the frame is logged when
                                // enabled, counted and dropped.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                // The exception text is included in the log line, and errIndex
                                // rises the same way as for an empty parse.
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case RT_ReadVersions:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The software version is the first 20 payload bytes decoded as ASCII with
                        // NULs and spaces removed. The payload must hold at least 20 bytes for
                        // this GetString call.
                        string _softVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)
                                       .Replace("\0", "")
                                        .Replace(" ", "");

                        BmsInstance.SoftWareVersion = _softVersion;
                    }
                    break;

                case RT_ReadInfos:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // _size is half of InfoLen and sets how many payload characters are read.
                        // The first 20 form the BMS text and the remaining _size - 20 form the
                        // pack text. Example: InfoLen 92 gives _size 46, so 20 BMS characters and
                        // 26 pack characters.
                        int _size = _rpack.InfoLen / 2;
                        byte[] _bms = new byte[20];
                        bool _isPack = false;
                        int _pack_memLength = _size - 20;
                        // Math.Max keeps the array length at zero when _size is 20 or less, where
                        // _pack_memLength would be negative.
                        byte[] _pack = new byte[Math.Max(_pack_memLength, 0)];

                        // 将数据拷贝到字符串
                        string _bms_Info = string.Empty;
                        string _pack_Info = string.Empty;
                        // Each pass takes the single character at position i of the payload
                        // decoded as ASCII, so the payload must hold at least _size bytes.
                        for (int i = 0; i < _size; i++)
                        {
                            if (i <= 19)
                            {
                                // 获取前20位
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _bms_Info += s;
                            }
                            else
                            {
                                // _isPack turns true as soon as any index beyond 19 is reached.
                                // Only then is PACKInfo written, so a reply of 20 characters or
                                // fewer leaves PACKInfo unchanged.
                                _isPack = true;
                                if ((i - 20) < _pack_memLength)
                                {
                                    // 获取后26位
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _pack_Info += s;
                                }
                            }
                        }

                        // Padding NULs and spaces are stripped from both strings before storing.
                        // BMSInfo is written on every reply, even when it ends up empty.
                        _bms_Info = _bms_Info.Replace("\0", "").Replace(" ", "");

                        if (_isPack)
                        {
                            _pack_Info = _pack_Info.Replace("\0", "").Replace(" ", "");

                            BmsInstance.PACKInfo = _pack_Info;
                        }

                        BmsInstance.BMSInfo = _bms_Info;
                    }
                    break;

                case RT_ReadPCBVersionsInfos:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The last 10 bytes hold the hardware version and every byte before them
                        // the software version. Example: a 30-byte payload gives 20 bytes of
                        // software text and 10 of hardware text. A payload shorter than 10 bytes
                        // makes _size negative, and GetString throws.
                        int _size = _rpack.Bytes.Length - 10;
                        string _pcbInfo = Encoding.ASCII.GetString(_rpack.Bytes, 0, _size)
                                        .Replace("\0", "")
                                        .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = _pcbInfo;

                        string _hardInfo = Encoding.ASCII.GetString(_rpack.Bytes, _size, 10)
                                        .Replace("\0", "")
                                        .Replace(" ", "");
                        // Both strings are stripped of NULs and spaces the same way, so a fully
                        // padded 10-byte field becomes an empty HardwareVersion.
                        BmsInstance.HardwareVersion = _hardInfo;
                    }
                    break;

                case RT_ReadBoardRecords:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends the record stream: IsReadBoardRecords is cleared
                        // and nothing is added to BoardData.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] _packs = _rpack.Bytes;
                            // Record layout, read big-endian at a running index: six time bytes,
                            // then a cell count with two bytes per cell, then a temperature count
                            // with two bytes per sensor. Signed current, total voltage, remaining
                            // capacity and full capacity follow, then five status bytes and an
                            // optional sixth.
                            SinglePackData _packdata = new SinglePackData();
                            // Records are always tagged as pack 1, whichever pack is selected.
                            _packdata.PackNo = 1;
                            int _index = 0;

                            string timeStamp = string.Empty;
                            // The year byte is an offset from 2000. The other parts are appended
                            // without zero-padding, so a single-digit month or minute stays one
                            // character, unlike the 0xB1 reply.
                            timeStamp += (_packs[_index++] + 2000);
                            timeStamp += "-";
                            timeStamp += _packs[_index++];
                            timeStamp += "-";
                            timeStamp += _packs[_index++];
                            timeStamp += " ";
                            timeStamp += _packs[_index++];
                            timeStamp += ":";
                            timeStamp += _packs[_index++];
                            timeStamp += ":";
                            timeStamp += _packs[_index++];
                            _packdata.DataTime = timeStamp;

                            // Index numbers records from 1 in arrival order, based on how many
                            // BoardData already holds.
                            _packdata.Index = BmsInstance.BoardData.Count() + 1;

                            int _singBMSNum = _packs[_index++];
                            for (int j = 0; j < _singBMSNum; j++)
                            {
                                // Cell voltages are stored as raw 16-bit values, unlike the 1/1000
                                // scale used for the total voltage. C# evaluates the left operand
                                // of + first, so the first byte read is the high byte.
                                _packdata.SingleBMSVoltages.Add((UInt16)((_packs[_index++] << 8) + _packs[_index++]));
                            }

                            // The temperature count byte follows the last cell pair directly, so a
                            // wrong cell count shifts every later field.
                            int _temNum = _packs[_index++];

                            for (int j = 0; j < _temNum; j++)
                            {
                                // Temperatures use the same 2730 offset and 0.1 scale as the live
                                // 0x42 reply, so a raw 2980 becomes 25.0.
                                double _temp = ((UInt16)((_packs[_index++] << 8) + _packs[_index++]) - 2730) / 10.0;
                                _packdata.Temperatures.Add(_temp);
                            }

                            // Current is read as signed, so bytes 0xFF 0x38 give -200 and then
                            // -2.0 after the 1/100 scale. Total voltage is scaled by 1/1000.
                            _packdata.Current = (Int16)((_packs[_index++] << 8) + _packs[_index++]) / 100.0;
                            _packdata.TotalVoltage = (UInt16)((_packs[_index++] << 8) + _packs[_index++]) / 1000.0;
                            // Both capacities are multiplied by 10, so a raw 200 is stored as
                            // 2000.
                            _packdata.RemainingCapacity = (UInt16)((_packs[_index++] << 8) + _packs[_index++]) * 10;
                            _packdata.FullCapacity = (UInt16)((_packs[_index++] << 8) + _packs[_index++]) * 10;
                            // SOC is the remaining-to-full ratio as a rounded percentage, clamped
                            // to 0–100. Example: remaining 1000 and full 2000 give 50. A full
                            // capacity of 0 yields 100 through the clamp when remaining is
                            // positive. When both are 0 it yields NaN, which neither comparison
                            // catches.
                            double soc = Math.Round(_packdata.RemainingCapacity / (double)_packdata.FullCapacity * 100, 0);
                            if (soc > 100.0)
                            {
                                soc = 100;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0;
                            }
                            _packdata.SOC = soc;

                            // Five status bytes are always read. The sixth is read only when the
                            // payload is long enough; otherwise _protects2 stays 0.
                            byte _protects = _packs[_index++];
                            byte _warningproects = _packs[_index++];
                            byte _BMLProtects = _packs[_index++];
                            byte _CANProtects = _packs[_index++];
                            byte _CHKProtects = _packs[_index++];
                            byte _protects2 = 0;

                            // The test is true exactly when one more byte remains at _index.
                            if (_packs.Count() >= (_index + 1))
                            {
                                _protects2 = _packs[_index++];
                            }

                            // The per-record spread is taken from the stored raw cell values, so
                            // it is in the same unscaled units as SingleBMSVoltages.
                            _packdata.SingleMaxVoltage = _packdata.SingleBMSVoltages.Max();
                            _packdata.SingleMinVoltage = _packdata.SingleBMSVoltages.Min();
                            _packdata.SingleVoltageDiff = _packdata.SingleMaxVoltage - _packdata.SingleMinVoltage;

                            // The status bytes are mapped by position. The third goes to
                            // GetFaultStr with 0 as its second argument. The first, second and
                            // optional sixth go to GetProtectStr. The fourth and fifth go to
                            // GetAlarmStr.
                            _packdata.ErrMsg = GetFaultStr(_BMLProtects, 0);
                            _packdata.ProtectMsg = GetProtectStr(_protects, _warningproects, _protects2);
                            _packdata.WarnningMsg = GetAlarmStr(_CANProtects, _CHKProtects);

                            // The record table's columns depend on the cell and temperature
                            // counts, so the GenBoardColumn message carries both counts. This
                            // branch only reads isGenedSaveRecordsCloumn and never sets it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(_packdata.SingleBMSVoltages.Count(), _packdata.Temperatures.Count()), "GenBoardColumn");

                            }
                            // BoardData is changed only on the dispatcher, and the ScrollLast1
                            // message is sent right after each add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(_packdata);
                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse error, such as a payload shorter than its counts require,
                            // clears IsReadBoardRecords. The partly built record is discarded.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, without RestoreStatus.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;

                case RT_ReadLocalTime:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] _packs = _rpack.Bytes;
                        string timeStamp = string.Empty;

                        // Unlike the record timestamps, month, day and time parts here are
                        // zero-padded with D2, so a month byte of 3 prints as 03. The payload
                        // needs at least six bytes.
                        timeStamp += (_packs[0] + 2000);
                        timeStamp += "-";
                        timeStamp += _packs[1].ToString("D2");
                        timeStamp += "-";
                        timeStamp += _packs[2].ToString("D2");
                        timeStamp += " ";
                        timeStamp += _packs[3].ToString("D2");
                        timeStamp += ":";
                        timeStamp += _packs[4].ToString("D2");
                        timeStamp += ":";
                        timeStamp += _packs[5].ToString("D2");
                        BmsInstance.BMSTime = timeStamp;
                        // The success flag is shown once the clock text has been set.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case RT_ReadProtect1://软件配置初始化
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgements in the settings sequence only report progress. A
                        // non-zero num hides the executing indicator and flashes ShowErr for two
                        // seconds, and ReadStatu is set to the step text on both outcomes, so the
                        // progress display advances even after a failure.
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step numbers follow the order of the whole sequence, not the case or
                        // code order. For example, 0xD4 reports step 4 while 0xD6 reports step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case RT_ReadProtect1_1:
                    if (_rpack.Bytes != null)
                    {
                        // Read replies show the same failure flash, but the payload below is still
                        // decoded when num is non-zero.
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        // A cell-voltage threshold block has one enable byte, three big-endian
                        // 16-bit values (warning, protection, recovery) and one delay byte, so the
                        // payload needs at least 8 bytes.
                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = _packs[_index++] != 0;//prot1_is_enable   use/disuse

                        // Any non-zero enable byte counts as enabled.
                        UInt16 warnningCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);

                        // Thresholds are divided by 1000 and shown with three decimals, so a raw
                        // 3650 becomes "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warnningCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protectCellV / 1000.0, 3)).ToString("F3"));

                        // The recovery threshold uses the same 1/1000 scale and three-decimal text
                        // as the warning and protection values.
                        UInt16 protectionRecoveryCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellV / 1000.0, 3)).ToString("F3"));

                        byte protectionDelay = (byte)_packs[_index++];
                        // The delay byte is multiplied by 100, so a byte of 5 is shown as 500.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                case RT_ReadProtect2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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

                case RT_ReadProtect2_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 2 uses the same five-field layout and scaling, written into
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = _packs[_index++] != 0;//prot1_is_enable   use/disuse

                        UInt16 warnningCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warnningCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protectCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectionRecoveryCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellV / 1000.0, 3)).ToString("F3"));

                        byte protectionDelay = (byte)_packs[_index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                case RT_ReadProtect3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // 0xD4 acknowledges step 4 of the write sequence, although its form index
                        // is 2.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case RT_ReadProtect3_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // FormCfg1[2] is filled by the (4/15) read, and FormCfg1[3] by the (3/15)
                        // read further down, so form order and step order differ.
                        BmsInstance.FormCfg1[2].IsEnable = _packs[_index++] != 0;
                        UInt16 warnningCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warnningCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protectCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectionRecoveryCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellV / 1000.0, 3)).ToString("F3"));

                        byte protectionDelay = (byte)_packs[_index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                case RT_ReadProtect2_2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect2_3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Fills FormCfg1[3] with the same five-field layout as the other
                        // cell-voltage blocks.
                        BmsInstance.FormCfg1[3].IsEnable = _packs[_index++] != 0;
                        UInt16 warnningCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warnningCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protectCellV / 1000.0, 3)).ToString("F3"));

                        UInt16 protectionRecoveryCellV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellV / 1000.0, 3)).ToString("F3"));

                        byte protectionDelay = (byte)_packs[_index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                case RT_ReadProtect4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect4_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 5 fills BmsCfgs[0]: an enable byte, then a 16-bit current and a
                        // 16-bit delay stored raw, then a one-byte recovery delay multiplied by
                        // 100.
                        BmsInstance.BmsCfgs[0].IsEnable = _packs[_index++] != 0;
                        UInt16 _ProtectionCurrent = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(_ProtectionCurrent);

                        UInt16 _ProtectionCurrentDelay = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(_ProtectionCurrentDelay);

                        byte _ProtectionCurrentRecoveryDelay = _packs[_index++];
                        // Only one byte is read here, so a value of 3 becomes 300.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(_ProtectionCurrentRecoveryDelay * 100);
                    }
                    break;
                case RT_ReadProtect5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect5_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 6 fills BmsCfgs[2] entries 0 to 2. The current and delay are read
                        // as signed 16-bit and stored as magnitudes, so 0xFF38 (-200) is shown as
                        // 200.
                        BmsInstance.BmsCfgs[2].IsEnable = _packs[_index++] != 0;

                        Int16 _ProtectionCurrent = (Int16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(_ProtectionCurrent));

                        Int16 _ProtectionCurrentDelay = (Int16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(_ProtectionCurrentDelay));

                        UInt16 _ProtectionCurrentRecoveryDelay = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        // This recovery delay is two bytes, unlike the one-byte field in step 5,
                        // and is also multiplied by 100.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_ProtectionCurrentRecoveryDelay * 100);
                    }
                    break;
                case RT_ReadProtect6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect6_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // A temperature block carries two threshold sets behind one enable byte.
                        // The first fills FormCfg2[0] and the second fills FormCfg2[2], which
                        // copies the same enable flag. The payload needs at least 13 bytes.
                        BmsInstance.FormCfg2[0].IsEnable = _packs[_index++] != 0;

                        UInt16 warnningCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        // Temperature thresholds are divided by 10, rounded to two places, offset
                        // by 273 and shown with two decimals, so a raw 3381 becomes "65.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(warnningCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protectCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own in this frame, so it mirrors
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 warnningCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(warnningCellTemp2 / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(protectCellTemp2 / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case RT_ReadProtect6_2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect6_3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 10 uses the same two-set layout for FormCfg2[1] and FormCfg2[3],
                        // with FormCfg2[3] mirroring the enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = _packs[_index++] != 0;
                        UInt16 warnningCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(warnningCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protectCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 warnningCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(warnningCellTemp2 / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(protectCellTemp2 / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case RT_ReadProtect7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect7_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;

                        // Step 7 has no enable byte. A signed 16-bit balance-start difference is
                        // stored as its magnitude, then a rate byte is multiplied by 25, so a byte
                        // of 4 becomes 100.
                        Int16 _BalanceOpenDiff = (Int16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(_BalanceOpenDiff));

                        byte _BalanceRateSet = _packs[_index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_BalanceRateSet * 25);
                    }
                    break;

                case RT_ReadProtect8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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

                case RT_ReadProtect8_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;

                        // Only the first byte is read and multiplied by 25 into
                        // BmsCfgs[2].Configs[5]. _index is not advanced because no field follows.
                        byte _BalanceTime = _packs[_index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_BalanceTime * 25);
                    }
                    break;
                case RT_ReadProtect9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // 0xA8 acknowledges step 13 of the write sequence, and its read partner is
                        // 0xA0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case RT_ReadProtect9_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;

                        // Step 13 fills BmsCfgs[3] entries 2 and 3: a voltage scaled by 1/1000 and
                        // a raw 16-bit count.
                        UInt16 _batV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(_batV / 1000.0);

                        UInt16 _cycleTimes = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(_cycleTimes);
                    }
                    break;
                case RT_ReadProtect10:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect10_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 12 fills BmsCfgs[3] entries 0 and 1: a voltage scaled by 1/1000 and
                        // a raw 16-bit time value.
                        UInt16 _fullV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(_fullV / 1000.0);

                        UInt16 _fullTime = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(_fullTime);
                    }
                    break;
                case RT_ReadProtect11:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect11_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 8 fills BmsCfgs[1]: a rated voltage scaled by 1/1000, a raw 16-bit
                        // rated capacity, then a one-byte cell count.
                        UInt16 _ratedV = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(_ratedV / 1000.0);

                        UInt16 _ratedCap = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(_ratedCap);

                        byte _cellsNum = _packs[_index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(_cellsNum);
                    }
                    break;

                case RT_ReadProtect12:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect12_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Step 14 has a single temperature set for FormCfg2[4], using the same
                        // divide-by-10, minus-273 conversion.
                        BmsInstance.FormCfg2[4].IsEnable = _packs[_index++] != 0;

                        UInt16 warnningCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(warnningCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protectCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case RT_ReadProtect13:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final write acknowledgement ends the sequence. ShowExecuting is
                        // cleared on both outcomes and ReadStatu is emptied, so no (15/15) text is
                        // ever shown.
                        BmsInstance.ShowExecuting = false;
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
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
                case RT_ReadProtect13_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final read clears the executing state up front, so its failure task
                        // only flashes ShowErr.
                        BmsInstance.ShowExecuting = false;
                        //执行命令
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;

                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // This block fills FormCfg2[6] first and FormCfg2[5] second, the reverse
                        // of steps 9 and 10, and FormCfg2[5] copies the enable flag of
                        // FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = _packs[_index++] != 0;

                        UInt16 warnningCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(warnningCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(protectCellTemp / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 warnningCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(warnningCellTemp2 / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(protectCellTemp2 / 10.0, 2) - 273)).ToString("F2"));

                        UInt16 protectionRecoveryCellTemp2 = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(protectionRecoveryCellTemp2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case RT_ReadSystemTime:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // Three big-endian 16-bit values are multiplied by 10 into SystemCfgs[5]
                        // entries 0 to 2, so a raw 6 becomes 60. Here SetValue is assigned as a
                        // property, not called as the method used by the settings configs.
                        UInt16 EEPROMRTi = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = EEPROMRTi * 10;
                        UInt16 EEPROMRTWi = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = EEPROMRTWi * 10;
                        UInt16 EEPROMRTGas = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = EEPROMRTGas * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case RT_ReadSystemCurrentCal:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;
                        // A single raw 16-bit value goes into SystemCfgs[3].Configs[0], and
                        // success is then flashed for one second.
                        UInt16 EEPROMCi = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = EEPROMCi;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case RT_ReadSystemCANProtocol:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] _packs = _rpack.Bytes;
                        int offset = 0;
                        // Exactly three bytes are required: the CAN protocol, the RS485 protocol
                        // and the mode, each stored as its raw byte. Any other length sets all
                        // three to -1.
                        if (_packs.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _packs[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _packs[offset++];
                            BmsInstance.ProtocolSetting.Mode = _packs[offset++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case RT_AllProtocol:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] _packs = _rpack.Bytes;
                        int offset = 0;
                        // Layout: a CAN count, that many one-byte protocol serials, an RS485
                        // count, then that many serials. Entries are appended to whatever the
                        // lists already hold, and both counts are stored as well.
                        byte CANProtocolNumber = _packs[offset++];
                        BmsInstance.CANProtocolNumber = CANProtocolNumber;
                        for (int i = 0; i < CANProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_packs[offset++]));
                        }
                        byte RS485ProtocolNumber = _packs[offset++];
                        BmsInstance.RS485ProtocolNumber = RS485ProtocolNumber;
                        for (int i = 0; i < RS485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_packs[offset++]));
                        }
                    }
                    break;
                case RT_ProtocolName:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _packs = _rpack.Bytes;
                        int offset = 0;
                        byte len = _packs[offset++];
                        // PACKCOMMAND carries three selectors. Byte 0 picks the text encoding (0
                        // for ASCII), byte 1 picks the list (1 for RS485, any other value for
                        // CAN), and byte 2 is the expected entry count. A payload count that
                        // differs from it discards the whole reply.
                        var isEnglish = _rpack.PACKCOMMAND[0] == 0x00;
                        if (len == _rpack.PACKCOMMAND[2])
                        {
                            var protocolItems = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < len; i++)
                            {
                                // Each entry is a protocol serial byte followed by a name that
                                // ends at a NUL byte or at the end of the payload. offset moves
                                // past the NUL, so the next entry starts right after it.
                                var protocolNumber = _packs[offset++];
                                string name = "";
                                if (isEnglish)
                                {
                                    while (offset < _packs.Length)
                                    {
                                        // ASCII names are built one character at a time until the
                                        // NUL is reached.
                                        string character = Encoding.ASCII.GetString(_packs, offset++, 1);
                                        if (character == "\0")
                                            break;
                                        name += character;
                                    }
                                }
                                else
                                {
                                    var charArr = new List<byte>();
                                    while (offset < _packs.Length)
                                    {
                                        var character = _packs[offset++];
                                        if (character == 0x00)
                                            break;
                                        charArr.Add(character);
                                    }

                                    // The hex text begins with E only when the first byte is
                                    // 0xE0–0xEF, which in UTF-8 opens a three-byte character. Such
                                    // names are decoded as UTF-8, and all others, including an
                                    // empty name, as GB2312.
                                    if (BitConverter.ToString(charArr.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(charArr.ToArray());//utf-8
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(charArr.ToArray());//gb2312
                                    }
                                }
                                // Names are matched to existing entries by serial, not by
                                // position. A serial missing from the list is skipped after its
                                // bytes are consumed, so 0x60 must have filled the list first.
                                var protocolItem = protocolItems.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                case RT_ReadSystemConfigProtocol:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _packs = _rpack.Bytes;
                        int offset = 0;
                        // Exactly two bytes are expected: the active CAN serial and the active
                        // RS485 serial. Each serial is turned into its index in the matching list;
                        // when no entry matches, that setting keeps its previous value.
                        if (_packs.Length == 2)
                        {
                            var CanProtocol = _packs[offset++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CanProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var RS485Protocol = _packs[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths, which differs from the -1 that the
                            // 0xEB reply stores for a frame of the wrong length.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // A payload of any other length marks both protocols as -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                case RT_ReadSystemInductance:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _packs = _rpack.Bytes;
                        int _index = 0;

                        // The first byte is read into bmsadr. The five big-endian 16-bit values
                        // after it go unscaled into SystemCfgs[8] entries 0 to 4.
                        var bmsadr = _packs[_index++];

                        UInt16 EEPROMi = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = EEPROMi;

                        UInt16 EEPROMH = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = EEPROMH;
                        UInt16 EEPROMM = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = EEPROMM;
                        UInt16 EEPROML = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = EEPROML;

                        UInt16 EEPROMCi = (UInt16)((_packs[_index++] << 8) + _packs[_index++]);
                        BmsInstance.SystemCfgs[8].Configs[4].SetValue = EEPROMCi;
                    }
                    break;

                case RT_ReadSystemInstruction:
                    if (_rpack.Bytes != null)
                    {
                        // Like the 0x90 reply, this resets the selected pack's communication
                        // counter and raises Analysed. It never calls RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            // 执行失败界面
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] _packs = _rpack.Bytes;
                            int offset = 0;
                            // A zero first byte reads as an external clock and any other value as
                            // internal. A zero second byte means normal MCU status. The next two
                            // bytes form the operating hours as an unsigned value, so 0x01 0x2C
                            // gives "300".
                            BmsInstance.MCUFreqClockType = _packs[offset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = _packs[offset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort hours = (ushort)((_packs[offset++] << 8) + _packs[offset++]);
                            BmsInstance.InternalMCUOperatingTime = hours.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                case RT_WriteToFactory:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Success or failure is shown only when num is 0, the payload is longer
                        // than 25 bytes and it starts with 0xE5. Every other reply gets only
                        // RestoreStatus, with no flag shown.
                        if (_rpack.num == 0)
                        {
                            byte[] _packs = _rpack.Bytes;
                            if (_packs.Length > 25 && _packs[0] == 0xE5)
                            {
                                // The first 25 payload bytes must equal this fixed table, whose
                                // last entry is a colon, for success; any mismatch flashes
                                // ShowErr.
                                byte[] _rpack_map = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, (byte)':' };

                                if (_packs.Take(25).SequenceEqual(_rpack_map))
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

                default:
                    if (_rpack.Bytes != null)
                    {
                        // Command codes without a case of their own are judged only by num.
                        // Non-zero flashes ShowErr for two seconds, and zero flashes ShowSuccess
                        // for one. A null payload shows neither flag and skips RestoreStatus.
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

        // Command codes of the replies AnalyseData decodes, as the other RENNOLIA versions decode the same replies
        // (the "(n/15)" setting steps in the same order).
        private const byte PC_UpdateCMD = 0x63;
        /// <summary>
        /// Case labels in one switch must be unique, so any new code must differ from every value
        /// listed here, including 0x00.
        /// </summary>
        private const byte RequestOldVersion = 0x00;
        private const byte RT_ReadPackInfo = 0x90;
        /// <summary>
        /// 0x42 and 0x44 are the live monitoring replies, and 0x44 applies its alarms only to the
        /// lists 0x42 has built.
        /// </summary>
        private const byte RT_ReadAnalog = 0x42;
        private const byte RT_ReadProtectStatus = 0x44;
        private const byte RT_ReadVersions = 0xC1;
        private const byte RT_ReadInfos = 0xC2;
        private const byte RT_ReadPCBVersionsInfos = 0xC6;
        /// <summary>
        /// Each 0xA1 reply carries one stored record, appended to BoardData until an empty or
        /// malformed reply clears IsReadBoardRecords.
        /// </summary>
        private const byte RT_ReadBoardRecords = 0xA1;
        private const byte RT_ReadLocalTime = 0xB1;
        /// <summary>
        /// Settings codes come in pairs: the first of each pair is the write acknowledgement, which
        /// only reports progress, and the second is the read reply, which decodes the payload.
        /// </summary>
        private const byte RT_ReadProtect1 = 0xD0;
        private const byte RT_ReadProtect1_1 = 0xD1;
        private const byte RT_ReadProtect2 = 0xD2;
        private const byte RT_ReadProtect2_1 = 0xD3;
        private const byte RT_ReadProtect3 = 0xD4;
        private const byte RT_ReadProtect3_1 = 0xD5;
        private const byte RT_ReadProtect2_2 = 0xD6;
        private const byte RT_ReadProtect2_3 = 0xD7;
        private const byte RT_ReadProtect4 = 0xD8;
        private const byte RT_ReadProtect4_1 = 0xD9;
        private const byte RT_ReadProtect5 = 0xDA;
        private const byte RT_ReadProtect5_1 = 0xDB;
        private const byte RT_ReadProtect6 = 0xDC;
        private const byte RT_ReadProtect6_1 = 0xDD;
        private const byte RT_ReadProtect6_2 = 0xDE;
        private const byte RT_ReadProtect6_3 = 0xDF;
        /// <summary>
        /// 0xE0 to 0xE7 cover steps 14, 7, 11 and the final step, so numeric order does not follow
        /// the (n/15) step order.
        /// </summary>
        private const byte RT_ReadProtect7 = 0xE2;
        private const byte RT_ReadProtect7_1 = 0xE3;
        private const byte RT_ReadProtect8 = 0xE4;
        private const byte RT_ReadProtect8_1 = 0xE5;
        /// <summary>
        /// This pair is not adjacent: write code 0xA8 pairs with read code 0xA0, both for step 13.
        /// </summary>
        private const byte RT_ReadProtect9 = 0xA8;
        private const byte RT_ReadProtect9_1 = 0xA0;
        private const byte RT_ReadProtect10 = 0xB5;
        private const byte RT_ReadProtect10_1 = 0xB6;
        private const byte RT_ReadProtect11 = 0xAE;
        private const byte RT_ReadProtect11_1 = 0xAF;
        private const byte RT_ReadProtect12 = 0xE0;
        private const byte RT_ReadProtect12_1 = 0xE1;
        private const byte RT_ReadProtect13 = 0xE6;
        private const byte RT_ReadProtect13_1 = 0xE7;
        /// <summary>
        /// 0xA6, 0xED and 0x7B fill SystemCfgs entries, while 0xEB fills ProtocolSetting; none of
        /// them report settings-sequence progress.
        /// </summary>
        private const byte RT_ReadSystemTime = 0xA6;
        private const byte RT_ReadSystemCurrentCal = 0xED;
        private const byte RT_ReadSystemCANProtocol = 0xEB;
        /// <summary>
        /// 0x60 must be handled before 0x61 and 0x62, because names and indices resolve only
        /// against serials that 0x60 has added to the lists.
        /// </summary>
        private const byte RT_AllProtocol = 0x60;
        private const byte RT_ProtocolName = 0x61;
        private const byte RT_ReadSystemConfigProtocol = 0x62;
        private const byte RT_ReadSystemInductance = 0x7B;
        private const byte RT_ReadSystemInstruction = 0x80;
        /// <summary>
        /// The 0xFF reply is checked against a fixed byte prefix rather than decoded into fields.
        /// </summary>
        private const byte RT_WriteToFactory = 0xFF;
    }
}
