/*
 * Decodes response frames from a battery management system reached over RS485 and writes the
 * results into the shared BmsInstance model that the UI binds to. AnalyseData is the single entry
 * point: it switches on the frame's command code and hands the payload to a per-command branch.
 * The branches cover live analog values, alarm and status bits, version strings, stored history
 * records, the device clock, protocol settings and a fifteen-step run of threshold configuration
 * reads and writes. Most successful branches end by resetting the per-pack counters in the
 * TaskManager. Collection changes that the UI observes are marshalled to the dispatcher thread,
 * and timed success or error flags are raised and cleared on background tasks.
 */
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Common;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model.Setting;
using System.Windows;
using System.ComponentModel.Design;
using System.Runtime.Remoting.Contexts;
using log4net;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class PACE_RS485_V10 : RS485Protocal
    {
        /// <summary>
        /// OT032_XH_485_HS004_V10 builds on this protocol with the BMS it serves.
        /// </summary>
        public PACE_RS485_V10(BMS bms)
        {
        }

        #region 已验证
        /// <summary>
        /// Handles one received frame. _rpack.cmd picks the branch, _rpack.Bytes holds the payload,
        /// and _rpack.num is nonzero when the device reports a failure. Every branch except 0xA1
        /// does nothing when Bytes is null. A branch that accepts the data usually clears the
        /// TaskManager counters for the selected pack and sets Analysed. A rejected analog or alarm
        /// frame instead increments errIndex and leaves Analysed untouched, so the caller can tell
        /// a parsed response from a discarded one.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The codes are plain byte values. Any code without its own case, including replies to
            // plain write commands, falls through to the default branch at the bottom.
            switch (_rpack.cmd)
            {
                case 0://旧协议版本查询使用的
                    // Version replies shorter than 20 bytes are ignored without touching any
                    // state. This branch also never updates the TaskManager counters.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        // Called before the version string is stored. The 0xFF branch and the
                        // default error branch call it as well.
                        GlobalMaster.RestoreStatus();

                        // Decodes the whole payload, not only the first 20 bytes, and then removes
                        // every NUL and space. Padding inside or around the text therefore
                        // disappears, and a payload of only padding stores an empty string.
                        BmsInstance.OldProtocol = $"{Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)}".Replace("\0", "").Replace(" ", "");

                    }
                    break;
                case 0x90://安装包数
                    if (_rpack.Bytes != null)
                    {
                        // The first byte is the number of installed packs. Because a byte cannot
                        // be negative, this test only rejects zero. A zero count returns before
                        // the packs are initialised and before the task counters are touched.
                        if (_rpack.Bytes[0] <= 0)
                        {
                            return;
                        }
                        // Sizes the per-pack collections from the reported count. The analog and
                        // alarm branches later index those collections with SelectPack - 1, so
                        // they rely on this having run first.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        //更新任务状态
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Along with the communication reset on the line above, this marks the
                        // response as analysed and zeroes the timeout count. Both counters are
                        // indexed by the SelectPack of SerialConnectViewModel, whereas the
                        // monitoring data below is indexed by BmsInstance.SelectPack - 1. The two
                        // pack numbers come from different objects.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the raw payload. Its second argument is true when the
                        // first PACKCOMMAND byte is 0xFF, and adr and InfoLen are passed through
                        // unchanged. Only packs[0] is read afterwards, so this branch handles one
                        // pack per frame.
                        PACKAnalog pACKAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (pACKAnalog != null && pACKAnalog.packs[0] != null)
                        {
                            // Plausibility check. The cell voltages are summed and the frame is
                            // discarded unless the sum lies within 80 to 120 percent of the
                            // reported pack voltage. For example, with PackAllVoltage 52000, any
                            // sum from 41600 to 62400 is accepted. A sum of 30000 is logged when
                            // logging is on, errIndex is incremented, and the method returns
                            // before any field is written.
                            double tempAll = 0;
                            foreach (double value in pACKAnalog.packs[0].SingleBatteryVoltages)
                            {
                                tempAll += value;
                            }
                            if (tempAll < (pACKAnalog.packs[0].PackAllVoltage * 0.8) ||
                                tempAll > (pACKAnalog.packs[0].PackAllVoltage * 1.2))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }

                                //更细任务状态
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Raw values are scaled on assignment. A PackAllVoltage of 52000
                            // becomes 52.0, and a PackCurrent of -1250 becomes -12.5 in the next
                            // line. SOH, SOC, cycles and both capacities are copied without
                            // scaling. SelectPack is treated as one-based here.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[0].PackFullyCapacity;
                            //更新单体电压
                            if (pACKAnalog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is an ObservableCollection bound to the UI, so it
                                // is rebuilt on the dispatcher thread. CheckBeginInvokeOnUI queues
                                // the work and returns, so the rebuild may finish after the rest
                                // of this branch, including CurrentMonitoringData, has already
                                // been assigned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before the list is cleared, the existing per-cell alarm and
                                    // balance flags are copied out so that the 0x44 alarm data
                                    // survives each analog refresh.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> tempBalanceds = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            tempAlarms.Add(item.Alarm);
                                            tempBalanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // The old flags are reused only when the old list had at
                                        // least as many cells as the new frame reports. With 16
                                        // old cells and 15 new ones, cells 1 to 15 keep their
                                        // flags. With 15 old cells and 16 new ones, every cell
                                        // starts again with alarm 0 and not balanced. Cell numbers
                                        // start at 1.
                                        for (int i = 0; i < pACKAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                                                                                             pACKAnalog.packs[0].SingleBatteryVoltages[i],
                                                                                                                             pACKAnalog.packs[0].BatteryNum <= tempAlarms.Count ? tempAlarms[i] : 0,
                                                                                                                             pACKAnalog.packs[0].BatteryNum <= tempBalanceds.Count ? tempBalanceds[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // With an empty list there is nothing to carry over, so
                                        // the cells are created with only their number and
                                        // voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pACKAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // The extremes come straight from the packet array, not from the
                                // UI collection. This avoids any dependence on the asynchronous
                                // rebuild above finishing first.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, and adding 1
                                // makes it one-based. If several cells share the extreme value,
                                // the lowest-numbered cell is reported. If every cell is equal,
                                // both indices are 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // Computed from the two fields just assigned. For example, a
                                // maximum of 3405 and a minimum of 3320 give a difference of 85 in
                                // the units of the cell voltages.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //更新环境温度
                            if (pACKAnalog.packs[0].TemperatureNum > 0)
                            {
                                // The temperature list is rebuilt on the dispatcher thread in the
                                // same way as the cell list, and with the same timing caveat.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm flags are kept by position here too. Unlike the cell
                                    // rule, each channel keeps its old alarm whenever its index
                                    // existed in the old list, so growing from 5 to 6 channels
                                    // keeps the first five alarms and gives the sixth alarm 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tempAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pACKAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two channels are special. The second to
                                            // last is labelled with the MOS header and the last
                                            // with the ENV header, and all earlier channels get
                                            // the numbered header. With TemperatureNum 6, channels
                                            // 1 to 4 are numbered, index 4 is MOS and index 5 is
                                            // ENV. With TemperatureNum 1, only the ENV branch
                                            // matches, for index 0.
                                            if (i < pACKAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings are tenths of a kelvin offset by
                                                // 2730, rounded to one decimal. For example, 2980
                                                // becomes (2980 - 2730) * 0.1 = 25.0, and 2700
                                                // becomes -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                                                                                          Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                          i < tempAlarms.Count() ? tempAlarms[i] : 0));
                                            }
                                            else if (i == pACKAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                                                                                          Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                          i < tempAlarms.Count() ? tempAlarms[i] : 0));
                                            }
                                            else if (i == pACKAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                                                                                         Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                          i < tempAlarms.Count() ? tempAlarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no previous channels there are no alarms to keep,
                                        // so the same labelling and conversion run with the
                                        // default alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pACKAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < pACKAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                                                                                          Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pACKAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                                                                                          Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pACKAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                                                                                         Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            //更新数据
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            //更新任务状态
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // This is the success path of the analog frame. It runs after the pack
                            // data and CurrentMonitoringData are set, and only when the voltage
                            // check passed.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack. The frame is
                            // dropped, errIndex is incremented, and the task counters are left
                            // unchanged.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            }
                            //更新任务状态
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44://告警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsed with the same extra arguments as the analog frame. The whole
                            // alarm branch is inside try, so any exception from parsing or
                            // indexing is logged when logging is on and counted in errIndex
                            // instead of leaving AnalyseData.
                            PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (pACKAlarms != null && pACKAlarms.packs[0] != null)
                            {
                                //总电压告警
                                BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation status bytes are turned into a per-cell
                                // flag array by BalancedStatus2Array. It is indexed with the same
                                // position as the cell alarms below.
                                bool[] balanceds = BalancedStatus2Array(new byte[]
                                {
                                    pACKAlarms.packs[0].EqualisationStates1,
                                    pACKAlarms.packs[0].EqualisationStates2
                                });
                                //单体电压告警
                                if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Cell alarms and balance flags are applied only when the
                                    // frame's alarm count equals the number of cells built from
                                    // the last 0x42 frame. On a mismatch, for example before any
                                    // analog frame has filled the list, the per-cell updates are
                                    // skipped, while the status bits below are still applied.
                                    for (int i = 0; i < pACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }
                                //更新温度告警
                                if (pACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    // Temperature alarms follow the same equal-count rule against
                                    // the temperature list built from the analog frame. The alarm
                                    // at position i goes to channel i.
                                    for (int i = 0; i < pACKAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pACKAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                #region 界面显示
                                // Bit 7 of ProtectStates2 drives FullyCharge. From
                                // InstructionsStates, bit 1 sets the charge MOS state, bit 2 the
                                // discharge MOS state, bit 7 the heater, bit 5 ACin and bit 0
                                // Limit.
                                BmsInstance.PackStates.FullyCharge = (pACKAlarms.packs[0].ProtectStates2 & 0b10000000) == 0b10000000;
                                BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0b10) == 0b10);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0b100) == 0b100);
                                BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[0].InstructionsStates & 0b10000000) == 0b10000000);
                                BmsInstance.PackStates.ACin = (pACKAlarms.packs[0].InstructionsStates & 0b100000) == 0b100000;
                                BmsInstance.PackStates.Limit = (pACKAlarms.packs[0].InstructionsStates & 0b1) == 0b1;
                                // The charge and discharge indicators come from the sign of the
                                // current stored by the last analog frame, not from this alarm
                                // frame. A current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates, bits 5 and 4 are inverted: a set bit disables
                                // the LED alarm or the limit. Bit 0 enables the beeper directly.
                                // For example, ControlStates 0b100001 gives LED alarm off, limit
                                // on and beeper on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pACKAlarms.packs[0].ControlStates & 0b100000) == 0b100000));
                                BmsInstance.PackStates.UpdateLimitEnable(!((pACKAlarms.packs[0].ControlStates & 0b10000) == 0b10000));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 0b1) == 0b1);

                                // The fault, protection and warning texts are stored per pack,
                                // one-based like the monitoring data. They are built by the same
                                // helpers that the 0xA1 history branch uses for its record bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);

                                // The selected pack's texts are copied into the Current
                                // properties, which hold the values for the pack now shown.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot initialisation. The first alarm frame after
                                // DefaultStatus becomes true writes the inverse of ControlStates
                                // bit 3 into the named system configuration entry and clears the
                                // flag. Later frames leave that entry alone until DefaultStatus is
                                // set again elsewhere.
                                if (DefaultStatus)
                                {
                                    // The key string is looked up as it stands in GlobalMaster. If
                                    // bit 3 is set, BValue becomes false.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pACKAlarms.packs[0].ControlStates & 0b1000) == 0b1000);
                                    DefaultStatus = false;
                                }
                                #endregion
                                //更细任务状态
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    // PACKAlarms produced no first pack. The frame is discarded
                                    // and counted like a failed analog frame.
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                //更新任务状态
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log line only when logging is
                            // enabled. The counting in errIndex happens either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，" + ex);
                            }
                            //更新任务状态
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #region 版本号
                case 0xC1://MCU软件版本信息
                    // The software version needs at least 20 payload bytes. Shorter payloads are
                    // ignored and do not update the task counters.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        //更新任务状态
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Only the first 20 bytes are decoded, and NULs and spaces are removed
                        // anywhere in them. A version padded with trailing zeros shrinks to its
                        // visible characters.
                        string strVersion = $"{Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)}".Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = strVersion;
                    }
                    break;
                case 0xC2://备注
                    // The remark reply needs at least 40 bytes before anything is parsed. This
                    // branch updates the task counters before decoding.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                    {
                        //更新任务状态
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // The number of characters to read is half of InfoLen. Characters 0 to 19
                        // form the hardware text and the rest form the pack text. For example,
                        // InfoLen 80 gives 40 characters: 20 go to BMSInfo and 20 to PACKInfo.
                        int totalBytes = _rpack.InfoLen / 2;                        
                        bool hasPack = false;
                        int packBytes = totalBytes - 20;                        

                        string hardversion = string.Empty;
                        string packversion = string.Empty;
                        // Each character is routed by position, not by content. With totalBytes 20
                        // or fewer, hasPack stays false and PACKInfo keeps its previous value.
                        for (int i = 0; i < totalBytes; i++)
                        {
                            if(i <= 19)
                            {
                                // The payload is decoded again for every character. ASCII decoding
                                // yields one character per byte, so Substring(i, 1) is the
                                // character at byte i.
                                string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                hardversion += temp;
                            }
                            else
                            {
                                hasPack = true;

                                if (i - 20 < packBytes)
                                {
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packversion += temp;
                                }
                            }
                        }
                        hardversion = $"{hardversion}".Replace("\0", "").Replace(" ", "");
                        // NULs and spaces are stripped from both parts separately, after they have
                        // been split. Padding in the hardware half therefore never spills into the
                        // pack half.
                        if (hasPack)
                        {
                            packversion = $"{packversion}".Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packversion;
                        }
                        BmsInstance.BMSInfo = hardversion;
                    }
                    break;
                #endregion
                #region 历史记录
                // Each 0xA1 reply carries one stored record and is appended to BoardData. The task
                // counters are reset first, for empty payloads as well.
                case 0xA1://历史数据
                    if (_rpack.Bytes != null)
                    {
                        //更新任务状态
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload ends record reading: IsReadBoardRecords is cleared and
                        // nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] pData = _rpack.Bytes;
                            // Each record is tagged with the pack selected when it arrived.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string strtime = String.Empty;
                            // Six bytes form the timestamp: year offset from 2000, then month,
                            // day, hour, minute and second. Unlike the 0xB1 clock reply, these
                            // fields are not zero-padded, so a minute byte of 7 prints as 7 rather
                            // than 07.
                            strtime += (pData[index++] + 2000).ToString();
                            strtime += "-";
                            strtime += pData[index++].ToString();
                            strtime += "-"; ;
                            strtime += pData[index++].ToString();
                            strtime += " ";
                            strtime += pData[index++].ToString();
                            strtime += ":";
                            strtime += pData[index++].ToString();
                            strtime += ":";
                            strtime += pData[index++].ToString();
                            data.DataTime = strtime;
                            // The row number is one more than the current count. The count is read
                            // on this thread, while the Add below is queued to the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            {//电池电压
                                // A count byte precedes the cell voltages. Each voltage then takes
                                // two bytes.
                                int n = pData[index++];
                                for (int i = 0; i < n; i++)
                                {
                                    // Big-endian unsigned pairs stored as raw numbers without
                                    // scaling. For example, bytes 0x0D 0x48 give 3400.
                                    data.SingleBMSVoltages.Add((double)((pData[index++] << 8) + pData[index++]));
                                }
                            }
                            {
                                //环境温度
                                int n = pData[index++];
                                for (int i = 0; i < n; i++)
                                {
                                    // Same tenths-of-kelvin format as the live analog data. For
                                    // example, bytes 0x0B 0xA4 are 2980, and (2980 - 2730) / 10.0
                                    // gives 25.0.
                                    double temperatur = (((ushort)((pData[index++] << 8) + pData[index++])) - 2730) / 10.0;
                                    data.Temperatures.Add(temperatur);
                                }
                            }
                            // The current is read as a signed 16-bit value before scaling. For
                            // example, bytes 0xFF 0x38 become -200, which is -2.0, so discharge
                            // shows as negative.
                            data.Current = (short)((pData[index++] << 8) + pData[index++]) / 100.0;
                            // The total voltage is unsigned and divided by 1000. For example, 0xCB
                            // 0x20 is 52000, which becomes 52.0.
                            data.TotalVoltage = (((ushort)((pData[index++] << 8) + pData[index++]))) / 1000.0;//总电压 mV
                            // Both capacities are unsigned pairs multiplied by 10. For example, a
                            // raw 1000 is stored as 10000.
                            data.RemainingCapacity = (((ushort)((pData[index++] << 8) + pData[index++]))) * 10;
                            data.FullCapacity = (((ushort)((pData[index++] << 8) + pData[index++]))) * 10;
                            // The SOC is the remaining to full ratio as a rounded whole percent,
                            // clamped into 0 to 100. A remaining capacity above the full capacity
                            // still shows 100.
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow in fixed order. Their use below is not
                            // positional: add feeds the fault text, pf and qi the protection text,
                            // and adr and and the warning text.
                            byte pf = pData[index++];
                            byte qi = pData[index++];
                            byte add = pData[index++];
                            byte adr = pData[index++];
                            byte and = pData[index++];
                            byte bms = 0;
                            // A sixth status byte is optional. It is read only if the payload has
                            // one more byte. Otherwise it stays 0 and the protection text is built
                            // as if no bits were set.
                            if (pData.Count() >= (index + 1))
                            {
                                bms = pData[index++];
                            }                          

                            // Enumerable.Max throws on an empty sequence, so a record with a cell
                            // count of zero lands in the catch below and stops record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            // These are the same helpers as in the live alarm branch. In
                            // GetProtectStr, the optional trailing byte takes the place that
                            // InstructionsStates has there.
                            data.ErrMsg = GetFaultStr(add);
                            data.ProtectMsg = GetProtectStr(pf, qi, bms);
                            data.WarnningMsg = GetAlarmStr(adr, and);

                            // While the record grid columns are not yet generated, each record
                            // sends the cell and temperature counts under the GenBoardColumn
                            // token. This branch does not set the flag itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is appended on the UI thread, and then ScrollLast1 is
                            // sent, presumably so the view follows the newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });


                        }
                        catch (Exception)
                        {
                            // Any parse failure, such as a payload shorter than its counts
                            // require, stops record reading. Nothing is logged and errIndex is not
                            // touched.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also stops record reading. Unlike the empty case, it
                        // returns without updating the task counters.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                #endregion
                #region 时间
                // Reads the device clock. Six bytes give year offset from 2000, month, day, hour,
                // minute and second.
                case 0xB1://读取机器时间
                    if (_rpack.Bytes != null)
                    {
                        //更新任务状态
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] temp = _rpack.Bytes;
                        string strtime = String.Empty;
                        // Every field after the year is padded to two digits. For example, bytes
                        // 24, 3, 5, 9, 7, 0 give 2024-03-05 09:07:00.
                        strtime += (temp[0] + 2000).ToString();
                        strtime += "-";
                        strtime += (temp[1]).ToString("D2");
                        strtime += "-";
                        strtime += (temp[2]).ToString("D2");
                        strtime += " ";
                        strtime += (temp[3]).ToString("D2");
                        strtime += ":";
                        strtime += (temp[4]).ToString("D2");
                        strtime += ":";
                        strtime += (temp[5]).ToString("D2");
                        BmsInstance.BMSTime = strtime;
                        // The success flag is held for one second on a pool thread and then
                        // cleared. The UI thread is not blocked by the sleep.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                #endregion
                #region 屏蔽配置
                // The configuration commands come in pairs: the even code acknowledges a write
                // step and the odd code answers the matching read step. Each step of fifteen
                // updates ReadStatu. The step numbers do not follow the code order. For example,
                // D6/D7 is step 3 and D4/D5 is step 4, and E6/E7 closes the sequence.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A nonzero num means the device rejected the step. The executing flag is
                        // dropped and an error flag is shown for two seconds on a background task.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // The progress text advances even after an error, so the displayed step
                        // reflects the last reply received, not the last success.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read step 1 fills the first FormCfg1 row. The layout is an enable byte, three
                // big-endian unsigned values and a delay byte, 8 bytes in all.
                case 0xD1:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        // The warning, protect and recovery values are divided by 1000 and shown
                        // with three decimals. For example, bytes 0x0E 0x10 are 3600, which shows
                        // as "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)val1 / 1000, 3).ToString("F3"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)val2 / 1000, 3).ToString("F3"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)val3 / 1000, 3).ToString("F3"));
                        byte val4 = temp[index++];
                        // The delay byte is multiplied by 100. For example, 5 is shown as "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2. It is handled like D0.
                case 0xD2:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Read step 2 has the same 8-byte layout and scaling as D1 but fills FormCfg1[1].
                case 0xD3:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)val1 / 1000, 3).ToString("F3"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)val2 / 1000, 3).ToString("F3"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)val3 / 1000, 3).ToString("F3"));
                        byte val4 = temp[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 4, though it comes earlier in code order than D6,
                // which is step 3.
                case 0xD4:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read step 4 uses the D1 layout and fills FormCfg1[2].
                case 0xD5:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)val1 / 1000, 3).ToString("F3"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)val2 / 1000, 3).ToString("F3"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)val3 / 1000, 3).ToString("F3"));
                        byte val4 = temp[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 3.
                case 0xD6:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Read step 3 uses the D1 layout and fills FormCfg1[3], the last of the four
                // FormCfg1 rows read here.
                case 0xD7:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)val1 / 1000, 3).ToString("F3"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)val2 / 1000, 3).ToString("F3"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)val3 / 1000, 3).ToString("F3"));
                        byte val4 = temp[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read step 5 fills BmsCfgs[0] through the SetValue method, not through the string
                // setters of the form rows.
                case 0xD9:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // The layout is an enable byte, two unsigned 16-bit values stored raw into
                        // Configs[0] and [1], and a byte multiplied by 100 into Configs[2]. For
                        // example, a final byte of 10 becomes 1000.
                        BmsInstance.BmsCfgs[0].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                        byte val3 = temp[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read step 6 fills BmsCfgs[2]. Its two 16-bit values are read as signed numbers.
                case 0xDB:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = temp[index++] == 0 ? false : true;
                        // Only the magnitude is stored. For example, bytes 0xFF 0x9C are -100, and
                        // 100 is passed to SetValue. This keeps the stored values positive
                        // regardless of the sign on the wire.
                        short val1 = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val1));
                        short val2 = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val2));
                        byte val3 = temp[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read step 9 sets two FormCfg2 rows from one frame: an enable byte, then three
                // values for row 0 and three for row 2, 13 bytes in all.
                case 0xDD:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        // Temperatures are sent in tenths of a kelvin. They are divided by 10,
                        // rounded to two decimals and shifted by 273. For example, 3230 becomes
                        // 323.0 - 273 = 50.00, shown as "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)val1 / 10, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)val2 / 10, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)val3 / 10, 2) - 273).ToString("F2"));

                        // The frame has a single enable byte, so row 2 always mirrors row 0's
                        // enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        ushort val4 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)val4 / 10, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)val5 / 10, 2) - 273).ToString("F2"));
                        ushort val6 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)val6 / 10, 2) - 273).ToString("F2"));

                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read step 10 pairs FormCfg2 rows 1 and 3 in the same 13-byte layout as DD.
                case 0xDF:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)val1 / 10, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)val2 / 10, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)val3 / 10, 2) - 273).ToString("F2"));


                        // Row 3 takes row 1's enable state, because the frame carries only one
                        // enable byte.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort val4 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)val4 / 10, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)val5 / 10, 2) - 273).ToString("F2"));
                        ushort val6 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)val6 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read step 7 has no enable byte. It is two groups of a signed 16-bit value and a
                // byte, applied to BmsCfgs[2] first and BmsCfgs[0] second.
                case 0xE3:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // As in DB, the magnitude of the signed value is stored.
                        short val4 = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val4));
                        byte val5 = temp[index++];
                        // The byte is multiplied by 25. For example, 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val5 * 25);

                        short val1 = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(val1));
                        byte val2 = temp[index++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(val2 * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // Read step 11 carries a single byte, multiplied by 25 into BmsCfgs[2].Configs[5].
                case 0xE5:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        byte val5 = temp[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(val5 * 25);
                    }
                    break;
                // Write acknowledgement for step 13. Its read counterpart is A0, not A9.
                case 0xA8:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read step 13 has two unsigned values. The first is divided by 1000 into
                // BmsCfgs[3].Configs[2], and the second is stored raw into Configs[3].
                case 0xA0:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        // For example, 0x0C 0x80 is 3200, which is stored as 3.2.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)val1 / 1000);
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read step 12 has the same layout as A0 but targets BmsCfgs[3].Configs[0] and
                // [1], the other half of that group.
                case 0xB6:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)val1 / 1000);
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read step 8 fills BmsCfgs[1]. It has two unsigned values and a byte, with no
                // enable byte.
                case 0xAF:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)val1 / 1000);
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                        byte val3 = temp[index++];
                        // Unlike the byte fields of D9 and DB, this byte is passed on unscaled.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(val3);
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read step 14 fills only FormCfg2[4], using the enable byte and three
                // temperatures in the DD format.
                case 0xE1:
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
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)val1 / 10, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)val2 / 10, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)val3 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // The final write acknowledgement. It always clears ShowExecuting, even without an
                // error, and empties the progress text, which ends the write sequence.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Placed before the num check so the executing indicator goes away on
                        // success as well as on failure.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Clearing ReadStatu removes the step counter from the view once the last
                        // reply has arrived.
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                // The final read step. It ends the read sequence like E6 and then parses FormCfg2
                // rows 6 and 5 in the 13-byte DD layout.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = String.Empty;

                        byte[] temp = _rpack.Bytes;
                        int index = 0;

                        // Row 6 is read first here, and row 5 takes its enable state. This is the
                        // reverse order of DD and DF.
                        BmsInstance.FormCfg2[6].IsEnable = temp[index++] == 0 ? false : true;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)val1 / 10, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)val2 / 10, 2) - 273).ToString("F2"));
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)val3 / 10, 2) - 273).ToString("F2"));

                        // This is a shared enable, as in the other paired FormCfg2 reads.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort val4 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)val4 / 10, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)val5 / 10, 2) - 273).ToString("F2"));
                        ushort val6 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)val6 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // Sets three SystemCfgs[5] values. There is no num check, so a reply with a
                // payload always shows success.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        // Here SetValue is assigned as a property, unlike the SetValue method
                        // calls on BmsCfgs. Each raw value is multiplied by 10. For example, 500
                        // becomes 5000.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
                        ushort val2 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
                        ushort val3 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;
                        // This one-second success pulse is the same one used for the clock reply.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Stores one raw unsigned value in SystemCfgs[3].Configs[0] and shows success.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        ushort val1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Reads the protocol selection. It expects exactly three bytes, in the order CAN
                // protocol, RS485 protocol and mode.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] temp = _rpack.Bytes;

                        int index = 0;
                        // The payload length must match exactly. Two or four bytes are both
                        // treated as invalid.
                        if (temp.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = temp[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = temp[index++];
                            BmsInstance.ProtocolSetting.Mode = temp[index++];
                        }
                        else
                        {
                            // -1 in all three fields marks a reply whose length was not three.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion
                #region
                // Its status is restored in every non-null case. Success or error is then decided
                // only for num 0 replies with more than 25 bytes whose first byte is 0xE5.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {                       
                        // Runs before the payload is checked, so even unmatched or shorter replies
                        // restore status. This branch never updates the TaskManager counters.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] temp = _rpack.Bytes;
                            // Replies of 25 bytes or fewer, or those starting with any other byte,
                            // produce no success or error flag at all.
                            if (temp.Length > 25 && temp[0] == 0xE5)
                            {
                                byte[] resultSamePrex = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes must equal the fixed table exactly. Any
                                // difference within them shows the two-second error flag instead
                                // of the success flag.
                                if (temp.Take(25).SequenceEqual(resultSamePrex))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1 * 1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    // The error flag is held for two seconds, twice as long as the
                                    // success flag.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2 * 1000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }

                    }
                    break;
                #endregion
                // Catches every code without its own case, such as plain write replies.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // On a device error, status is restored and the error flag is shown, and
                        // the method returns without updating the task counters. A caller waiting
                        // on Analysed will not see this reply as handled.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2 * 1000);
                                BmsInstance.ShowErr = false;
                            });
                            // Returning here skips the success pulse below, so only one of the two
                            // flags is raised per reply.
                            return;
                        }
                        //更新任务状态
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // On success the task counters are cleared first, and then the one-second
                        // success flag is shown. Status is not restored on this path, unlike the
                        // error path above.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }

        #endregion
    }
}
