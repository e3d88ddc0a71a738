/*
 * Decodes replies from a battery management unit on a 232 serial link and copies them into the
 * shared BmsInstance model and the GlobalMaster status. AnalyseData switches on each reply's
 * command byte. Version and address replies set identity and reset TaskManager's per-pack
 * counters. 0x42 and 0x44 fill live analog and alarm state for the selected pack, and 0xA1 appends
 * history rows. The configuration acknowledgements parse big-endian fields into setting groups and
 * set a step label in ReadStatu. The live-data handlers index per-pack arrays with SelectPack - 1,
 * so SelectPack is 1-based and must be set before those replies arrive. UI-bound collections are
 * rebuilt through the dispatcher, while short success and error flags are raised and lowered on
 * background tasks.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Collections.ObjectModel;
using LorlaTec.Model;
using LorlaTec.Interface;
using LorlaTec.Service;
using LorlaTec.Common;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 协议：Protocol - BS/PACE-232 - ALLARIA - Ver1.0
    /// </summary>
    public class BS_PACE_232_ALLARIA_V1 : Abstract.RS232Protocal
    {
        /// <summary>
        /// 参数页：过充延时（0xAF，BmsCfgs[1] 的 3 项）、日志分包进度（0xEC，4 项）、硬件容量（0xCF，5 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Starts from the base class's setting groups, passes them through
            // WithOverChargeDelay, then adds two text rows keyed LogProgress and HardwareCapacity
            // with group argument 1. In AnalyseData, 0xAF fills BmsCfgs[1].Configs[0] to [3], 0xEC
            // fills [4] and 0xCF fills [5]. That group must therefore hold at least six items
            // before those replies arrive.
            return AddBmsRows(WithOverChargeDelay(base.GenSettingPack()), 1, BmsRow("ParaConfig_BatteryParameterLogProgress", Text("LogProgress")),
                BmsRow("ParaConfig_BatteryParameterHardwareCapacity", Text("HardwareCapacity")));
        }

        /// <summary>
        /// Runs the base initialisation first, then turns on the communication-lock indicator. Its
        /// enable and locked values are later refreshed from the ErrStates2 bits of every decoded
        /// 0x44 reply.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowCommLock = true;
        }

        #region 解析方法
        /// <summary>
        /// 解析数据
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case handles one reply command. Most success paths call
            // GlobalMaster.RestoreStatus. In the acknowledgement cases a non-zero _rpack.num
            // raises ShowErr for two seconds on a background task instead of reporting success.
            switch (_rpack.cmd)
            {
                //协议版本
                case 0x00:
                    // Only a payload of at least 20 bytes counts as a version reply; null or
                    // shorter payloads leave OldProtocol and the status untouched. The whole
                    // payload is decoded as ASCII, then NUL padding and spaces are removed, so a
                    // field padded with zeros or blanks collapses to its visible characters.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string strOldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = strOldProtocol;
                    }
                    break;

                //通讯地址
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte goes to InitPACKS. It is read without a length
                        // check, so the reply must carry at least one byte.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Both TaskManager tables are keyed by the pack selected in
                        // SerialConnectViewModel. A successful address reply therefore clears the
                        // communication and timeout counts of that pack only.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;

                //模拟量
                // 02 BB 42 70 D0 FF 10 51 6A 01 49 01 55 00 17 13 88 
                // 13 88 28 09 10 0D A5 0D A6 0D A7 0D A5 0D A5 0D A4 0D A6 0D A6 0D A7 0D A6 0D A7 0D A7 0D A5 0D A5 0D A5 0D A7 0D A6 0D A6 0D A7 0D A6 0D A7 0D A7 
                // 0A AA 0A 9A 0A A0 0A A4 0A 9D 0A 9C 0A A0 0A 9B 0A 9E 0A 9E 0A 9E 0A A1 0A 9F 0A A4 0A A2 0A 9A 0A 9B 0A 9D 0A 9D 0A 9F 0A A3 0A A5 0A 9E 
                // 0A 9D 0A A4 0A A0 28 09 10 07 36 08 2D 07 EF 08 02 07 61 01 2F 00 00 09 49 07 32 07 32 07 32 07 32 07 31 09 44 09 3F 09 3F 09 3F 09 3F 09 3E 
                // 09 2B 09 27 09 28 09 26 09 2A 09 2A 09 25 09 25 09 2B 09 23 09 23 09 24 09 27 09 27 09 24 09 27 09 27 00 00 27 10 27 10 27 10 27 10 27 10 27 
                // 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 10 27 06 14 06 40 0D A7 0A A4 09 31 0D 39 
                // 0A A6 09 39 0E 5C 0A A3 0A A0 0A A5 0A A2 0A A4 0A A7 0A A0 0A 9E 0A A1 0A 99 0A 9F 0A 9E 0A A0 0A A0 0A 9F 10 37 09 30 09 2F 09 2F 09 2F 
                // 09 2F 0A A4 09 2E 09 2F 09 2E 09 2E 09 29 09 2A 09 2A 09 2A 09 2B 09 26 09 28 09 24 09 25 09 25 09 2F 09 2F 09 23 09 23 09 23 09 23 0D 37 
                // 06 14 05 DC 05 DC 05 14
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload. Its second argument is true only when
                        // the first PACKCOMMAND byte is 0xFF. Only packs[0] is used below, so one
                        // reply updates one pack.
                        PACKAnalog PackData = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);

                        if (PackData != null && PackData.packs[0] != null)
                        {
                            // Sums the cell voltages so the frame can be checked against the
                            // reported pack total before anything is stored.
                            double sum = 0;
                            // CurrentAdr records the replying address as soon as the first pack
                            // decodes, even if the voltage check below then rejects the frame.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double item in PackData.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // Rejects frames whose cell sum is more than 20% away from the
                            // reported pack voltage. Example: a pack total of 53000 accepts sums
                            // from 42400 to 63600. A sum of 40000 is logged when logging is on,
                            // increments errIndex and returns before any MonitoringData field
                            // changes.
                            if (sum < PackData.packs[0].PackAllVoltage * 0.8 || sum > PackData.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts dropped frames in TaskManager; when logging is
                                // off it is the only trace of a rejection.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Scales raw integers for display. Pack voltage is divided by 1000, so
                            // 53000 becomes 53.0. Current is divided by 100, so -250 becomes -2.5.
                            // SOH, SOC, cycles and capacities are copied as decoded. Every write
                            // goes to the 1-based SelectPack slot; _rpack.adr is only recorded in
                            // CurrentAdr.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = PackData.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = PackData.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = PackData.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = PackData.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = PackData.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = PackData.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = PackData.packs[0].PackFullyCapacity;

                            // Cell rows, extremes and spread are updated only when the reply
                            // reports at least one cell. With zero cells the previous rows and
                            // extremes stay as they were.
                            if (PackData.packs[0].BatteryNum > 0)
                            {
                                // The collection is bound to the UI, so it is rebuilt on the
                                // dispatcher. CheckBeginInvokeOnUI runs the work inline when
                                // already on the UI thread and otherwise queues it. The scalar
                                // fields set below may therefore change before the rows are
                                // replaced.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags come from 0x44, not from this reply.
                                    // They are captured from the existing rows before Clear and
                                    // reapplied by position. Without this copy, every analog
                                    // refresh would reset them to defaults until the next 0x44.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldBalance = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                            oldBalance.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < PackData.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // no larger than the old row count; otherwise every
                                            // row starts with the default alarm and IsBalanced
                                            // false. Example: 16 old rows and 16 new cells keep
                                            // all flags, but 15 old rows and 16 new cells drop all
                                            // of them. Rows are numbered from 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, PackData.packs[0].SingleBatteryVoltages[i], (PackData.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[i] : default(PACKData.AlarmEnum), PackData.packs[0].BatteryNum <= oldBalance.Count ? oldBalance[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < PackData.packs[0].BatteryNum; i++)
                                        {
                                            // On a first fill, or when the pack had no rows, rows
                                            // get only their number and voltage and take the
                                            // constructor's defaults for the flags.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, PackData.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // The extremes come straight from the decoded array, so they do
                                // not wait for the dispatcher work above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = PackData.packs[0].SingleBatteryVoltages.Max();

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = PackData.packs[0].SingleBatteryVoltages.Min();

                                // IndexOf returns the first match, so with cells 3300, 3350, 3350
                                // the max index is 2, not 3. Adding 1 makes the index 1-based like
                                // the row numbers.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(PackData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(PackData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                // The difference is max minus min in the same raw units as the
                                // cell voltages; for example, 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperature rows follow the same rebuild-on-dispatcher pattern as
                            // the cells. Their old alarms, however, are reused per index whenever
                            // that index existed before, rather than all-or-nothing.
                            if (PackData.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < PackData.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings get the MOS and ENV labels,
                                            // and the others are numbered. Example: with 6
                                            // readings, indexes 0 to 3 become TemperatureHeader1
                                            // to TemperatureHeader4, index 4 uses
                                            // MOSTemperatureHeader and index 5 uses
                                            // ENVTemperatureHeader. Raw values have 2730
                                            // subtracted and are scaled by 0.1, so 2981 gives
                                            // 25.1.
                                            if (i < PackData.packs[0].TemperatureNum - 2)
                                            {
                                                // An old alarm is kept only if its index was present
                                                // before. With 4 old rows and 6 new readings,
                                                // indexes 4 and 5 start at the default alarm.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((PackData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(((i < oldAlarms.Count()) ? oldAlarms[i] : default(PACKData.AlarmEnum)))));
                                            }
                                            else if (i == PackData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PackData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(((i < oldAlarms.Count()) ? oldAlarms[i] : default(PACKData.AlarmEnum)))));
                                            }
                                            else if (i == PackData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PackData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(((i < oldAlarms.Count()) ? oldAlarms[i] : default(PACKData.AlarmEnum)))));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no earlier rows the same labelling applies, and
                                        // each row takes the constructor's default alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < PackData.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < PackData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((PackData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == PackData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PackData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == PackData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PackData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // Set only after the voltage check has passed and the fields above are
                            // written, so a rejected frame leaves it unchanged.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack. The frame is counted
                            // in errIndex and dropped, and the view keeps its last accepted
                            // values.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                //告警
                // 02 D9 44 70 D0 FF 10 51 6A 01 
                // 40 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 1E 1E 1E 1E 1E 1E 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 00 00 00 00 00 00 00 00 00 00 
                // 03 E8 03 BA 03 BB 03 BC 03 BA 
                // 03 BB 03 BC 03 BA 03 BB 03 BC 
                // 03 BA 03 BB 03 BC 03 BA 03 BB 
                // 03 BC 03 BA 03 BB 03 BC 03 BA 
                // 03 BB 03 BC 03 BA 03 BB BF 03 
                // BB 03 BC 03 AD 03 BC 98 00 00 
                // 04 02 00 00 00 00 FF EE FF DD 
                // 55 00 55 00 55 00 55 00 55 00 
                // 55 00 55 00 00 50 87 67 04 02
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The whole 0x44 decode sits in the try. Any exception, from
                            // PACKAlarms or from an out-of-range index below, is logged when
                            // logging is on and counted in errIndex instead of leaving
                            // AnalyseData.
                            PACKAlarms alarmData = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack is dropped the same way as a bad 0x42 frame.
                            // The break leaves the switch without calling RestoreStatus.
                            if (alarmData == null || alarmData.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = alarmData.packs[0].PACKAllVoltage;

                            // BalancedStatus2Array turns the two equalisation bytes into a
                            // per-cell flag array. b is indexed by cell position in the loop
                            // below, so it must hold at least as many entries as there are cell
                            // alarms.
                            var b = BalancedStatus2Array(new byte[] { alarmData.packs[0].EqualisationStates1, alarmData.packs[0].EqualisationStates2 });

                            // Cell alarms and balance flags are applied only when the reply has
                            // exactly as many cell alarms as the rows built from the last 0x42. If
                            // 0x44 arrives before the first 0x42, or the counts differ, the cell
                            // rows are left alone.
                            if (alarmData.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmData.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarmData.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmData.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = b[i];
                                }
                            }

                            // Temperature alarms follow the same exact-count rule against the rows
                            // built from 0x42, including the MOS and ENV rows at the end.
                            if (alarmData.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmData.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarmData.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmData.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Status bits are tested one by one. ProtectStates2 0x80 sets
                            // FullyCharge. In InstructionsStates, 0x01 is the limit, 0x02 the
                            // charge MOS, 0x04 the discharge MOS, 0x20 AC input and 0x80 the
                            // heater. Example: InstructionsStates 0x06 turns both MOS flags on and
                            // leaves heater, AC and limit off.
                            BmsInstance.PackStates.FullyCharge = (alarmData.packs[0].ProtectStates2 & 0x80) == 0x80;

                            BmsInstance.PackStates.UpdateChargeMOSState((alarmData.packs[0].InstructionsStates & 0x02) == 0x02);

                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarmData.packs[0].InstructionsStates & 0x04) == 0x04);

                            BmsInstance.PackStates.UpdateHeaterEnable((alarmData.packs[0].InstructionsStates & 0x80) == 0x80);

                            BmsInstance.PackStates.ACin = (alarmData.packs[0].InstructionsStates & 0x20) == 0x20;

                            BmsInstance.PackStates.Limit = (alarmData.packs[0].InstructionsStates & 0x01) == 0x01;

                            // In ErrStates2, 0x01 drives the comm-lock enable and 0x02 the
                            // comm-lock state shown by the indicator turned on in
                            // InitMonitoringData.
                            BmsInstance.PackStates.UpdateCommLockEnable((alarmData.packs[0].ErrStates2 & 0x01) == 0x01);

                            BmsInstance.PackStates.CommLock = (alarmData.packs[0].ErrStates2 & 0x02) == 0x02;

                            // These flags come from the sign of the current stored by the last
                            // accepted 0x42, not from this reply. A current of exactly 0 clears
                            // both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // ControlStates bits 0x20 and 0x10 are inverted: a set bit reports the
                            // LED alarm or the limit function as disabled. Bit 0x01 is read
                            // directly for the beep. Example: ControlStates 0x31 reports LED alarm
                            // off, limit off and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarmData.packs[0].ControlStates & 0x20) != 0x20);

                            BmsInstance.PackStates.UpdateLimitEnable((alarmData.packs[0].ControlStates & 0x10) != 0x10);

                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmData.packs[0].ControlStates & 0x01) == 0x01);

                            // Malfunction, protection and warning texts are built per pack and
                            // then copied to the Current properties. The protection text also
                            // takes InstructionsStates as its third input.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmData.packs[0].ErrStates);

                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmData.packs[0].ProtectStates1, alarmData.packs[0].ProtectStates2, alarmData.packs[0].InstructionsStates);

                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmData.packs[0].AlarmStates1, alarmData.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];

                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];

                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];


                            // Only the first 0x44 after DefaultStatus becomes true pushes
                            // ControlStates bit 0x08, inverted, into the 0x99_0809 system config.
                            // Clearing the flag means later replies leave that config value as it
                            // is.
                            if (DefaultStatus == true)
                            {
                                //true---使能  false---禁能
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmData.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only when the whole decode succeeded; the early
                            // break and the catch path both skip it.
                            GlobalMaster.RestoreStatus();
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

                //软件版本号
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Decodes a fixed 20 bytes as ASCII whatever the payload length, so the
                        // reply must carry at least 20 bytes. NUL padding and spaces are then
                        // stripped.
                        string strBmsVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = strBmsVersion;
                    }
                    break;

                //组号/PACK厂家信息
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is InfoLen / 2. The first 20 characters form BMSInfo
                        // and any beyond them form PACKInfo. Example: InfoLen 80 gives 40
                        // characters, 20 for each field. InfoLen 40 sets only BMSInfo and leaves
                        // PACKInfo as it was.
                        int objNum = _rpack.InfoLen / 2;
                        bool isLiuMa = false;
                        int packInfoLen = objNum - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < objNum; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by decoding the whole payload and
                                // picking position i, so the payload must hold at least objNum
                                // bytes.
                                string bmsChar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += bmsChar;
                            }
                            else
                            {
                                isLiuMa = true;
                                if (i - 20 < packInfoLen)
                                {
                                    string packChar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += packChar;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the reply went past 20 characters, so a
                        // short reply cannot blank an earlier value.
                        if (isLiuMa == true)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;

                //看板历史信息
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the history records and stops reading.
                        // A null payload does the same through the else branch at the end of this
                        // case.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {

                            byte[] buff = _rpack.Bytes;
                            // Each record is stored as pack 1 and numbered one past the BoardData
                            // count read here, on the decoding thread, before the dispatcher adds
                            // the row.
                            SinglePackData data = new SinglePackData();

                            data.PackNo = 1;
                            int index = 0;
                            string time = string.Empty;

                            // The record starts with six bytes: year offset from 2000, then month,
                            // day, hour, minute and second. Unlike the 0xB1 reply, these fields
                            // are not zero-padded, so a month byte of 3 prints as 3, not 03.
                            time += (buff[index++] + 2000).ToString();
                            time += '-';
                            time += buff[index++].ToString();
                            time += '-';
                            time += buff[index++].ToString();
                            time += ' ';
                            time += buff[index++].ToString();
                            time += ':';
                            time += buff[index++].ToString();
                            time += ':';
                            time += buff[index++].ToString();
                            data.DataTime = time;


                            data.Index = BmsInstance.BoardData.Count() + 1;

                            {
                                UInt16 v = 0;
                                // A count byte precedes the cell voltages, each a big-endian
                                // unsigned 16-bit value. For example, count 2 followed by 0D 05 0D
                                // 07 yields 3333 and 3335.
                                int iNum = buff[index++];
                                for (int i = 0; i < iNum; i++)
                                {
                                    v = (UInt16)((buff[index++] << 8) + buff[index++]);
                                    data.SingleBMSVoltages.Add(v);
                                }
                            }

                            {
                                UInt16 t = 0;
                                // Temperatures use the same count-then-pairs layout and convert
                                // with (t - 2730) / 10, so 0B AB (2987) becomes 25.7.
                                int iNum = buff[index++];
                                for (int i = 0; i < iNum; i++)
                                {
                                    t = (UInt16)((buff[index++] << 8) + buff[index++]);
                                    double temp = (t - 2730) / 10.0;
                                    data.Temperatures.Add(temp);
                                }
                            }

                            // Current is cast to a signed 16-bit value before scaling, so FF 38 is
                            // -200 and becomes -2.0. Total voltage is divided by 1000, and both
                            // capacities multiply the raw value by 10.
                            data.Current = (Int16)((buff[index++] << 8) + buff[index++]) / 100.0;
                            data.TotalVoltage = (UInt16)((buff[index++] << 8) + buff[index++]) / 1000.0;
                            data.RemainingCapacity = (UInt16)((buff[index++] << 8) + buff[index++]) * 10;
                            data.FullCapacity = (UInt16)((buff[index++] << 8) + buff[index++]) * 10;
                            // SOC is remaining over full as a rounded percentage, clamped to 0
                            // through 100. For example, 4500 over 5000 gives 90.
                            double soc = Math.Round((data.RemainingCapacity) / data.FullCapacity * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            else if (soc < 0)
                                soc = 0;
                            data.SOC = soc;



                            // Five status bytes follow in fixed order. The protection byte after
                            // them is optional: it is read only if the payload still has one more
                            // byte, and is 0 otherwise.
                            byte weiPF1 = buff[index++];
                            byte weiQI1 = buff[index++];
                            byte weiAdrs = buff[index++];
                            byte weiAlram1 = buff[index++];
                            byte weiAlarm2 = buff[index++];
                            byte prtctBms = 0;
                            if (buff.Count() >= index + 1)
                                prtctBms = buff[index++];

                            // Max and Min need at least one cell voltage. With a cell count byte
                            // of 0 they throw, the catch below stops board reading, and the record
                            // is not added.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(weiAdrs);
                            data.ProtectMsg = GetProtectStr(weiPF1, weiQI1, prtctBms);
                            data.WarnningMsg = GetAlarmStr(weiAlram1, weiAlarm2);
                            // While isGenedSaveRecordsCloumn is false, each record sends
                            // GenBoardColumn with its cell and temperature counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is UI-bound, so the row is appended on the dispatcher and
                            // followed by a ScrollLast1 message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                //发送刷新最后一行命令
                                Messenger.Default.Send(new object(), "ScrollLast1");

                            });
                        }
                        catch (Exception)
                        {
                            // Any decode error, including reading past the end of a short record,
                            // ends board reading instead of surfacing, and the partial record is
                            // discarded.
                            BmsInstance.IsReadBoardRecords = false;
                        }


                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                //修改时间应答
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;

                        string time = string.Empty;

                        // The device time is read from six bytes: year offset from 2000, then
                        // month, day, hour, minute and second, each padded to two digits. A month
                        // byte of 1 therefore prints as 01. The payload must hold at least six
                        // bytes.
                        time += (buff[0] + 2000).ToString();
                        time += '-';
                        time += buff[1].ToString("D2");
                        time += '-';
                        time += buff[2].ToString("D2");
                        time += ' ';
                        time += buff[3].ToString("D2");
                        time += ':';
                        time += buff[4].ToString("D2");
                        time += ':';
                        time += buff[5].ToString("D2");

                        BmsInstance.BMSTime = time;

                        // Success is flashed for one second on a background task, so AnalyseData
                        // does not block on the Sleep.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;

                //修改告警应答
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // For this and the other configuration acknowledgements, a non-zero num
                        // turns off ShowExecuting and shows ShowErr for two seconds on a
                        // background task. The step text is still set afterwards, so the label
                        // advances even on failure.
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

                        // Labels this write as step 1 of 15. Step numbers are fixed per command
                        // and do not follow the hex order: for example, 0xD2 is step 2, 0xD6 is
                        // step 3 and 0xD4 is step 4.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;

                // 读取软件设置1
                case 0xD1:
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

                        // Labels the read as step 1 of 15. The payload is then decoded even when
                        // num reported an error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";


                        // Layout for 0xD1, 0xD3, 0xD5 and 0xD7: one enable byte, three big-endian
                        // 16-bit values for warning, protection and recovery, and one delay byte,
                        // 8 bytes in all. The values are divided by 1000 and printed with three
                        // decimals, so 0E 74 (3700) becomes "3.700". The delay is multiplied by
                        // 100, so 0A becomes "1000".
                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg1[0].IsEnable = buff[index++] != 0;
                        //单体高压告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //单体高压特护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护延时
                        byte tmp = buff[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp * 100).ToString());

                    }
                    break;
                // 写入软件设置1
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // 读取软件设置2
                case 0xD3:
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
                        // Same layout as 0xD1, written into FormCfg1[1].
                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg1[1].IsEnable = buff[index++] != 0;
                        //单体高压告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //单体高压特护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护延时
                        byte tmp = buff[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
                // 写入软件设置2
                case 0xD4:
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
                // 读取软件设置3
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        // Same layout again. 0xD5 fills FormCfg1[2] and is labelled step 4, while
                        // 0xD7 fills FormCfg1[3] and is labelled step 3.
                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg1[2].IsEnable = buff[index++] != 0;
                        //单体高压告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //单体高压特护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护延时
                        byte tmp = buff[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
                // 写入软件设置4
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // 读取软件设置4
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg1[3].IsEnable = buff[index++] != 0;
                        //单体高压告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //单体高压特护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                        //保护延时
                        byte tmp = buff[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
                // 写入模块配置
                case 0xD8:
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
                // 读取模块配置
                case 0xD9:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.BmsCfgs[0].IsEnable = buff[index++] != 0;
                        //单体过压--单体过压延时大于500mv
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // 0xD9 layout: an enable byte, then two raw big-endian 16-bit values
                        // stored unscaled in BmsCfgs[0].Configs[0] and [1], then a delay byte
                        // multiplied by 100 for Configs[2], so 05 becomes 500.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(v);
                        //单体欠压--单体欠压延时大于500mv
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(v);
                        //压差100mV的压差保护延时
                        byte tmp = buff[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(tmp * 100);


                    }
                    break;
                // 写入模块配置1
                case 0xDA:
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
                // 读取模块配置1
                case 0xDB:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.BmsCfgs[2].IsEnable = buff[index++] != 0;
                        //放电电流
                        Int16 v = (Int16)((buff[index++] << 8) + buff[index++]);
                        // These currents are read as signed 16-bit values and stored as
                        // magnitudes, so FF 9C (-100) and 00 64 (100) both give 100. The enable
                        // byte in this reply belongs to BmsCfgs[2].
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(v));
                        //充电电流
                        v = (Int16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(v));
                        //过压恢复延时
                        byte tmp = buff[index++];
                        // The trailing byte is scaled by 100, like the delay bytes of 0xD1 and
                        // 0xD9.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tmp * 100);

                    }
                    break;
                // rs232通讯
                case 0xDC:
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

                        // Write acknowledgements such as this one carry no fields to decode; only
                        // num and the step label are used.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // 读取rs232通讯
                case 0xDD:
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


                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg2[0].IsEnable = buff[index++] != 0;
                        //MOSFET告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // Temperature thresholds are divided by 10, rounded to two places and
                        // reduced by 273, so 0D E8 (3560) prints as "83.00". The reply has one
                        // enable byte and six values, 13 bytes in all. The first three values fill
                        // FormCfg2[0] and the next three fill FormCfg2[2], which copies the same
                        // enable flag.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));


                        //启用标志
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //MOSFET告警
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // 写入rs232通讯
                case 0xDE:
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
                // 读取rs232通讯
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg2[1].IsEnable = buff[index++] != 0;
                        //均衡板MOSFET告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // Same six-value layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3],
                        // which shares the enable byte.
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //均衡板MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));

                        //启用标志
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //均衡板MOSFET告警
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //均衡板MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // 写入模块配置2
                case 0xE2:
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

                        // Step 7 of 15; like the other write acknowledgements, nothing is read
                        // from the payload.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";


                    }
                    break;
                // 读取模块配置2
                case 0xE3:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //放电电流2
                        Int16 v = (Int16)((buff[index++] << 8) + buff[index++]);
                        // 0xE3 has no enable byte. A signed 16-bit value is stored as its
                        // magnitude in Configs[3], then a byte multiplied by 25 goes to
                        // Configs[4], so 08 becomes 200.
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(v));
                        //充电电流2
                        byte tmp = buff[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tmp * 25);
                    }
                    break;
                // 写入模块配置3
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";


                    }
                    break;
                // 读取模块配置3
                case 0xE5:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;


                        //底充电流
                        byte tmp = buff[index];
                        // Only the first byte is used, scaled by 25 like the second 0xE3 field.
                        // index is not advanced because nothing follows.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmp * 25);
                    }
                    break;
                // 写入模块管理
                case 0xA8:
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

                        // Step 13 of 15 is labelled here, while its read counterpart 0xA0 is
                        // labelled 13 as well.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";


                    }
                    break;
                // 读取模块管理
                case 0xA0:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;


                        //SOC%
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // The first value is divided by 1000 before storing, so 1500 becomes 1.5;
                        // the second is stored raw. Both go to BmsCfgs[3], in slots 2 and 3.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(v / 1000.0);
                        //容量Ah
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(v);
                    }
                    break;
                // 写入模块管理
                case 0xB5:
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
                // 读取模块管理
                case 0xB6:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //额定容量Ah
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // Same two-value layout as 0xA0 but into BmsCfgs[3] slots 0 and 1: the
                        // first divided by 1000, the second raw.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(v / 1000.0);
                        //浮充电流mA
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(v);
                    }
                    break;
                // 写入模块配置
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";


                    }
                    break;
                // 读取模块配置
                case 0xAF:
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //浮充电压
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // 0xAF fills BmsCfgs[1] slots 0 to 3 from 6 bytes: a 16-bit value divided
                        // by 1000, a raw 16-bit value, then two single bytes stored unscaled.
                        // Unlike the delay bytes of 0xD1 and 0xD9, these bytes are not multiplied
                        // by 100.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(v / 1000.0);
                        //充电电流
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(v);
                        //过压延时100ms
                        byte tmp = buff[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp);
                        //过充延时
                        tmp = buff[index++];
                        BmsInstance.BmsCfgs[1].Configs[3].SetValue(tmp);
                    }
                    break;
                // 写入rs485通讯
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
                // 读取rs485通讯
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";


                        byte[] buff = _rpack.Bytes;
                        int index = 0;

                        //启用标志
                        BmsInstance.FormCfg2[4].IsEnable = buff[index++] != 0;
                        //MOSFET告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // Same three-value temperature conversion as 0xDD after one enable byte,
                        // filling FormCfg2[4] only.
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // 写入rs485通讯
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE6 and 0xE7 clear ShowExecuting whether or not num reports an error.
                        // They blank ReadStatu instead of setting a step label.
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

                        byte[] buff = _rpack.Bytes;
                        int index = 0;


                        //启用标志
                        BmsInstance.FormCfg2[6].IsEnable = buff[index++] != 0;
                        //MOSFET告警
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // 0xE7 fills FormCfg2[6] first and then FormCfg2[5], which copies the
                        // enable flag; this order is reversed compared with 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));


                        //启用标志
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //MOSFET告警
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //MOSFET过热保护
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;


                //服务器设置
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;
                        int index = 0;


                        //C1 AH
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // Three big-endian values are multiplied by 10 and assigned through the
                        // SetValue property of SystemCfgs[5] items 0 to 2, so 00 64 becomes 1000.
                        // No num check is made here, and success is flashed for one second after
                        // decoding.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = v * 10;
                        //C2 AH
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = v * 10;
                        //C3 AH
                        v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = v * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //服务器设置
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;
                        int index = 0;
                        //心跳周期
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // One big-endian value is stored unscaled in SystemCfgs[3].Configs[0],
                        // then success is flashed as for 0xA6.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = v;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 生产测试应答
                case 0xCE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xCE reports failure only: with num 0 nothing happens beyond
                        // RestoreStatus. The 0xEB case below behaves the same way.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                    }
                    break;
                //硬件容量应答
                case 0xCF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;
                        int index = 0;
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // One big-endian value is stored raw in BmsCfgs[1].Configs[5], one of the
                        // slots that back the rows added in GenSettingPack.
                        BmsInstance.BmsCfgs[1].Configs[5].SetValue(v);
                    }
                    break;
                //版本远程升级
                case 0xEB:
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
                            return;
                        }
                    }
                    break;
                //日志分包进度应答
                case 0xEC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;
                        int index = 0;
                        UInt16 v = (UInt16)((buff[index++] << 8) + buff[index++]);
                        // One big-endian value is stored raw in BmsCfgs[1].Configs[4].
                        BmsInstance.BmsCfgs[1].Configs[4].SetValue(v);
                    }
                    break;
                //BMS重启应答
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only an error-free reply longer than 25 bytes whose first byte is 0xE5
                        // gets a visible result. Every other 0xFF reply just restores status.
                        if (_rpack.num == 0)
                        {
                            byte[] buff = _rpack.Bytes;
                            if (buff.Length > 25 && buff[0] == 0xE5)
                            {
                                byte[] tips = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes are compared with the fixed sequence in tips.
                                // A match flashes success for one second; any other content
                                // flashes the error flag for two seconds.
                                if (buff.Take(25).SequenceEqual(tips))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    return;
                                }
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                        }
                    }
                    break;
                // Commands not listed above are treated as plain acknowledgements: a non-zero num
                // flashes the error flag and zero flashes success. Both paths call RestoreStatus;
                // a null payload does neither.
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
        #endregion
    }
}
