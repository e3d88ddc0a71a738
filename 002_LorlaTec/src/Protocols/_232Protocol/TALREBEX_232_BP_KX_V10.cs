/*
 * Turns each reply packet from a battery pack on the RS232 link into application state.
 * AnalyseData switches on the command byte, decodes big-endian payload fields and writes them into
 * BmsInstance, GlobalMaster and the TaskManager polling counters. Most branches zero the per-pack
 * communication and timeout counters and set Analysed; the rejection paths of 0x42 and 0x44 raise
 * errIndex instead. Live data comes from 0x42 and then 0x44, and 0x44 applies per-cell alarms only
 * when 0x42 has already built lists of matching length. Parameter replies form a fifteen-step
 * read/write sequence shown in ReadStatu, and a nonzero reply status raises a timed error flag.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Interface;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_KX_V10 : RS232Protocal
    {
        
        /// <summary>
        /// Handles one decoded reply and returns nothing; all results land in shared state.
        /// _rpack.cmd picks the branch, _rpack.Bytes is the payload, _rpack.adr the responding
        /// address, and a nonzero _rpack.num is handled as a failed command. Every branch ignores a
        /// null payload except 0xA1, which then stops history reading. Several branches post work
        /// to the UI thread or start short background tasks, so some effects appear after this
        /// method returns.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Only the command byte is used for dispatch; a value with no case falls to default,
            // which treats the reply as a plain acknowledgement.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // Reply to 0x00: a payload shorter than 20 bytes is dropped without touching the
                // TaskManager counters or Analysed.
                case 0x00:
                    if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                    {
                        return;
                    }
                    // Global status is restored as soon as a long enough reply arrives, although
                    // this branch resets none of the TaskManager counters.
                    GlobalMaster.RestoreStatus();
                    // The whole payload is read as ASCII with every NUL and space removed, so
                    // padding anywhere in the text disappears; the bytes of "V 1.2" followed by
                    // NULs give "V1.2".
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    break;
                // Reply to 0x90: the pack setup runs first, and only then is the reply marked as
                // handled.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // InitPACKS receives only the first payload byte; any further bytes are
                        // ignored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The handled-reply step used throughout this method zeroes the
                        // communication and TimeOutTimes entries for the pack chosen in
                        // SerialConnectViewModel and sets Analysed. These arrays are indexed by
                        // that SelectPack directly, while MonitoringData below uses
                        // BmsInstance.SelectPack minus one, so the two index bases differ.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Reply to 0x42, live analog data. A frame that cannot be parsed, or whose cell
                // voltages disagree with the pack total, is counted in errIndex and gets no
                // counter reset; only a fully accepted frame resets the counters at the end.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true only when the first PACKCOMMAND byte is
                        // 0xff; adr and InfoLen are passed through to the parser.
                        PACKAnalog st = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        // Index 0 is fixed, so only the first pack in a reply is read, even when
                        // the parser produced several.
                        int i = 0;
                        // Each test guards the next by short-circuit order, so a null or empty
                        // packs array reaches the log path instead of throwing.
                        if (st == null || st.packs == null || st.packs.Length <= i || st.packs[i] == null)
                        {
                            // SysConfig.Log only decides whether the message is written; errIndex
                            // is incremented in either case.
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            // errIndex counts rejected frames. The counter reset is skipped, so
                            // this reply is not recorded as handled.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                        // CurrentAdr is updated after the parse succeeds but before the voltage
                        // check, so a frame rejected by that check still changes it.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        // Plausibility check: the cell voltages are summed in their raw units and
                        // compared with the raw pack total. Example: a total of 52000 allows sums
                        // from 41600 to 62400, so sixteen cells of 3250 (sum 52000) pass, while a
                        // frame with most cells reading zero fails.
                        double total10 = 0;
                        foreach (var p in st.packs[i].SingleBatteryVoltages)
                        {
                            total10 += p;
                        }

                        // The comparisons are strict, so a sum of exactly 80% or exactly 120% of
                        // the total is still accepted.
                        if (total10 < st.packs[i].PackAllVoltage * 0.8 || total10 > st.packs[i].PackAllVoltage * 1.2)
                        {
                            //总压有误
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            // Same rejection handling as the parse check above: an optional log
                            // line, an errIndex increment and no counter reset.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }

                        // MonitoringData is indexed by BmsInstance.SelectPack minus one, so
                        // SelectPack is 1-based here and pack 1 fills element 0. The raw total is
                        // divided by 1000, so 52000 becomes 52.0.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)st.packs[i].PackAllVoltage / 1000;

                        // Current is divided by 100 and keeps its sign, so -1250 becomes -12.5.
                        // That sign later drives the charge and discharge flags in the 0x44
                        // branch.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)st.packs[i].PackCurrent / 100;

                        // SOH, SOC, cycle count and both capacities are copied as delivered, with
                        // no scaling, unlike the voltage and current above.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = st.packs[i].SOH;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = st.packs[i].SOC;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = st.packs[i].Cycles;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = st.packs[i].PackRemainingCapacity;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = st.packs[i].PackFullyCapacity;

                        //单节电压
                        if (st.packs[i].BatteryNum > 0)
                        {
                            // SingleBatteries is an ObservableCollection, so the list is rebuilt
                            // through CheckBeginInvokeOnUI. That call runs the work at once when
                            // already on the UI thread and queues it otherwise, so the rebuild may
                            // happen after the statistics below are written.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                //重新刷新时需要保留原来的状态，不然电压数据刷新了，不会忘状态清理，会导致状态总有问题
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    // Alarm and balance states come from 0x44, not from this
                                    // frame. They are saved by position before the list is cleared
                                    // so they can be put back on the rebuilt items.
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> isBalances = new ObservableCollection<bool>();
                                    foreach (var m in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        alarms.Add(m.Alarm);
                                        isBalances.Add(m.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    // Saved states are reused only when the new cell count does
                                    // not exceed the saved count; otherwise every new cell starts
                                    // with alarm 0 and not balanced. Example: 16 saved and 16
                                    // reported keeps all states, while 16 saved and 20 reported
                                    // resets all 20.
                                    for (int j = 0; j < st.packs[i].BatteryNum; ++j)
                                    {
                                        // Cells are numbered from 1; packs[0] is the same entry as
                                        // packs[i] because i is fixed at 0.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, st.packs[0].SingleBatteryVoltages[j],
                                            st.packs[0].BatteryNum <= alarms.Count ? alarms[j] : 0, st.packs[0].BatteryNum <= isBalances.Count ? isBalances[j] : false, false));
                                    }
                                }
                                else
                                {
                                    // First fill: cells are built with the two-argument
                                    // constructor, so no alarm or balance state is passed.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int j = 0; j < st.packs[i].BatteryNum; ++j)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, st.packs[i].SingleBatteryVoltages[j]));
                                    }
                                }
                            });
                            // These statistics are computed on the calling thread straight from
                            // the parsed array, not from SingleBatteries, so they do not wait for
                            // the queued UI rebuild.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = st.packs[i].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = st.packs[i].SingleBatteryVoltages.Min();
                            // Array.IndexOf returns the first match, so when several cells share
                            // the extreme value the lowest-numbered one is reported; +1 turns the
                            // 0-based index into a cell number. Example: [3300, 3350, 3350] gives
                            // the maximum at cell 2 and the minimum at cell 1.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(st.packs[i].SingleBatteryVoltages,
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(st.packs[i].SingleBatteryVoltages,
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            // The difference stays in the raw voltage units: for the example
                            // above, 3350 - 3300 = 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                        }

                        //温度
                        if (st.packs[i].TemperatureNum > 0)
                        {
                            // The temperature list is also rebuilt on the UI thread. The last two
                            // of TemperatureNum sensors get the MOS and ENV labels, and the rest
                            // get TemperatureHeader plus a number. Example with 6 sensors: indices
                            // 0 to 3 become Header1 to Header4, index 4 is MOS and index 5 is ENV.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                //重新刷新时需要保留原来的状态，不然电压数据刷新了，不会忘状态清理，会导致状态总有问题
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    // Only alarm states are kept for temperatures. Each new entry
                                    // takes the saved alarm at the same index when one exists and
                                    // 0 otherwise, so unlike the cell list, a longer new list
                                    // keeps the states it can.
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var m in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        alarms.Add(m.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int j = 0; j < st.packs[i].TemperatureNum; ++j)
                                    {
                                        // With one sensor, TemperatureNum - 2 is -1, so the single
                                        // entry fails the first two tests and gets the ENV label;
                                        // with two sensors the entries are MOS and ENV.
                                        if (j < st.packs[i].TemperatureNum - 2)
                                        {
                                            // Each reading is the raw value minus 2730, times 0.1,
                                            // rounded to one decimal: (2980 - 2730) * 0.1 = 25.0.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round(
                                        (st.packs[i].Temperatures[j] - 2730) * 0.1, 1), j < alarms.Count ? alarms[j] : 0));
                                        }
                                        else if (j == st.packs[i].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(
                                       (st.packs[i].Temperatures[j] - 2730) * 0.1, 1), j < alarms.Count ? alarms[j] : 0));
                                        }
                                        else if (j == st.packs[i].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(
                                      (st.packs[i].Temperatures[j] - 2730) * 0.1, 1), j < alarms.Count ? alarms[j] : 0));
                                        }
                                    }
                                }
                                else
                                {
                                    // First fill: entries are created without an alarm argument,
                                    // with the same labelling rule as above.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                    for (int j = 0; j < st.packs[i].TemperatureNum; ++j)
                                    {
                                        if (j < st.packs[i].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round(
                                        (st.packs[i].Temperatures[j] - 2730) * 0.1, 1)));

                                        }
                                        else if (j == st.packs[i].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(
                                       (st.packs[i].Temperatures[j] - 2730) * 0.1, 1)));

                                        }
                                        else if (j == st.packs[i].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(
                                      (st.packs[i].Temperatures[j] - 2730) * 0.1, 1)));

                                        }
                                    }
                                }
                            });
                        }
                        // CurrentMonitoringData is set to the selected pack's entry after all
                        // scalar fields are written, although the UI-thread list rebuilds may
                        // still be pending.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                        // Only a frame that passed both checks reaches this counter reset.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Reply to 0x44, alarm and status bits. All parsing sits inside try, and any
                // exception is logged when enabled and counted in errIndex. This branch never
                // touches communication, TimeOutTimes or Analysed.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Unlike 0x42, the second parser argument is always false here.
                            PACKAlarms st = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int i = 0;
                            if (st == null || st.packs[i] == null)
                            {
                                if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            BmsInstance.CurrentAdr = _rpack.adr;

                            BmsInstance.VAlarm = st.packs[i].PACKAllVoltage;

                            // BalancedStatus2Array expands the two equalisation status bytes into
                            // a bool array, which the loop below reads by cell index.
                            bool[] isBalances = BalancedStatus2Array(new byte[] { st.packs[i].EqualisationStates1, st.packs[i].EqualisationStates2 });
                            //单节电压
                            if (st.packs[i].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == st.packs[i].SingleBatteryAlarms.Length)
                            {
                                //重新刷新时需要保留原来的状态，不然电压数据刷新了，不会忘状态清理，会导致状态总有问题
                                for (int j = 0; j < st.packs[i].SingleBatteryAlarms.Length; ++j)
                                {
                                    // States are written onto existing items only when the list
                                    // built by 0x42 has exactly as many cells as this frame has
                                    // alarms. On a mismatch, including before the first 0x42 or
                                    // while its UI rebuild is still queued, they are skipped, and
                                    // a later 0x44 applies them once the counts match.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].Alarm = st.packs[i].SingleBatteryAlarms[j];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].IsBalanced = isBalances[j];
                                }
                            }

                            //温度
                            if (st.packs[i].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == st.packs[i].TemperatureAlarms.Length)
                            {
                                for (int j = 0; j < st.packs[i].TemperatureAlarms.Length; ++j)
                                {
                                    // Temperature alarms follow the same equal-length rule against
                                    // the Temperatures list.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = st.packs[i].TemperatureAlarms[j];
                                }
                            }

                            //PACK状态
                            BmsInstance.PackStates.FullyCharge = (st.packs[i].ProtectStates2 & 0x80) == 0x80;
                            // Bits of InstructionsStates: 0x02 is the charge MOS, 0x04 the
                            // discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit.
                            // FullyCharge just above comes from bit 0x80 of ProtectStates2.
                            BmsInstance.PackStates.UpdateChargeMOSState((st.packs[i].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((st.packs[i].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((st.packs[i].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (st.packs[i].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (st.packs[i].InstructionsStates & 0x01) == 0x01;

                            // System lock is bit 0x08 of ErrStates; packs[0] is the same entry as
                            // packs[i].
                            BmsInstance.PackStates.UpdateSystemLockEnable((st.packs[0].ErrStates & 0x08) == 0x08);
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42, not from this frame; a current of exactly 0
                            // clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // LED alarm and limit are active-low in ControlStates, so a set 0x20
                            // or 0x10 bit disables them, while beep at 0x01 is active-high.
                            // Example: ControlStates 0x21 disables the LED alarm, enables the
                            // limit and enables the beep.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((st.packs[i].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((st.packs[i].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((st.packs[i].ControlStates & 0x01) == 0x01);



                            //报警，状态，保护处理
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(st.packs[i].ErrStates);
                            // The per-pack strings are built first and then copied to the Current
                            // values, so the Current values show the selected pack.
                            // InstructionsStates is passed to GetProtectStr as its third status
                            // byte.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(st.packs[i].ProtectStates1, st.packs[i].ProtectStates2, st.packs[i].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(st.packs[i].AlarmStates1, st.packs[i].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];


                            //默认
                            if (DefaultStatus)
                            {
                                // DefaultStatus makes this step run once: the first 0x44 after the
                                // flag is raised stores the inverse of ControlStates bit 0x08 in
                                // system config entry 0x99_0809. It then lowers the flag, so later
                                // frames leave that entry alone.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((st.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            // Status is restored only when the whole frame was applied; the catch
                            // path leaves it as it is.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log line, and errIndex is
                            // counted whether or not logging is enabled.
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Reply to 0xC1: once the reply is marked handled, the first 20 payload bytes
                // become SoftWareVersion, with NULs and spaces removed.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Only the first 20 bytes are read, even when the payload is longer.
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                        BmsInstance.CurrentAdr = _rpack.adr;


                    }
                    break;

                // Reply to 0xC2: the payload is split into a 20-character BMS text and the pack
                // text that follows it. Half of InfoLen is taken as the number of characters to
                // read.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Example: InfoLen 80 gives a length of 40, so characters 0 to 19 form
                        // bmsStr and 20 to 39 form packStr. With InfoLen 40 or less there is no
                        // pack text, and PACKInfo keeps its previous value.
                        int length = _rpack.InfoLen / 2;
                        byte[] bmsBytes = new byte[20];
                        string bmsStr = string.Empty;
                        bool havePack = false;
                        int packLength = length - 20;
                        byte[] packBytes = new byte[Math.Max(packLength, 0)];
                        string packStr = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // The full payload is decoded on every iteration and one character
                                // is taken at position i, so the payload must hold at least length
                                // characters.
                                string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsStr += temp;
                            }
                            else
                            {
                                havePack = true;
                                if (i - 20 < packLength)
                                {
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packStr += temp;
                                }
                            }
                        }
                        // NULs and spaces are removed only after assembly, so padding inside the
                        // fixed 20-character field disappears.
                        bmsStr = bmsStr.Replace("\0", "").Replace(" ", "");
                        // havePack is set only when the loop reached position 20, so PACKInfo is
                        // written only for payloads longer than 20 characters.
                        if (havePack)
                        {
                            packStr = packStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packStr;
                        }
                        // BMSInfo is written on every 0xC2 reply, even when the first 20
                        // characters are all padding and the result is empty.
                        BmsInstance.BMSInfo = bmsStr;
                    }
                    break;
                // Reply to 0xA1: one stored history record per reply. Reading goes on while
                // IsReadBoardRecords stays true; an empty payload, a null payload or any decode
                // exception sets it to false.
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.Bytes.Length == 0)
                            {
                                //数据长度为零，表示本AH480没有历史记录
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                // Record layout, with all 2-byte fields big-endian: six time
                                // bytes, a cell count followed by that many cell voltages, a
                                // sensor count followed by that many temperatures, then current,
                                // total voltage, remaining and full capacity, five status bytes
                                // and an optional sixth.
                                byte[] dataBytes = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                // Records are always tagged as pack 1.
                                data.PackNo = 1;
                                int i = 0;
                                string str = string.Empty;
                                // The year byte is offset by 2000, and the other time fields are
                                // printed without zero padding, unlike the 0xB1 clock; a minute of
                                // 7 appears as 7, not 07.
                                str += (dataBytes[i++] + 2000).ToString();
                                str += "-";
                                str += dataBytes[i++].ToString();
                                str += "-";
                                str += dataBytes[i++].ToString();
                                str += " ";
                                str += dataBytes[i++].ToString();
                                str += ":";
                                str += dataBytes[i++].ToString();
                                str += ":";
                                str += dataBytes[i++].ToString();
                                data.DataTime = str;
                                // Index numbers records by the count already in BoardData,
                                // starting at 1.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                // Cell voltages are stored as raw 2-byte values, with no scaling.
                                int n1 = dataBytes[i++];
                                for (int j = 0; j < n1; ++j)
                                {
                                    data.SingleBMSVoltages.Add((ushort)((dataBytes[i++] << 8) + dataBytes[i++]));
                                }
                                int n2 = dataBytes[i++];
                                for (int j = 0; j < n2; ++j)
                                {
                                    // Each temperature is (raw - 2730) / 10 with no rounding, so
                                    // 2985 gives 25.5.
                                    var t = ((double)((ushort)((dataBytes[i++] << 8) + dataBytes[i++])) - 2730) / 10;
                                    data.Temperatures.Add(t);
                                }


                                // Current is a signed 16-bit value: bytes 0xFF 0x38 give -200,
                                // which becomes -2.0 after dividing by 100.
                                data.Current = (double)((short)((dataBytes[i++] << 8) + dataBytes[i++])) / 100;
                                // The total voltage is divided by 1000 in the same way as the live
                                // 0x42 total.
                                data.TotalVoltage = (double)((ushort)((dataBytes[i++] << 8) + dataBytes[i++])) / 1000;

                                // Both capacities are multiplied by 10, so a raw 450 becomes 4500.
                                data.RemainingCapacity = (double)((ushort)((dataBytes[i++] << 8) + dataBytes[i++])) * 10;
                                data.FullCapacity = (double)((ushort)((dataBytes[i++] << 8) + dataBytes[i++])) * 10;
                                // SOC is derived here rather than read: remaining over full
                                // capacity, as a rounded percentage clamped to 0 to 100. Example:
                                // 4500 over 10000 gives 45. With a full capacity of 0 and a
                                // positive remaining capacity the ratio is infinite and clamps to
                                // 100.
                                double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                                if (soc > 100) soc = 100;
                                if (soc < 0) soc = 0;
                                data.SOC = soc;

                                // The five status bytes feed GetProtectStr, GetFaultStr and
                                // GetAlarmStr in the same roles as the live 0x44 fields.
                                byte packBProtectStatus1 = dataBytes[i++];
                                byte packBProtectStatus2 = dataBytes[i++];
                                byte packBFaultStatus = dataBytes[i++];
                                byte packBWarningStatus1 = dataBytes[i++];
                                byte packBWarningStatus2 = dataBytes[i++];
                                byte packBWorkStatusEx = 0x00;
                                // The work-status byte is optional: when the payload ends after
                                // the five status bytes it stays 0x00 and is passed to
                                // GetProtectStr as 0x00.
                                if (dataBytes.Length >= i + 1)
                                {
                                    packBWorkStatusEx = dataBytes[i++];
                                }
                                //数值检查
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                // The voltage spread stays in raw units: cells of 3300 and 3340
                                // give 40.
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                data.ErrMsg = GetFaultStr(packBFaultStatus);
                                data.ProtectMsg = GetProtectStr(packBProtectStatus1, packBProtectStatus2, packBWorkStatusEx);
                                data.WarnningMsg = GetAlarmStr(packBWarningStatus1, packBWarningStatus2);
                                // The column-layout message is sent while isGenedSaveRecordsCloumn
                                // is false and carries this record's cell and temperature counts;
                                // this branch does not set that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is changed on the UI thread, and ScrollLast1 is sent
                                // in the same callback right after the add, so the new row is
                                // already in the list when the message goes out.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");

                                });
                            }
                            catch (Exception)
                            {
                                // Any decode error ends history reading without logging and
                                // without touching errIndex.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {

                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    break;
                // Reply to 0xB1: six bytes form the device clock text, with the year offset by
                // 2000 and the other fields zero-padded to two digits, so 9 prints as 09. A short
                // success flash follows.
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] d48Bytes = _rpack.Bytes;
                            string result = string.Empty;
                            result += (d48Bytes[0] + 2000).ToString();
                            result += "-";
                            result += d48Bytes[1].ToString("D2");
                            result += "-";
                            result += d48Bytes[2].ToString("D2");
                            result += " ";
                            result += d48Bytes[3].ToString("D2");
                            result += ":";
                            result += d48Bytes[4].ToString("D2");
                            result += ":";
                            result += d48Bytes[5].ToString("D2");
                            BmsInstance.BMSTime = result;
                            // The success flag is raised on a pool thread and cleared after about
                            // one second; the sleep holds that thread for the whole time.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    break;
                // Reply to 0xD0, write step 1. Each command has a fixed step number, so ReadStatu
                // shows which reply arrived last, not a running count. The pairs are D0/D1 1,
                // D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF
                // 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14, and E6/E7 ends the sequence.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A nonzero num is handled as failure: the executing indicator is dropped
                        // and the error flag shows for about two seconds. ReadStatu still advances
                        // afterwards.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Reply to 0xd1, read step 1: an enable byte, three 2-byte thresholds divided by
                // 1000 and shown with three decimals, then one delay byte multiplied by 100, all
                // stored in FormCfg1[0].
                case 0xd1:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The payload is decoded whatever num says, so a reply with a nonzero
                        // status still writes FormCfg1[0].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // Fields are read in order through j. Each 2-byte value takes the high
                        // byte first, because C# evaluates the left operand, with its j++, before
                        // the right one.
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        //总体电压——告警
                        BmsInstance.FormCfg1[0].IsEnable = packBytes[j++] == 0 ? false : true;
                        // Example: bytes 0x0E 0x74 give 3700, written as "3.700".
                        ushort p1 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(((double)p1 / 1000), 3)).ToString("F3"));
                        ushort p2 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)p2 / 1000, 3)).ToString("F3"));
                        ushort p3 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)p3 / 1000, 3)).ToString("F3"));
                        // The delay byte is scaled by 100, so a byte of 10 writes "1000".
                        byte p8 = (byte)packBytes[j++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((p8 * 100).ToString());


                    }
                    break;
                // Reply to 0xd2, write step 2, with the same failure handling as the other write
                // acknowledgements.
                case 0xd2:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Reply to 0xd3, read step 2: the same layout as 0xd1, stored in FormCfg1[1].
                case 0xd3:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[1].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p9 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)p9 / 1000, 3)).ToString("F3"));
                        ushort p10 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)p10 / 1000, 3)).ToString("F3"));
                        ushort p11 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)p11 / 1000, 3)).ToString("F3"));
                        byte p7 = (byte)packBytes[j++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((p7 * 100).ToString());


                    }
                    break;
                // Reply to 0xd4: write step 4, although it follows 0xd2 in command order; step 3
                // belongs to 0xd6.
                case 0xd4:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Reply to 0xd5, read step 4: the 0xd1 layout again, stored in FormCfg1[2].
                case 0xd5:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[2].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p12 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)p12 / 1000, 3)).ToString("F3"));
                        ushort p13 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)p13 / 1000, 3)).ToString("F3"));
                        ushort p14 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)p14 / 1000, 3)).ToString("F3"));
                        byte p15 = (byte)packBytes[j++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((p15 * 100).ToString());
                    }
                    break;
                // Reply to 0xd6, write step 3.
                case 0xd6:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Reply to 0xd7, read step 3: the 0xd1 layout stored in FormCfg1[3], so the four
                // FormCfg1 entries are filled by d1, d3, d5 and d7.
                case 0xd7:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[3].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p17 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)p17 / 1000, 3)).ToString("F3"));
                        ushort p18 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)p18 / 1000, 3)).ToString("F3"));
                        ushort p19 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)p19 / 1000, 3)).ToString("F3"));
                        byte p20 = (byte)packBytes[j++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((p20 * 100).ToString());
                    }
                    break;
                // Reply to 0xd8, write step 5.
                case 0xd8:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Reply to 0xd9, read step 5: an enable byte and two raw 2-byte values stored
                // unscaled in BmsCfgs[0], then a delay byte multiplied by 100.
                case 0xd9:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        //充电过流——告警
                        BmsInstance.BmsCfgs[0].IsEnable = packBytes[j++] == 0 ? false : true;
                        // Unlike the FormCfg1 replies, these values go to SetValue as numbers,
                        // with no division and no text formatting.
                        ushort p21 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(p21);
                        ushort p22 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(p22);
                        byte p23 = (byte)packBytes[j++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(p23 * 100);
                    }
                    break;
                // Reply to 0xda, write step 6.
                case 0xda:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        break;
                    }
                    break;
                // Reply to 0xdb, read step 6, stored in BmsCfgs[2]. The two thresholds are signed
                // and stored as absolute values, so bytes 0xFF 0x9C (-100) store 100.
                case 0xdb:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = packBytes[j++] == 0 ? false : true;
                        short p = (short)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(p));
                        short p30 = (short)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(p30));
                        // The delay byte is multiplied by 100, as in 0xd9.
                        byte p31 = (byte)packBytes[j++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(p31 * 100);


                    }
                    break;
                // Reply to 0xdc, write step 9.
                case 0xdc:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        break;
                    }
                    break;
                // Reply to 0xdd, read step 9: one enable byte shared by FormCfg2[0] and
                // FormCfg2[2], then six 2-byte temperatures, three for each entry.
                case 0xdd:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        //单体充电过温保护值
                        BmsInstance.FormCfg2[0].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p32 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        // A temperature threshold is raw / 10, rounded to two decimals, minus 273,
                        // shown with two decimals: 3231 gives 323.1 - 273 = "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(((double)p32 / 10), 2) - 273).ToString("F2"));
                        ushort p33 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)p33 / 10, 2) - 273).ToString("F2"));
                        ushort p34 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)p34 / 10, 2) - 273).ToString("F2"));
                        //单体放电过温保护值
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort p35 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(((double)p35 / 10), 2) - 273).ToString("F2"));
                        ushort p36 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)p36 / 10, 2) - 273).ToString("F2"));
                        ushort p37 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)p37 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // Reply to 0xde, write step 10.
                case 0xde:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        break;
                    }
                    break;
                // Reply to 0xdf, read step 10: the 0xdd layout stored in FormCfg2[1] and
                // FormCfg2[3], with [3] copying the enable state of [1].
                case 0xdf:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[1].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p38 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(((double)p38 / 10), 2) - 273).ToString("F2"));
                        ushort p39 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)p39 / 10, 2) - 273).ToString("F2"));
                        ushort p40 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)p40 / 10, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort p41 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(((double)p41 / 10), 2) - 273).ToString("F2"));
                        ushort p42 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)p42 / 10, 2) - 273).ToString("F2"));
                        ushort p43 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)p43 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // Reply to 0xe2, write step 7.
                case 0xe2:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        break;
                    }
                    break;
                // Reply to 0xe3, read step 7, with no enable byte. A signed 2-byte value is stored
                // as its absolute value in BmsCfgs[2].Configs[3], and one byte times 25 goes to
                // Configs[4], so 4 stores 100.
                case 0xe3:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        short p = (short)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(p));
                        byte p46 = (byte)packBytes[j++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(p46 * 25);
                    }
                    break;
                // Reply to 0xe4, write step 11.
                case 0xe4:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // Reply to 0xe5, read step 11: a single byte times 25 goes to
                // BmsCfgs[2].Configs[5], completing that entry after 0xdb and 0xe3.
                case 0xe5:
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        byte p47 = (byte)packBytes[j];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(p47 * 25);
                    }
                    break;
                // Reply to 0xA8, write step 13, paired with the 0xA0 read below.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        break;
                    }
                    break;
                // Reply to 0xA0, read step 13: the first 2-byte value divided by 1000 goes to
                // BmsCfgs[3].Configs[2], and the second, raw, goes to Configs[3]. 0xB6 fills
                // Configs[0] and [1] with the same layout.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        ushort p52 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)p52 / 1000);
                        ushort p53 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(p53);
                    }
                    break;
                // Reply to 0xB5, write step 12.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        break;
                    }
                    break;
                // Reply to 0xB6, read step 12: a 2-byte value over 1000 and a raw 2-byte value,
                // stored in BmsCfgs[3].Configs[0] and [1]; bytes 0x0C 0xE4 give 3300 and so 3.3.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        ushort p50 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)p50 / 1000);
                        ushort p51 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(p51);
                    }
                    break;
                // Reply to 0xAE, write step 8.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        break;
                    }
                    break;
                // Reply to 0xAF, read step 8, stored in BmsCfgs[1]: a value over 1000, a raw
                // 2-byte value and a raw byte. The last byte is not scaled, unlike the delay bytes
                // of 0xd9 and 0xdb.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        ushort p49 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)p49 / 1000);
                        ushort p50 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(p50);
                        byte p51 = (byte)packBytes[j++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(p51);
                    }
                    break;
                // Reply to 0xE0, write step 14.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        break;
                    }
                    break;
                // Reply to 0xE1, read step 14: an enable byte and three temperatures in the 0xdd
                // format, stored in FormCfg2[4] only.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[4].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p54 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(((double)p54 / 10), 2) - 273).ToString("F2"));
                        ushort p55 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(((double)p55 / 10), 2) - 273).ToString("F2"));
                        ushort p56 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(((double)p56 / 10), 2) - 273).ToString("F2"));
                    }
                    break;
                // Reply to 0xE6, the last write acknowledgement. The executing indicator is
                // cleared whatever the status, a nonzero num adds an error flash, and ReadStatu is
                // emptied to end the sequence text.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Unlike the earlier steps, which clear ShowExecuting only on failure,
                        // this step clears it before the status check.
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
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                // Reply to 0xE7, the last read, ending the same way as 0xE6. It then decodes the
                // 0xdd temperature layout into FormCfg2[6] and then FormCfg2[5], which copies the
                // enable state of [6], the reverse of the order used by 0xdd and 0xdf.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = String.Empty;
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[6].IsEnable = packBytes[j++] == 0 ? false : true;
                        ushort p63 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(((double)p63 / 10), 2) - 273).ToString("F2"));
                        ushort p64 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(((double)p64 / 10), 2) - 273).ToString("F2"));
                        ushort p65 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(((double)p65 / 10), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort p66 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(((double)p66 / 10), 2) - 273).ToString("F2"));
                        ushort p67 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(((double)p67 / 10), 2) - 273).ToString("F2"));
                        ushort p68 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(((double)p68 / 10), 2) - 273).ToString("F2"));
                    }
                    break;
                // Reply to 0xA6: three 2-byte values, each multiplied by 10, go to
                // SystemCfgs[5].Configs[0] to [2]. num is not checked, so a non-null payload
                // always ends with a success flash.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        ushort p74 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        // Here SetValue is a property assigned directly, not the method used for
                        // BmsCfgs. Example: bytes 0x01 0xF4 are 500, stored as 5000.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = p74 * 10;
                        ushort p75 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = p75 * 10;
                        ushort p76 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = p76 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Reply to 0xED: one raw 2-byte value goes to SystemCfgs[3].Configs[0], followed
                // by the success flash; num is not checked.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        ushort p77 = (ushort)((packBytes[j++] << 8) + packBytes[j++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = p77;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Reply to 0xeb, protocol settings: a 3-byte payload holds the CAN protocol code,
                // the RS485 protocol code and the mode.
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] packBytes = _rpack.Bytes;
                        int j = 0;
                        // The length must be exactly 3; a longer payload is not trimmed but
                        // handled like any other wrong length.
                        if (packBytes.Length == 3)
                        {
                            byte c1 = packBytes[j++];
                            byte c2 = packBytes[j++];
                            // Mode is stored as the raw byte, while the two codes are turned into
                            // list positions.
                            BmsInstance.ProtocolSetting.Mode = packBytes[j++];
                            // Codes are turned into list positions by a linear search over
                            // CANProtocolCodes. Every match overwrites, so with duplicate codes
                            // the last position wins, and an unknown code leaves CanProtocol
                            // unchanged. The RS485 search below follows the same rules.
                            for (int i = 0; i < CANProtocolCodes.Count(); ++i)
                            {
                                if (CANProtocolCodes[i].Code == c1)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); ++i)
                            {
                                if (RS485ProtocolCodes[i].Code == c2)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            // Any other payload length marks all three settings as unknown with
                            // -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Reply to 0xff, a generic command response. RestoreStatus runs for any non-null
                // payload, a nonzero num ends the branch with no flash, and the polling counters
                // are never touched here.
                case 0xff:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        break;
                    }
                    //命令响应 FF 成功 00
                    byte[] bytes = _rpack.Bytes;
                    // Only payloads longer than 25 bytes that start with 0xe5 are judged: their
                    // first 25 bytes are compared with the fixed table m1, a match flashes success
                    // and a mismatch flashes error. Any other payload produces no flash.
                    if (bytes.Length > 25 && bytes[0] == 0xe5)
                    {
                        byte[] m1 = { 0xe5,0xa4,0x8d,0xe4,0xbd,0x8d,0xe5,0xaf,0x84,0xe5,0xad,0x98,0xe5,0x99,0xa8,0xe7,0x9a,0x84,0xe5,0x80,0xbc,0xe6,0x98,0xaf,0x3a };
                        // SequenceEqual requires the same length and order, so Take(25) has to
                        // keep exactly the table's length.
                        bool flag = bytes.Take(25).SequenceEqual(m1);
                        if (flag)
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
                // Commands with no case are treated as plain acknowledgements. With a nonzero num,
                // status is restored and an error flash shows, but the counters are not reset.
                // With num 0 the counters are reset and a success flash follows, but RestoreStatus
                // is not called.
                default:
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
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
