/*
 * Decodes reply frames handed in as RecivePack objects and writes their contents into shared
 * application state: the BmsInstance model, GlobalMaster status, TaskManager counters and
 * MvvmLight messages. AnalyseData is the only entry point. It switches on the reply's command
 * byte, and each branch reads _rpack.Bytes by position, mostly as big-endian 16-bit words and
 * single bytes, then scales the values for display. Most branches call GlobalMaster.RestoreStatus.
 * Writes to bound collections go through DispatcherHelper, and short success or error flags are
 * raised and then cleared by background tasks that sleep. Many branches index per-pack arrays with
 * SelectPack - 1, so SelectPack must be at least 1.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model.Setting;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// PACE_RS232_TY16S
    /// </summary>
    public partial class PACE_RS232_TY16S : RS232Protocal
    {
        /// <summary>
        /// Command codes of the replies AnalyseData handles; each name carries its code.
        /// </summary>
        public enum Commands : byte
        {
            /// <summary>
            /// AnalyseData compares these values after casting them to byte, so the byte underlying
            /// type is what matches a reply's cmd. A reply code with no member here reaches the
            /// default branch, which reports success or error from the reply's num field alone.
            /// Several codes work in write and read pairs that share one progress step, such as
            /// 0xD0 with 0xD1, 0xA8 with 0xA0 and 0xB5 with 0xB6.
            /// </summary>
            Command_0x00 = 0x00,
            Command_0x90 = 0x90,
            Command_0x42 = 0x42,
            Command_0x44 = 0x44,
            Command_0xC1 = 0xC1,
            Command_0xC2 = 0xC2,
            Command_0xC6 = 0xC6,
            Command_0xA1 = 0xA1,
            Command_0xB1 = 0xB1,
            Command_0xD0 = 0xD0,
            Command_0xD1 = 0xD1,
            Command_0xD2 = 0xD2,
            Command_0xD3 = 0xD3,
            Command_0xD4 = 0xD4,
            Command_0xD5 = 0xD5,
            Command_0xD6 = 0xD6,
            Command_0xD7 = 0xD7,
            Command_0xD8 = 0xD8,
            Command_0xD9 = 0xD9,
            Command_0xDA = 0xDA,
            Command_0xDB = 0xDB,
            Command_0xDC = 0xDC,
            Command_0xDD = 0xDD,
            Command_0xDE = 0xDE,
            Command_0xDF = 0xDF,
            Command_0xE2 = 0xE2,
            Command_0xE3 = 0xE3,
            Command_0xE4 = 0xE4,
            Command_0xE5 = 0xE5,
            Command_0xA8 = 0xA8,
            Command_0xA0 = 0xA0,
            Command_0xB5 = 0xB5,
            Command_0xB6 = 0xB6,
            Command_0xAE = 0xAE,
            Command_0xAF = 0xAF,
            Command_0xE0 = 0xE0,
            Command_0xE1 = 0xE1,
            Command_0xE6 = 0xE6,
            Command_0xE7 = 0xE7,
            Command_0xA6 = 0xA6,
            Command_0xED = 0xED,
            Command_0xEB = 0xEB,
            Command_0xFF = 0xFF,
        }

        
        /// <summary>
        /// Called with one parsed reply and returns nothing. Parse failures in the 0x42 and 0x44
        /// branches are logged when SysConfig.Log is on and are counted in TaskManager.errIndex.
        /// Other branches read fixed offsets, so each payload must be at least as long as the last
        /// offset that branch reads. Exceptions from those branches reach the caller, while 0x44
        /// and 0xA1 catch their own.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case constant is the enum value cast to byte. Every branch first checks
            // _rpack.Bytes for null. For a null payload a branch does nothing, not even
            // RestoreStatus, except 0xA1, which clears IsReadBoardRecords.
            switch (_rpack.cmd)
            {
                // Payloads shorter than 20 bytes are ignored entirely. A longer payload is decoded
                // in full, not just its first 20 bytes as in the 0xC1 branch.
                case (byte)Commands.Command_0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Encoding.ASCII maps each byte to one character and turns bytes above
                        // 0x7F into '?'. NUL padding and spaces are then removed, so a 20-byte
                        // buffer holding 'AB 12' followed by NULs becomes 'AB12'.
                        string oldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = oldProtocol;
                    }
                    break;
                // The first payload byte goes to InitPACKS, so the payload must hold at least one
                // byte. Unlike most branches, this one never calls RestoreStatus.
                case (byte)Commands.Command_0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        //成功处理进度+
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Analysed is set to true here and is not cleared anywhere in this method.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case (byte)Commands.Command_0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKCOMMAND[0] == 0xFF is passed to the parser as a flag, together with
                        // the address and InfoLen. Only packs[0] of the result is used below.
                        PACKAnalog StatusAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == (byte)0xFF, _rpack.adr, _rpack.InfoLen);
                        // A parse that yields no first pack falls to the else branch, which counts
                        // an error and leaves MonitoringData untouched.
                        if (StatusAnalog != null && StatusAnalog.packs[0] != null)
                        {
                            //解析内容
                            double VVsum = 0.0;
                            // CurrentAdr is updated before the voltage check, so it changes even
                            // when the reply is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the parsed per-cell voltages in the same raw units as
                            // PackAllVoltage, for the plausibility check below.
                            foreach (double VV in StatusAnalog.packs[0].SingleBatteryVoltages)
                            {
                                VVsum += VV;
                            }

                            // Rejects the reply unless the cell sum lies within 80% to 120% of the
                            // reported pack voltage. Example: PackAllVoltage 52000 gives bounds of
                            // 41600 and 62400. Sixteen cells at 3250 sum to 52000 and pass, while
                            // a sum of 40000 is dropped. An empty cell array sums to 0 and fails
                            // whenever PackAllVoltage is positive.
                            if (VVsum < StatusAnalog.packs[0].PackAllVoltage * 0.8 || VVsum > StatusAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Whether the log line is written depends on SysConfig.Log, but
                                // errIndex is counted either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // break exits the whole switch, so a rejected reply updates no
                                // monitoring fields and skips RestoreStatus.
                                break;
                            }
                            else
                            {
                                // Pack voltage is divided by 1000 and current by 100, so raw 52000
                                // becomes 52.0 and raw -1250 becomes -12.5. The 0x44 branch later
                                // uses the sign of SelectCurrent to set the charge and discharge
                                // flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = StatusAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = StatusAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and both capacities are copied as parsed,
                                // with no scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = StatusAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = StatusAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = StatusAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = StatusAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = StatusAnalog.packs[0].PackFullyCapacity;
                                // The cell list and the max/min statistics are refreshed only when
                                // the reply reports at least one cell. Otherwise the previous rows
                                // and statistics stay.
                                if (StatusAnalog.packs[0].BatteryNum > 0)
                                {
                                    // The collection rebuild runs on the UI thread through
                                    // MvvmLight's CheckBeginInvokeOnUI. That call runs the lambda
                                    // inline when already on that thread and queues it otherwise.
                                    // When queued, the lambda reads SelectPack and StatusAnalog
                                    // only when it runs, possibly after the statistics lines below
                                    // have been written.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When rows already exist, their Alarm and IsBalanced
                                        // values, which the 0x44 branch writes, are saved by
                                        // position before the list is cleared. This way a 0x42
                                        // refresh keeps them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                                var TempAlarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                                var TempBalance = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    TempAlarms.Add(item.Alarm);
                                                    TempBalance.Add(item.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                                for (int i = 0; i < StatusAnalog.packs[0].BatteryNum; i++)
                                                {
                                                // Saved flags are reused only when the new cell
                                                // count is no larger than the saved count. Otherwise
                                                // every row restarts at AlarmEnum.Low and not
                                                // balanced. Example: 16 saved rows and 16 new cells
                                                // keep all their flags, while 15 saved rows and 16
                                                // new cells reset all 16, not just the last one. Row
                                                // numbers are 1-based.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, StatusAnalog.packs[0].SingleBatteryVoltages[i], StatusAnalog.packs[0].BatteryNum <= TempAlarms.Count ? TempAlarms[i] : PACKData.AlarmEnum.Low, StatusAnalog.packs[0].BatteryNum <= TempBalance.Count ? TempBalance[i] : false, false));
                                                }
                                        }
                                        else
                                        {
                                            // The first fill after an empty list uses the
                                            // two-argument constructor, so alarm and balance take
                                            // that constructor's defaults until a 0x44 reply sets
                                            // them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                            for (int i = 0; i < StatusAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, StatusAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }

                                    });


                                    // These statistics run on the calling thread straight away.
                                    // They use the parsed array rather than the rebuilt rows, and
                                    // they stay in raw units, without the /1000 pack scaling.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = StatusAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = StatusAnalog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so a tie picks the
                                    // lowest cell, and +1 makes the index 1-based. Example: [3300,
                                    // 3350, 3290, 3350] gives max 3350 at cell 2, min 3290 at cell
                                    // 3 and a difference of 60.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(StatusAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(StatusAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // Temperature rows are rebuilt only when at least one sensor is
                                // reported, again on the UI thread.
                                if (StatusAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // The Alarm values of the existing rows are saved by
                                        // position before the list is cleared.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var TempAlarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                TempAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                            // The last two readings get fixed labels and the rest
                                            // are numbered. Example with TemperatureNum 6: indices
                                            // 0 to 3 become header+1 to header+4, index 4 gets the
                                            // MOS header and index 5 the ENV header. With
                                            // TemperatureNum 1, the single reading gets the ENV
                                            // label.
                                            for (int i = 0; i < StatusAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < StatusAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw values are offset by 2730, divided by 10 and
                                                    // rounded to one decimal, so 2980 gives 25.0 and
                                                    // 2630 gives -10.0. Unlike cells, a saved alarm is
                                                    // reused for each index that existed before. Growing
                                                    // from 5 to 6 sensors therefore keeps the first five
                                                    // alarms.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString()}", Math.Round((StatusAnalog.packs[0].Temperatures[i] - 2730) / 10.0, 1), i < TempAlarms.Count ? TempAlarms[i] : PACKData.AlarmEnum.Low));
                                                }
                                                else if (i == StatusAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((StatusAnalog.packs[0].Temperatures[i] - 2730) / 10.0, 1), i < TempAlarms.Count ? TempAlarms[i] : PACKData.AlarmEnum.Low));
                                                }
                                                else if (i == StatusAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((StatusAnalog.packs[0].Temperatures[i] - 2730) / 10.0, 1), i < TempAlarms.Count ? TempAlarms[i] : PACKData.AlarmEnum.Low));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The first fill passes no alarm, so each row keeps
                                            // the constructor's default.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                            for (int i = 0; i < StatusAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < StatusAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString()}", Math.Round((StatusAnalog.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                                }
                                                else if (i == StatusAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((StatusAnalog.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                                }
                                                else if (i == StatusAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((StatusAnalog.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry,
                                // and status is restored only for an accepted reply. Queued UI
                                // rebuilds from above may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }


                        }
                        else
                        {
                            // Reached when parsing produced no first pack. The reply is counted as
                            // an error and nothing is updated.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case (byte)Commands.Command_0x44:
                    if (_rpack.Bytes != null)
                    {
                        #region 44
                        // Any exception while parsing or applying this reply is caught below,
                        // logged when enabled and counted in errIndex, so a malformed 0x44 never
                        // reaches the caller.
                        try
                        {
                            // Parsed with the same flag, address and length arguments as the 0x42
                            // reply, and only packs[0] is used.
                            PACKAlarms Alarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == (byte)0xFF, _rpack.adr, _rpack.InfoLen);
                            if (Alarms == null || Alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // break inside try leaves the switch directly, which skips
                                // RestoreStatus.
                                break;
                            }
                            BmsInstance.VAlarm = Alarms.packs[0].PACKAllVoltage;

                            // The two equalisation state bytes become per-cell balance flags,
                            // which the loop below reads by position together with the cell
                            // alarms.
                            var Balance = BalancedStatus2Array(new byte[] { Alarms.packs[0].EqualisationStates1, Alarms.packs[0].EqualisationStates2 });

                            // Per-cell alarms are applied only when the number of rows built by
                            // 0x42 equals the alarm count. Before the first 0x42 reply, or after
                            // the cell count changes, the alarms of this reply are skipped. When
                            // they are applied, Balance must hold at least that many entries, or
                            // the exception handler takes over.
                            if (Alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == Alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < Alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = Alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Balance[i];
                                }
                            }
                            // Temperature alarms follow the same rule: the counts must match
                            // exactly, or none are applied.
                            if (Alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == Alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < Alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = Alarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // These flags come from bit tests on the status bytes. Example:
                            // InstructionsStates 0x26 turns charge MOS and discharge MOS on and
                            // sets ACin true, while Limit (0x01) and heater (0x80) are false.
                            // FullyCharge comes from bit 0x80 of ProtectStates2.
                            BmsInstance.PackStates.FullyCharge = (Alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((Alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((Alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((Alarms.packs[0].InstructionsStates & 0x80) == 0x80);

                            BmsInstance.PackStates.ACin = (Alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (Alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // The charge and discharge flags follow the sign of the current stored
                            // by the last accepted 0x42 reply. A current of exactly 0 leaves both
                            // false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // Bits 0x20 and 0x10 are inverted: a set bit disables the LED alarm or
                            // the limit. Bit 0x01 for the beep is taken as it is. Example:
                            // ControlStates 0x21 gives LED alarm off, limit on and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(((Alarms.packs[0].ControlStates & 0x20) == 0x20) == false);
                            BmsInstance.PackStates.UpdateLimitEnable(((Alarms.packs[0].ControlStates & 0x10) == 0x10) == false);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((Alarms.packs[0].ControlStates & 0x01) == 0x01);

                            //故障信息
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(Alarms.packs[0].ErrStates);
                            //保护信息
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(Alarms.packs[0].ProtectStates1, Alarms.packs[0].ProtectStates2, Alarms.packs[0].InstructionsStates);
                            //告警信息
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(Alarms.packs[0].AlarmStates1, Alarms.packs[0].AlarmStates2);

                            // The Current* properties mirror the per-pack strings just stored for
                            // the selected pack, so they must be assigned after those arrays.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // One-shot: while DefaultStatus is true, the next good 0x44 reply sets
                            // the 0x99_0809 setting from ControlStates bit 0x08, inverted, so a
                            // set bit gives false. The flag is then cleared, and later replies
                            // leave that setting alone.
                            if (DefaultStatus == true)
                            {
                                GlobalMaster.GetSystemConfig($"0x99_0809").BValue = !((Alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            // Status is restored only after the whole reply has been applied
                            // without an exception.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            // The exception text is appended to the log line, and status is not
                            // restored on this path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                        #endregion
                    }
                    break;
                // Only the first 20 bytes are decoded, so the payload must hold at least 20. Bytes
                // past 20 are ignored, and the text goes to SoftWareVersion once NULs and spaces
                // are stripped.
                case (byte)Commands.Command_0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string oldProtocol = Encoding.ASCII.GetString(_rpack.Bytes,0,20)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = oldProtocol;
                    }
                    break;
                case (byte)Commands.Command_0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. Example: InfoLen 80 gives 40
                        // characters, 20 for BMSInfo and 20 for PACKInfo. InfoLen 40 gives 20
                        // characters, so PACKInfo keeps its old value. The payload must hold at
                        // least len bytes.
                        int len = _rpack.InfoLen / 2;
                        byte[] BMSINFO = new byte[20];
                        Boolean IncludePACKInfo = false;
                        int leninfo = len - 20;
                        byte[] PACKINFO = new byte[Math.Max(leninfo, 0)];
                        string bminstr = string.Empty;
                        string packstr = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on each pass and the character at
                                // position i is taken. ASCII maps one byte to one character, so
                                // character i is byte i.
                                string sss = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bminstr += sss;
                            }
                            else
                            {
                                IncludePACKInfo = true;
                                if (i - 20 < leninfo)
                                {
                                    string sss = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstr += sss;
                                }
                            }
                        }
                        var oldProtocol = bminstr?.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when more than 20 characters are present, while
                        // BMSInfo is always overwritten.
                        if (IncludePACKInfo)
                        {
                            packstr = packstr?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packstr;
                        }
                        BmsInstance.BMSInfo = oldProtocol;

                    }
                    break;
                case (byte)Commands.Command_0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The last 10 bytes are the hardware version and everything before them is
                        // the software version, so the payload must hold at least 10 bytes.
                        // Example: 30 bytes split into 0 to 19 and 20 to 29, each stripped of NULs
                        // and spaces.
                        int lenth = _rpack.Bytes.Length - 10;
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, lenth)?.Replace("\0", "").Replace(" ", "");

                        string str1 = Encoding.ASCII.GetString(_rpack.Bytes, lenth, 10)?.Replace("\0", "").Replace(" ", "");

                        BmsInstance.PACESoftWareVersion = str;

                        BmsInstance.HardwareVersion = str1;
                    }
                    break;
                #region 读历史记录
                // Each reply carries one history record, which is appended to BoardData. A null or
                // empty payload, or any exception while parsing, sets IsReadBoardRecords to false.
                case (byte)Commands.Command_0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            // return leaves AnalyseData at once, so an empty reply adds no record.
                            return;
                        }
                        // The record is read in this order: six date-time bytes, a cell count
                        // followed by that many 16-bit cell voltages, and a sensor count followed
                        // by that many 16-bit temperatures. Then come signed current, total
                        // voltage, remaining capacity and full capacity as 16-bit words, five
                        // status bytes and an optional sixth.
                        try
                        {
                            byte[] b = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int idx = 0;
                            string DataTime = string.Empty;
                            // The year is stored as an offset from 2000 and no field is
                            // zero-padded, so bytes 24, 3, 5, 9, 7, 2 give '2024-3-5 9:7:2',
                            // unlike the padded 0xB1 format.
                            DataTime += (b[idx++] + 2000);
                            DataTime += '-';
                            DataTime += b[idx++].ToString();
                            DataTime += '-';
                            DataTime += b[idx++].ToString();
                            DataTime += ' ';
                            DataTime += b[idx++].ToString();
                            DataTime += ':';
                            DataTime += b[idx++].ToString();
                            DataTime += ':';
                            DataTime += b[idx++].ToString();
                            data.DataTime = DataTime;
                            // The 1-based Index comes from the number of records already in
                            // BoardData when this reply is parsed. The Add itself happens later,
                            // on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Counts are single bytes, so a record holds at most 255 cells or
                            // sensors.
                            int SingleBMSVoltageCount = b[idx++];
                            for (int i = 0; i < SingleBMSVoltageCount; i++)
                            {
                                // C# evaluates operands left to right, so the first idx++ reads
                                // the high byte: 0x0C, 0xE4 gives 3300.
                                data.SingleBMSVoltages.Add((b[idx++] << 8) + (b[idx++] & 0x00FF));
                            }
                            int TemperatureCount = b[idx++];
                            for (int i = 0; i < TemperatureCount; i++)
                            {
                                // Uses the same offset as the 0x42 temperatures: 0x0B, 0xA4 (2980)
                                // gives 25.0.
                                double Temperature = ((((b[idx++]) << 8) + ((b[idx++]) & 0x00FF)) - 2730) / 10.0;
                                data.Temperatures.Add(Temperature);
                            }
                            // The short cast makes the current signed: 0xFB, 0x1E is 64286
                            // unsigned and -1250 as a short, which gives -12.5.
                            data.Current = (short)(((b[idx++]) << 8) + ((b[idx++]))) / 100.0;
                            // Total voltage is divided by 1000 and the capacities are multiplied
                            // by 10, so raw 52000 gives 52.0 and raw 10000 gives 100000.0.
                            data.TotalVoltage = (double)((((b[idx++]) << 8) + ((b[idx++]) & 0x00FF))) / 1000;
                            data.RemainingCapacity = ((((b[idx++] << 8) + (b[idx++] & 0x00FF)) * 10.0));
                            data.FullCapacity = ((((b[idx++] << 8) + (b[idx++] & 0x00FF)) * 10.0));
                            // SOC is a rounded percentage clamped to 0 to 100, so 5000 of 10000
                            // gives 50. With FullCapacity 0 the ratio is infinite and clamps to
                            // 100. When both values are 0 the ratio is NaN, which passes both
                            // checks unchanged.
                            var SOC = Math.Round((((data.RemainingCapacity) / (data.FullCapacity)) * 100), 0);
                            if (SOC > 100) SOC = 100;
                            if (SOC < 0) SOC = 0;
                            data.SOC = SOC;
                            // These five bytes are passed below to the same formatters that the
                            // 0x44 branch feeds from its fault, protect and alarm state bytes.
                            // Their roles follow those call positions, not the local names.
                            var adr = b[idx++];
                            var bm = b[idx++];
                            var bms = b[idx++];
                            var can = b[idx++];
                            var chk = b[idx++];
                            byte cmd = 0;
                            // The sixth status byte is read only if it is present. Otherwise 0 is
                            // passed to GetProtectStr in its place.
                            if (b.Count() >= idx + 1)
                            {
                                cmd = (byte)(b[idx++] & 0x0FF);
                            }
                            // Max and Min need at least one cell voltage. A record with a cell
                            // count of 0 throws here, and the catch clears IsReadBoardRecords.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(bms);
                            data.ProtectMsg = GetProtectStr(adr, bm, cmd);
                            data.WarnningMsg = GetAlarmStr(can, chk);
                            // The column-generation message carries the cell and sensor counts of
                            // this record. It is sent only while isGenedSaveRecordsCloumn is
                            // false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is changed on the UI thread, and the ScrollLast1 message
                            // is sent in the same callback, so scrolling follows the Add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception) { BmsInstance.IsReadBoardRecords = false; }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion


                // Six bytes with the year as an offset from 2000 and every other field zero-padded
                // to two digits: 24, 3, 5, 9, 7, 2 gives '2024-03-05 09:07:02'. The payload must
                // hold at least six bytes.
                case (byte)Commands.Command_0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] ss = _rpack.Bytes;
                        string str = string.Empty;
                        str += (ss[0] + 2000);
                        str += '-';
                        str += ss[1].ToString("D2");
                        str += '-';
                        str += ss[2].ToString("D2");
                        str += ' ';
                        str += ss[3].ToString("D2");
                        str += ':';
                        str += ss[4].ToString("D2");
                        str += ':';
                        str += ss[5].ToString("D2");
                        BmsInstance.BMSTime = str;
                        // ShowSuccess is raised for about one second on a background task whose
                        // thread sleeps for that time. ShowErr elsewhere uses the same pattern
                        // with two seconds.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write and read acknowledgements share one shape. A nonzero num hides
                // ShowExecuting and flashes ShowErr for two seconds, and the progress text is set
                // either way. Steps: D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3
                // 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13 and E0/E1 14, while
                // E6/E7 clear the text.
                case (byte)Commands.Command_0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // The error flash runs on a background task, so the two-second wait
                            // does not hold up this call.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Reads a threshold set into FormCfg1[0], and the fields are parsed whatever num
                // is. Layout: an enable byte, three 16-bit words divided by 1000 and shown with
                // three decimals, then a delay byte multiplied by 100. The payload must hold at
                // least eight bytes.
                case (byte)Commands.Command_0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        // Any nonzero byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = ss[position++] == 0 ? false : true;
                        // Shifting the byte promotes it to int, so the high byte lands in bits 8
                        // to 15 without overflow: 0x0E, 0x10 gives 3600, shown as '3.600'.
                        var warn = ss[position++] << 8;
                        warn += ss[position++];
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(((double)warn) / 1000.0, 3)).ToString("F3"));
                        var protect = ss[position++] << 8;
                        protect += ss[position++];
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(((double)protect) / 1000.0, 3)).ToString("F3"));
                        var recov = ss[position++] << 8;
                        recov += ss[position++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(((double)recov) / 1000.0, 3)).ToString("F3"));
                        int del = ss[position++];
                        // A delay byte of 20 becomes '2000'.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue(((del * 100)).ToString());
                    }
                    break;
                case (byte)Commands.Command_0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Same layout as 0xD1, stored into FormCfg1[1] under progress step 2.
                case (byte)Commands.Command_0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg1[1].IsEnable = ss[position++] == 0 ? false : true;
                        var warn = ss[position++] << 8;
                        warn += ss[position++];
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(((double)warn) / 1000.0, 3)).ToString("F3"));
                        var protect = ss[position++] << 8;
                        protect += ss[position++];
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(((double)protect) / 1000.0, 3)).ToString("F3"));
                        var recov = ss[position++] << 8;
                        recov += ss[position++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(((double)recov) / 1000.0, 3)).ToString("F3"));
                        int del = ss[position++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue(((del * 100)).ToString());
                    }
                    break;
                // Write acknowledgement shown as step 4, while 0xD6 is shown as step 3.
                case (byte)Commands.Command_0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Same layout as 0xD1, stored into FormCfg1[2] under progress step 4.
                case (byte)Commands.Command_0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg1[2].IsEnable = ss[position++] == 0 ? false : true;
                        var warn = ss[position++] << 8;
                        warn += ss[position++];
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(((double)warn) / 1000.0, 3)).ToString("F3"));
                        var protect = ss[position++] << 8;
                        protect += ss[position++];
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(((double)protect) / 1000.0, 3)).ToString("F3"));
                        var recov = ss[position++] << 8;
                        recov += ss[position++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(((double)recov) / 1000.0, 3)).ToString("F3"));
                        int del = ss[position++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue(((del * 100)).ToString());
                    }
                    break;
                // Write acknowledgement for step 3; no payload fields are read.
                case (byte)Commands.Command_0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Same layout as 0xD1, stored into FormCfg1[3] under progress step 3.
                case (byte)Commands.Command_0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg1[3].IsEnable = ss[position++] == 0 ? false : true;
                        var warn = ss[position++] << 8;
                        warn += ss[position++];
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(((double)warn) / 1000.0, 3)).ToString("F3"));
                        var protect = ss[position++] << 8;
                        protect += ss[position++];
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(((double)protect) / 1000.0, 3)).ToString("F3"));
                        var recov = ss[position++] << 8;
                        recov += ss[position++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(((double)recov) / 1000.0, 3)).ToString("F3"));
                        int del = ss[position++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue(((del * 100)).ToString());
                    }
                    break;
                // Write acknowledgement for step 5; no payload fields are read.
                case (byte)Commands.Command_0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Reads into BmsCfgs[0]: an enable byte, two 16-bit words stored unscaled, and a
                // delay byte multiplied by 100, so 5 gives 500. The payload must hold at least six
                // bytes.
                case (byte)Commands.Command_0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = ss[position++] == 0 ? false : true;
                        var tvalue = ss[position++] << 8;
                        tvalue += ss[position++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tvalue);

                        var pvalue = ss[position++] << 8;
                        pvalue += ss[position++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(pvalue);

                        int time = ss[position++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((time * 100));
                    }
                    break;
                // Write acknowledgement for step 6.
                case (byte)Commands.Command_0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Reads into BmsCfgs[2] with the 0xD9 layout, but the words are taken as signed
                // and stored as magnitudes.
                case (byte)Commands.Command_0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = ss[position++] == 0 ? false : true;
                        var tvalue = ss[position++] << 8;
                        tvalue += ss[position++];
                        // Casting to short reads the word as signed, then Math.Abs drops the sign.
                        // 0xFF, 0x38 is -200 and stores 200, and 0x00, 0xC8 also stores 200.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue((double)(Math.Abs((short)tvalue)));

                        var pvalue = ss[position++] << 8;
                        pvalue += ss[position++];
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue((double)(Math.Abs((short)pvalue)));

                        int time = ss[position++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue((time * 100));
                    }
                    break;
                // Write acknowledgement for step 9.
                case (byte)Commands.Command_0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Reads two rows that share one enable byte: FormCfg2[0] and then FormCfg2[2],
                // each with a warning, protect and recovery word. Thirteen bytes are read in
                // total.
                case (byte)Commands.Command_0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg2[0].IsEnable = ss[position++] == 0 ? false : true;

                        var chargeEprWarn = ss[position++] << 8;
                        chargeEprWarn += ss[position++];
                        // Each word is divided by 10, rounded to two decimals, reduced by 273 and
                        // shown with two decimals: 0x0C, 0x6D (3181) gives 318.1 - 273 = 45.10.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(((double)chargeEprWarn) / 10.0, 2) - 273).ToString("F2"));

                        var chargeEprProtect= ss[position++] << 8;
                        chargeEprProtect += ss[position++];
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(((double)chargeEprProtect) / 10.0, 2) - 273).ToString("F2"));

                        var chargeEprRecov = ss[position++] << 8;
                        chargeEprRecov += ss[position++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(((double)chargeEprRecov) / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own, so it copies the flag of
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        var chargeMosWarn = ss[position++] << 8;
                        chargeMosWarn += ss[position++];
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(((double)chargeMosWarn) / 10.0, 2) - 273).ToString("F2"));
                        var chargeMosProtect = ss[position++] << 8;
                        chargeMosProtect += ss[position++];
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(((double)chargeMosProtect) / 10.0, 2) - 273).ToString("F2"));
                        var chargeMosRecov = ss[position++] << 8;
                        chargeMosRecov += ss[position++];
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(((double)chargeMosRecov) / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Write acknowledgement for step 10.
                case (byte)Commands.Command_0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Same layout as 0xDD, stored into FormCfg2[1] and FormCfg2[3], and the second row
                // again shares the enable flag of the first.
                case (byte)Commands.Command_0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg2[1].IsEnable = ss[position++] == 0 ? false : true;

                        var dischargeEprWarn = ss[position++] << 8;
                        dischargeEprWarn += ss[position++];
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(((double)dischargeEprWarn) / 10.0, 2) - 273).ToString("F2"));

                        var dischargeEprProtect = ss[position++] << 8;
                        dischargeEprProtect += ss[position++];
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(((double)dischargeEprProtect) / 10.0, 2) - 273).ToString("F2"));

                        var dischargeEprRecov = ss[position++] << 8;
                        dischargeEprRecov += ss[position++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(((double)dischargeEprRecov) / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        var dischargeMosWarn = ss[position++] << 8;
                        dischargeMosWarn += ss[position++];
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(((double)dischargeMosWarn) / 10.0, 2) - 273).ToString("F2"));
                        var dischargeMosProtect = ss[position++] << 8;
                        dischargeMosProtect += ss[position++];
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(((double)dischargeMosProtect) / 10.0, 2) - 273).ToString("F2"));
                        var dischargeMosRecov = ss[position++] << 8;
                        dischargeMosRecov += ss[position++];
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(((double)dischargeMosRecov) / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7.
                case (byte)Commands.Command_0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Reads into BmsCfgs[2] after the 0xDB fields, with no enable byte. One signed
                // word goes to Configs[3] as a magnitude, and a delay byte multiplied by 25 goes
                // to Configs[4], so 8 gives 200.
                case (byte)Commands.Command_0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        int vvalue = ss[position++] << 8;
                        vvalue += ss[position++];
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue((double)(Math.Abs((short)vvalue)));

                        int time = ss[position++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((time * 25));
                    }
                    break;
                // Write acknowledgement for step 11.
                case (byte)Commands.Command_0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // A single delay byte multiplied by 25 goes to BmsCfgs[2].Configs[5], so 4 gives
                // 100.
                case (byte)Commands.Command_0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;


                        int time = ss[position++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((time * 25));
                    }
                    break;
                // Write acknowledgement for step 13, whose read reply is 0xA0.
                case (byte)Commands.Command_0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Reads into BmsCfgs[3]. The first word is divided by 1000 into Configs[2] and the
                // second is stored raw in Configs[3]. Example: 0x0D, 0x48 (3400) stores 3.4.
                case (byte)Commands.Command_0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        var sva = ss[position++] << 8;
                        sva += ss[position++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)(sva) / 1000.0);

                        var dva = ss[position++] << 8;
                        dva += ss[position++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(dva);
                    }
                    break;
                // Write acknowledgement for step 12.
                case (byte)Commands.Command_0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Same two-word layout as 0xA0, but into BmsCfgs[3].Configs[0] and Configs[1].
                case (byte)Commands.Command_0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        int tvalue = ss[position++] << 8;
                        tvalue += ss[position++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(tvalue) / 1000.0);

                        int pvalue = ss[position++] << 8;
                        pvalue += ss[position++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(pvalue);
                    }
                    break;
                // Write acknowledgement for step 8.
                case (byte)Commands.Command_0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Reads into BmsCfgs[1]: a word divided by 1000, a raw word, and a time byte
                // stored as it is, unlike the ×100 and ×25 delays in other branches.
                case (byte)Commands.Command_0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        int tvalue = ss[position++] << 8;
                        tvalue += ss[position++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(tvalue) / 1000.0);

                        int pvalue = ss[position++] << 8;
                        pvalue += ss[position++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(pvalue);

                        int time = ss[position++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(time);
                    }
                    break;
                // Write acknowledgement for step 14.
                case (byte)Commands.Command_0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Reads one group into FormCfg2[4] with the 0xDD layout: an enable byte, then
                // three words converted with /10 and -273. Seven bytes are read.
                case (byte)Commands.Command_0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;

                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        //成功处理进度+
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";


                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg2[4].IsEnable = ss[position++] == 0 ? false : true;

                        var chargeEprWarn = ss[position++] << 8;
                        chargeEprWarn += ss[position++];
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(((double)chargeEprWarn) / 10.0, 2) - 273).ToString("F2"));

                        var chargeEprProtect = ss[position++] << 8;
                        chargeEprProtect += ss[position++];
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(((double)chargeEprProtect) / 10.0, 2) - 273).ToString("F2"));

                        var chargeEprRecov = ss[position++] << 8;
                        chargeEprRecov += ss[position++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(((double)chargeEprRecov) / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Final write acknowledgement. ShowExecuting is cleared whether or not num reports
                // an error, and the progress text is emptied.
                case (byte)Commands.Command_0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read: like 0xDF, but FormCfg2[6] owns the enable byte and FormCfg2[5]
                // copies it. The progress text is cleared before parsing.
                case (byte)Commands.Command_0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                //写入失败
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        BmsInstance.FormCfg2[6].IsEnable = ss[position++] == 0 ? false : true;

                        var dischargeEprWarn = ss[position++] << 8;
                        dischargeEprWarn += ss[position++];
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(((double)dischargeEprWarn) / 10.0, 2) - 273).ToString("F2"));

                        var dischargeEprProtect = ss[position++] << 8;
                        dischargeEprProtect += ss[position++];
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(((double)dischargeEprProtect) / 10.0, 2) - 273).ToString("F2"));

                        var dischargeEprRecov = ss[position++] << 8;
                        dischargeEprRecov += ss[position++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(((double)dischargeEprRecov) / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        var dischargeMosWarn = ss[position++] << 8;
                        dischargeMosWarn += ss[position++];
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(((double)dischargeMosWarn) / 10.0, 2) - 273).ToString("F2"));
                        var dischargeMosProtect = ss[position++] << 8;
                        dischargeMosProtect += ss[position++];
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(((double)dischargeMosProtect) / 10.0, 2) - 273).ToString("F2"));
                        var dischargeMosRecov = ss[position++] << 8;
                        dischargeMosRecov += ss[position++];
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(((double)dischargeMosRecov) / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three 16-bit words, each multiplied by 10, are assigned to the SetValue
                // properties of SystemCfgs[5] Configs 0, 1 and 2, so 0x00, 0x64 (100) gives 1000.
                // No num check is made, and success is flashed for one second.
                case (byte)Commands.Command_0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        var warnv = ss[position++] << 8;
                        warnv += ss[position++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = warnv * 10;
                        var warnc = ss[position++] << 8;
                        warnc += ss[position++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = warnc * 10;

                        var warnt = ss[position++] << 8;
                        warnt += ss[position++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = warnt * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One 16-bit word is stored unscaled in SystemCfgs[3].Configs[0], followed by a
                // one-second success flash.
                case (byte)Commands.Command_0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        var lowEnergyMode = ss[position++] << 8;
                        lowEnergyMode += ss[position++];

                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = lowEnergyMode;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // Only a payload of exactly three bytes is parsed: a CAN code, an RS485 code and a
                // mode byte. Any other length sets all three settings to -1.
                case (byte)Commands.Command_0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] ss = _rpack.Bytes;
                        int position = 0;

                        if (ss.Length == 3)
                        {
                            byte cancode = ss[position++];
                            byte rscode = ss[position++];
                            BmsInstance.ProtocolSetting.Mode = ss[position++];
                            // The stored value is the index of the entry whose Code matches. With
                            // duplicate codes the last match wins, and with no match CanProtocol
                            // keeps its previous value. The RS485 loop below uses the same rule.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == cancode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
                            {
                                if (RS485ProtocolCodes[j].Code == rscode)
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
                // Acted on only when num is 0, the payload is longer than 25 bytes and it starts
                // with 0xE5. The first 25 bytes are then compared with a fixed table: a match
                // flashes success and a mismatch flashes error. Any other reply only restores
                // status.
                case (byte)Commands.Command_0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] ssss = _rpack.Bytes;
                            if (ssss.Length > 25 && ssss[0] == 0xE5)
                            {
                                byte[] ok = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (ssss.Take(25).SequenceEqual(ok ))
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
                                        //写入失败
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                // Handles any command code without a case of its own. Status is restored and num
                // alone decides the flash: nonzero gives a two-second error and 0 a one-second
                // success. A null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        //写入失败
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
    }
}
