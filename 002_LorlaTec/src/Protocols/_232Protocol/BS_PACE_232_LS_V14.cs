/*
 * Turns decoded serial responses from a battery management system into values on the shared
 * BmsInstance model, and extends the inherited settings pages with one more page. AnalyseData is
 * the single entry point: it switches on the command byte of each RecivePack and parses big-endian
 * byte pairs with fixed scale factors into monitoring data, pack state flags, alarm text,
 * configuration forms, board history rows or protocol settings. Most branches first call
 * GlobalMaster.RestoreStatus, then either advance a numbered "Reading"/"Writing" progress text or
 * pulse ShowSuccess/ShowErr from a background task. The 0x44 alarm branch only writes per-cell and
 * per-sensor alarms when the counts match the lists that an earlier 0x42 analog response built, so
 * analog data has to be received first.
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
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LS_V14 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：通信防盗页，阈值、保护状态、使能状态按名称读写（Commlock 加各行键），同 BS_PACE_232_BP_V14。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The inherited pages are built first and the extra page is appended afterwards, so
            // the base pages keep their positions in the returned collection and the new page is
            // the last entry.
            var packs = base.GenSystemSettingPack();
            // CommlockPage supplies the page whose threshold, enable and protected values are
            // later filled from the 0xFF/0xEF sub-response at the end of AnalyseData.
            packs.Add(CommlockPage());
            return packs;
        }

        /// <summary>
        /// BS_PACE_232_LS_V15 builds on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public BS_PACE_232_LS_V14(BMS bms)
        {
        }

        /// <summary>
        /// Runs the base initialisation first and then writes one PackStates flag; because the
        /// write comes after the base call, this value is the one left in place whatever the base
        /// call did to the same flag.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            // Turns on display of the passive current-limit item; its live value is later driven
            // from bit 0x40 of ControlStates in the 0x44 branch through
            // UpdateCommPassiveEnableLimitCurrent1.
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
        }

        /// <summary>
        /// Uses cmd, Bytes, adr, InfoLen, num and PACKCOMMAND from the received pack. A null Bytes
        /// makes almost every branch do nothing. A nonzero num is treated as an error reply from
        /// the device. Branches that read a fixed layout check a minimum length first and leave
        /// earlier values untouched when the payload is shorter.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case writes into BmsInstance at index SelectPack - 1, so SelectPack is expected
            // to be 1-based and within the monitoring arrays.
            switch (_rpack.cmd)
            {
                // Protocol identification reply; it is only accepted with 20 or more payload
                // bytes, and a shorter reply returns without calling RestoreStatus.
                case 0x00://识别协议
                    {
                        if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                        {
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII and every NUL and space is
                        // removed, so a padded reply such as "AB 12\0\0" is stored as "AB12".
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "") ?? "";
                        BmsInstance.OldProtocol = str;
                        break;
                    }
                // Only the first payload byte is used here; it is passed to InitPACKS, and an
                // empty payload is ignored.
                case 0x90://四合一命令
                    {
                        if (_rpack.Bytes == null || _rpack.Bytes.Length < 1)
                        {
                            break;
                        }
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The task manager and the serial view model are resolved from the
                        // container on every reply rather than held in fields.
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var view = BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>();
                        // Counters are reset for the pack selected in the view model, indexed by
                        // that value as it stands, whereas the monitoring arrays elsewhere are
                        // indexed by BmsInstance.SelectPack - 1.
                        taskManager.communication[view.SelectPack] = 0;
                        // Analysed is raised after the pack list is set up, so code watching this
                        // flag sees the packs InitPACKS has already created.
                        taskManager.Analysed = true;
                        taskManager.TimeOutTimes[view.SelectPack] = 0;
                        break;
                    }
                case 0x42:
                    {
                        // Analog measurement reply: the frame is parsed, checked for plausibility
                        // and, when it passes, copied into the selected pack's monitoring entry.
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog receives the payload with its address and InfoLen; a null
                            // result or a missing first pack falls through to the length-error
                            // branch below.
                            var analog = PACKAnalog(true, _rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                var sum = 0.0;
                                // CurrentAdr is written before the voltage check, so it reflects
                                // this frame's address even when the frame is then discarded.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // Adds the raw cell voltages so their total can be compared with
                                // the pack voltage reported in the same frame.
                                foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                {
                                    sum += item;
                                }
                                // Accepts the frame only if the cell sum lies within 80 % to 120 %
                                // of the reported pack voltage. With a pack value of 52000 the
                                // accepted range is 41600 to 62400: a cell sum of 51800 passes,
                                // while 30000 is logged, counted in errIndex and none of the
                                // fields below are written.
                                if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;

                                }
                                else
                                {
                                    // Raw values are scaled on the way in: voltage by 1/1000 and
                                    // current by 1/100, so 52345 becomes 52.345 and a current of
                                    // -1520 becomes -15.2; the sign of the current is kept.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                    // The independent voltage and current use the same scale
                                    // factors as the pack voltage and current above.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                    // The cell list is rebuilt only when the frame reports at
                                    // least one cell; a count of zero leaves the previous list and
                                    // extremes as they were.
                                    if (analog.packs[0].BatteryNum > 0)
                                    {
                                        // The collection is changed on the UI thread through
                                        // CheckBeginInvokeOnUI, which may run later; for that
                                        // reason the max, min and difference below are taken from
                                        // the parsed array, not from this collection.
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {

                                            // When cells are already shown, their alarm and
                                            // balance flags, which the 0x44 branch sets, are
                                            // copied out before Clear so the rebuilt entries can
                                            // carry them over.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                            {
                                                ObservableCollection<AlarmEnum> lastBalance = new ObservableCollection<AlarmEnum>();
                                                ObservableCollection<bool> isBalanceds = new ObservableCollection<bool>();
                                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    lastBalance.Add(item.Alarm);
                                                    isBalanceds.Add(item.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                {
                                                    // Earlier alarm and balance values are reused only
                                                    // when the new cell count does not exceed the old
                                                    // one; otherwise every cell starts with alarm 0 and
                                                    // not balanced. With 16 old entries and 15 new
                                                    // cells, the first 15 keep their flags; with 15 old
                                                    // and 16 new, all are reset.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (AlarmEnum)((analog.packs[0].BatteryNum <= lastBalance.Count) ? lastBalance[i] : 0), analog.packs[0].BatteryNum <= isBalanceds.Count ? isBalanceds[i] : false));

                                                }

                                            }
                                            else
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                {
                                                    // First fill: entries are created with voltage and
                                                    // number only, and the constructor supplies their
                                                    // default alarm and balance state.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }

                                        });


                                        // Extremes are kept in raw units. Array.IndexOf finds the
                                        // first match and 1 is added, so for voltages [3300, 3350,
                                        // 3350] the max is 3350 at index 2, the min is 3300 at
                                        // index 1 and the difference is 50.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;


                                    }
                                    // Temperatures follow the same rebuild-on-UI-thread pattern as
                                    // the cells, but only run when the frame reports at least one
                                    // sensor.
                                    if (analog.packs[0].TemperatureNum > 0)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Earlier sensor alarms are saved before Clear; unlike
                                            // the cell case, each index reuses its old alarm
                                            // whenever that index existed before, even if the
                                            // sensor count changed.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                            {
                                                ObservableCollection<AlarmEnum> lastBalance = new ObservableCollection<AlarmEnum>();
                                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                                {
                                                    lastBalance.Add(item.Alarm);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                {

                                                    // The last two readings are labelled as the MOS and
                                                    // environment sensors and all earlier ones as
                                                    // numbered sensors. With six readings the labels are
                                                    // sensor 1 to 4, MOS, environment; with one reading
                                                    // only the environment label is used, because index
                                                    // 0 then equals TemperatureNum - 1.
                                                    if (i < analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        // (raw - 2730) × 0.1 converts tenths of a kelvin to
                                                        // degrees Celsius, rounded to one decimal: 2980
                                                        // gives 25.0 and 2700 gives -3.0.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1), (AlarmEnum)((i < lastBalance.Count()) ? lastBalance[i] : 0)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        // The second-to-last reading is the MOS sensor; its
                                                        // old alarm is reused only if that index was present
                                                        // in the previous list.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1), (AlarmEnum)((i < lastBalance.Count()) ? lastBalance[i] : 0)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                                    {
                                                        // The final reading is the environment sensor; it is
                                                        // labelled by resource key, without a number.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1), (AlarmEnum)((i < lastBalance.Count()) ? lastBalance[i] : 0)));
                                                    }
                                                }


                                            }
                                            else
                                            {
                                                // First fill of the sensor list: the same labelling
                                                // and conversion, without alarm values.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                {

                                                    if (i < analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        // The sensor number is the 1-based index appended to
                                                        // the localised header text.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                                    }
                                                }
                                            }
                                        });

                                    }

                                    // CurrentMonitoringData points at the selected pack's entry
                                    // once the scalar fields are written; the UI-thread rebuilds
                                    // queued above may still be pending at this point.
                                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                    // The status is restored only for accepted frames; a rejected
                                    // frame only increases errIndex.
                                    GlobalMaster.RestoreStatus();
                                }
                            }
                            else
                            {
                                // Reached when parsing produced no first pack; the frame is
                                // discarded with an optional log line and an errIndex increment.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;

                            }
                            break;
                        }
                        break;
                    }



                // Alarm reply; all parsing sits inside a try so that any exception, such as an
                // index beyond a short array, is logged and counted in errIndex instead of leaving
                // AnalyseData.
                case 0x44://告警查询

                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true when the first command byte is 0xFF; the
                            // address and InfoLen are passed through as they are.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack is handled like a parse failure: optional log
                            // line, errIndex increment and no state changes.
                            if (alarm == null || alarm.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into a per-cell boolean
                            // array that is indexed by cell position in the loop below.
                            var array = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                            // Cell alarms are applied only when their count matches the list that
                            // the last 0x42 reply built; with 16 cells shown and 15 alarms
                            // received, nothing is written.
                            if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                    // Alarm and balance state are written onto the existing
                                    // entries in place, which the 0x42 branch later copies across
                                    // when it rebuilds the list.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = array[i];
                                }
                            }
                            // Sensor alarms need the same count match with the temperature list
                            // built from analog data.
                            if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Bit 7 of ProtectStates2 is the fully charged flag. In
                            // InstructionsStates: 0x01 limit, 0x02 charge MOS, 0x04 discharge MOS,
                            // 0x20 AC input, 0x80 heater. A value of 0x06 therefore means both MOS
                            // on and limit, AC input and heater off.
                            BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.Heater = (alarm.packs[0].InstructionsStates & 0x80) == 0x80;
                            BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                            // These flags come from the sign of the current stored by the last
                            // 0x42 reply, not from this frame; a current of exactly zero clears
                            // both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // In ControlStates, bits 0x40 and 0x01 are used as they are, while
                            // 0x20 and 0x10 are inverted (a set bit means disabled). For 0x31 that
                            // gives passive limit off, LED alarm off, limit off and beep on.
                            BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((alarm.packs[0].ControlStates & 0x40) == 0x40);
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);
                            // Fault text comes from AlarmStates[4] and [9], protection text from
                            // [0] to [2] and warning text from [7] and [8], so at least ten
                            // entries are read; a shorter array ends in the catch.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].AlarmStates[4], alarm.packs[0].AlarmStates[9]);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].AlarmStates[0], alarm.packs[0].AlarmStates[1], alarm.packs[0].AlarmStates[2]);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates[7], alarm.packs[0].AlarmStates[8]);

                            // The Current* properties mirror the selected pack's strings so they
                            // can be shown without indexing.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];


                            // DefaultStatus is a one-shot: the first alarm reply after it is set
                            // copies the inverse of ControlStates bit 0x08 into the "0x99_0809"
                            // system setting and then clears the flag, so later 0x44 replies leave
                            // that setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging is optional, but errIndex is raised for every failed alarm reply
                        // regardless of the log setting.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex?.ToString());
                        }

                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }

                    break;
                // Battery name reply: at most the first 20 bytes are decoded, so a 30-byte payload
                // loses its last 10, and NULs and spaces are stripped before the result is stored.
                case 0xc1://查询电池名称
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                // Manufacturer reply: the first 20 characters go to BMSInfo and any remaining
                // characters go to PACKInfo.
                case 0xc2://查询BMS生产厂信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int num = 0;
                            // The count read is InfoLen / 2, capped at the payload length. With
                            // InfoLen 80 and a 50-byte payload, 40 bytes are used: bytes 0 to 19
                            // for BMSInfo and bytes 20 to 39 for PACKInfo.
                            num = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                            byte[] _temp2 = new byte[20];
                            bool b = false;
                            int num2 = 0;
                            num2 = num - 20;
                            byte[] _temp3 = new byte[Math.Max(num2, 0)];
                            string bmsInfo = string.Empty;
                            string packInfo = string.Empty;
                            for (int i = 0; i < num; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each character is taken from the ASCII decoding of the whole
                                    // payload at position i; ASCII decoding yields one character
                                    // per byte, so positions line up with byte indexes.
                                    string bmsChar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo = bmsInfo + bmsChar;
                                    continue;
                                }

                                // b records that at least 21 bytes were read; if not, PACKInfo is
                                // left with its previous value while BMSInfo is still replaced.
                                b = true;
                                if (i - 20 < num2)
                                {
                                    string packChar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo = packInfo + packChar;
                                }

                            }
                            // NULs and spaces are removed from the collected characters before
                            // they are stored.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            if (b)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                        break;
                    }



                // Board history reply: each response adds one SinglePackData row, and an empty
                // payload or any parse exception sets IsReadBoardRecords to false to end the
                // reading.
                case 0xa1: //查询生产厂配置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload ends the record reading; the status has already
                            // been restored just before.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }

                            try
                            {
                                byte[] bytes = _rpack.Bytes;
                                SinglePackData packData = new SinglePackData();
                                // Each parsed row is numbered as pack 1.
                                packData.PackNo = 1;
                                int index = 0;
                                string dataTime = string.Empty;
                                // The timestamp is rebuilt from six bytes: year as 2000 plus the
                                // first byte, then month, day, hour, minute and second, printed
                                // without zero padding, so single-digit fields appear as one
                                // digit.
                                dataTime += (bytes[index++] + 2000);
                                dataTime += "-";
                                dataTime += bytes[index++];
                                dataTime += "-";
                                dataTime += bytes[index++];
                                dataTime += " ";
                                dataTime += bytes[index++];
                                dataTime += ":";
                                dataTime += bytes[index++];
                                dataTime += ":";
                                dataTime += bytes[index++];
                                packData.DataTime = dataTime;
                                // The row number is the BoardData count at parse time plus one, so
                                // rows are numbered from 1.
                                packData.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte is followed by that many big-endian cell voltages;
                                // bytes 0x0C 0xE4 give 3300.
                                int cellCount = bytes[index++];
                                for (int i = 0; i < cellCount; i++)
                                {
                                    packData.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
                                }

                                // Temperatures follow the same count-then-values layout, converted
                                // as (raw - 2730) / 10.0, so 2980 gives 25.0.
                                int temperatureCount = bytes[index++];
                                for (int i = 0; i < temperatureCount; i++)
                                {

                                    double temperature = (((ushort)((bytes[index++] << 8) + bytes[index++])) - 2730) / 10.0;

                                    packData.Temperatures.Add(temperature);
                                }

                                // The current is cast to short before scaling so that values from
                                // 0x8000 up are negative: 0xFC 0x18 gives -1000, which is -10.0
                                // after division by 100.
                                packData.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100.0;
                                // Total voltage is scaled by 1/1000; both capacities are unsigned
                                // and multiplied by 10.
                                packData.TotalVoltage = ((ushort)((bytes[index++] << 8) + bytes[index++])) / 1000.0;
                                packData.RemainingCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                                packData.FullCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                                // The state of charge is derived from the two capacities rather
                                // than read from the payload, and is clamped to 0 to 100, so a
                                // computed 103 is stored as 100.
                                double soc = Math.Round(packData.RemainingCapacity / packData.FullCapacity * 100.0);
                                if (soc > 100.0)
                                {
                                    soc = 100.0;
                                }

                                if (soc < 0.0)
                                {
                                    soc = 0.0;
                                }

                                packData.SOC = soc;
                                // Five status bytes always follow the capacities; a sixth
                                // protection byte is read only when the payload still has one, and
                                // otherwise stays 0.
                                byte protectState1 = bytes[index++];
                                byte protectState2 = bytes[index++];
                                byte faultState = bytes[index++];
                                byte alarmState1 = bytes[index++];
                                byte alarmState2 = bytes[index++];
                                byte protectState3 = 0;
                                if (bytes.Count() >= index + 1)
                                {
                                    protectState3 = bytes[index++];
                                }
                                // Extremes and the voltage difference are computed from the raw
                                // cell values collected above.
                                packData.SingleMaxVoltage = packData.SingleBMSVoltages.Max();
                                packData.SingleMinVoltage = packData.SingleBMSVoltages.Min();
                                packData.SingleVoltageDiff = packData.SingleMaxVoltage - packData.SingleMinVoltage;
                                // The fault text uses the single-byte GetFaultStr overload, unlike
                                // the two-byte call in the 0x44 branch.
                                packData.ErrMsg = GetFaultStr(faultState);
                                packData.ProtectMsg = GetProtectStr(protectState1, protectState2, protectState3);
                                packData.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                                // Asks the view to create columns sized to this row's cell and
                                // sensor counts; the flag is not changed here, so the message is
                                // sent for every row until something else sets it.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(packData.SingleBMSVoltages.Count(), packData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is added on the UI thread, then a message asks the view
                                // to scroll to the last row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {

                                    BmsInstance.BoardData.Add(packData);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });


                            }
                            catch (Exception)
                            {
                                // Any exception during parsing, such as reading past a short
                                // payload, drops this row and ends the record reading.
                                BmsInstance.IsReadBoardRecords = false;
                            }


                        }
                        else
                        {
                            // A null payload also ends the record reading, without restoring the
                            // status.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }

                // BMS clock reply: six bytes are shown as a date and time with zero-padded fields,
                // so a month byte of 3 becomes "03"; shorter payloads are ignored after the status
                // is restored.
                case 0xb1://查询BMS时间命令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        string std = string.Empty;
                        std += (arrrevdata[0] + 2000);
                        std += "-";
                        std += arrrevdata[1].ToString("D2");
                        std += "-";
                        std += arrrevdata[2].ToString("D2");
                        std += " ";
                        std += arrrevdata[3].ToString("D2");
                        std += ":";
                        std += arrrevdata[4].ToString("D2");
                        std += ":";
                        std += arrrevdata[5].ToString("D2");
                        BmsInstance.BMSTime = std;
                        // The success flag is pulsed for one second on a background task that is
                        // not awaited, so AnalyseData returns at once.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // Write acknowledgement, step 1 of the configuration sequence. A nonzero num
                // clears ShowExecuting and shows the error for two seconds; the progress text is
                // updated either way, so the sequence display advances even after an error.
                case 0xd0://系统开关量配置命令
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
                        // The step number in this text is fixed per command, not counted, and does
                        // not follow command-code order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read reply, step 1: one enable byte, three big-endian values scaled by 1/1000 to
                // three decimals, then a delay byte multiplied by 100. Bytes 0x0E 0x10 give 3600,
                // shown as "3.600"; a delay byte of 5 gives "500". All eight checked bytes are
                // used.
                case 0xd1://系统开关量配置查询命令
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = arrrevdata[index++] != 0;
                        ushort arrdata = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(arrdata / 1000.0, 3)).ToString("F3"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protectData / 1000.0, 3).ToString("F3")));
                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recoveryData / 1000.0, 3)).ToString("F3"));
                        byte delayData = arrrevdata[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((int)delayData * 100 + "");
                    }
                    break;
                // Write acknowledgement for step 2; same error handling as the other write
                // replies.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Read reply for step 2, with the same eight-byte layout as step 1 but stored in
                // FormCfg1[1].
                case 0xD3://硬保护阈值设置查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        byte[] receiveBytes = _rpack.Bytes;
                        int temp = 0;
                        BmsInstance.FormCfg1[1].IsEnable = receiveBytes[temp++] != 0;
                        ushort warnData = (ushort)((receiveBytes[temp++] << 8) + receiveBytes[temp++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warnData / 1000.0, 3)).ToString("F3"));
                        ushort protectData = (ushort)((receiveBytes[temp++] << 8) + receiveBytes[temp++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protectData / 1000.0, 3)).ToString("F3"));
                        ushort recoveryData = (ushort)((receiveBytes[temp++] << 8) + receiveBytes[temp++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recoveryData / 1000.0, 3)).ToString("F3"));
                        byte delayData = receiveBytes[temp++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((int)delayData * 100 + "");
                    }
                    break;
                // Write acknowledgement labelled step 4, although its command code comes before
                // the one labelled step 3.
                case 0xD4://硬保护阈值设置配置命令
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read reply for step 4, eight-byte layout written to FormCfg1[2].
                case 0xD5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = arrrevdata[index++] != 0;
                        ushort arrdata = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(arrdata / 1000.0, 3)).ToString("F3"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protectData / 1000.0, 3)).ToString("F3"));
                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recoveryData / 1000.0, 3)).ToString("F3"));
                        byte delayData = arrrevdata[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((int)delayData * 100 + "");
                    }
                    break;
                // Write acknowledgement labelled step 3.
                case 0xD6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Read reply for step 3, eight-byte layout written to FormCfg1[3].
                case 0xD7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = arrrevdata[index++] != 0;
                        ushort arrdata = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(arrdata / 1000.0, 3)).ToString("F3"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protectData / 1000.0, 3)).ToString("F3"));
                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recoveryData / 1000.0, 3)).ToString("F3"));
                        byte delayData = arrrevdata[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((int)delayData * 100 + "");
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8://充电开关量配置命令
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read reply for step 5: enable byte, two unsigned values stored unscaled, then a
                // delay byte × 100, written to BmsCfgs[0]; six bytes are needed and all six are
                // used.
                case 0xD9://充电开关量查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = arrrevdata[index++] != 0;
                        ushort firstValue = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
                        ushort secondValue = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
                        byte delayData = arrrevdata[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delayData * 100);
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA://放电开关量配置命令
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read reply for step 6, written to BmsCfgs[2]. Both values are read as signed
                // shorts and stored as absolute values, so 0xFF 0x38 (-200) becomes 200; the delay
                // byte is multiplied by 100.
                case 0xDB://放电开关量查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = arrrevdata[index++] != 0;
                        short firstValue = (short)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs((short)((arrrevdata[index++] << 8) + arrrevdata[index++])));
                        byte delayData = arrrevdata[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delayData * 100);
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC://系统VI采样参数配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read reply for step 9: one enable byte then six temperatures, 13 bytes in total.
                // Each is divided by 10, then 273 is subtracted and two decimals are shown, so
                // 3231 becomes "50.10". The first three fill FormCfg2[0] and the last three
                // FormCfg2[2], and both entries share the single enable byte.
                case 0xDD://系统VI采样系数设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = arrrevdata[index++] != 0;
                        ushort warnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnData / 10.0, 2) - 273).ToString("F2"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protectData / 10.0, 2) - 273).ToString("F2"));

                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recoveryData / 10.0, 2) - 273).ToString("F2"));
                        // The second entry has no enable byte of its own and copies the first
                        // entry's state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort otherWarnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(otherWarnData / 10.0, 2) - 273).ToString("F2"));
                        ushort otherProtectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(otherProtectData / 10.0, 2) - 273).ToString("F2"));
                        ushort otherRecoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(otherRecoveryData / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE://系统VI采样参数查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read reply for step 10: same 13-byte temperature layout, filling FormCfg2[1] and
                // FormCfg2[3] with a shared enable state.
                case 0xDF:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = arrrevdata[index++] != 0;
                        ushort warnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnData / 10.0, 2) - 273).ToString("F2"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protectData / 10.0, 2) - 273).ToString("F2"));

                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recoveryData / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort otherWarnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(otherWarnData / 10.0, 2) - 273).ToString("F2"));
                        ushort otherProtectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(otherProtectData / 10.0, 2) - 273).ToString("F2"));
                        ushort otherRecoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(otherRecoveryData / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Write acknowledgement for step 7.
                case 0xE2://充电限流配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read reply for step 7: a signed current stored as its absolute value in
                // BmsCfgs[2].Configs[3], then a ratio byte × 25 in Configs[4], so a ratio byte of
                // 4 becomes 100.
                case 0xE3://充电限流查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        if (_rpack.Bytes.Length < 3)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        short currentValue = (short)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(currentValue));
                        byte ratioValue = arrrevdata[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(ratioValue * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // Read reply for step 11: a single ratio byte × 25, stored in
                // BmsCfgs[2].Configs[5].
                case 0xE5://降额批量配置查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        if (_rpack.Bytes.Length < 1)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int temp = 0;
                        byte ratioValue = arrrevdata[temp];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(ratioValue * 25);
                    }
                    break;
                // Write acknowledgement for step 13.
                case 0xA8://系统运行参数配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read reply for step 13: a voltage scaled by 1/1000 into BmsCfgs[3].Configs[2]
                // and an unscaled value into Configs[3]; bytes 0x0D 0x48 give 3.4.
                case 0xA0://系统运行参数配置查询命令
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        ushort voltageData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltageData / 1000.0);
                        ushort secondData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(secondData);
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5://补偿参数配置 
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read reply for step 12: the same four-byte layout as step 13, written to
                // Configs[0] and Configs[1] of BmsCfgs[3].
                case 0xB6://系统补偿参数查询命令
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        ushort voltageData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(voltageData / 1000.0));
                        ushort secondData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(secondData);
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read reply for step 8: a voltage scaled by 1/1000, an unscaled value and a
                // switch byte, written to Configs[0] to [2] of BmsCfgs[1]; five bytes are needed.
                case 0xAF://补偿阈值查询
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        if (_rpack.Bytes.Length < 5)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        ushort voltageData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(voltageData / 1000.0));
                        ushort secondData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(secondData);
                        byte switchData = arrrevdata[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(switchData);
                    }
                    break;
                // Write acknowledgement for step 14.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read reply for step 14: enable byte and three temperatures, converted as in
                // steps 9 and 10, filling FormCfg2[4] only; seven bytes are needed.
                case 0xE1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        if (_rpack.Bytes.Length < 7)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = arrrevdata[index++] != 0;
                        ushort warnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnData / 10.0, 2) - 273).ToString("F2"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protectData / 10.0, 2) - 273).ToString("F2"));
                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recoveryData / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement: ShowExecuting is cleared whatever the outcome and
                // the progress text is emptied instead of showing a step 15, which ends the
                // sequence display.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read reply: it ends the sequence like the write above, then reads the
                // 13-byte temperature layout into FormCfg2[6] first and FormCfg2[5] second, both
                // with the same enable state.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = arrrevdata[index++] != 0;
                        ushort warnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnData / 10.0, 2) - 273).ToString("F2"));
                        ushort protectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protectData / 10.0, 2) - 273).ToString("F2"));
                        ushort recoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recoveryData / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort otherWarnData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(otherWarnData / 10.0, 2) - 273).ToString("F2"));
                        ushort otherProtectData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(otherProtectData / 10.0, 2) - 273).ToString("F2"));
                        ushort otherRecoveryData = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(otherRecoveryData / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three unsigned values, each multiplied by 10, are assigned to the SetValue
                // properties of SystemCfgs[5]; bytes 0x01 0xF4 give 500 and then 5000. Fewer than
                // six bytes are ignored.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            byte[] arrrevdata = _rpack.Bytes;
                            int index = 0;
                            if (arrrevdata.Length < 6)
                            {
                                break;
                            }
                            ushort firstValue = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = firstValue * 10;
                            ushort secondValue = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondValue * 10;
                            ushort thirdValue = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdValue * 10;
                            // A one-second success pulse is shown only when all three values were
                            // written.
                            Task.Factory.StartNew(() =>
                             {
                                 BmsInstance.ShowSuccess = true;
                                 Thread.Sleep(1000);
                                 BmsInstance.ShowSuccess = false;
                             });
                        }
                    }
                    break;
                // One unsigned value is written unscaled to SystemCfgs[3].Configs[0]; payloads
                // shorter than two bytes are ignored.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            byte[] arrrevdata = _rpack.Bytes;
                            int index = 0;
                            if (arrrevdata.Length < 2)
                            {
                                break;
                            }
                            ushort arrdata = (ushort)((arrrevdata[index++] << 8) + arrrevdata[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = arrdata;
                            Task.Factory.StartNew(() =>
                             {
                                 BmsInstance.ShowSuccess = true;
                                 Thread.Sleep(1000);
                                 BmsInstance.ShowSuccess = false;
                             });

                        }

                    }
                    break;
                // Protocol selection reply: exactly three bytes give a CAN code, an RS485 code and
                // a mode; any other length sets all three settings to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();

                        byte[] arrrevdata = _rpack.Bytes;
                        int index = 0;
                        if (arrrevdata.Length == 3)
                        {
                            byte canCode = arrrevdata[index++];
                            byte rs485Code = arrrevdata[index++];

                            BmsInstance.ProtocolSetting.Mode = arrrevdata[index++];

                            // The CAN code is turned into a position in CANProtocolCodes by a full
                            // scan; if several entries share the code the last one wins, and if
                            // none match the previous selection is kept.
                            for (int j = 0; j < CANProtocolCodes.Count(); j++)
                            {
                                if (CANProtocolCodes[j].Code == canCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                }
                            }

                            // The RS485 code is resolved the same way against RS485ProtocolCodes.
                            for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
                            {
                                if (RS485ProtocolCodes[j].Code == rs485Code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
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
                // Extended reply: only a success reply (num 0) with data is examined, and its
                // first byte selects the sub-response.
                case 0xff:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                            {
                                byte[] receiveDataBytes = _rpack.Bytes;
                                switch (receiveDataBytes[0])
                                {
                                    case 0xe5:
                                        {
                                            // 定义前25字节的固定内容  
                                            byte[] expectedHeader = { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229,
                                                                      153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };

                                            // 确保数据数组是有效的并且足够长  
                                            if (receiveDataBytes != null && receiveDataBytes.Length > 25)
                                            {
                                                // 提取并比较前25字节  
                                                bool isMatch = expectedHeader.SequenceEqual(receiveDataBytes.Take(25));

                                                // A reply longer than 25 bytes whose first 25 bytes
                                                // equal the fixed header shows success; any other
                                                // long reply shows an error, and a reply of 25 bytes
                                                // or fewer shows nothing.
                                                if (isMatch)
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
                                        }
                                    // Comm lock status: a big-endian threshold in bytes 1 and 2,
                                    // then the enable flag in byte 3 and the protected flag in
                                    // byte 4. Only a value of 1 counts as "Enable", and bytes 0x00
                                    // 0x3C give a threshold of 60.
                                    case 0xef:
                                        {
                                            if (receiveDataBytes.Length < 5)
                                            {
                                                break;
                                            }
                                            CommunicationAntiTheftThreshold = ((receiveDataBytes[1]) << 8) + receiveDataBytes[2];
                                            CommunicationAntiTheftEnableState = receiveDataBytes[3] == 1 ? "Enable" : "Disable";
                                            CommunicationAntiTheftProtectedState = receiveDataBytes[4] == 1 ? "Enable" : "Disable";
                                            break;
                                        }
                                    // Any other sub-response of exactly six bytes is passed to
                                    // GlobalMaster.Jiami and the resulting sequence is stored in
                                    // RandomChar; other lengths are ignored.
                                    default:
                                        if (receiveDataBytes.Length == 6)
                                        {
                                            RandomChar = GlobalMaster.Jiami(receiveDataBytes).ToArray();
                                        }
                                        break;
                                }
                            }

                        }
                        break;
                    }
                // Any command without its own case is treated as a plain acknowledgement: a
                // nonzero num shows the error for two seconds, otherwise success shows for one
                // second, and the status is restored in both cases.
                default:
                    {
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
                                break;
                            }
                            GlobalMaster.RestoreStatus();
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
}
