/*
 * Decodes each RS485 reply frame from the battery management unit according to its command code
 * and writes the decoded values into the shared BmsInstance model, the monitoring collections and
 * the threshold forms. Most successful branches also acknowledge the reply to TaskManager for the
 * pack selected in SerialConnectViewModel by clearing its communication byte, setting Analysed and
 * zeroing its timeout counter. Live data comes from 0x42 (cell voltages and temperatures) and 0x44
 * (alarm, balance and switch bits). 0x44 copies its per-cell flags onto the items 0x42 built, so
 * the two depend on matching counts. Threshold reads and write acknowledgements set a numbered
 * Reading or Writing progress text out of 15 steps. Rejected live frames are counted in
 * TaskManager.errIndex and logged when SysConfig.Log is on, and results are shown by briefly
 * raising ShowErr or ShowSuccess on background tasks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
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
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_RS485_LS_V1 : RS485Protocal
    {
        /// <summary>
        /// Dispatches on _rpack.cmd. Every case checks that Bytes is non-null before reading it,
        /// and a null payload leaves all state untouched except in 0xA1, where it also ends record
        /// reading.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Command 0 carries the device's protocol name as ASCII. A payload shorter than 20
                // bytes is ignored completely, including the status restore.
                case 0:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        // RestoreStatus runs before the name is decoded, so it takes effect even
                        // if the name turns out empty.
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded and every NUL and space is removed,
                        // wherever it appears; for example "AB C" followed by NUL padding becomes
                        // "ABC". This case writes no TaskManager acknowledgement.
                        var ProName = Encoding.ASCII.GetString((byte[])_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = ProName;
                    }
                    break;
                // 0x90 sizes the pack model from the first payload byte. An empty payload skips
                // both the initialisation and the acknowledgement, so TaskManager still sees the
                // request as pending.
                case 0x90: // 初始化BMS命令
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // 初始化模拟量
                        BmsInstance.InitPACKS((byte)_rpack.Bytes[0]);

                        // These three writes are the acknowledgement used throughout this method.
                        // The pending-communication byte for the selected pack goes back to 0,
                        // Analysed marks the reply as consumed, and that pack's timeout counter
                        // restarts at 0. They are indexed by SerialConnectViewModel.SelectPack,
                        // not by the BmsInstance.SelectPack - 1 used for monitoring data.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        // Analysed and the per-pack arrays are read by TaskManager; leaving any of
                        // the three out makes the reply look unanswered.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // 0x42 is refused when the parsed first pack is missing, or when the cell voltages
                // do not add up to roughly the reported pack voltage. Both cases increment
                // errIndex and skip the acknowledgement.
                case 0x42: // 模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the frame. It receives a flag that is true when the
                        // first PACKCOMMAND byte is 0xFF, together with the address and InfoLen,
                        // and only packs[0] is used afterwards.
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, (byte)_rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // vsum adds the raw cell voltages in the same units as PackAllVoltage,
                            // so the two can be compared directly.
                            var vsum = 0D;// 求和计算电压总和
                            // CurrentAdr is stored before the plausibility check, so it changes
                            // even for a frame that is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                // For example, 16 cells of 3300 each give vsum = 52800.
                                vsum += item;
                            }
                            // 求和后的数值不是总电压
                            if (vsum < analog.packs[0].PackAllVoltage * 0.8 || vsum > analog.packs[0].PackAllVoltage * 1.2
                                )
                            {
                                // Reached when vsum lies outside 80 % to 120 % of PackAllVoltage.
                                // With PackAllVoltage 52800 the sum must be between 42240 and
                                // 63360, so cells adding to 40000 make the frame be dropped here.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // The break leaves the switch before any monitoring field is
                                // written and before the acknowledgement, so the previous values
                                // for this pack stay visible.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // The slot is SelectPack - 1, so SelectPack is 1-based. Pack voltage
                            // is divided by 1000 and current by 100: raw 52800 becomes 52.8 and
                            // raw -1500 becomes -15.0. SOH, SOC and cycles are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;//电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = (ushort)analog.packs[0].Cycles;
                            // Capacities are copied as parsed here, whereas the 0xA1 history
                            // records multiply their capacities by 10.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            // The cell list and the voltage extremes are rebuilt only when the
                            // frame reports at least one cell. With zero cells, the previous list,
                            // extremes and difference stay as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is bound to the UI, so it is rebuilt on the
                                // dispatcher. The lambda runs later and reads analog, while the
                                // extremes below are computed immediately from the raw array and
                                // do not wait for the collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                             {

                                 // When cells already exist, their Alarm and IsBalanced values are
                                 // saved by position before the list is cleared, so the flags set
                                 // by 0x44 survive the rebuild.
                                 if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                 {
                                     var alarms = new ObservableCollection<AlarmEnum>();
                                     var bal = new ObservableCollection<bool>();
                                     // Flags are collected in list order, so position i in alarms
                                     // and bal belongs to cell i + 1.
                                     foreach (var d in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                     {
                                         alarms.Add(d.Alarm);
                                         bal.Add(d.IsBalanced);
                                     }
                                     // Clearing and re-adding makes bound views receive a reset
                                     // followed by one add per cell.
                                     BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                     for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                     {
                                         // A saved flag is reused only when the new cell count is
                                         // no larger than the saved count. With 16 saved and 16
                                         // new, all flags are kept. With 16 saved and 20 new,
                                         // every cell restarts as Normal and not balanced until
                                         // the next 0x44.
                                         BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : AlarmEnum.Normal, analog.packs[0].BatteryNum <= bal.Count ? bal[i] : false));
                                     }
                                 }
                                 else
                                 {
                                     // First frame for this pack: cells are created with only
                                     // their 1-based number and voltage, and their flags are left
                                     // for 0x44 to fill.
                                     BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                     for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                     {
                                         BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                     }
                                 }
                             });

                                // Max and Min are taken from the parsed array, which has at least
                                // one entry because BatteryNum was checked above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                                // Array.IndexOf returns the first match, so when several cells
                                // share an extreme the lowest-numbered one is reported. The +1
                                // converts to 1-based cell numbers; voltages {3300, 3350, 3350}
                                // give MaxSingleIndex 2 and MinSingleIndex 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                // The difference stays in raw cell units, for example 3350 - 3300
                                // = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures follow the same rebuild pattern on the UI thread and
                            // keep previous alarms by position. The check uses TemperatureNum,
                            // independent of the cell count.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                             {
                                 // When there are earlier entries, their alarms are saved first
                                 // because 0x44 sets Temperatures[i].Alarm in place.
                                 if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                 {
                                     var alarms = new ObservableCollection<AlarmEnum>();
                                     foreach (var d in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                     {
                                         alarms.Add(d.Alarm);
                                     }
                                     // After Clear, the list is rebuilt with exactly
                                     // TemperatureNum entries, which is the count 0x44 later
                                     // compares against.
                                     BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                     for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                     {
                                         // The last two sensors get fixed labels: index
                                         // TemperatureNum - 2 is the MOS reading and
                                         // TemperatureNum - 1 the environment reading, and all
                                         // earlier ones are numbered from 1. With 6 sensors,
                                         // indices 0 to 3 become header 1 to 4, index 4 is MOS and
                                         // index 5 is ENV. With one sensor, the only entry is
                                         // labelled ENV.
                                         if (i < analog.packs[0].TemperatureNum - 2)
                                         {
                                             // The raw value has 2730 subtracted and is multiplied
                                             // by 0.1, then rounded to one decimal: raw 2980 gives
                                             // 25.0 and raw 2630 gives -10.0. The previous alarm
                                             // is kept when index i existed before, otherwise the
                                             // entry starts as Normal.
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.Normal));
                                         }
                                         else if (i == analog.packs[0].TemperatureNum - 2)
                                         {
                                             // The MOS entry uses the same conversion and alarm
                                             // carry-over as the numbered sensors.
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.Normal));
                                         }
                                         else if (i == analog.packs[0].TemperatureNum - 1)
                                         {
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.Normal));
                                         }
                                     }
                                 }
                                 else
                                 {
                                     // Same labels and conversion as the branch above, but the
                                     // entries are created without alarms because there is nothing
                                     // to carry over.
                                     BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                     for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                     {
                                         if (i < analog.packs[0].TemperatureNum - 2)
                                         {
                                             // Numbered sensors get the localised header followed
                                             // by i + 1 with no separator.
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                         }
                                         else if (i == analog.packs[0].TemperatureNum - 2)
                                         {
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                         }
                                         else if (i == analog.packs[0].TemperatureNum - 1)
                                         {
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                         }
                                     }
                                 }
                             });
                            }

                            // CurrentMonitoringData is pointed at the entry just filled, so views
                            // bound to it show the selected pack.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The acknowledgement is written only on this success path; both
                            // rejection paths skip it.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack; the log message
                            // reports it as a length error.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            // errIndex is incremented without the acknowledgement, as in the
                            // voltage-sum rejection.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // 0x44 applies alarm, balance, protection and switch bits for the selected pack.
                // It relies on the cell and temperature lists that 0x42 built for that pack.
                case 0x44:// 告警标志信息
                    if (_rpack.Bytes != null)
                    {
                        // Parsing and all index accesses are wrapped so that any exception from a
                        // short or inconsistent frame is logged and counted like a rejected frame,
                        // instead of leaving the method.
                        try
                        {
                            // PACKAlarms receives the same 0xFF flag, address and InfoLen as
                            // PACKAnalog in 0x42.
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, (byte)_rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                // VAlarm takes the pack-voltage alarm directly from the frame.
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are combined into balance flags that
                                // are indexed by cell position below.
                                var bal = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });

                                // Per-cell flags are applied only when the cell list has exactly
                                // as many items as the alarm array. If 0x44 arrives before any
                                // 0x42, or the counts differ, they are skipped without logging or
                                // counting an error.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        // bal[i] is read for every index of SingleBatteryAlarms,
                                        // so the balance array must cover at least that many
                                        // cells; otherwise the catch below handles the frame.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bal[i];//均衡

                                    }
                                }

                                // Temperature alarms follow the same exact-count rule, including
                                // the MOS and environment entries at the end of the list.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Status bits: bit 0x80 of ProtectStates2 marks fully charged. In
                                // InstructionsStates, 0x02 is the charge MOS, 0x04 the discharge
                                // MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                // For example, InstructionsStates 0x06 reports both MOS switches
                                // on, with heater, ACin and Limit off.
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last 0x42 frame, not from this frame. A current of
                                // exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false);
                                BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false);
                                // The LED alarm bit 0x20 and limit bit 0x10 are inverted, so a set
                                // bit means disabled, while the beep bit 0x01 is taken as is.
                                // ControlStates 0x21 gives LED alarm off, limit on and beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning texts are stored per pack at
                                // SelectPack - 1. Protection gets InstructionsStates as its third
                                // byte, the same position 0xA1 fills with its optional sixth
                                // status byte.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, (byte)alarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                // The Current* properties mirror the per-pack entries just
                                // written, so the selected pack's texts are shown.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus makes the 0x08 control bit seed the "0x99_0809"
                                // system setting only once. The bit is inverted like the LED and
                                // limit bits, and later 0x44 frames no longer overwrite that
                                // setting.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    // Clearing the flag here means a user change to that setting
                                    // is not replaced by the device value on every poll.
                                    DefaultStatus = false;
                                }
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                // This break is inside the try, so it leaves the switch directly
                                // and a frame without a first pack skips the acknowledgement
                                // below.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // The acknowledgement runs only after the whole frame has been applied
                            // without an exception.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log line; errIndex is
                            // incremented whether or not logging is on.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // 0xC1 returns the software version string.
                case 0xC1: // 版本号
                    if (_rpack.Bytes != null)
                    {
                        // Unlike case 0, the acknowledgement is written before decoding, so
                        // TaskManager treats the reply as consumed even if decoding then throws.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // Takes the first 20 payload bytes as ASCII, with NULs and spaces removed.
                        // This needs at least 20 bytes, otherwise GetString throws out of this
                        // method.
                        var softWare = Encoding.ASCII.GetString((byte[])_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        // No length check precedes this, unlike case 0, which required 20 bytes
                        // before decoding.
                        BmsInstance.SoftWareVersion = softWare;
                    }
                    break;
                // 0xC2 splits the reply into a BMS text from the first 20 characters and a PACK
                // text from the rest.
                case 0xC2: // 厂家信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // InfoLen is halved to get the character count. InfoLen 80 gives sub = 40,
                        // of which characters 0 to 19 form the BMS text and 20 to 39 the PACK
                        // text.
                        int sub = _rpack.InfoLen / 2;
                        byte[] _bms = new byte[20];
                        // packStatu records whether any character beyond the first 20 was seen,
                        // which decides below whether PACKInfo is replaced.
                        bool packStatu = false;

                        int sub2 = sub - 20;
                        byte[] _pack = new byte[Math.Max(sub2, 0)];
                        string strBMS = string.Empty;
                        string strPACK = string.Empty;
                        // With sub of 20 or less, only the BMS text is built.
                        for (int i = 0; i < sub; i++)
                        {
                            if (i <= 19)
                            {
                                // Each pass decodes the whole payload and takes character i, so
                                // Bytes must decode to at least sub characters or Substring
                                // throws.
                                var ch = Encoding.ASCII.GetString((byte[])_rpack.Bytes).Substring(i, 1);
                                strBMS += ch;
                            }
                            else
                            {
                                // Every character from index 20 up to sub - 1 goes to the PACK
                                // text.
                                packStatu = true;
                                if (i - 20 < sub2)
                                {
                                    var ch = Encoding.ASCII.GetString((byte[])_rpack.Bytes).Substring(i, 1);
                                    strPACK += ch;
                                }
                            }
                        }
                        // NULs and spaces are stripped after assembly, so padding inside the
                        // 20-character field disappears as well.
                        strBMS = strBMS.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when sub exceeds 20; a shorter reply updates
                        // BMSInfo alone and leaves the previous PACKInfo.
                        if (packStatu)
                        {
                            strPACK = strPACK.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strPACK;
                        }
                        // BMSInfo is always overwritten, even with an empty string when the field
                        // was all padding.
                        BmsInstance.BMSInfo = strBMS;
                    }
                    break;
                // 0xA1 delivers one stored history record per reply and adds it as a row to
                // BoardData. An empty or null payload marks the end of reading.
                case 0xA1:// 历史记录
                    if (_rpack.Bytes != null)
                    {
                        // The acknowledgement is written before the payload is checked, so the end
                        // marker and failed records are also treated as consumed.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // An empty payload is the end marker: IsReadBoardRecords goes false and no
                        // row is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Layout: six date-time bytes, a cell count with 2 bytes per cell, a
                            // temperature count with 2 bytes each, then current, total voltage,
                            // remaining and full capacity at 2 bytes each, and five or six status
                            // bytes.
                            var bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // The row is tagged with the selected pack number as it is when the
                            // record is decoded.
                            data.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string time = string.Empty;
                            // The year is stored as an offset from 2000. The other fields are
                            // written without zero padding, unlike the 0xB1 clock, so a month byte
                            // of 7 appears as "7".
                            time += (bytes[index++] + 2000).ToString();
                            time += "-";
                            time += bytes[index++].ToString();
                            time += "-";
                            time += bytes[index++].ToString();
                            time += " ";
                            time += bytes[index++].ToString();
                            time += ":";
                            time += bytes[index++].ToString();
                            time += ":";
                            time += bytes[index++].ToString();
                            // DataTime is kept as text; it is not parsed into a date here.
                            data.DataTime = time;
                            // Index is the current BoardData count plus one, read before this row
                            // is queued for adding on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            {
                                // The cell count is one byte, so a record holds at most 255 cell
                                // voltages.
                                var cell_num = bytes[index++];
                                for (int i = 0; i < cell_num; i++)
                                {
                                    // Values are big-endian: bytes 0x0C, 0xE4 give 3300. The first
                                    // index++ in the expression is evaluated first, so it supplies
                                    // the high byte.
                                    data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
                                }
                            }

                            {
                                // The temperature count byte comes directly after the last cell
                                // voltage.
                                var tem_num = bytes[index++];
                                for (int i = 0; i < tem_num; i++)
                                {
                                    // Temperatures are converted as (raw - 2730) / 10, so raw 2980
                                    // gives 25.0.
                                    var tem = (double)((ushort)((bytes[index++] << 8) + bytes[index++]) - 2730) / 10;
                                    data.Temperatures.Add(tem);
                                }
                            }

                            // Current is read as a signed 16-bit value and divided by 100: bytes
                            // 0xFF, 0x38 give -200, which becomes -2.00.
                            data.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100.0;

                            // Total voltage is unsigned and divided by 1000, so bytes 0xCE, 0x40
                            // (52800) give 52.8.
                            data.TotalVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]) / 1000.0;

                            // Both capacities are multiplied by 10 after decoding.
                            data.RemainingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
                            data.FullCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
                            // SOC is recomputed from the two capacities rather than read from the
                            // record, rounded to a whole number and clamped to the range 0 to 100.
                            double calsoc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (calsoc > 100)
                            {
                                calsoc = 100;
                            }
                            if (calsoc < 0)
                            {
                                calsoc = 0;
                            }
                            data.SOC = calsoc;

                            // Five status bytes follow in fixed order. They go to the same helpers
                            // as in 0x44, in the positions of ProtectStates1, ProtectStates2,
                            // ErrStates, AlarmStates1 and AlarmStates2.
                            var pf = bytes[index++];
                            var qi = bytes[index++];
                            var add = bytes[index++];
                            var adr = bytes[index++];
                            var and = bytes[index++];
                            // A sixth status byte is optional. It is read only if the payload
                            // still has a byte at index; otherwise 0 fills the InstructionsStates
                            // position of GetProtectStr.
                            byte bms = 0;
                            if (bytes.Count() >= (index + 1))
                            {
                                bms = bytes[index++];
                            }
                            // Extremes and their difference are computed from the decoded cell
                            // list, in raw units.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // Fault text comes from the third status byte, protection from the
                            // first two plus the optional sixth, and warning from the fourth and
                            // fifth.
                            data.ErrMsg = GetFaultStr(add);
                            data.ProtectMsg = GetProtectStr(pf, qi, bms);
                            data.WarnningMsg = GetAlarmStr(adr, and);

                            // Grid columns are requested from this record's cell and temperature
                            // counts while isGenedSaveRecordsCloumn is false. This case never sets
                            // the flag itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }


                            // The row is added on the UI thread because BoardData is bound to the
                            // view.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            BmsInstance.BoardData.Add(data);
                            // ScrollLast1 is sent after the add inside the same dispatcher call,
                            // so the new row exists when the view scrolls.
                            Messenger.Default.Send<object>(new object(), "ScrollLast1");
                        });

                        }
                        catch (Exception)
                        {
                            // Any exception while decoding, such as reading past the end of a
                            // short record, stops record reading. The acknowledgement above has
                            // already been written.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, without an acknowledgement.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    // Both the record and end-marker paths of 0xA1 leave the switch here.
                    break;
                // 0xB1 returns the device clock as six bytes.
                case 0xB1:// //读实时时钟 
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The payload needs at least six bytes; fewer make the indexing throw out
                        // of this method after the acknowledgement.
                        var _bytes = _rpack.Bytes;
                        string _time = string.Empty;
                        // The year is an offset from 2000, and the other fields are padded to two
                        // digits with D2, so a byte of 5 is shown as "05".
                        _time += (_bytes[0] + 2000).ToString();
                        _time += "-";
                        _time += _bytes[1].ToString("D2");
                        _time += "-";
                        _time += _bytes[2].ToString("D2");
                        _time += " ";
                        _time += _bytes[3].ToString("D2");
                        _time += ":";
                        _time += _bytes[4].ToString("D2");
                        _time += ":";
                        _time += _bytes[5].ToString("D2");
                        BmsInstance.BMSTime = _time;

                        // ShowSuccess is raised for one second on a thread-pool task so this
                        // method returns without waiting for the flash.
                        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement counted as step 1 of the 15-step parameter sequence; no
                // payload field is decoded.
                case 0xD0:// 允许对系统重要数据修改 或 仅EPPROM内写数据需要发此命令
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            // A non-zero num is treated as a failed exchange. The executing
                            // indicator is cleared and ShowErr shows for two seconds on a
                            // background task, but the progress text below is still set.
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Progress is the localised Writing text followed by the step count.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                // Read reply for step 1 of 15; it fills FormCfg1[0].
                case 0xD1:// 读 警告阈值  保护阈值（电池） 
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            // As with the write acknowledgements, the failure flash does not stop
                            // the decoding below.
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Read replies use the Reading resource, while the preceding write
                        // acknowledgement with the same step number uses Writing.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";

                        // Layout is 8 bytes: an enable byte, three big-endian 16-bit values for
                        // warning, protection and recovery, and one delay byte.
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // Any non-zero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = _bytes[_index++] == 0 ? false : true;

                        // The values are unsigned, so raw values range from 0 to 65535.
                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // Values are divided by 1000 and passed as text with three decimals: bytes
                        // 0x0E, 0x74 give 3700 and the text "3.700".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // Recovery uses the same scaling, so raw 3400 becomes "3.400".
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        byte delay = _bytes[_index++];
                        // The delay byte is multiplied by 100 and passed as text, so 5 becomes
                        // "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue($"{delay * 100}");
                    }
                    break;
                // Write acknowledgement for step 2; it carries no data to decode.
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Only the progress text changes; the form values from the matching read
                        // stay as they are.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                // Same 8-byte layout and divide-by-1000 scaling as 0xD1, applied to FormCfg1[1] as
                // step 2.
                case 0xD3:// 读 警告阈值  保护阈值（总压）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The progress text is set before decoding, so a short payload that throws
                        // below still leaves it advanced.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // FormCfg1 indices follow the read commands in order: 0xD1 fills 0, 0xD3
                        // fills 1, 0xD5 fills 2 and 0xD7 fills 3.
                        BmsInstance.FormCfg1[1].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // Raw 54000 becomes "54.000".
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        byte delay = _bytes[_index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue($"{delay * 100}");

                    }
                    break;
                // Write acknowledgement counted as step 4 of 15; 0xD6 is counted as step 3.
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step numbers are not in opcode order, so the progress text reflects the
                        // sequence set by the sender.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                // Same layout and scaling as 0xD1, written to FormCfg1[2], with progress step 4.
                case 0xD5:// 读 警告阈值  保护阈值（温度）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The step label matches the 0xD4 acknowledgement.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";

                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // The enable flag is taken from byte 0, ahead of the three thresholds.
                        BmsInstance.FormCfg1[2].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        byte delay = _bytes[_index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue($"{delay * 100}");

                    }
                    break;
                // Write acknowledgement counted as step 3.
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Pairs with 0xD7, which reports Reading(3/15).
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                // Read reply for FormCfg1[3] at step 3, with the same 8-byte layout.
                case 0xD7:// 读 警告阈值  保护阈值（充放电流）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The progress text is set even when num reported a failure above.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";

                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        BmsInstance.FormCfg1[3].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The conversion is the same divide by 1000 with three decimals, so raw
                        // 10000 becomes "10.000".
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        byte delay = _bytes[_index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue($"{delay * 100}");

                    }
                    break;
                // Write acknowledgement counted as step 5.
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Pairs with the 0xD9 read at step 5.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                // Read reply for BmsCfgs[0] at step 5.
                case 0xD9:// 读 警告阈值  保护阈值（SOC）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // Layout is 6 bytes: an enable byte, big-endian 16-bit warning and
                        // protection values, and a delay byte. There is no recovery field.
                        BmsInstance.BmsCfgs[0].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);

                        // Unlike FormCfg1, values go to BmsCfgs[0] through SetValue without
                        // scaling, so bytes 0x00, 0x14 give 20.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The protection value goes to Configs[1], directly after the warning in
                        // Configs[0].
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                        byte delay = _bytes[_index++];
                        // The delay byte is multiplied by 100, as in the FormCfg1 reads, so 3
                        // becomes 300.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);

                    }
                    break;
                // Write acknowledgement counted as step 6.
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                // Read reply for step 6. Its values go to Configs 0 to 2 of BmsCfgs[2], which 0xE3
                // and 0xE5 fill further.
                case 0xDB:// 读 警告阈值  保护阈值（系统过压）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // BmsCfgs[1] is not filled here; this case jumps from index 0, filled by
                        // 0xD9, to index 2.
                        BmsInstance.BmsCfgs[2].IsEnable = _bytes[_index++] == 0 ? false : true;

                        // Both thresholds are decoded as signed 16-bit values and stored as
                        // absolute values, so bytes 0xFF, 0x9C (-100) and 0x00, 0x64 (100) both
                        // store 100.
                        var warning = (short)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning)); //过压
                        var protection = (short)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The second value goes to Configs[1] with the same sign removal.
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection)); //恢复值
                        byte delay = _bytes[_index++];
                        // The delay is multiplied by 100 here, whereas 0xE3 and 0xE5 multiply
                        // their delays into the same BmsCfgs[2] group by 25.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100); //延时
                    }
                    break;
                // Write acknowledgement counted as step 9.
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                // Read reply for step 9, filling two FormCfg2 entries from one frame.
                case 0xDD:// 读 警告阈值  保护阈值 (SOC<=20%)
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";

                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // Layout is 13 bytes: one enable byte, then two sets of warning,
                        // protection and recovery values, each big-endian 16-bit.
                        BmsInstance.FormCfg2[0].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The value is divided by 10 and 273.0 is subtracted, then written with
                        // two decimals: raw 3231 gives 323.1 - 273.0, shown as "50.10". This is
                        // the same mapping as (raw - 2730) * 0.1 in 0x42.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));


                        // The second set has no enable byte of its own, so FormCfg2[2] copies the
                        // enable state of FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable; //报警和保护阈值时 连个值一致只使能其中一个 

                        // The second set starts at byte 7, directly after the first recovery
                        // value.
                        var secondWarning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var secondProtection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2"));
                        var secondRecovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // Raw 2731 gives "0.10", and raw 2630 gives "-10.00".
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Write acknowledgement counted as step 10.
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                // Read reply for step 10.
                case 0xDF:// 读 警告阈值  保护阈值 (SOC>20%)
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";

                        var _bytes = _rpack.Bytes;
                        int _index = 0;
                        // Same 13-byte layout as 0xDD, filling FormCfg2[1] with the first set.
                        BmsInstance.FormCfg2[1].IsEnable = _bytes[_index++] == 0 ? false : true;
                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));

                        // FormCfg2[3] receives the second set and shares the enable flag of
                        // FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable; //报警和保护阈值时 连个值一致只使能其中一个 

                        var secondWarning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var secondProtection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2"));
                        var secondRecovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));

                    }
                    break;
                // Write acknowledgement counted as step 7.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                // Read reply for step 7.
                case 0xE3:// 读 警告阈值  保护阈值（系统欠压）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // The payload is three bytes with no enable byte: a signed 16-bit
                        // protection value stored as its absolute value in BmsCfgs[2].Configs[3].
                        var protection = (short)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                        byte delay = _bytes[_index++];
                        // This delay is multiplied by 25 rather than 100, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                // Write acknowledgement counted as step 11.
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                // Read reply for step 11.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";

                        var _bytes = _rpack.Bytes;
                        int _index = 0;
                        // A single byte is read without advancing _index. It is multiplied by 25,
                        // so 8 gives 200, and stored in BmsCfgs[2].Configs[5].
                        byte shortCircuitDelay = _bytes[_index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                // Write acknowledgement counted as step 13.
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                // Read reply for step 13, filling Configs 2 and 3 of BmsCfgs[3]; 0xB6 fills
                // Configs 0 and 1.
                case 0xA0:// 读取电池失压停机检测 失压延时
                    #region 读取电池失压停机检测 失压延时
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // The payload is four bytes. The first big-endian value is divided by
                        // 1000, so 0x0B, 0xB8 (3000) gives 3.0.
                        var sleepVoltage = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The value is passed as a number, not formatted text as in the FormCfg
                        // reads.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        var sleepDelay = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The delay is stored as read, with no multiplier.
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    #endregion
                    break;
                // Write acknowledgement counted as step 12.
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                // Read reply for step 12.
                case 0xB6:// 读取电池充电电池失压停机检测 失压延时
                    #region 读取电池失压停机检测 失压延时
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // The balance start voltage is divided by 1000, so 3400 gives 3.4.
                        var balanceStartVoltage = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000.0);
                        var balanceVoltageDiff = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The voltage difference is stored without scaling, so bytes 0x00, 0x1E
                        // give 30.
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    #endregion
                    break;
                // Write acknowledgement counted as step 8.
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                // Read reply for step 8, filling BmsCfgs[1] from five bytes.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // The cut-off voltage is divided by 1000.
                        var cutOffVoltage = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        var cutOffCurrent = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        // The cut-off current is stored as the raw 16-bit value.
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        // The fifth byte is a single unsigned value from 0 to 255, stored unscaled
                        // in Configs[2].
                        byte lowSocWarning = _bytes[_index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                    }
                    break;
                // Write acknowledgement counted as step 14.
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                // Read reply for step 14.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        //超时失败
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";

                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // Only one set of warning, protection and recovery values follows the
                        // enable byte, 7 bytes in all. They use the raw/10 - 273.0 rule of 0xDD
                        // and go to FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Closing write acknowledgement.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // ShowExecuting is cleared on this thread whether or not num reports a
                        // failure, while the numbered cases clear it only inside their error task.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            // The failure flash here only toggles ShowErr, because ShowExecuting
                            // is already cleared.
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The progress text is emptied instead of showing a step, ending the
                        // Writing sequence display.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Closing read reply. It clears the executing state and progress text like 0xE6,
                // then decodes the 13-byte double layout of 0xDD.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // The enable byte and first value set belong to FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = _bytes[_index++] == 0 ? false : true;

                        var warning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                        var protection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));
                        var recovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));

                        // The second set fills FormCfg2[5] with the copied enable flag, so the
                        // lower index receives the second set, unlike in 0xDD and 0xDF.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable; //报警和保护阈值时 连个值一致只使能其中一个 

                        var secondWarning = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));
                        var secondProtection = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2"));
                        var secondRecovery = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Read reply outside the 15-step sequence: there is no num check and no progress
                // text.
                case 0xA6://读 高级保护参数(单体压差)
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        var _bytes = _rpack.Bytes;
                        int _index = 0;

                        // Three big-endian values are each multiplied by 10 and assigned through
                        // the SetValue property of SystemCfgs[5], so 0x01, 0xF4 (500) becomes
                        // 5000.
                        var remainingCapacity = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10; //告警
                        var fullCapacity = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10; //保护
                        var designCapacity = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10; //恢复

                        // Success is flashed for one second once all three values are stored; a
                        // short payload throws before reaching this point.
                        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Read reply outside the step sequence: two bytes stored raw in
                // SystemCfgs[3].Configs[0].
                case 0xED://模块串联数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        var _bytes = _rpack.Bytes;
                        int _index = 0;
                        // Bytes 0x00, 0x64 store 100.
                        var startUpCurrent = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

                        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Read reply with a fixed 28-byte layout: four bytes as a dotted decimal string,
                // six bytes as a colon-separated MAC in two-digit hex, four more dotted groups of
                // four bytes, then a big-endian 16-bit port.
                case 0xF3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        var _bytes = _rpack.Bytes;
                        int _index = 0;
                        // Each byte is written in decimal with no padding, so a byte of 7 appears
                        // as "7" within the dotted string.
                        var ip1 = _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ip1;
                        // X2 gives two upper-case hex digits per byte, so 0x0A is written "0A".
                        var mac = _bytes[_index++].ToString("X2") + ":" + _bytes[_index++].ToString("X2") + ":" + _bytes[_index++].ToString("X2") + ":" + _bytes[_index++].ToString("X2") + ":" + _bytes[_index++].ToString("X2") + ":" + _bytes[_index++].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                        // The second to fourth dotted values go to Configs 2 to 4 of
                        // SystemCfgs[8], after the MAC in slot 1. The fifth dotted value and the
                        // port go to SystemCfgs[9].
                        var ip2 = _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ip2;
                        var ip3 = _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ip3;
                        var ip4 = _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = ip4;
                        var ip5 = _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString() + "." + _bytes[_index++].ToString();
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ip5;
                        // The port is stored as a decimal string, so bytes 0x12, 0x34 give "4660".
                        var port = (ushort)((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = port.ToString();

                        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Text reply. RestoreStatus runs for any non-null payload, but the result is
                // judged only when num is 0 and the payload is longer than 25 bytes and starts
                // with 0xE5. Otherwise nothing is shown, and this case never writes the
                // TaskManager acknowledgement.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        // Status is restored before the checks, so it also happens for failed or
                        // short replies.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] dat = _rpack.Bytes;
                            // A payload of exactly 25 bytes does not pass the length check.
                            if (dat.Length > 25 && dat[0] == 0xE5)
                            {
                                byte[] _statu = new byte[25] {
                                                       0xE5,0xA4,0x8D,0xE4,0xBD,0x8D,0xE5,0xAF,0x84,0xE5,0xAD,0x98,0xE5,0x99,0xA8,0xE7,0x9A,0x84,0xE5,
                                                       0x80,0xBC,0xE6,0x98,0xAF,0x3A,
                                                   };
                                // Only the first 25 bytes are compared with the fixed prefix. A
                                // match flashes success for one second.
                                if (dat.Take(25).SequenceEqual(_statu))
                                {
                                    var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    // Any other reply that starts with 0xE5 and passes the length
                                    // check flashes ShowErr for two seconds.
                                    var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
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
                // Any command not listed above: a non-zero num restores status and flashes an
                // error, and a zero num acknowledges and flashes success.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // The failure branch runs before the acknowledgement and skips it.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            // Leaving here keeps the pending-communication byte and timeout
                            // counter unchanged for the selected pack.
                            break;
                        }
                        // The success path acknowledges exactly like the named cases, then flashes
                        // ShowSuccess for one second.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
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
