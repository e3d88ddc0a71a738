/*
 * Decodes reply frames from the battery board, choosing a decoder by command byte, and writes the
 * results into the shared BmsInstance model that the monitoring and settings views bind to. Live
 * monitoring relies on two replies in turn: the analog reply rebuilds the cell and temperature
 * lists for the selected pack, and the alarm reply then annotates those same list entries, so
 * alarms are applied only once the list sizes match. Parameter reads come back as a numbered
 * sequence of replies, and each one fills a single settings group and updates a progress label.
 * Many other replies only raise a success or error flag for one or two seconds from a background
 * task. Rejected monitoring frames are logged when logging is enabled and counted in the task
 * manager's errIndex.
 */
using System;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Interface;
using LorlaTec.Common;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Collections.ObjectModel;
using System.Linq;
using LorlaTec.Abstract;
using System.Dynamic;

using Newtonsoft.Json;
namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// D&M---PACE--RS485协议
    /// </summary>
    public partial class DM_PACE_RS485_V15 : RS485Protocal
    {
        #region 解析接收到的数据

        /// <summary>
        /// 解析接收到的数据包
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte of the received pack selects the decoder. Every branch reads from
            // _rpack.Bytes, and nearly all of them do nothing when it is null.
            switch (_rpack.cmd)
            {
                //通讯协议
                case 0x00:
                    {
                        // The protocol string is taken only from payloads of at least 20 bytes.
                        // Shorter replies leave OldProtocol unchanged.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // removed, so padded text such as "V1.5  \0\0" is stored as "V1.5".
                            var protocolVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = protocolVersion;
                        }
                    }
                    break;


                //扫描在线电池组
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The first payload byte is the number of packs online. A count of 0
                            // returns early, so the pack list and the task manager counters stay
                            // as they were.
                            var count = _rpack.Bytes[0];
                            if (count <= 0)
                            {
                                // Returning here also skips the counter resets below, so the task
                                // manager does not treat this reply as analysed.
                                return;
                            }
                            BmsInstance.InitPACKS(count);
                            // The per-pack communication and timeout counters are cleared for the
                            // pack chosen in the serial connection view, and Analysed marks the
                            // reply as consumed. The alarm reply resets the same three values on
                            // success.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                //模拟量
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog decodes the analog block. The second argument is true
                            // when the first PACKCOMMAND byte is 0xFF, and the address, info
                            // length and IsTN setting are passed through as received.
                            var packAnalogs = PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen, isDM: true, BmsInstance.IsTN);
                            // A null result, or a null first pack entry, is handled in the else
                            // branch below as a length error.
                            if (packAnalogs != null && packAnalogs.packs[0] != null)
                            {
                                // The cell voltages are summed so the reported pack voltage can be
                                // checked against them before anything is stored.
                                var cellVoltageSum = 0d;
                                foreach (var item in packAnalogs.packs[0].SingleBatteryVoltages)
                                {
                                    cellVoltageSum += item;
                                }
                                // Frames whose cell sum lies outside 80% to 120% of the reported
                                // pack voltage are dropped. For example, 16 cells of 3300 sum to
                                // 52800. A reported pack voltage of 40000 gives an upper bound of
                                // 48000, so that frame is dropped. A reported value of 50000 gives
                                // a band of 40000 to 60000, so that frame passes.
                                if (cellVoltageSum < packAnalogs.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalogs.packs[0].PackAllVoltage * 1.2)
                                {
                                    //丢弃不正确的数据
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        // The rejection is written to the log only when the system
                                        // config enables logging. The error counter below is
                                        // incremented either way.
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts rejected frames. The return skips the status
                                    // restore and all model updates, so the previous monitoring
                                    // values stay on screen.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                // Values go into the entry for the selected pack. SelectPack is
                                // 1-based, hence the minus one. Pack voltage is divided by 1000
                                // and current by 100, so raw 52800 becomes 52.8 and raw -250
                                // becomes -2.5. SOH, SOC, cycles and capacities are copied
                                // unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalogs.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalogs.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalogs.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalogs.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalogs.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalogs.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalogs.packs[0].PackFullyCapacity;
                                // The cell list is rebuilt only when the frame reports at least
                                // one cell. A count of zero leaves the previous list and the
                                // max/min statistics untouched.
                                if (packAnalogs.packs[0].BatteryNum > 0)
                                {
                                    // The observable collection is rebuilt on the UI thread
                                    // because views bind to it. The call may only queue the work,
                                    // which is why the statistics below are computed from the
                                    // decoded array and not from the collection, which may not be
                                    // updated yet.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When a list already exists, the alarm and balance flags
                                        // that the alarm reply wrote into it are copied out before
                                        // clearing. The rebuilt entries then keep those flags
                                        // until the next alarm reply arrives.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // These two temporary collections keep the old flags
                                            // in cell order, so position i still belongs to cell
                                            // i+1 after the clear.
                                            ObservableCollection<PACKData.AlarmEnum> BatteryAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> BatteryBalanceds = new ObservableCollection<bool>();
                                            foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                BatteryAlarms.Add(battery.Alarm);
                                                BatteryBalanceds.Add(battery.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Each rebuilt cell is numbered from 1. Saved flags
                                            // are reused only when the new cell count does not
                                            // exceed the saved count. For example, 16 saved
                                            // entries and 16 new cells keep their flags, but 20
                                            // new cells all start as OK and not balanced.
                                            for (var i = 0; i < packAnalogs.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, packAnalogs.packs[0].SingleBatteryVoltages[i], packAnalogs.packs[0].BatteryNum <= BatteryAlarms.Count ? BatteryAlarms[i] : PACKData.AlarmEnum.OK, packAnalogs.packs[0].BatteryNum <= BatteryBalanceds.Count ? BatteryBalanceds[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // With an empty list there is nothing to carry over,
                                            // so cells are created with their default alarm and
                                            // balance state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (var i = 0; i < packAnalogs.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, packAnalogs.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Max and min come straight from the decoded voltage array.
                                    // Their 1-based positions come from Array.IndexOf, which
                                    // returns the first match, so when two cells share the highest
                                    // voltage the lower cell number is reported.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalogs.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalogs.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalogs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalogs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The difference is max minus min in the raw cell units. For
                                    // example, 3350 and 3290 give 60.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures are rebuilt the same way as cells: on the UI
                                // thread, and only when at least one sensor is reported.
                                if (packAnalogs.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Existing temperature alarms are copied out first and
                                        // reused by position. An entry whose position did not
                                        // exist in the old list starts as OK.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> TemperatureAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                TemperatureAlarms.Add(temperature.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two sensors are labelled MOS and
                                            // environment, and all earlier ones get the numbered
                                            // header. With 6 sensors, indices 0 to 3 become header
                                            // 1 to header 4, index 4 is MOS and index 5 is
                                            // environment. With a single sensor, index 0 matches
                                            // only the last branch and is labelled environment.
                                            for (var i = 0; i < packAnalogs.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packAnalogs.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw values are tenths of a kelvin offset by 2730.
                                                    // Raw 2980 therefore gives (2980 - 2730) * 0.1 =
                                                    // 25.0 °C, rounded to one decimal.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packAnalogs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), TemperatureAlarms.Count() > i ? TemperatureAlarms[i] : PACKData.AlarmEnum.OK));
                                                }
                                                else if (i == packAnalogs.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalogs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), TemperatureAlarms.Count() > i ? TemperatureAlarms[i] : PACKData.AlarmEnum.OK));
                                                }
                                                else if (i == packAnalogs.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalogs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), TemperatureAlarms.Count() > i ? TemperatureAlarms[i] : PACKData.AlarmEnum.OK));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Same labelling and conversion as above, but without
                                            // alarm states, because there is no earlier list to
                                            // copy them from.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (var i = 0; i < packAnalogs.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packAnalogs.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packAnalogs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                                }
                                                else if (i == packAnalogs.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalogs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                                }
                                                else if (i == packAnalogs.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalogs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry so
                                // that bindings on the current pack refresh. This runs after the
                                // scalar fields are written, while the list rebuilds may still be
                                // queued on the UI thread.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // The status restore happens only after the frame has passed both
                                // the decode check and the voltage check.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                //丢弃不正确的数据
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                // A missing decode result is counted and dropped in the same way
                                // as a voltage mismatch.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                        }
                    }
                    break;
                //告警
                case 0x44:
                    {
                        // The alarm reply is processed only when a payload is present. A null
                        // payload is ignored without logging or counting.
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // PACKAlarms parses the alarm block from the raw bytes. Any
                                // exception thrown here or by the indexing that follows is caught
                                // below, logged and counted as a rejected frame.
                                var packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen, left: true);
                                if (packAlarms == null || packAlarms.packs[0] == null)
                                {
                                    //丢弃不正确的数据
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                // VAlarm takes the pack total-voltage alarm from this reply
                                // directly, before any list checks.
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // The balance bitmap format depends on the number of cells
                                // currently shown. Up to 16 cells use the two equalisation status
                                // bytes. Larger packs use the BalanceStatus_20S bytes, whose
                                // converter returns nullable flags.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count <= 16)
                                {
                                    var balanceds = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                    // Alarms and balance flags are written only when the displayed
                                    // list has exactly one entry per reported alarm. If the counts
                                    // differ, for example because the list has not yet been
                                    // rebuilt from an analog reply, the cells are skipped without
                                    // counting an error.
                                    if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (var i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                        }
                                    }
                                }
                                else
                                {
                                    var balanceds = BalancedStatus2ArrayBig(packAlarms.packs[0].BalanceStatus_20S.ToArray());
                                    if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (var i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                            // The flag is read with .Value. A null entry throws
                                            // InvalidOperationException, which the catch below
                                            // handles as a rejected frame.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i].Value;
                                        }
                                    }
                                }


                                // Temperature alarms follow the same exact-count rule, checked
                                // against the temperature list built from the analog reply.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (var i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Each flag masks one bit of a status byte decoded from this
                                // frame. For example, InstructionsStates 0x26 sets charge MOS,
                                // discharge MOS and charger present, and clears limit and heater.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;//保护状态2	b7	满充
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 2); //交换指令状态	b1	充电MOS状态
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 4);//交换指令状态	b2	放电MOS状态
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);//交换指令状态	b7	加热状态
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;//交换指令状态	b5	充电器接入状态(状态进场)
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;//交换指令状态	b0	限流状态       
                                // Charging and discharging are inferred from the sign of the
                                // current stored by the last analog reply, not from this frame.
                                // Zero current sets both flags to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // The LED and current-limit enables are inverted: a set bit 5 or
                                // bit 4 in the control state disables them. A set bit 0, by
                                // contrast, enables the buzzer alarm.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                // The fault, protection and warning texts are stored per pack and
                                // then copied to the Current properties the view binds to. The
                                // same text builders are used for history records in the 0xA1
                                // branch.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // The fire-extinguisher, voltage-difference charge and
                                // communication charge controls are shown only for packs with more
                                // than 16 cells. Their enables come from control bit 6 (inverted)
                                // and from bits 1 and 0 of equalisation state 1.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 16)
                                {
                                    BmsInstance.PackStates.ShowFireEx = true;
                                    BmsInstance.PackStates.UpdateFireExEnable((packAlarms.packs[0].ControlStates & 0x40) != 0x40);


                                    BmsInstance.PackStates.ShowVolDiffCHG = true;
                                    //电压MOS控制
                                    BmsInstance.PackStates.UpdateVolDiffCHGEnable((packAlarms.packs[0].EqualisationStates1 & 0x02) == 0x02);
                                    BmsInstance.PackStates.ShowCommCHG = true;
                                    //通讯MOS控制
                                    BmsInstance.PackStates.UpdateCommCHGEnable((packAlarms.packs[0].EqualisationStates1 & 0x01) == 0x01);
                                }
                                else
                                {
                                    // Packs with 16 or fewer cells hide these three controls and
                                    // leave their enable states as they were.
                                    BmsInstance.PackStates.ShowFireEx = false;
                                    BmsInstance.PackStates.ShowVolDiffCHG = false;
                                    BmsInstance.PackStates.ShowCommCHG = false;
                                }
                                // Each flag of the DM parameter block is turned into a localized
                                // status word from the resource table.
                                BmsInstance.DMParameter.GpsSignal = packAlarms.packs[0].DMPara.HasGps_bit0 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.SimCard = packAlarms.packs[0].DMPara.HasSim_bit1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.NetworkReg = packAlarms.packs[0].DMPara.IsNetActived_bit2 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.Tcp = packAlarms.packs[0].DMPara.IsTCPconnected_bit3 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ServerTimeOut = packAlarms.packs[0].DMPara.IsResponseTimeOut_bit4 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                // The network flag text is shown only when a SIM is detected.
                                // Otherwise the "none" text is used.
                                BmsInstance.DMParameter.NetWork = packAlarms.packs[0].DMPara.HasSim_bit1 ? packAlarms.packs[0].DMPara.NetFlag_bit6 : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ModuleStatus = packAlarms.packs[0].DMPara.IsModelRestart_bit7 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                // The signal level is shown as its plain number. The PASS/NG check
                                // below compares the same number.
                                BmsInstance.DMParameter.Signal = packAlarms.packs[0].DMPara.Signal.ToString();
                                // Bit 2 of GPS status 2 chooses between the fixed labels "Debug"
                                // and "Normal", which are not localized.
                                BmsInstance.DMParameter.TypeStr = (packAlarms.packs[0].DMPara.GPS_Status2 & 0x04) == 0x04 ? "Debug" : "Normal";
                                // Bits 0, 1 and 2 of GPS status 1 map to the GPS, SIM and module
                                // switch fields, each shown as yes or no.
                                BmsInstance.DMParameter.GpsStatus = (packAlarms.packs[0].DMPara.GPS_Status1 & 0x01) == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                BmsInstance.DMParameter.SimStatus = (packAlarms.packs[0].DMPara.GPS_Status1 & 0x02) == 0x02 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                BmsInstance.DMParameter.ModuleSwitch = (packAlarms.packs[0].DMPara.GPS_Status1 & 0x04) == 0x04 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                // Upgrade failure (bit 1) takes precedence over upgrade success
                                // (bit 0), so a value of 0x03 shows the failure text.
                                if ((packAlarms.packs[0].DMPara.GPS_Status2 & 0x02) == 0x02)
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_Fail");
                                }
                                else if ((packAlarms.packs[0].DMPara.GPS_Status2 & 0x01) == 0x01)
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_Successful");
                                }
                                else
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                }

                                // The result is PASS when the reported signal is at least the
                                // configured pass condition. For example, with a condition of 15,
                                // a signal of 18 passes and a signal of 12 gives NG.
                                bool passed = packAlarms.packs[0].DMPara.Signal >= BmsInstance.DMParameter.PassCondition;
                                BmsInstance.DMParameter.Result = passed ? "PASS" : "NG";
                                
                                // DefaultStatus makes this a one-time sync. The first alarm reply
                                // copies the inverted control bit 3 into the named system config,
                                // and later replies leave it alone until DefaultStatus is set
                                // again.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // On success the communication and timeout counters for the pack
                                // selected in the serial view are reset and the reply is marked
                                // analysed, as in the scan reply.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            catch (Exception ex)
                            {
                                //丢弃不正确的数据
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                // Parse failures are logged together with the exception when
                                // logging is on, then counted in errIndex. The return skips the
                                // counter resets above.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                        }
                    }
                    break;
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The software version is read from the first 20 bytes only and
                            // stripped of NUL and space. The payload must hold at least 20 bytes,
                            // because GetString throws otherwise.
                            var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = softwareVersion;
                        }
                    }
                    break;
                //BMS_Version信息
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // textLength is half of InfoLen. The first 20 characters are the BMS text,
                            // and anything beyond that, up to packInfoLength characters, is the pack text.
                            var textLength = _rpack.InfoLen / 2;
                            var firmwareVer = new byte[20];
                            bool hasPackInfo = false;
                            // For example, InfoLen 80 gives a text length of 40 and a
                            // packInfoLength of 20. InfoLen 40 gives 0, so no pack text is read.
                            var packInfoLength = textLength - 20;
                            var fileHw = new byte[Math.Max(packInfoLength, 0)];
                            string bmsInfo = string.Empty, packInfo = string.Empty;
                            // Each character is taken by decoding the whole payload as ASCII and
                            // reading position i, so the payload must hold at least textLength
                            // bytes.
                            for (var i = 0; i < textLength; i++)
                            {
                                if (i <= 19)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += character;
                                }
                                else
                                {
                                    // hasPackInfo becomes true once any index beyond 19 is
                                    // visited, which happens only when textLength exceeds 20.
                                    // Otherwise PACKInfo keeps its previous value.
                                    hasPackInfo = true;
                                    if ((i - 20) < packInfoLength)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += character;
                                    }
                                }
                            }
                            // Padding NULs and spaces are removed from the BMS text before it is
                            // stored.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            // BMSInfo is overwritten on every reply, while PACKInfo changes only
                            // when pack text was present.
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                    }
                    break;
                //读取历史信息
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the record stream. The flag that
                            // keeps record reading going is cleared and nothing is added.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                // Each reply carries one history record. It is decoded
                                // sequentially, with indexs advancing one byte per read, and is
                                // tagged with the currently selected pack.
                                var data = new SinglePackData();
                                data.PackNo = BmsInstance.SelectPack;
                                int indexs = 0;
                                string timeStr = string.Empty;
                                // The first six bytes are the year offset from 2000, month, day,
                                // hour, minute and second. They are joined without zero padding,
                                // so bytes 24, 3, 7, 9, 5, 0 give "2024-3-7 9:5:0".
                                timeStr += (_rpack.Bytes[indexs++] + 2000).ToString();
                                timeStr += "-";
                                timeStr += _rpack.Bytes[indexs++].ToString();
                                timeStr += "-";
                                timeStr += _rpack.Bytes[indexs++].ToString();
                                timeStr += " ";
                                timeStr += _rpack.Bytes[indexs++].ToString();
                                timeStr += ":";
                                timeStr += _rpack.Bytes[indexs++].ToString();
                                timeStr += ":";
                                timeStr += _rpack.Bytes[indexs++].ToString();
                                data.DataTime = timeStr;
                                // Index numbers records from 1 in arrival order, based on the
                                // BoardData count before this record is queued for adding.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                //单体电压长度
                                var cellCount = _rpack.Bytes[indexs++];
                                for (var i = 0; i < cellCount; i++)
                                {
                                    data.SingleBMSVoltages.Add((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                                }
                                //温度长度
                                var temperatureCount = _rpack.Bytes[indexs++];
                                for (var i = 0; i < temperatureCount; i++)
                                {
                                    var temperature = (((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]) - 2730) / 10.0;
                                    data.Temperatures.Add(temperature);
                                }
                                // Current is a signed 16-bit value in hundredths, so 0xFF06 reads
                                // as -250 and gives -2.5. Total voltage is unsigned thousandths.
                                data.Current = ((short)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++])) / 100.0;
                                data.TotalVoltage = ((ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++])) / 1000.0;
                                // Both capacities are unsigned 16-bit values multiplied by 10, so
                                // raw 500 gives 5000.
                                data.RemainingCapacity = ((ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++])) * 10;
                                data.FullCapacity = ((ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++])) * 10;
                                // SOC is remaining capacity over full capacity as a percentage,
                                // rounded to a whole number and clamped to the range 0 to 100.
                                var soc = Math.Round((data.RemainingCapacity / data.FullCapacity * 100.0), 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                data.SOC = soc;
                                // Five status bytes follow in order: two protection bytes, one
                                // fault byte and two alarm bytes.
                                var protect1 = _rpack.Bytes[indexs++];
                                var protect2 = _rpack.Bytes[indexs++];
                                var fault = _rpack.Bytes[indexs++];
                                var alarm1 = _rpack.Bytes[indexs++];
                                var alarm2 = _rpack.Bytes[indexs++];
                                byte protect3 = 0;
                                // A third protection byte is read only when at least one byte
                                // remains. Records without it use 0.
                                if (_rpack.Bytes.Count() >= (indexs + 1))
                                {
                                    protect3 = _rpack.Bytes[indexs++];
                                }

                                // Max, min and their difference come from the decoded cell list.
                                // Max throws on an empty list, and the catch below turns that into
                                // the end of record reading.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // The texts come from the same builders as the live alarm reply,
                                // with protect3 in the position where that reply passes the
                                // instruction state byte.
                                data.ErrMsg = GetFaultStr(fault);
                                data.ProtectMsg = GetProtectStr(protect1, protect2, protect3);
                                data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                                // This flag is only read here. While it stays false, every record
                                // sends the message with its own cell and temperature counts.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)  //生成动态列;
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added on the UI thread because BoardData is bound
                                // to a view. A message follows that asks the view to scroll to the
                                // last row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                //拼包机制结束
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            //拼包机制结束
                            BmsInstance.IsReadBoardRecords = false;
                            // A decode exception and a null payload both end the record stream by
                            // clearing IsReadBoardRecords.
                            return;
                        }
                    }
                    break;
                //设置校正时间
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var BMSTimeStr = string.Empty;
                            // Device time uses the same six-byte layout as history records, but
                            // every field after the year is padded to two digits, giving text such
                            // as "2024-03-07 09:05:00".
                            BMSTimeStr += (_rpack.Bytes[0] + 2000).ToString();
                            BMSTimeStr += "-";
                            BMSTimeStr += _rpack.Bytes[1].ToString("D2");
                            BMSTimeStr += "-";
                            BMSTimeStr += _rpack.Bytes[2].ToString("D2");
                            BMSTimeStr += " ";
                            BMSTimeStr += _rpack.Bytes[3].ToString("D2");
                            BMSTimeStr += ":";
                            BMSTimeStr += _rpack.Bytes[4].ToString("D2");
                            BMSTimeStr += ":";
                            BMSTimeStr += _rpack.Bytes[5].ToString("D2");
                            BmsInstance.BMSTime = BMSTimeStr;
                            // The success flag is raised for one second on a background task, so
                            // the sleep does not hold up the receive path.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //S6写-状态显示
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The read and write steps of the parameter sequence share this
                            // pattern. A nonzero num hides the executing indicator and shows the
                            // error flag for two seconds, and the progress label is updated
                            // regardless.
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
                            // Progress labels are fixed per command and are not ordered by command
                            // code. For example, 0xD4 reports step 4 and 0xD6 reports step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";

                        }

                    }
                    break;
                case 0xD1:
                    {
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
                            // A read reply reports progress with the Reading text, while its
                            // paired write reply uses Writing with the same step number.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            int indexs = 0;
                            // Read replies begin with an enable byte, where any nonzero value
                            // means enabled, followed by big-endian 16-bit thresholds.
                            BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[indexs++] != 0;

                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Thresholds are thousandths shown with three decimals, so raw 3650
                            // becomes "3.650".
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protection / 1000.0, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[indexs++];
                            // The delay byte is in units of 100, so 20 becomes "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD2:
                    {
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
                            // This write acknowledgement carries no fields to decode. Only num and
                            // the step label matter.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }

                    break;
                case 0xD3:
                    {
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
                            int indexs = 0;
                            // The FormCfg1 slots are filled by these reads: 0xD1 fills slot 0,
                            // 0xD3 slot 1, 0xD5 slot 2 and 0xD7 slot 3, each with the same layout
                            // and scaling.
                            BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[indexs++] != 0;

                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protection / 1000.0, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[indexs++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD4:
                    {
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
                            // Write acknowledgement for the step labelled 4 of 15. Nothing in the
                            // payload is read.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }

                    }
                    break;
                case 0xD5:
                    {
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
                            int indexs = 0;
                            // Slot 2 is filled by the step labelled 4 of 15, while slot 3 below
                            // comes from the step labelled 3 of 15.
                            BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[indexs++] != 0;

                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protection / 1000.0, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[indexs++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }

                    }
                    break;
                case 0xD6:
                    {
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
                            // Write acknowledgement for the step labelled 3 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";

                        }

                    }
                    break;
                case 0xD7:
                    {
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
                            int indexs = 0;
                            BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[indexs++] != 0;

                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protection / 1000.0, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[indexs++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD8:
                    {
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
                            // Write acknowledgement for step 5. Its read reply, 0xD9, fills
                            // BmsCfgs group 0.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xD9:
                    {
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
                            int indexs = 0;
                            // In this group the warning and protection values go to SetValue
                            // unscaled, and only the delay is multiplied by 100.
                            BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[indexs++] != 0;
                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                            var delay = _rpack.Bytes[indexs++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        }
                    }
                    break;
                case 0xDA:
                    {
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
                            // Write acknowledgement for step 6. Its read reply, 0xDB, fills the
                            // first three entries of BmsCfgs group 2.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xDB:
                    {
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
                            int indexs = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[indexs++] != 0;
                            // These values are signed 16-bit and stored as magnitudes, so raw
                            // 0xFF38, which reads as -200, is stored as 200.
                            var warning = (short)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                            var protection = (short)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                            var delay = _rpack.Bytes[indexs++];
                            // The delay uses the same units of 100 as the group above.
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        }
                    }
                    break;
                case 0xDC:
                    {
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
                            // Write acknowledgement for step 9, which is paired with the two-set
                            // temperature read in 0xDD.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                case 0xDD:
                    {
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
                            int indexs = 0;
                            BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[indexs++] != 0;
                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Temperature thresholds are tenths of a kelvin, with 273 subtracted
                            // after dividing by 10. Raw 3231 gives 323.1 - 273 = 50.10.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                            // One reply carries two threshold sets. The second set goes to slot 2
                            // and takes slot 0's enable flag, because only one enable byte is
                            // read.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var secondWarning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                            var secondProtection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                            var secondRecovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xDE:
                    {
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
                            // Write acknowledgement for step 10, which is paired with the read
                            // that fills FormCfg2 slots 1 and 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                case 0xDF:
                    {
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
                            int indexs = 0;
                            BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[indexs++] != 0;
                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                            // Same pairing as in 0xDD: slot 3 takes its enable flag from slot 1.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var secondWarning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                            var secondProtection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                            var secondRecovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE2:
                    {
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
                            // Write acknowledgement for step 7. Its read reply, 0xE3, fills
                            // entries 3 and 4 of BmsCfgs group 2.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xE3:
                    {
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
                            int indexs = 0;
                            // Only a signed protection value and a delay are read here. The value
                            // is stored as its magnitude, as in 0xDB.
                            var protection = (short)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                            var delay = _rpack.Bytes[indexs++];
                            // This delay byte is in units of 25, so 8 becomes 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                        }
                    }
                    break;
                case 0xE4:
                    {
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
                            // Write acknowledgement for step 11, whose read reply carries a single
                            // delay byte.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                case 0xE5:
                    {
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
                            int indexs = 0;
                            // There is one delay byte in units of 25. indexs is not advanced
                            // because nothing follows it.
                            var shortCircuitDelay = _rpack.Bytes[indexs];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                        }
                    }
                    break;
                case 0xA8:
                    {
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
                            // Write acknowledgement for step 13. Its read reply, 0xA0, fills
                            // entries 2 and 3 of BmsCfgs group 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                case 0xA0:
                    {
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
                            int indexs = 0;
                            var sleepVoltage = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Sleep voltage is in thousandths, so 3000 becomes 3.0. The sleep
                            // delay that follows is stored raw.
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                            var sleepDelay = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                        }
                    }
                    break;
                case 0xB5:
                    {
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
                            // Write acknowledgement for step 12. Its read reply, 0xB6, fills the
                            // first two entries of BmsCfgs group 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                case 0xB6:
                    {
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
                            int indexs = 0;
                            var balanceStartVoltage = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Balance start voltage is divided by 1000, and the balance voltage
                            // difference is stored raw.
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceStartVoltage / 1000);
                            var balanceVoltageDiff = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                        }
                    }
                    break;
                case 0xAE:
                    {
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
                            // Write acknowledgement for step 8. Its read reply, 0xAF, fills
                            // BmsCfgs group 1.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xAF:
                    {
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
                            int indexs = 0;
                            var cutOffVoltage = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Cut-off voltage is divided by 1000. Cut-off current and the low-SOC
                            // warning byte are stored raw.
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                            var cutOffCurrent = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                            var lowSocWarning = _rpack.Bytes[indexs++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                        }
                    }
                    break;
                case 0xE0:
                    {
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
                            // Write acknowledgement for step 14, the last step that shows a
                            // numbered label.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1:
                    {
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
                            int indexs = 0;
                            // Single-set temperature read into slot 4, using the same 273 offset
                            // conversion as the paired reads.
                            BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[indexs++] != 0;
                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The final write and read steps hide the executing indicator
                            // unconditionally. Clearing the progress label ends the sequence
                            // display.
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
                    }
                    break;
                case 0xE7:
                    {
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
                            int indexs = 0;
                            // The last read fills slot 6 first and copies its enable flag to slot
                            // 5, the reverse of the earlier paired reads.
                            BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[indexs++] != 0;
                            var warning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var secondWarning = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                            var secondProtection = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                            var secondRecovery = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;

                //设置采样参数
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int indexs = 0;
                            var remainingCapacity = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Capacities are multiplied by 10, so raw 1000 becomes 10000. Here
                            // they are assigned to a SetValue property, not passed to a SetValue
                            // method as in the parameter groups.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                            var fullCapacity = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                            var designCapacity = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                            // Success is shown after the capacities are stored. This branch does
                            // not check num.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //读取采样周期
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int indexs = 0;
                            var startUpCurrent = (ushort)((_rpack.Bytes[indexs++] << 8) + _rpack.Bytes[indexs++]);
                            // Start-up current is stored raw, and success is then shown without a
                            // num check.
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });

                        }
                    }
                    break;
                //设置通讯协议
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int indexs = 0;
                            // Only a three-byte reply is accepted, read in order as CAN protocol,
                            // RS485 protocol and mode.
                            if (_rpack.Bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[indexs++];
                                BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[indexs++];
                                BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[indexs++];
                            }
                            else
                            {
                                // -1 lies outside the 0 to 255 range a byte can give, so it never
                                // collides with a decoded value.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                //读厂家信息
                case 0xCD:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only a 46-byte reply is accepted. Bytes 0 to 39 become producter and
                            // bytes 40 to 45 become pnumber, with NULs removed and spaces kept.
                            if (_rpack.Bytes.Length == 46)
                            {
                                String producter = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 40).Replace("\0",""); //名字
                                String pnumber = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 40, 6).Replace("\0", ""); //板号
                                // An empty producter leaves both fields unchanged, yet success is
                                // still shown because the length matched.
                                if (!string.IsNullOrEmpty(producter))
                                {
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = producter;
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = pnumber;
                                }
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // Any other length shows the error flag for one second and leaves
                                // the fields unchanged.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0xF5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A three-byte reply carries a big-endian 16-bit value followed by a
                            // status byte that must be 0. Any other shape shows the error flag for
                            // one second.
                            if (_rpack.Bytes.Length == 3 && _rpack.Bytes[2] == 0)
                            {
                                // For example, bytes 0x00 0x0A give a count of 10.
                                var satelliteCount = (ushort)((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]);
                                BmsInstance.SystemCfgs[10].Configs[0].SetValue = satelliteCount;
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
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0xF7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 7 && _rpack.Bytes[6] == 0)
                            {
                                // Three big-endian intervals occupy bytes 0 to 5, and byte 6 is
                                // the status byte that must be 0.
                                var sportInterval = (ushort)((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]);
                                var staticInterval = (ushort)((_rpack.Bytes[2] << 8) + _rpack.Bytes[3]);
                                var idleInterval = (ushort)((_rpack.Bytes[4] << 8) + _rpack.Bytes[5]);
                                BmsInstance.SystemCfgs[9].Configs[0].SetValue = sportInterval;
                                BmsInstance.SystemCfgs[9].Configs[1].SetValue = staticInterval;
                                BmsInstance.SystemCfgs[9].Configs[2].SetValue = idleInterval;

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
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0xF9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 3 && _rpack.Bytes[2] == 0)
                            {
                                // Mileage uses the same value-plus-status layout as the satellite
                                // count.
                                var mileage = (ushort)((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]);
                                BmsInstance.SystemCfgs[11].Configs[0].SetValue = mileage;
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
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0xFB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // Same 46-byte layout and empty-name rule as the 0xCD reply.
                            if (_rpack.Bytes.Length == 46)
                            {
                                String producter = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 40).Replace("\0", ""); //名字
                                String pnumber = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 40, 6).Replace("\0", ""); //板号
                                if (!string.IsNullOrEmpty(producter))
                                {
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = producter;
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = pnumber;
                                }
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
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                //读取运营商名称
                case 0xFC:
                    {
                        // The first byte must be 0x01. Unlike most branches, this one neither
                        // calls RestoreStatus nor raises a success or error flag.
                        if (_rpack.Bytes != null && _rpack.Bytes[0] == 0x01)
                        {
                            // Bytes 1 to 10 and bytes 11 to 42 are decoded as ASCII, with NULs and
                            // spaces removed, so the payload must hold at least 43 bytes.
                            String gprs = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 1, 10).Replace("\0", "").Replace(" ", "");
                            String comuni = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 11, 32).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[12].Configs[0].SetStrValue = gprs;
                            BmsInstance.SystemCfgs[12].Configs[1].SetStrValue = comuni;
                        }
                    }
                    break;
                case 0xFF:
                    {
                        // This branch runs only when num is nonzero. A 0xFF reply with num 0 does
                        // nothing at all.
                        if (_rpack.Bytes != null && _rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            int indexs = 0;
                            // The first byte chooses the path. With 0xE5 the reply is checked
                            // against a fixed prefix. A four-byte reply that happens to start with
                            // 0xE5 also takes this path and, being too short, shows nothing.
                            if (_rpack.Bytes[indexs++] == 0xE5)
                            {
                                if (_rpack.Bytes.Length > 25)
                                {
                                    // The table is compared byte for byte with the first 25
                                    // payload bytes. A match shows success for one second, and any
                                    // difference shows the error flag for two seconds. Replies of
                                    // 25 bytes or fewer show nothing.
                                    var resetReplyPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // SequenceEqual also requires both sequences to be the same
                                    // length, which the length check above guarantees for the 25
                                    // taken bytes.
                                    var replyPrefix = _rpack.Bytes.Take(25);
                                    if (resetReplyPrefix.SequenceEqual(replyPrefix))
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
                            else
                            {
                                // The payload is read again from index 0, so a four-byte reply
                                // gives charge current from bytes 0 and 1 and discharge current
                                // from bytes 2 and 3.
                                if (_rpack.Bytes.Length == 4)
                                {
                                    // For example, bytes 0x00 0x64 give 100. Both values are
                                    // stored raw.
                                    var chargeCurrent = (ushort)((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]);
                                    var dischargeCurrent = (ushort)((_rpack.Bytes[2] << 8) + _rpack.Bytes[3]);
                                    BmsInstance.SystemCfgs[13].Configs[0].SetValue = chargeCurrent;
                                    BmsInstance.SystemCfgs[13].Configs[1].SetValue = dischargeCurrent;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    // Any length other than four shows the error flag for one
                                    // second.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;

                //成功与失败
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any other command is handled as a plain acknowledgement. A nonzero
                            // num shows the error flag for two seconds, and zero shows success for
                            // one second.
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
                                // Both outcomes call RestoreStatus first. A null payload skips the
                                // restore and the flags entirely.
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
