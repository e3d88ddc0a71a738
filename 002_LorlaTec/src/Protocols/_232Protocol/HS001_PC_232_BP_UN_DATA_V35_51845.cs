/*
 * Decodes reply frames from a battery management unit on the serial link and writes the results
 * into the shared BmsInstance model, the TaskManager and the UI. AnalyseData switches on the
 * reply's cmd byte. It reads the payload in Bytes with a moving index, taking multi-byte values
 * high byte first, scales the raw numbers and assigns them to monitoring data, parameter rows,
 * protocol lists or status strings. Collections shown in the UI are changed through
 * DispatcherHelper, while the short-lived ShowSuccess, ShowErr and ShowUnSup indicators are raised
 * and cleared on thread-pool tasks. Order matters across replies: the 0x44 alarm frame applies
 * per-cell and per-sensor flags only when the lists built by the last 0x42 frame have matching
 * lengths, and 0x61 names only reach serials already listed by 0x60.
 */
namespace LorlaTec.Protocols._232Protocol
{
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
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using BmsConfigF0 = LorlaTec.Model.Setting.BMSSettingPack;
    using BmsConfigF = LorlaTec.Model.Monitoring.BMSConfig;
    using SystemConfigF0 = LorlaTec.Model.Setting.SystemSettingPack;
    using SystemConfigF = LorlaTec.Model.Setting.SystemConfig;

    public partial class HS001_PC_232_BP_UN_DATA_V35_51845 : RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply by its cmd byte and uses num as the device's result code,
        /// where non-zero usually means failure. Nothing follows the switch, so return and break
        /// inside a case both end the call.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Only the 0x42 case uses this; it accumulates the cell voltages so their sum can be
            // checked against the reported pack total.
            double voltageSum;
            switch (_rpack.cmd)
            {
                // Reply to command 0x63: a result code of 9 raises a warning notice built from the
                // "YouNeedToDial0" and "SoftwareSetting" resources; any other code counts as
                // success and flashes ShowSuccess.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the lambda at once when already on the UI
                        // thread and otherwise queues it on the dispatcher, so the notice is
                        // created on the UI thread; the 3 is the display time passed to
                        // Notice.Show.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "YouNeedToDial0" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowSuccess is raised for 1000 ms (0x3e8) on a thread-pool task so that
                        // the sleep does not hold up frame parsing; the same one-second pattern
                        // recurs in many later cases.
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                    }
                    return;

                // Command 0 needs at least 20 payload bytes. All of the payload, not just 20
                // bytes, is decoded as ASCII with NUL and space characters stripped, so "AB 12"
                // followed by NULs becomes "AB12". A shorter or missing payload falls to break and
                // changes nothing, not even the busy status.
                case 0:
                    if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 20))
                    {
                        GlobalMaster.RestoreStatus();
                        base.BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        return;
                    }
                    break;
                // Command 0x90: only the first payload byte is used, and it is handed to InitPACKS
                // on the shared BMS model.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        base.BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                        return;
                    }
                    break;
                // Command 0x42 carries the analog readings. PACKAnalog parses the payload using
                // the reply's address and InfoLen; only packs[0] is used afterwards, and it is
                // written into the MonitoringData entry for SelectPack.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if ((analog != null) && (analog.packs[0] != null))
                        {
                            voltageSum = 0.0;
                            // CurrentAdr is set before the voltage plausibility check, so it
                            // changes even when the frame is then discarded.
                            base.BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double cellVoltage in analog.packs[0].SingleBatteryVoltages)
                            {
                                voltageSum += cellVoltage;
                            }
                            // The summed cell voltages must lie within 80 to 120 percent of the
                            // pack total, in the same raw units. With PackAllVoltage 52000 the
                            // window is 41600 to 62400, so 16 cells of 3250 (sum 52000) pass while
                            // 16 cells of 2000 (sum 32000) are rejected.
                            if ((voltageSum < (analog.packs[0].PackAllVoltage * 0.8)) || (voltageSum > (analog.packs[0].PackAllVoltage * 1.2)))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    // The log line is written only when logging is switched on in
                                    // the system config; the frame is dropped either way.
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts dropped frames. On this path no monitoring value
                                // is touched and GlobalMaster.RestoreStatus is not called.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                // SelectPack is 1-based, hence the -1 index into MonitoringData.
                                // Voltages are divided by 1000 and currents by 100, so a raw total
                                // of 52000 shows as 52.0 and a raw current of -1250 as -12.5; the
                                // sign of this current is what the 0x44 case later reads for
                                // charge and discharge.
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                // Capacities, SOC, SOH and cycle count are copied without scaling.
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                                // The per-cell collection and the max/min summary are rebuilt only
                                // when the frame reports at least one cell; with BatteryNum 0 the
                                // previous cells stay as they were.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // The cell list is an ObservableCollection shown by the UI, so
                                    // it is rebuilt through the dispatcher; the MonitoringData
                                    // entry is looked up again with the SelectPack value current
                                    // at the moment the delegate runs.
                                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                    {
                                        int i;
                                        // Alarm and balance flags come from the 0x44 frame, not
                                        // from 0x42, so the old items' flags are saved before
                                        // clearing and reapplied to the new items by position.
                                        if (base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> list = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balancedList = new ObservableCollection<bool>();
                                            foreach (SingleBatteryVoltage battery in base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                list.Add(battery.Alarm);
                                                balancedList.Add(battery.IsBalanced);
                                            }
                                            base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                // Saved flags are reused only if the old list had at
                                                // least BatteryNum items. For example, 16 old cells
                                                // and a 16-cell frame keep every flag, while a
                                                // 20-cell frame after 16 old cells resets all 20 to
                                                // the default alarm and not balanced. Cell numbers
                                                // are 1-based (i + 1).
                                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (analog.packs[0].BatteryNum <= list.Count) ? list[i] : default(PACKData.AlarmEnum), (analog.packs[0].BatteryNum <= balancedList.Count) ? balancedList[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // With no previous cells there are no flags to carry
                                            // over, so the two-argument constructor is used.
                                            base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Max and min are taken over the whole SingleBatteryVoltages
                                    // array on the parsing thread, apart from the UI rebuild.
                                    // Array.IndexOf returns the first match, so equal voltages
                                    // report the lowest cell number. For [3300, 3350, 3290] the
                                    // max is 3350 at cell 2, the min 3290 at cell 3, and the
                                    // difference 60.
                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(analog.packs[0].SingleBatteryVoltages, base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(analog.packs[0].SingleBatteryVoltages, base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].VoltageDifference = base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature sensors: the last two entries get the MOS and
                                // environment headers and the rest get TemperatureHeader plus a
                                // 1-based number. With TemperatureNum 6, indexes 0 to 3 become
                                // TemperatureHeader1 to TemperatureHeader4, index 4 MOS and index
                                // 5 ENV.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                    {
                                        int i;
                                        // Unlike the cell list, alarms are carried over per index
                                        // whenever the old list had an entry at that position, so
                                        // a longer new list keeps the first alarms and defaults
                                        // the rest.
                                        if (base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> list = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (TemperatureInfo temperature in base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                list.Add(temperature.Alarm);
                                            }
                                            base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < (analog.packs[0].TemperatureNum - 2))
                                                {
                                                    // Each raw reading has 0xaaa (2730) subtracted, is
                                                    // multiplied by 0.1 and is rounded to one decimal:
                                                    // raw 2980 gives (2980 - 2730) * 0.1 = 25.0, and raw
                                                    // 2700 gives -3.0.
                                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((double)((analog.packs[0].Temperatures[i] - 0xaaa) * 0.1), 1), (i < list.Count<PACKData.AlarmEnum>()) ? list[i] : default(PACKData.AlarmEnum)));
                                                }
                                                else if (i == (analog.packs[0].TemperatureNum - 2))
                                                {
                                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)((analog.packs[0].Temperatures[i] - 0xaaa) * 0.1), 1), (i < list.Count<PACKData.AlarmEnum>()) ? list[i] : default(PACKData.AlarmEnum)));
                                                }
                                                else if (i == (analog.packs[0].TemperatureNum - 1))
                                                {
                                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)((analog.packs[0].Temperatures[i] - 0xaaa) * 0.1), 1), (i < list.Count<PACKData.AlarmEnum>()) ? list[i] : default(PACKData.AlarmEnum)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill of the temperature list: same labelling
                                            // and conversion, but with no alarm argument.
                                            base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < (analog.packs[0].TemperatureNum - 2))
                                                {
                                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((double)((analog.packs[0].Temperatures[i] - 0xaaa) * 0.1), 1)));
                                                }
                                                else if (i == (analog.packs[0].TemperatureNum - 2))
                                                {
                                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)((analog.packs[0].Temperatures[i] - 0xaaa) * 0.1), 1)));
                                                }
                                                else if (i == (analog.packs[0].TemperatureNum - 1))
                                                {
                                                    base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)((analog.packs[0].Temperatures[i] - 0xaaa) * 0.1), 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the updated entry and the
                                // busy status is released only on the accepted path; the UI
                                // delegates queued above may still be pending at this point.
                                base.BmsInstance.CurrentMonitoringData = base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack; the frame is logged if
                            // logging is on, counted in errIndex and dropped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                    }
                    return;

                // Command 0x44 carries alarm and state bits. The whole decode sits inside a try,
                // so any exception while parsing or applying it is logged and counted in errIndex
                // instead of leaving AnalyseData.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if ((alarms != null) && (alarms.packs[0] != null))
                            {
                                // VAlarm takes the pack-voltage alarm value as parsed, with no
                                // conversion.
                                base.BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are passed together to
                                // BalancedStatus2Array, and the returned array is read by cell
                                // index below.
                                bool[] balanced = this.BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms are applied only when the reply has as many
                                // entries as the cell list built by the last 0x42 frame. On a
                                // mismatch, for example before any 0x42 reply has arrived, cell
                                // flags are left alone while the rest of the frame is still
                                // applied.
                                if ((alarms.packs[0].SingleBatteryAlarms != null) && (base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length))
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                    }
                                }
                                // Same rule for temperatures: the alarm array length must equal
                                // the current Temperatures count.
                                if ((alarms.packs[0].TemperatureAlarms != null) && (base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length))
                                {
                                    for (int j = 0; j < alarms.packs[0].TemperatureAlarms.Length; j++)
                                    {
                                        base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarms.packs[0].TemperatureAlarms[j];
                                    }
                                }
                                // ProtectStates2 bit 7 marks fully charged; ProtectStates3 bits 0
                                // and 1 give the BT and WIFI states.
                                base.BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                base.BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 1) == 1;
                                base.BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 2) == 2;
                                // InstructionsStates bits: 1 is charge MOS, 2 discharge MOS, 7
                                // heater, 5 ACin and 0 Limit. For example, 0x26 sets charge MOS,
                                // discharge MOS and ACin and clears heater and Limit.
                                base.BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
                                base.BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
                                base.BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                base.BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                base.BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 1) == 1;
                                // ControlStates bit 6 reports the system lock as enabled.
                                base.BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent stored by the last 0x42 frame, not from this
                                // frame; a current of exactly 0 clears both.
                                base.BmsInstance.PackStates.NomalChargeCurrent = base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                                base.BmsInstance.PackStates.NomalDisChargeCurrent = base.BmsInstance.MonitoringData[base.BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                                // These two bits are inverted: a set bit 5 or bit 4 in
                                // ControlStates reports LED alarm or limit as disabled, whereas
                                // bit 0 for the beep is taken as it is.
                                base.BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                                base.BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                                base.BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);

                                // The fault, protection and warning texts are stored per pack at
                                // SelectPack - 1 and then copied into the Current properties for
                                // the selected pack.
                                base.BmsInstance.MalfunctionState[base.BmsInstance.SelectPack - 1] = this.GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                base.BmsInstance.ProtectionState[base.BmsInstance.SelectPack - 1] = this.GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                base.BmsInstance.WarnningState[base.BmsInstance.SelectPack - 1] = this.GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                base.BmsInstance.CurrentMalfunctionState = base.BmsInstance.MalfunctionState[base.BmsInstance.SelectPack - 1];
                                base.BmsInstance.CurrentProtectionState = base.BmsInstance.ProtectionState[base.BmsInstance.SelectPack - 1];
                                base.BmsInstance.CurrentWarnningState = base.BmsInstance.WarnningState[base.BmsInstance.SelectPack - 1];

                                // DefaultStatus acts as a one-shot: the first accepted 0x44 frame
                                // after it is set copies the inverted ControlStates bit 3 into the
                                // system config keyed "0x99_0809" and clears the flag, so later
                                // frames leave that config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                                // Inside a switch section break ends the case just as return does,
                                // because nothing follows the switch.
                                break;
                            }
                            // Reached when PACKAlarms yields no first pack; the frame is logged
                            // and counted like the 0x42 failures.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                        catch (Exception e)
                        {
                            // The exception text goes into the log line only when logging is
                            // enabled; the frame is dropped in either case.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                    }
                    break;

                // Command 0xc1: exactly the first 20 bytes form the software version, with NULs
                // and spaces removed. Any further bytes are ignored, and a shorter payload changes
                // nothing.
                case 0xc1:
                    if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 20))
                    {
                        GlobalMaster.RestoreStatus();
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        base.BmsInstance.SoftWareVersion = softwareVersion;
                        return;
                    }
                    break;

                // Command 0xc6 splits the payload: the last 10 bytes are the hardware version and
                // everything before them is the software version. A 30-byte payload gives bytes 0
                // to 19 and 20 to 29; a 10-byte payload gives an empty software version.
                case 0xc6:
                    if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 10))
                    {
                        GlobalMaster.RestoreStatus();
                        int count = _rpack.Bytes.Length - 10;
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, count).Replace("\0", "").Replace(" ", "");
                        base.BmsInstance.PACESoftWareVersion = softwareVersion;
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, count, 10).Replace("\0", "").Replace(" ", "");
                        base.BmsInstance.HardwareVersion = hardwareVersion;
                        return;
                    }
                    break;

                // Command 0xc2: the character count is the smaller of InfoLen / 2 and the payload
                // length. The first 20 characters become BMSInfo and any after that become
                // PACKInfo. With InfoLen 80 and 40 bytes, charCount is 40 and each string gets 20
                // characters.
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int charCount = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        bool hasPackInfo = false;
                        int packInfoLength = charCount - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int k = 0; k < charCount; k++)
                        {
                            if (k <= 19)
                            {
                                // Each character is taken at position k from an ASCII decode of
                                // the whole payload.
                                string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                                bmsInfo = bmsInfo + ch;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if ((k - 20) < packInfoLength)
                                {
                                    string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                                    packInfo = packInfo + ch;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when charCount exceeds 20; otherwise it keeps
                        // its previous value, while BMSInfo is replaced on every reply that
                        // reaches here.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            base.BmsInstance.PACKInfo = packInfo;
                        }
                        base.BmsInstance.BMSInfo = bmsInfo;
                        return;
                    }
                    break;

                // Command 0xa1 returns one stored board record per reply. A missing or empty
                // payload ends record reading by clearing IsReadBoardRecords; the busy status is
                // released only when a payload exists.
                case 0xa1:
                    if (_rpack.Bytes == null)
                    {
                        base.BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    if (_rpack.Bytes.Length == 0)
                    {
                        base.BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    else
                    {
                        try
                        {
                            // Fields are read in this order: six time bytes, a cell count with two
                            // bytes per cell, a temperature count with two bytes each, then
                            // current, total voltage, remaining capacity and full capacity as
                            // two-byte values, five state bytes, and finally optional trailing
                            // bytes.
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData
                            {
                                PackNo = 1
                            };
                            int offset = 0;
                            string dataTime = string.Empty;
                            // The first time byte is offset by 0x7d0 (2000), and the other five
                            // are appended without zero padding, so a value of 7 appears as "7"
                            // here, whereas the 0xb1 case pads it to "07".
                            dataTime = dataTime + (bytes[offset++] + 0x7d0).ToString();
                            dataTime = dataTime + "-";
                            dataTime = dataTime + bytes[offset++].ToString();
                            dataTime = dataTime + "-";
                            dataTime = dataTime + bytes[offset++].ToString();
                            dataTime = dataTime + " ";
                            dataTime = dataTime + bytes[offset++].ToString();
                            dataTime = dataTime + ":";
                            dataTime = dataTime + bytes[offset++].ToString();
                            dataTime = dataTime + ":";
                            dataTime = dataTime + bytes[offset++].ToString();
                            data.DataTime = dataTime;
                            // Index is the 1-based position the record will take, counted from
                            // BoardData before this record is queued for adding.
                            data.Index = base.BmsInstance.BoardData.Count<SinglePackData>() + 1;
                            byte voltageCount = bytes[offset++];
                            for (int i = 0; i < voltageCount; i++)
                            {
                                // Cell voltages are stored raw as (high << 8) + low; for example,
                                // 0x0C, 0xE4 gives 3300.
                                data.SingleBMSVoltages.Add((double)((ushort)((bytes[offset++] << 8) + bytes[offset++])));
                            }
                            byte temperatureCount = bytes[offset++];
                            for (int j = 0; j < temperatureCount; j++)
                            {
                                // Same temperature rule as 0x42: raw 2980 gives (2980 - 2730) / 10
                                // = 25.0.
                                double temperature = (((ushort)((bytes[offset++] << 8) + bytes[offset++])) - 0xaaa) / 10.0;
                                data.Temperatures.Add(temperature);
                            }
                            // Current is read as a signed 16-bit value, so 0xFF, 0x06 is -250 and
                            // shows as -2.5. Total voltage is divided by 1000, and both capacities
                            // are multiplied by 10.
                            data.Current = ((short)((bytes[offset++] << 8) + bytes[offset++])) / 100.0;
                            data.TotalVoltage = ((ushort)((bytes[offset++] << 8) + bytes[offset++])) / 1000.0;
                            data.RemainingCapacity = ((ushort)((bytes[offset++] << 8) + bytes[offset++])) * 10;
                            data.FullCapacity = ((ushort)((bytes[offset++] << 8) + bytes[offset++])) * 10;
                            // SOC is the remaining-to-full ratio times 100, rounded to a whole
                            // number and then clamped to the range 0 to 100.
                            double soc = Math.Round((double)((data.RemainingCapacity / data.FullCapacity) * 100.0), 0);
                            if (soc > 100.0)
                            {
                                soc = 100.0;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0.0;
                            }
                            data.SOC = soc;
                            byte protectStates1 = bytes[offset++];
                            byte protectStates2 = bytes[offset++];
                            byte errStates1 = bytes[offset++];
                            byte alarmStates1 = bytes[offset++];
                            byte alarmStates2 = bytes[offset++];
                            byte instructionsStates = 0;
                            // The instructions byte and the bytes after it are optional: each is
                            // read only if the buffer still has a byte at offset, and otherwise it
                            // stays 0.
                            if (bytes.Count<byte>() >= (offset + 1))
                            {
                                instructionsStates = bytes[offset++];
                            }
                            // Two bytes are skipped unconditionally. offset moves past them even
                            // when the buffer is shorter, and the later optional reads then fall
                            // back to 0.
                            offset++;
                            offset++;
                            byte errStates2 = 0;
                            if (bytes.Count<byte>() >= (offset + 1))
                            {
                                errStates2 = bytes[offset++];
                            }
                            byte errStates3 = 0;
                            if (bytes.Count<byte>() >= (offset + 1))
                            {
                                errStates3 = bytes[offset++];
                            }
                            byte recordStates1 = 0;
                            if (bytes.Count<byte>() >= (offset + 1))
                            {
                                recordStates1 = bytes[offset++];
                            }
                            byte recordStates2 = 0;
                            if (bytes.Count<byte>() >= (offset + 1))
                            {
                                recordStates2 = bytes[offset++];
                            }
                            // An empty cell list makes Max throw, which leads to the catch below
                            // and stops record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // This record supplies three fault bytes and passes null as the fourth
                            // protection argument, unlike the live 0x44 path.
                            data.ErrMsg = this.GetFaultStr(errStates1, errStates2, errStates3);
                            data.ProtectMsg = this.GetProtectStr(protectStates1, protectStates2, instructionsStates, null);
                            data.WarnningMsg = this.GetAlarmStr(alarmStates1, alarmStates2);
                            data.RecordReason = this.GetStatusStr(recordStates1, recordStates2);
                            // While the record columns are not yet generated, a "GenBoardColumn"
                            // message carries the cell and temperature counts for building them;
                            // the flag itself is not changed here.
                            if (!base.BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count<double>(), data.Temperatures.Count<double>()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread because BoardData is shown
                            // there, and "ScrollLast1" is sent after the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                base.BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception, such as a payload shorter than the fixed fields,
                            // drops this record and stops record reading.
                            base.BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    return;

                // Command 0xb1: BMS clock, with the year byte plus 2000 and the other five fields
                // zero-padded to two digits, giving the form yyyy-MM-dd HH:mm:ss. The success
                // flash follows without a result-code check.
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] timeBytes = _rpack.Bytes;
                        string bmsTime = string.Empty;
                        bmsTime = bmsTime + (timeBytes[0] + 0x7d0).ToString();
                        bmsTime = bmsTime + "-";
                        bmsTime = bmsTime + timeBytes[1].ToString("D2");
                        bmsTime = bmsTime + "-";
                        bmsTime = bmsTime + timeBytes[2].ToString("D2");
                        bmsTime = bmsTime + " ";
                        bmsTime = bmsTime + timeBytes[3].ToString("D2");
                        bmsTime = bmsTime + ":";
                        bmsTime = bmsTime + timeBytes[4].ToString("D2");
                        bmsTime = bmsTime + ":";
                        bmsTime = bmsTime + timeBytes[5].ToString("D2");
                        base.BmsInstance.BMSTime = bmsTime;
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                    }
                    return;

                // Command 0xd0 acknowledges a parameter write and sets the progress text to step 1
                // of 15. The parameter commands that follow come in write/read pairs, each with
                // its own step number, and those numbers do not follow the command order.
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero result code hides the executing indicator and flashes ShowErr
                        // for 2000 ms (0x7d0); ReadStatu is still advanced afterwards.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    return;

                // Command 0xd1 is the read reply for step 1 and fills the first FormCfg1 row;
                // parsing continues even when num is non-zero.
                case 0xd1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        // Layout: one enable byte (non-zero means enabled), three big-endian
                        // 16-bit values in thousandths, then one delay byte.
                        base.BmsInstance.FormCfg1.First<BMSFormConfig1>().IsEnable = buffer[index++] != 0;
                        ushort warnningValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        // Values are divided by 1000 and formatted with three decimals: 0x0E, 0x10
                        // is 3600 and becomes "3.600".
                        base.BmsInstance.FormCfg1.First<BMSFormConfig1>().SetWarnningValue(Math.Round((double)(((double)warnningValue) / 1000.0), 3).ToString("F3"));
                        ushort protectValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.First<BMSFormConfig1>().SetProtectValue(Math.Round((double)(((double)protectValue) / 1000.0), 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.First<BMSFormConfig1>().SetProtectionRecoveryValue(Math.Round((double)(((double)recoveryValue) / 1000.0), 3).ToString("F3"));
                        byte delay = buffer[index++];
                        // The delay byte is multiplied by 100, so 20 becomes "2000".
                        base.BmsInstance.FormCfg1.First<BMSFormConfig1>().SetProtectionDelayValue((delay * 100).ToString());
                    }
                    return;

                // Command 210 (0xd2) acknowledges the write for step 2 of 15.
                case 210:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    return;

                // Command 0xd3 uses the same layout as 0xd1 and fills FormCfg1 row 1 for step 2.
                case 0xd3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(1).IsEnable = buffer[index++] != 0;
                        ushort warnningValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(1).SetWarnningValue(Math.Round((double)(((double)warnningValue) / 1000.0), 3).ToString("F3"));
                        ushort protectValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(1).SetProtectValue(Math.Round((double)(((double)protectValue) / 1000.0), 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(1).SetProtectionRecoveryValue(Math.Round((double)(((double)recoveryValue) / 1000.0), 3).ToString("F3"));
                        byte delay = buffer[index++];
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(1).SetProtectionDelayValue((delay * 100).ToString());
                    }
                    return;

                // Command 0xd4 acknowledges the write labelled step 4 of 15.
                case 0xd4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    return;

                // Command 0xd5 uses the same layout as 0xd1, fills FormCfg1 row 2 and is labelled
                // step 4.
                case 0xd5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(2).IsEnable = buffer[index++] != 0;
                        ushort warnningValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(2).SetWarnningValue(Math.Round((double)(((double)warnningValue) / 1000.0), 3).ToString("F3"));
                        ushort protectValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(2).SetProtectValue(Math.Round((double)(((double)protectValue) / 1000.0), 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(2).SetProtectionRecoveryValue(Math.Round((double)(((double)recoveryValue) / 1000.0), 3).ToString("F3"));
                        byte delay = buffer[index++];
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(2).SetProtectionDelayValue((delay * 100).ToString());
                    }
                    return;

                // Command 0xd6 acknowledges the write labelled step 3 of 15.
                case 0xd6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    return;

                // Command 0xd7 uses the same layout as 0xd1, fills FormCfg1 row 3 and is labelled
                // step 3.
                case 0xd7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(3).IsEnable = buffer[index++] != 0;
                        ushort warnningValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(3).SetWarnningValue(Math.Round((double)(((double)warnningValue) / 1000.0), 3).ToString("F3"));
                        ushort protectValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(3).SetProtectValue(Math.Round((double)(((double)protectValue) / 1000.0), 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(3).SetProtectionRecoveryValue(Math.Round((double)(((double)recoveryValue) / 1000.0), 3).ToString("F3"));
                        byte delay = buffer[index++];
                        base.BmsInstance.FormCfg1.ElementAt<BMSFormConfig1>(3).SetProtectionDelayValue((delay * 100).ToString());
                    }
                    return;

                // Command 0xd8 acknowledges the write for step 5 of 15.
                case 0xd8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    return;

                // Command 0xd9 fills the first BmsCfgs group for step 5: an enable byte, two
                // unsigned 16-bit values stored unscaled in config rows 0 and 1, and a delay byte
                // times 100 in row 2.
                case 0xd9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.BmsCfgs.First<BmsConfigF0>().IsEnable = buffer[index++] != 0;
                        ushort firstValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.First<BmsConfigF0>().Configs.First<BmsConfigF>().SetValue(firstValue);
                        ushort secondValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.First<BmsConfigF0>().Configs.ElementAt<BmsConfigF>(1).SetValue(secondValue);
                        byte delay = buffer[index++];
                        base.BmsInstance.BmsCfgs.First<BmsConfigF0>().Configs.ElementAt<BmsConfigF>(2).SetValue(delay * 100);
                    }
                    return;

                // Command 0xda acknowledges the write for step 6 of 15.
                case 0xda:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    return;

                // Command 0xdb fills BmsCfgs group 2 for step 6 with the same shape as 0xd9, but
                // its two values are signed.
                case 0xdb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).IsEnable = buffer[index++] != 0;
                        // The value is read as a signed 16-bit number and stored as its magnitude,
                        // so 0xFF, 0x38 (-200) is stored as 200.
                        short firstValue = (short)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).Configs.First<BmsConfigF>().SetValue(Math.Abs(firstValue));
                        short secondValue = (short)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).Configs.ElementAt<BmsConfigF>(1).SetValue(Math.Abs(secondValue));
                        byte delay = buffer[index++];
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).Configs.ElementAt<BmsConfigF>(2).SetValue(delay * 100);
                    }
                    return;

                // Command 0xdc acknowledges the write for step 9 of 15.
                case 0xdc:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    return;

                // Command 0xdd, step 9: one enable byte shared by FormCfg2 rows 0 and 2, then
                // three values for row 0 and three for row 2.
                case 0xdd:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg2.First<BMSFormConfig2>().IsEnable = buffer[index++] != 0;
                        ushort warnningValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        // Each value is divided by 10, rounded to two decimals, reduced by 273 and
                        // shown with two decimals: 0x0B, 0xB8 is 3000, giving 300.0 - 273 =
                        // "27.00".
                        base.BmsInstance.FormCfg2.First<BMSFormConfig2>().SetWarnningValue((Math.Round((double)(((double)warnningValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.First<BMSFormConfig2>().SetProtectValue((Math.Round((double)(((double)protectValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.First<BMSFormConfig2>().SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        // The frame has no enable byte for row 2, so row 2 copies row 0's.
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(2).IsEnable = base.BmsInstance.FormCfg2.First<BMSFormConfig2>().IsEnable;
                        ushort warnningValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(2).SetWarnningValue((Math.Round((double)(((double)warnningValue2) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(2).SetProtectValue((Math.Round((double)(((double)protectValue2) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(2).SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue2) / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    return;

                // Command 0xde acknowledges the write for step 10 of 15.
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    return;

                // Command 0xdf, step 10: same layout as 0xdd, for FormCfg2 rows 1 and 3, with row
                // 3 copying row 1's enable state.
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(1).IsEnable = buffer[index++] != 0;
                        ushort warnningValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(1).SetWarnningValue((Math.Round((double)(((double)warnningValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(1).SetProtectValue((Math.Round((double)(((double)protectValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(1).SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(3).IsEnable = base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(1).IsEnable;
                        ushort warnningValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(3).SetWarnningValue((Math.Round((double)(((double)warnningValue2) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(3).SetProtectValue((Math.Round((double)(((double)protectValue2) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(3).SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue2) / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    return;

                // Command 0xe2 acknowledges the write for step 7 of 15.
                case 0xe2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    return;

                // Command 0xe3, step 7: a signed 16-bit value stored as its magnitude in BmsCfgs
                // group 2 row 3, then a step byte times 25 in row 4, so a byte of 4 gives 100.
                case 0xe3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        short value = (short)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).Configs.ElementAt<BmsConfigF>(3).SetValue(Math.Abs(value));
                        byte step = buffer[index++];
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).Configs.ElementAt<BmsConfigF>(4).SetValue(step * 25);
                    }
                    return;

                // Command 0xe4 acknowledges the write for step 11 of 15.
                case 0xe4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    return;

                // Command 0xe5, step 11: a single byte times 25 goes to BmsCfgs group 2 row 5, and
                // any further bytes are ignored.
                case 0xe5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        byte step = buffer[index];
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(2).Configs.ElementAt<BmsConfigF>(5).SetValue(step * 25);
                    }
                    return;

                // Command 0xa8 acknowledges the write for step 13 of 15.
                case 0xa8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    return;

                // Command 0xa0, step 13: BmsCfgs group 3 row 2 gets the first value divided by
                // 1000 (3600 becomes 3.6), and row 3 gets the second value unscaled.
                case 0xa0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        ushort firstValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(3).Configs.ElementAt<BmsConfigF>(2).SetValue((double)(((double)firstValue) / 1000.0));
                        ushort secondValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(3).Configs.ElementAt<BmsConfigF>(3).SetValue(secondValue);
                    }
                    return;

                // Command 0xb5 acknowledges the write for step 12 of 15.
                case 0xb5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    return;

                // Command 0xb6, step 12: same two-value shape as 0xa0, written to rows 0 and 1 of
                // BmsCfgs group 3.
                case 0xb6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        ushort firstValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(3).Configs.First<BmsConfigF>().SetValue((double)(((double)firstValue) / 1000.0));
                        ushort secondValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(3).Configs.ElementAt<BmsConfigF>(1).SetValue(secondValue);
                    }
                    return;

                // Command 0xae acknowledges the write for step 8 of 15.
                case 0xae:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    return;

                // Command 0xaf, step 8: BmsCfgs group 1 row 0 gets a value in thousandths, row 1 a
                // raw 16-bit value and row 2 a raw single byte.
                case 0xaf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        ushort firstValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(1).Configs.First<BmsConfigF>().SetValue((double)(((double)firstValue) / 1000.0));
                        ushort secondValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(1).Configs.ElementAt<BmsConfigF>(1).SetValue(secondValue);
                        byte thirdValue = buffer[index++];
                        base.BmsInstance.BmsCfgs.ElementAt<BmsConfigF0>(1).Configs.ElementAt<BmsConfigF>(2).SetValue(thirdValue);
                    }
                    return;

                // Command 0xe0 acknowledges the write for step 14 of 15.
                case 0xe0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    return;

                // Command 0xe1, step 14: an enable byte plus three values for FormCfg2 row 4,
                // using the same divide-by-10, minus-273 conversion as 0xdd.
                case 0xe1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(4).IsEnable = buffer[index++] != 0;
                        ushort warnningValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(4).SetWarnningValue((Math.Round((double)(((double)warnningValue) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(4).SetProtectValue((Math.Round((double)(((double)protectValue) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(4).SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue) / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    return;

                // Command 230 (0xe6) acknowledges the last write: ShowExecuting is cleared
                // whatever the result code, and ReadStatu is emptied rather than set to a step.
                case 230:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        base.BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowExecuting = false;
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = string.Empty;
                    }
                    return;

                // Command 0xe7 is the last read reply: it clears the progress text and fills
                // FormCfg2 rows 6 and 5, with row 5 copying row 6's enable byte.
                case 0xe7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        base.BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        base.BmsInstance.ReadStatu = string.Empty;
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(6).IsEnable = buffer[index++] != 0;
                        ushort warnningValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(6).SetWarnningValue((Math.Round((double)(((double)warnningValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(6).SetProtectValue((Math.Round((double)(((double)protectValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue1 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(6).SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue1) / 10.0), 2) - 273.0).ToString("F2"));
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(5).IsEnable = base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(6).IsEnable;
                        ushort warnningValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(5).SetWarnningValue((Math.Round((double)(((double)warnningValue2) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort protectValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(5).SetProtectValue((Math.Round((double)(((double)protectValue2) / 10.0), 2) - 273.0).ToString("F2"));
                        ushort recoveryValue2 = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.FormCfg2.ElementAt<BMSFormConfig2>(5).SetProtectionRecoveryValue((Math.Round((double)(((double)recoveryValue2) / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    return;

                // Command 0xa6: three unsigned 16-bit values, each multiplied by 10, go to rows 0
                // to 2 of SystemCfgs group 5. The result code is not checked, and success is
                // flashed whenever a payload is present.
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        ushort firstValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(5).Configs.First<SystemConfigF>().SetValue = firstValue * 10;
                        ushort secondValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(5).Configs.ElementAt<SystemConfigF>(1).SetValue = secondValue * 10;
                        ushort thirdValue = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(5).Configs.ElementAt<SystemConfigF>(2).SetValue = thirdValue * 10;
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                    }
                    return;

                // Command 0xed: one unscaled 16-bit value for SystemCfgs group 3 row 0, followed
                // by the success flash without a result-code check.
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        ushort value = (ushort)((buffer[index++] << 8) + buffer[index++]);
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(3).Configs.First<SystemConfigF>().SetValue = value;
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                    }
                    return;

                // Command 0xeb: a payload of exactly three bytes gives the CAN protocol, RS485
                // protocol and mode selections in that order.
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int index = 0;
                        if (buffer.Length == 3)
                        {
                            base.BmsInstance.ProtocolSetting.CanProtocol = buffer[index++];
                            base.BmsInstance.ProtocolSetting.RS485Protocol = buffer[index++];
                            base.BmsInstance.ProtocolSetting.Mode = buffer[index++];
                        }
                        else
                        {
                            // Any other length marks all three selections as -1.
                            base.BmsInstance.ProtocolSetting.CanProtocol = -1;
                            base.BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            base.BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    return;

                // Command 0x60 lists the available protocol numbers: a CAN count byte with that
                // many serials, then an RS485 count byte with its serials. For 02 05 07 01 03 the
                // CAN list gains serials 5 and 7 and the RS485 list gains serial 3.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] protocolBytes = _rpack.Bytes;
                        int index = 0;
                        if (!HasFrameBytes(protocolBytes, index, 1))
                        {
                            return;
                        }
                        byte canCount = protocolBytes[index++];
                        // The announced count is stored even if the payload holds fewer serials,
                        // because the loop also stops at the end of the buffer. Items are appended
                        // to the existing lists, which are not cleared here.
                        base.BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; (i < canCount) && (index < protocolBytes.Length); i++)
                        {
                            base.BmsInstance.CANProtocolList.Add(new ProtocolItem(protocolBytes[index++]));
                        }
                        // If the payload ends after the CAN section, the RS485 number and list are
                        // left unchanged.
                        if (!HasFrameBytes(protocolBytes, index, 1))
                        {
                            return;
                        }
                        byte rs485Count = protocolBytes[index++];
                        base.BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int j = 0; (j < rs485Count) && (index < protocolBytes.Length); j++)
                        {
                            base.BmsInstance.RS485ProtocolList.Add(new ProtocolItem(protocolBytes[index++]));
                        }
                    }
                    return;

                // Command 0x61 supplies protocol names for one list, and the request's PACKCOMMAND
                // bytes steer parsing. Byte 0 equal to 0 means plain ASCII names, byte 1 equal to
                // 1 selects the RS485 list (otherwise CAN), and byte 2 must equal the count in the
                // reply or the whole reply is ignored.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] protocolBytes = _rpack.Bytes;
                        int index = 0;
                        if (!HasFrameBytes(protocolBytes, index, 1))
                        {
                            return;
                        }
                        byte protocolCount = protocolBytes[index++];
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> list = (_rpack.PACKCOMMAND[1] == 1) ? base.BmsInstance.RS485ProtocolList : base.BmsInstance.CANProtocolList;
                            for (int i = 0; (i < protocolCount) && (index < protocolBytes.Length); i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name; a
                                // name that runs to the end of the buffer ends there.
                                byte protocolNumber = protocolBytes[index++];
                                string name = "";
                                if (isAscii)
                                {
                                    while (index < protocolBytes.Length)
                                    {
                                        string ch = Encoding.ASCII.GetString(protocolBytes, index++, 1);
                                        if (ch == "\0")
                                        {
                                            break;
                                        }
                                        name = name + ch;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBuffer = new List<byte>();
                                    while (index < protocolBytes.Length)
                                    {
                                        byte b = protocolBytes[index++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        nameBuffer.Add(b);
                                    }
                                    // In non-ASCII mode, the hex text of the name starts with "E"
                                    // exactly when the first byte is 0xE0 to 0xEF, and then the
                                    // bytes are read as UTF-8; otherwise GB2312 is used. An empty
                                    // name gives an empty string.
                                    if (BitConverter.ToString(nameBuffer.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(nameBuffer.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(nameBuffer.ToArray());
                                    }
                                }
                                // The name goes to the first list item whose serial matches, so
                                // names for serials not already listed by 0x60 are dropped.
                                ProtocolItem protocolItem = list.FirstOrDefault<ProtocolItem>(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = name;
                                }
                            }
                        }
                    }
                    return;

                // Command 0x62 reports the active serials, CAN first and then RS485, when the
                // payload is exactly two bytes. Each serial is turned into its index in the
                // matching list, and an unmatched serial leaves the previous selection in place.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] protocolBytes = _rpack.Bytes;
                        int index = 0;
                        if (protocolBytes.Length == 2)
                        {
                            byte canSerial = protocolBytes[index++];
                            for (int i = 0; i < base.BmsInstance.CANProtocolList.Count<ProtocolItem>(); i++)
                            {
                                if (base.BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    base.BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = protocolBytes[index++];
                            for (int j = 0; j < base.BmsInstance.RS485ProtocolList.Count<ProtocolItem>(); j++)
                            {
                                if (base.BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Serial)
                                {
                                    base.BmsInstance.ProtocolSetting.RS485Protocol = j;
                                    break;
                                }
                            }
                            // Mode becomes -2 after any 0x62 reply with a payload, whatever its
                            // length, unlike the -1 the 0xeb case sets for a bad length.
                            base.BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            base.BmsInstance.ProtocolSetting.CanProtocol = -1;
                            base.BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            base.BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;

                // Command 100 reports a module status. Before anything else it resets the
                // communication counter for the pack selected in SerialConnectViewModel and sets
                // Analysed; GlobalMaster.RestoreStatus is not called on this path.
                case 100:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowErr = true;
                            Thread.Sleep(0x7d0);
                            base.BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] statusBytes = _rpack.Bytes;
                    int statusIndex = 0;
                    // The first byte is a support flag and the second a state code, so fewer than
                    // two bytes is treated as a broken frame.
                    if (statusBytes.Length < 2)
                    {
                        this.ShowFrameError();
                        break;
                    }
                    // A flag of 1 means supported; a flag of 0 later shows the unsupported
                    // indicator, and any other value shows the error indicator.
                    if (statusBytes[statusIndex++] == 1)
                    {
                        string statusText;
                        // State codes 0 to 4 map to localised texts, and any other value maps to
                        // the literal "Unknown".
                        switch (statusBytes[statusIndex++])
                        {
                            case 0:
                                statusText = ResourceManager.Current.GetStringResourceByKey("Offline");
                                break;

                            case 1:
                                statusText = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                break;

                            case 2:
                                statusText = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                break;

                            case 3:
                                statusText = ResourceManager.Current.GetStringResourceByKey("Online");
                                break;

                            case 4:
                                statusText = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                break;

                            default:
                                statusText = "Unknown";
                                break;
                        }
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(0).SetStrValue = statusText;
                        if (!HasFrameBytes(statusBytes, statusIndex, 6))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        // Six bytes are shown as hex without separators; for example, bytes 0x01
                        // to 0x06 become "010203040506".
                        byte[] macBytes = new byte[6];
                        Array.Copy(_rpack.Bytes, statusIndex, macBytes, 0, 6);
                        string mac = BitConverter.ToString(macBytes).Replace("-", "");
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(1).SetStrValue = mac;
                        statusIndex += 6;
                        string firmwareVersion;
                        // The remaining fields are length-prefixed ASCII strings, except for one
                        // single-byte value. Each value is written as soon as it is read, so a
                        // truncated frame keeps the fields decoded before the break and flashes
                        // the error.
                        if (!TryReadAsciiField(statusBytes, ref statusIndex, out firmwareVersion))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(2).SetStrValue = firmwareVersion;
                        string license;
                        if (!TryReadAsciiField(statusBytes, ref statusIndex, out license))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(3).SetStrValue = license;
                        if (!HasFrameBytes(statusBytes, statusIndex, 1))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        byte rssi = statusBytes[statusIndex++];
                        // The single-byte value is shown as its unsigned decimal number.
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(4).SetStrValue = rssi.ToString();
                        string ssid;
                        if (!TryReadAsciiField(statusBytes, ref statusIndex, out ssid))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(5).SetStrValue = ssid;
                        string password;
                        if (!TryReadAsciiField(statusBytes, ref statusIndex, out password))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(8).Configs.ElementAt(6).SetStrValue = password;
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }
                    if (statusBytes[0] == 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowUnSup = true;
                            Thread.Sleep(0x7d0);
                            base.BmsInstance.ShowUnSup = false;
                        });
                        break;
                    }
                    Task.Factory.StartNew(delegate
                    {
                        base.BmsInstance.ShowErr = true;
                        Thread.Sleep(0x7d0);
                        base.BmsInstance.ShowErr = false;
                    });
                    break;

                // Command 102 reads a name. It resets the counter and sets Analysed like command
                // 100, and handles the result code and support flag the same way. Then one
                // length-prefixed ASCII string goes to SystemCfgs group 9 row 0.
                case 102:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowErr = true;
                            Thread.Sleep(0x7d0);
                            base.BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] nameBytes = _rpack.Bytes;
                    int nameIndex = 0;
                    if (nameBytes.Length < 2)
                    {
                        this.ShowFrameError();
                        break;
                    }
                    if (nameBytes[nameIndex++] == 1)
                    {
                        string nameText;
                        if (!TryReadAsciiField(nameBytes, ref nameIndex, out nameText))
                        {
                            this.ShowFrameError();
                            break;
                        }
                        base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(9).Configs.First<SystemConfigF>().SetStrValue = nameText;
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }
                    if (nameBytes[0] == 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowUnSup = true;
                            Thread.Sleep(0x7d0);
                            base.BmsInstance.ShowUnSup = false;
                        });
                        break;
                    }
                    Task.Factory.StartNew(delegate
                    {
                        base.BmsInstance.ShowErr = true;
                        Thread.Sleep(0x7d0);
                        base.BmsInstance.ShowErr = false;
                    });
                    break;

                // Command 0x67 reports a signal query. Byte 5 is the result (0 success, 1
                // unsupported, anything else error), and bytes 3 and 4 form the sub-command.
                case 0x67:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowErr = true;
                            Thread.Sleep(0x7d0);
                            base.BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] signalBytes = _rpack.Bytes;
                    if (signalBytes[5] == 0)
                    {
                        switch (((signalBytes[3] << 8) + signalBytes[4]))
                        {
                            // Sub-command 0xf03 is acknowledged with the success flash and carries
                            // no value.
                            case 0xf03:
                                Task.Factory.StartNew(delegate
                                {
                                    base.BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(0x3e8);
                                    base.BmsInstance.ShowSuccess = false;
                                });
                                break;

                            case 0xf04:
                                // For 0xf04 and 0xf05, byte 8 is the signal figure. Because it is
                                // unsigned, <= 0 means exactly 0, which writes the "HasErr" text
                                // and flashes the error; otherwise a byte of 65 is shown as "65
                                // dbm*(-1)".
                                if (signalBytes[8] <= 0)
                                {
                                    base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(10).Configs.ElementAt(1).SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                    Task.Factory.StartNew(delegate
                                    {
                                        base.BmsInstance.ShowErr = true;
                                        Thread.Sleep(0x7d0);
                                        base.BmsInstance.ShowErr = false;
                                    });
                                    break;
                                }
                                base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(10).Configs.ElementAt(1).SetStrValue = signalBytes[8] + " dbm*(-1)";
                                Task.Factory.StartNew(delegate
                                {
                                    base.BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(0x3e8);
                                    base.BmsInstance.ShowSuccess = false;
                                });
                                break;

                            // Sub-command 0xf05 works like 0xf04 but writes to SystemCfgs group 11
                            // and uses the SSID header in its error text.
                            case 0xf05:
                                if (signalBytes[8] <= 0)
                                {
                                    base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(11).Configs.ElementAt(1).SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                    Task.Factory.StartNew(delegate
                                    {
                                        base.BmsInstance.ShowErr = true;
                                        Thread.Sleep(0x7d0);
                                        base.BmsInstance.ShowErr = false;
                                    });
                                    break;
                                }
                                base.BmsInstance.SystemCfgs.ElementAt<SystemConfigF0>(11).Configs.ElementAt(1).SetStrValue = signalBytes[8] + " dbm*(-1)";
                                Task.Factory.StartNew(delegate
                                {
                                    base.BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(0x3e8);
                                    base.BmsInstance.ShowSuccess = false;
                                });
                                break;

                            // Any other sub-command is reported as an error even with a zero
                            // result code.
                            default:
                                Task.Factory.StartNew(delegate
                                {
                                    base.BmsInstance.ShowErr = true;
                                    Thread.Sleep(0x7d0);
                                    base.BmsInstance.ShowErr = false;
                                });
                                break;
                        }
                        break;
                    }
                    if (signalBytes[5] == 1)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowUnSup = true;
                            Thread.Sleep(0x7d0);
                            base.BmsInstance.ShowUnSup = false;
                        });
                        break;
                    }
                    Task.Factory.StartNew(delegate
                    {
                        base.BmsInstance.ShowErr = true;
                        Thread.Sleep(0x7d0);
                        base.BmsInstance.ShowErr = false;
                    });
                    break;

                // Command 0x68 returns pass-through data. It resets the communication and timeout
                // counters for the selected pack and sets IsPassThrough and Analysed.
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            byte[] passThroughBytes = _rpack.Bytes;
                            // Frames shorter than the 7-byte header only clear the executing
                            // indicator, and no notice is shown.
                            if (passThroughBytes.Length < 7)
                            {
                                base.BmsInstance.ShowExecuting = false;
                                break;
                            }
                            // Header: bytes 2 and 3 are the sub-command, byte 4 the result code
                            // and bytes 5 and 6 the declared data length. The length is clamped to
                            // what follows the header; for example, a declared 20 in a 25-byte
                            // frame gives min(20, 18) = 18.
                            byte result = passThroughBytes[4];
                            string info = "";
                            int dataLength = Math.Min((passThroughBytes[5] << 8) | passThroughBytes[6], passThroughBytes.Length - 7);
                            switch (((ushort)((passThroughBytes[2] << 8) + passThroughBytes[3])))
                            {
                                case 0x500:
                                    // Sub-command 0x500: each status byte at offsets 7 to 12 and
                                    // 14 to 18 becomes a localised text, with 1 as the positive
                                    // value; offset 13 is not read.
                                    base.BmsInstance.DMParameter.GpsSignal = (passThroughBytes[7] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    base.BmsInstance.DMParameter.Signal = passThroughBytes[8].ToString();
                                    base.BmsInstance.DMParameter.SimCard = (passThroughBytes[9] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    base.BmsInstance.DMParameter.NetworkReg = (passThroughBytes[10] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    base.BmsInstance.DMParameter.Tcp = (passThroughBytes[11] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    base.BmsInstance.DMParameter.ServerTimeOut = (passThroughBytes[12] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    base.BmsInstance.DMParameter.NetWork = (passThroughBytes[14] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    base.BmsInstance.DMParameter.ModuleStatus = (passThroughBytes[15] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    base.BmsInstance.DMParameter.GpsStatus = (passThroughBytes[0x10] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    base.BmsInstance.DMParameter.SimStatus = (passThroughBytes[0x11] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    base.BmsInstance.DMParameter.ModuleSwitch = (passThroughBytes[0x12] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;

                                case 0x502:
                                    {
                                        // Fixed fields: 40 ASCII bytes from offset 7 and 6 from
                                        // offset 47 (0x2f), joined with ":". Unlike the BMS string
                                        // fields above, NULs are not removed here.
                                        string ip = Encoding.ASCII.GetString(passThroughBytes, 7, 40) ?? "";
                                        string port = Encoding.ASCII.GetString(passThroughBytes, 0x2f, 6) ?? "";
                                        base.BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                        break;
                                    }
                                case 0x503:
                                    // Sub-commands 0x503 and 0x505 are big-endian 16-bit counts at
                                    // offsets 7 and 8.
                                    base.BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (passThroughBytes[7] << 8) | passThroughBytes[8];
                                    break;

                                case 0x505:
                                    base.BmsInstance.DMParameter.ReadMileage = (passThroughBytes[7] << 8) | passThroughBytes[8];
                                    break;

                                case 0x506:
                                    // Variable-length text replies use the clamped dataLength,
                                    // starting at offset 7.
                                    base.BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    break;

                                case 0x507:
                                    base.BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    break;

                                case 0x509:
                                    base.BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    break;

                                case 0x50b:
                                    // Sub-command 0x50b is a single byte.
                                    base.BmsInstance.DMParameter.ReadLoggingTime = passThroughBytes[7];
                                    break;

                                case 0x50c:
                                    base.BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    break;

                                case 0x50f:
                                    {
                                        string ip = Encoding.ASCII.GetString(passThroughBytes, 7, 40) ?? "";
                                        string port = Encoding.ASCII.GetString(passThroughBytes, 0x2f, 6) ?? "";
                                        base.BmsInstance.DMParameter.ReadOtherIp = ip + ":" + port;
                                        break;
                                    }
                                case 0x511:
                                    // Sub-command 0x511 holds two big-endian 32-bit values, at
                                    // offsets 7 to 10 and 11 to 14.
                                    base.BmsInstance.DMParameter.ReadOverallDataReportingFrequency = ((((passThroughBytes[7] << 0x18) + (passThroughBytes[8] << 0x10)) + (passThroughBytes[9] << 8)) + passThroughBytes[10]);
                                    base.BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = ((((passThroughBytes[11] << 0x18) + (passThroughBytes[12] << 0x10)) + (passThroughBytes[13] << 8)) + passThroughBytes[14]);
                                    break;

                                case 0x513:
                                    base.BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    break;

                                case 0x580:
                                    base.BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    break;

                                case 0x581:
                                    base.BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(passThroughBytes, 7, dataLength) ?? "";
                                    // Only for 0x581 is the result code turned into text; for
                                    // other sub-commands info stays empty, and a failure notice
                                    // shows no detail.
                                    switch (result)
                                    {
                                        case 0:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;

                                        case 1:
                                            info = "CHKSUM ERROR";
                                            break;

                                        case 2:
                                            info = "WRITE FLASH ERROR";
                                            break;

                                        case 3:
                                            info = "FLASH ADDRESS ERROR";
                                            break;

                                        case 4:
                                            info = "UPDATA ERROR";
                                            break;

                                        case 5:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;
                            }
                            // A frame with a full header ends in a notice through the UI
                            // dispatcher: success for result 0, and otherwise failure with the
                            // info text appended.
                            if (result == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3.0, MessageBoxIcon.Success));
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3.0, MessageBoxIcon.Warning));
                            }
                            base.BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // The exception is rethrown unchanged, so failures here reach the caller
                        // of AnalyseData, unlike in the 0x44 case.
                        throw;
                    }
                    break;

                // Command 0x80 reports MCU status. Byte 0 picks the external or internal text (0
                // is external), byte 1 picks normal or abnormal (0 is normal), and bytes 2 and 3
                // are a 16-bit operating time shown as a decimal string.
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] mcuBytes = _rpack.Bytes;
                            int index = 0;
                            base.BmsInstance.MCUFreqClockType = (mcuBytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            base.BmsInstance.AbnormalStatusOfMCU = (mcuBytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort operatingTime = (ushort)((mcuBytes[index++] << 8) + mcuBytes[index++]);
                            base.BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowSuccess = true;
                                Thread.Sleep(0x3e8);
                                base.BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                // Command 0xff: with a zero result code and more than 25 bytes starting with 0xe5,
                // the first 25 bytes are compared with the fixed prefix. A match flashes success
                // and a mismatch flashes error; other payloads show nothing, though the busy
                // status is still released.
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] resetBytes = _rpack.Bytes;
                            if ((resetBytes.Length > 0x19) && (resetBytes[0] == 0xe5))
                            {
                                byte[] expectedPrefix = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                if (resetBytes.Take<byte>(0x19).SequenceEqual<byte>(expectedPrefix))
                                {
                                    Task.Factory.StartNew(delegate
                                    {
                                        base.BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(0x3e8);
                                        base.BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                }
                                Task.Factory.StartNew(delegate
                                {
                                    base.BmsInstance.ShowErr = true;
                                    Thread.Sleep(0x7d0);
                                    base.BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;

                // Any other command with a payload flashes the error on a non-zero result code and
                // success on zero, and both paths release the busy status. A reply with no payload
                // is ignored.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(delegate
                            {
                                base.BmsInstance.ShowErr = true;
                                Thread.Sleep(0x7d0);
                                base.BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(delegate
                        {
                            base.BmsInstance.ShowSuccess = true;
                            Thread.Sleep(0x3e8);
                            base.BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Tells whether count bytes starting at offset lie inside buffer. With length 10, offset 4
        /// and count 6 it returns true (4 &lt;= 4), count 7 returns false, and count 0 at offset 10
        /// returns true.
        /// </summary>
        private static bool HasFrameBytes(byte[] buffer, int offset, int count)
        {
            return (buffer != null) && (offset >= 0) && (count >= 0) && (offset <= (buffer.Length - count));
        }

        /// <summary>
        /// Reads a one-byte length and that many ASCII bytes, removes NULs and spaces, and advances
        /// index past the field only on success. At index 5 with bytes 3, 'a', 'b', 'c' it returns
        /// "abc" and leaves index at 9; on failure index is unchanged and text is empty.
        /// </summary>
        private static bool TryReadAsciiField(byte[] buffer, ref int index, out string text)
        {
            text = string.Empty;
            if (!HasFrameBytes(buffer, index, 1))
            {
                return false;
            }
            int length = buffer[index];
            if (!HasFrameBytes(buffer, index + 1, length))
            {
                return false;
            }
            text = Encoding.ASCII.GetString(buffer, index + 1, length).Replace("\0", "").Replace(" ", "");
            index += 1 + length;
            return true;
        }

        /// <summary>
        /// Raises ShowErr for 2000 ms on a background task, the same flash the cases use inline;
        /// the 100 and 102 cases call it for frames too short to parse.
        /// </summary>
        private void ShowFrameError()
        {
            Task.Factory.StartNew(delegate
            {
                base.BmsInstance.ShowErr = true;
                Thread.Sleep(0x7d0);
                base.BmsInstance.ShowErr = false;
            });
        }
    }
}
