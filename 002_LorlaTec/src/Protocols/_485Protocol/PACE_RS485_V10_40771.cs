/*
 * Turns each decoded RS485 reply into application state by switching on the reply's command byte
 * inside the single AnalyseData override. Most branches share one path. A non-null payload zeroes
 * the TaskManager communication and timeout entries for the selected pack, raises Analysed, and
 * then decodes big-endian fields from the payload into BmsInstance. The 0x42 reply rebuilds the
 * cell and temperature collections, and the 0x44 reply only writes per-item alarms when those
 * collections already have matching lengths, so 0x42 must have been handled first. The
 * configuration commands come in write/read pairs that advance a numbered ReadStatu label, and a
 * non-zero num shows a timed error flag from a background task.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class PACE_RS485_V10_40771 : Abstract.RS485Protocal
    {
        #region 解析协议
        /// <summary>
        /// Receives one parsed reply. cmd picks the branch, Bytes carries the payload and num is
        /// read as a status code by the configuration, 0xFF and default branches. A null payload
        /// makes every branch except 0x90 and 0x42 do nothing. In 0x90 and 0x42 nothing is touched
        /// either, except that 0x42 falls through to break. Rejected 0x42 and 0x44 replies
        /// increment TaskManager.errIndex and leave the communication and timeout counters and
        /// Analysed untouched. Later steps therefore see no successful analysis for that reply.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Every case ends in break or return, so exactly one branch handles a reply. Unknown
            // command bytes fall to the default branch at the end, which treats the reply as a
            // plain acknowledgement.
            switch (_rpack.cmd)
            {
                //读取软件版本
                case 0x00:
                    {
                        // Needs at least 20 bytes, but unlike 0xC1 the whole payload is decoded as
                        // ASCII. All NUL and space characters are then removed, so a padded field
                        // such as "AB 12\0\0" is stored as "AB12". RestoreStatus runs before the
                        // string is stored. This branch does not reset the TaskManager counters.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // The first payload byte is the number of packs, and it is handed to InitPACKS. A
                // first byte of zero returns at once, so neither the packs nor the TaskManager
                // counters change for that reply.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes[0] <= 0)
                                return;
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);

                            // This three-line completion step is repeated by every successful
                            // branch below. The TaskManager arrays are indexed with
                            // SerialConnectViewModel.SelectPack as it stands. The monitoring
                            // arrays in BmsInstance are indexed with BmsInstance.SelectPack - 1,
                            // so pack 1 maps to MonitoringData[0].
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            break;
                        }
                    }
                    break;
                //读取参数
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog decodes the payload. Its second argument is true only
                            // when the first PACKCOMMAND byte is 0xFF, and adr and InfoLen are
                            // passed on unchanged. Only packs[0] is read afterwards, so each reply
                            // updates just the currently selected pack.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // Plausibility check done before any monitoring field is written.
                                // With PackAllVoltage 52000 the summed cell voltages must lie
                                // between 41600 and 62400 inclusive. A sum of 40000 or 63000 is
                                // rejected: a log line is written only when SysConfig.Log is true,
                                // errIndex goes up by one, and the method returns with the
                                // previous readings still shown.
                                double BatterySums = 0.0;
                                foreach (var Voltages in analog.packs[0].SingleBatteryVoltages)
                                    BatterySums += Voltages;

                                if (BatterySums < analog.packs[0].PackAllVoltage * 0.8 || BatterySums > analog.packs[0].PackAllVoltage * 1.2) //如果电池电压总和相差20%，丢弃这条数据
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                    return;
                                }

                                // Scaling applied to the selected pack: the raw pack voltage is
                                // divided by 1000 and the current by 100. For example, 52000
                                // becomes 52.0 and -1500 becomes -15.0. SOH, SOC, cycles and both
                                // capacities are copied unscaled. The sign of SelectCurrent stored
                                // here is what the 0x44 branch later uses to set the charge and
                                // discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // Cells are only rebuilt when the reply reports at least one cell.
                                // With BatteryNum 0 the previous list and the max, min and
                                // difference values below stay as they were.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an observable collection shown by the UI,
                                    // so it is cleared and refilled through the dispatcher.
                                    // CheckBeginInvokeOnUI runs the lambda immediately on the UI
                                    // thread and queues it otherwise. The statistics lines after
                                    // this block can therefore run before the list has actually
                                    // been replaced.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // The old entries carry the alarm and balance flags
                                        // written by the last 0x44 reply. They are copied out
                                        // before Clear so the rebuilt entries can inherit them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            var balanceds = new ObservableCollection<bool>();
                                            foreach (var alarm in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(alarm.Alarm);
                                                balanceds.Add(alarm.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Inherited flags are used only when the new cell
                                            // count is not larger than the number of saved
                                            // entries. With 16 saved and 16 new cells, each cell
                                            // keeps its flags by position. With 15 saved and 16
                                            // new, every cell starts as Normal and unbalanced
                                            // until the next 0x44 reply. Cells are numbered from
                                            // 1.
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                    analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.Normal,
                                                    analog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // No previous entries exist, so each cell is created
                                            // with just its 1-based number and voltage, leaving
                                            // its alarm and balance state at the constructor's
                                            // default.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }

                                    });

                                    // These statistics come from the decoded array, not from the
                                    // UI collection, so they do not wait for the queued rebuild.
                                    // Array.IndexOf returns the first match. For voltages [3300,
                                    // 3310, 3310] the maximum is 3310 at cell 2, the minimum is
                                    // 3300 at cell 1, and the difference is 10 in the same raw
                                    // units.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // The temperature list follows the same rule as the cells: it is
                                // rebuilt on the UI thread only when at least one reading was
                                // reported. With TemperatureNum 0 the previous list stays in
                                // place.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Saved temperature alarms are reused per position rather
                                        // than all-or-nothing. Entry i keeps its old alarm
                                        // whenever i is below the old count. A longer new list
                                        // therefore keeps the first alarms and gives the extra
                                        // entries the Normal state.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var alarm in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(alarm.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two readings get fixed labels and every
                                                // earlier one gets a numbered generic label. With
                                                // TemperatureNum 6, indexes 0 to 3 become header + 1
                                                // to 4, index 4 takes the MOS label and index 5 the
                                                // ENV label. With TemperatureNum 1 the only reading
                                                // takes the ENV label.
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Each raw reading is converted as (raw - 2730) *
                                                    // 0.1 and rounded to one decimal. For example, 2980
                                                    // gives 25.0 and 2630 gives -10.0. Labels come from
                                                    // ResourceManager by key, so the displayed text
                                                    // follows the current language resources.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // No saved alarms exist here, so every temperature
                                            // entry is created with the label rules and conversion
                                            // above and the constructor's default alarm state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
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
                                // CurrentMonitoringData is set to the same object as the selected
                                // pack's entry. The queued UI rebuilds, which change that entry's
                                // collections, therefore also show through CurrentMonitoringData.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                // Reached only after the plausibility check passed and the
                                // monitoring fields were written. Rejected replies return before
                                // this point and leave the counters as they were.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                break;
                            }
                            else
                            {
                                // Taken when PACKAnalog produced no first pack. Like the voltage
                                // check, it logs only when logging is enabled, counts the failure
                                // in errIndex and returns without marking the reply as analysed.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                return;
                            }
                        }
                    }
                    break;
                //读取告警和保护
                case 0x44:
                    {

                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Parsing and everything after it sit inside the try. An exception
                                // from PACKAlarms or from indexing the monitoring collections goes
                                // to the catch below instead of escaping AnalyseData.
                                PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                                if (alarm == null || alarm.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                                // Reached only when PACKAlarms returned a first pack. A missing
                                // one is logged and counted above and leaves every pack state
                                // unchanged.
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // Balance flags are derived from the two equalisation status
                                // bytes. They are applied by position together with the cell
                                // alarms in the loop below.
                                var balances = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when their count equals the number
                                // of entries built by the last 0x42 reply. Before any 0x42 reply,
                                // or after the cell count changes, this reply's per-cell alarms
                                // are skipped and only the pack-level states below are updated.
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                    }

                                }

                                // Temperature alarms use the same length match against the list
                                // built by 0x42. The match is strict, so a reply with one extra or
                                // one missing temperature alarm updates none of them.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Bit mapping: bit 0x80 of ProtectStates2 sets FullyCharge. In
                                // InstructionsStates, bit 0x02 drives the charge MOS state, 0x04
                                // the discharge MOS state, 0x80 the heater, 0x20 ACin and 0x01
                                // Limit. For example, InstructionsStates 0x06 marks both MOS
                                // states on and the heater, ACin and Limit off.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;

                                // These two flags are not read from this payload but from the
                                // current stored by the last 0x42 reply. A positive current sets
                                // the charge flag, a negative one sets the discharge flag, and
                                // exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates, bits 0x20 and 0x10 are inverted: a set bit
                                // turns the LED alarm or the limit option off. Bits 0x40 and 0x01
                                // turn their options on. ControlStates 0x41 therefore enables
                                // communication current limiting, the LED alarm, the limit option
                                // and the beep alarm.
                                BmsInstance.PackStates.UpdateCommEnableLimitCurrent((alarm.packs[0].ControlStates & 0x40) == 0x40);
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(((alarm.packs[0].ControlStates & 0x20) == 0x20) ? false : true);
                                BmsInstance.PackStates.UpdateLimitEnable(((alarm.packs[0].ControlStates & 0x10) == 0x10) ? false : true);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are stored per pack. The
                                // protection text combines both protection bytes with the
                                // instruction byte, which is the same argument order the 0xA1
                                // record branch uses for its bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);

                                // The Current* properties copy the per-pack strings for the
                                // selected pack. They must be assigned after the per-pack entries,
                                // or they would show the previous reply's texts.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus turns this into a one-time read. The first
                                // successful 0x44 reply copies the inverse of ControlStates bit
                                // 0x08 into the 0x99_0809 system config and clears the flag. Later
                                // replies leave that config alone until DefaultStatus is set again
                                // elsewhere.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            catch (Exception ex)
                            {
                                // The exception is logged only when logging is on, and it is
                                // counted in errIndex. The counters are not reset, and any pack
                                // states assigned before the exception keep their new values.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }

                    break;
                //读取序列号
                case 0xC1:
                    {
                        // Requires at least 20 bytes and decodes exactly the first 20 as ASCII.
                        // NUL and space characters are removed, so a space-padded field collapses
                        // to its visible characters before it becomes SoftWareVersion.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Bytes past the first 20 are ignored, unlike the 0x00 branch, which
                            // decodes the whole payload.
                            string softversion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = softversion;
                        }
                    }
                    break;
                //读取PACK信息 读取PACK序列号
                case 0xC2:
                    {
                        // Requires at least 40 payload bytes. The number of characters examined is
                        // half of InfoLen, so InfoLen 80 gives 40 characters: 0 to 19 form BMSInfo
                        // and 20 to 39 form PACKInfo.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // length is derived from InfoLen, not from Bytes.Length. The Substring
                            // calls below therefore depend on the payload decoding to at least
                            // that many characters.
                            int length = _rpack.InfoLen / 2;

                            bool havepacksn = false;
                            int txtpacklen = length - 20;

                            string txtpackinfo = String.Empty;

                            string txtpackpacksn = String.Empty;

                            // Characters are taken one at a time. Indexes up to 19 go to the first
                            // string, and every later index raises havepacksn and goes to the
                            // second.
                            for (int i = 0; i < length; i++)
                            {
                                if (i <= 19)
                                {
                                    string txt = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);

                                    txtpackinfo += txt;
                                }
                                else
                                {
                                    havepacksn = true;
                                    if ((i - 20) < txtpacklen)
                                    {
                                        string txt = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        txtpackpacksn += txt;
                                    }
                                }
                            }
                            // Both strings drop NUL and space characters, so fixed-width padding
                            // disappears before storage.
                            txtpackinfo = txtpackinfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when at least one character past index 19
                            // was read. With InfoLen 40 only BMSInfo changes and PACKInfo keeps
                            // its previous value.
                            if (havepacksn)
                            {
                                txtpackpacksn = txtpackpacksn.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = txtpackpacksn;
                            }
                            BmsInstance.BMSInfo = txtpackinfo;
                        }
                    }
                    break;
                //波形数据记录
                case 0XA1:
                    {
                        // A non-null payload marks the reply as analysed even when it is empty. An
                        // empty payload then stops the board record read by clearing
                        // IsReadBoardRecords. A null payload clears it as well, in the else branch
                        // below.
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }

                            try
                            {
                                // Record layout in order: six date and time bytes, then a count
                                // byte and that many 16-bit cell values, then a count byte and
                                // that many 16-bit temperatures. Four 16-bit fields follow
                                // (current, total voltage, remaining and full capacity), then five
                                // status bytes and an optional sixth.
                                var data = _rpack.Bytes;
                                var temp = new SinglePackData();
                                temp.PackNo = BmsInstance.SelectPack;
                                int index = 0;
                                // The year byte is added to 2000, and month, day, hour, minute and
                                // second are appended without zero padding. A month of 5 therefore
                                // appears as "-5", unlike the two-digit fields of the 0xB1 branch.
                                temp.DataTime = string.Empty + (data[index++] + 2000);
                                temp.DataTime += "-" + data[index++];
                                temp.DataTime += "-" + data[index++];
                                temp.DataTime += " " + data[index++];
                                temp.DataTime += ":" + data[index++];
                                temp.DataTime += ":" + data[index++];

                                // The record number is one more than the count of BoardData at
                                // parse time. The record is added later on the UI thread, so the
                                // count grows only once that queued add has run.
                                temp.Index = BmsInstance.BoardData.Count() + 1;

                                // Each cell value is a big-endian pair kept in raw units. For
                                // example, bytes 0x0C 0xE4 give (12 << 8) + 228 = 3300.
                                var numCellVoltage = data[index++];
                                for (int i = 0; i < numCellVoltage; i++)
                                {
                                    temp.SingleBMSVoltages.Add((double)((data[index++] << 8) + data[index++]));
                                }
                                // Temperatures use the same offset as the live readings: bytes
                                // 0x0B 0xA4 give 2980, and (2980 - 2730) / 10.0 = 25.0.
                                var numTemperature = data[index++];
                                for (int i = 0; i < numTemperature; i++)
                                {
                                    var tempVal = (((data[index++] << 8) + data[index++]) - 2730) / 10.0;
                                    temp.Temperatures.Add(tempVal);
                                }

                                // Current is cast to short, so raw values above 0x7FFF become
                                // negative. Bytes 0xFF 0x38 give -200, which is -2.0 after
                                // dividing by 100. Total voltage is divided by 1000, and both
                                // capacities are multiplied by 10.
                                temp.Current = ((short)((data[index++] << 8) + data[index++])) / 100.0;
                                temp.TotalVoltage = (((data[index++] << 8) + data[index++])) / 1000.0;
                                temp.RemainingCapacity = (((data[index++] << 8) + data[index++])) * 10.0;
                                temp.FullCapacity = (((data[index++] << 8) + data[index++])) * 10.0;
                                // SOC is computed here rather than read from the record. Raw
                                // capacities 500 and 1000 become 5000 and 10000, so SOC = 50. The
                                // result is clamped to 0..100. A full capacity of zero makes the
                                // division produce infinity, which is clamped to 100, or NaN,
                                // which passes both comparisons unchanged.
                                double soc = Math.Round(temp.RemainingCapacity / temp.FullCapacity * 100, 0);
                                if (soc > 100) soc = 100;
                                if (soc < 0) soc = 0;
                                temp.SOC = soc;

                                // The five status bytes are fed to the same text builders as the
                                // 0x44 branch. The first two become the protection arguments, the
                                // third the fault argument, and the fourth and fifth the warning
                                // arguments.
                                var alarm1 = data[index++];
                                var alarm2 = data[index++];
                                var add = data[index++];
                                var adr = data[index++];
                                var and = data[index++];
                                byte bms = 0;

                                // The sixth status byte is optional. It is read only when the
                                // payload still has a byte left, and it becomes the third
                                // protection argument. When it is absent the argument stays 0.
                                if (data.Count() >= index + 1)
                                {
                                    bms = data[index++];
                                }

                                // Max and Min throw on an empty list. A record with a cell count
                                // of zero therefore ends in the catch below and stops the record
                                // read.
                                temp.SingleMaxVoltage = temp.SingleBMSVoltages.Max();
                                temp.SingleMinVoltage = temp.SingleBMSVoltages.Min();
                                temp.SingleVoltageDiff = temp.SingleMaxVoltage - temp.SingleMinVoltage;

                                temp.ErrMsg = GetFaultStr(add);
                                temp.ProtectMsg = GetProtectStr(alarm1, alarm2, bms);
                                temp.WarnningMsg = GetAlarmStr(adr, and);

                                // The column-generation message carries the cell and temperature
                                // counts of this record. It is sent only while
                                // isGenedSaveRecordsCloumn is false, and that flag is not set in
                                // this method.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(temp.SingleBMSVoltages.Count(), temp.Temperatures.Count()), "GenBoardColumn");
                                }

                                // The record is appended on the dispatcher thread, followed by the
                                // ScrollLast1 message. The scroll request is therefore sent only
                                // after the new row is in BoardData.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(temp);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any decode error, such as reading past the end of a short
                                // record, stops the board record read. The partial record is
                                // discarded because it was never queued for the UI.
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
                //获取实时时间
                case 0XB1:
                    {
                        // Device time reply using the same six-byte order as a record header.
                        // After the year, each field is padded to two digits with "D2", so 7
                        // becomes "07". The success flag is raised for one second on a background
                        // task.
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;

                            string temp = string.Empty;
                            temp = string.Empty + (data[0] + 2000);
                            temp += "-" + data[1].ToString("D2");
                            temp += "-" + data[2].ToString("D2");
                            temp += " " + data[3].ToString("D2");
                            temp += ":" + data[4].ToString("D2");
                            temp += ":" + data[5].ToString("D2");
                            BmsInstance.BMSTime = temp;

                            // The flag is set and cleared on a thread-pool task. The one-second
                            // sleep therefore does not block AnalyseData or the caller.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //写板载记录
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Replies to the write commands only report progress. A non-zero num
                            // shows the error flag for two seconds and hides the executing
                            // indicator on a background task, but the label below is still set. A
                            // failed write still advances to step 1 of 15.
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
                    }
                    break;
                //读取充电过流保护-电压
                case 0xD1:
                    {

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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Each read reply shares its step number with a write reply. 0xD0/0xD1
                            // share step 1, 0xD2/0xD3 step 2, 0xD6/0xD7 step 3 and 0xD4/0xD5 step
                            // 4, so the label order follows these numbers rather than the command
                            // codes.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // Eight-byte layout shared by 0xD1, 0xD3, 0xD5 and 0xD7: one enable
                            // byte, three big-endian 16-bit thresholds (warning, protection,
                            // recovery) and one delay byte. Any non-zero enable byte counts as
                            // enabled.
                            BmsInstance.FormCfg1[0].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            // Thresholds are divided by 1000 and formatted with three decimals.
                            // For example, bytes 0x0E 0x10 give 3600, which is shown as "3.600".
                            // The values are passed to the setters as strings.
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(waring / 1000.0, 3).ToString("F3"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(rCover / 1000.0, 3).ToString("F3"));
                            var rDelay = data[index++];
                            // The delay byte is multiplied by 100, so 20 is stored as "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue(Convert.ToString(rDelay * 100));
                        }
                    }
                    break;
                // Write acknowledgement for step 2. Its read counterpart, 0xD3, fills FormCfg1[1].
                case 0xD2:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
                //读取放电过流保护-电压
                case 0xD3:
                    {
                        // Read reply for step 2, with the same eight-byte layout and the same
                        // /1000 scaling as 0xD1, but written into FormCfg1[1].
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(waring / 1000.0, 3).ToString("F3"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(rCover / 1000.0, 3).ToString("F3"));
                            var rDelay = data[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue(Convert.ToString(rDelay * 100));
                        }
                    }
                    break;
                // Write acknowledgement numbered step 4, while 0xD6 further down is step 3. The
                // progress label follows these literal numbers.
                case 0xD4:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
                // Read reply for step 4, decoding the eight-byte threshold layout into
                // FormCfg1[2].
                case 0xD5:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // Same decoding as the 0xD1 branch. Only the FormCfg1 index and the
                            // step number differ.
                            BmsInstance.FormCfg1[2].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(waring / 1000.0, 3).ToString("F3"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(rCover / 1000.0, 3).ToString("F3"));
                            var rDelay = data[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue(Convert.ToString(rDelay * 100));
                        }
                    }
                    break;
                // Write acknowledgement for step 3. Its read counterpart is 0xD7.
                case 0xD6:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                // Read reply for step 3. It fills FormCfg1[3] with the same enable, three
                // thresholds and delay layout.
                case 0xD7:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(waring / 1000.0, 3).ToString("F3"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(rCover / 1000.0, 3).ToString("F3"));
                            var rDelay = data[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue(Convert.ToString(rDelay * 100));
                        }
                    }
                    break;
                // Write acknowledgement for step 5. Its read counterpart, 0xD9, fills BmsCfgs[0].
                case 0xD8:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                //读取SOC低压告警和保护
                case 0xD9:
                    {
                        // Read reply for step 5. Its six-byte layout is one enable byte, two
                        // big-endian 16-bit values and one byte.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // The two 16-bit values go into Configs[0] and Configs[1] unscaled.
                            // The final byte is multiplied by 100, so 30 is stored as 3000.
                            BmsInstance.BmsCfgs[0].IsEnable = data[index++] == 0 ? false : true;
                            var pack = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(pack);
                            var listen = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(listen);
                            var listen1 = data[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(listen1 * 100);
                        }
                    }
                    break;
                // Write acknowledgement for step 6. Its read counterpart, 0xDB, fills BmsCfgs[2].
                case 0xDA:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                //读取3号偏移表(充放电压告警和保护)
                case 0xDB:
                    {
                        // Read reply for step 6, with the same six-byte shape as 0xD9, but both
                        // 16-bit values are read as signed and only their magnitude is kept.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = data[index++] == 0 ? false : true;
                            // Bytes 0xFF 0x9C give -100 and 0x00 0x64 give 100; both are stored as
                            // 100 after Math.Abs. The final byte is multiplied by 100 as in 0xD9.
                            var pack = (short)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(pack));
                            var listen = (short)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(listen));
                            var listen1 = data[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(listen1 * 100);
                        }
                    }
                    break;
                // Write acknowledgement for step 9. Its read counterpart is 0xDD.
                case 0xDC:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                //读取充放过温告警和保护
                case 0xDD:
                    {
                        // Read reply for step 9. It has one enable byte followed by six big-endian
                        // 16-bit temperatures, filling FormCfg2[0] first and then FormCfg2[2].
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            // Temperatures are divided by 10 and then 273 is subtracted. For
                            // example, 2980 gives 298.0 - 273 = 25.00, which is formatted with two
                            // decimals. This matches the (raw - 2730) * 0.1 rule of the live
                            // readings.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(waring / 10.0, 2) - 273).ToString("F2"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(rCover / 10.0, 2) - 273).ToString("F2"));

                            // The second group has no enable byte of its own. It copies the flag
                            // decoded for FormCfg2[0], so both entries are always enabled or
                            // disabled together.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var waring1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(waring1 / 10.0, 2) - 273).ToString("F2"));
                            var protect1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));
                            var rCover1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(rCover1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Write acknowledgement for step 10. Its read counterpart is 0xDF.
                case 0xDE:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                //读取充放过温告警和保护
                case 0xDF:
                    {
                        // Read reply for step 10, using the same 13-byte layout as 0xDD, but
                        // written into FormCfg2[1] and then FormCfg2[3].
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // Same temperature rule as 0xDD: for example, raw 3330 gives 333.0 -
                            // 273 = 60.00.
                            BmsInstance.FormCfg2[1].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(waring / 10.0, 2) - 273).ToString("F2"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(rCover / 10.0, 2) - 273).ToString("F2"));

                            // FormCfg2[3] takes FormCfg2[1]'s enable flag, since the payload
                            // carries only one enable byte for both groups.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var waring1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(waring1 / 10.0, 2) - 273).ToString("F2"));
                            var protect1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));
                            var rCover1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(rCover1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Write acknowledgement for step 7. Its read counterpart, 0xE3, fills further
                // entries of BmsCfgs[2].
                case 0xE2:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                //读取5号偏移表(充放低温告警和保护)
                case 0xE3:
                    {
                        // Read reply for step 7. Its three-byte layout is a signed 16-bit value
                        // followed by one byte.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // The signed value keeps only its magnitude, so -5 and 5 both become
                            // 5. The byte is multiplied by 25, so 4 is stored as 100.
                            var rDelay = (short)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(rDelay));
                            var rDelay1 = data[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(rDelay1 * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 11. Its read counterpart is 0xE5.
                case 0xE4:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                //读取4#偏移表(充放高温告警和保护)
                case 0xE5:
                    {
                        // Read reply for step 11. Only the first payload byte is used.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                            var data = _rpack.Bytes;
                            int index = 0;
                            // The byte is multiplied by 25, so 8 is stored as 200 in
                            // BmsCfgs[2].Configs[5]. index is not advanced because nothing else is
                            // read.
                            var temp = data[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(temp * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 13. Its read counterpart, 0xA0, fills BmsCfgs[3].
                case 0xA8:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                //读取5#偏移表(BMSSOH/充满截止电压/充满截止电流/充满硬件电压/充满SOC/退出充满电压/退出充满电流/温度修正使能)
                case 0xA0:
                    {
                        // Read reply for step 13. Its four-byte layout is two big-endian 16-bit
                        // values.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                            var data = _rpack.Bytes;
                            int index = 0;
                            // The first value is divided by 1000 before it reaches Configs[2], so
                            // 3450 becomes 3.45. The second value goes to Configs[3] unscaled.
                            var offsetSoh = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(offsetSoh / 1000.0);
                            var chargeOscOff = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(chargeOscOff);
                        }
                    }
                    break;
                // Write acknowledgement for step 12. Its read counterpart, 0xB6, fills the first
                // two entries of BmsCfgs[3].
                case 0xB5:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                //读取5#偏移表(充满窗口/q电量/BMS SOC校准使能/初始化SOc使能/均衡临界电压/均衡临界压差/均衡电流设定/均衡功率设定/均衡电池数量)
                case 0xB6:
                    {
                        // Read reply for step 12, with the same four-byte layout as 0xA0 but
                        // filling Configs[0] and Configs[1].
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                            var data = _rpack.Bytes;
                            int index = 0;
                            // As in 0xA0, the first value is divided by 1000 and the second is
                            // passed unscaled, so together 0xB6 and 0xA0 cover Configs[0] to
                            // Configs[3].
                            var chargestayV = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(chargestayV / 1000.0);
                            var chargeOscV = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(chargeOscV);
                        }
                    }
                    break;
                // Write acknowledgement for step 8. Its read counterpart, 0xAF, fills BmsCfgs[1].
                case 0xAE:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                //读取1号偏移表(充放电流告警和保护)
                case 0xAF:
                    {
                        // Read reply for step 8. Its five-byte layout is two big-endian 16-bit
                        // values and one byte.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // The first value is divided by 1000 (for example, 1200 gives 1.2).
                            // The second value and the final byte are stored unscaled, unlike the
                            // final bytes in 0xD9 or 0xE3, which are multiplied.
                            var rDelay = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(rDelay / 1000.0);
                            var rDelay1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(rDelay1);
                            var rDelay2 = data[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(rDelay2);
                        }
                    }
                    break;
                // Write acknowledgement for step 14. Its read counterpart, 0xE1, fills
                // FormCfg2[4].
                case 0xE0:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1:
                    {
                        // Read reply for step 14. Its seven-byte layout is one enable byte and
                        // three big-endian temperatures, decoded with the /10 - 273 rule into
                        // FormCfg2[4].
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var data = _rpack.Bytes;
                            int index = 0;
                            // Unlike 0xDD and 0xDF, only one threshold group follows the enable
                            // byte, so only FormCfg2[4] changes.
                            BmsInstance.FormCfg2[4].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(waring / 10.0, 2) - 273).ToString("F2"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(rCover / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Closing write acknowledgement. ReadStatu is emptied instead of given a step
                // number.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Here the executing indicator is cleared whatever num is. The error
                            // task below therefore only shows the error flag for two seconds.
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
                            BmsInstance.ReadStatu = String.Empty;
                        }
                    }
                    break;
                // Closing read reply. It also clears the executing indicator and the progress
                // label before decoding.
                case 0xE7:
                    {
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = String.Empty;
                            var data = _rpack.Bytes;
                            int index = 0;
                            // Thirteen-byte layout like 0xDD. The enable byte and first group go
                            // to FormCfg2[6], and the second group goes to FormCfg2[5], the
                            // reverse of the index order used by 0xDD and 0xDF.
                            BmsInstance.FormCfg2[6].IsEnable = data[index++] == 0 ? false : true;
                            var waring = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(waring / 10.0, 2) - 273).ToString("F2"));
                            var protect = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                            var rCover = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(rCover / 10.0, 2) - 273).ToString("F2"));

                            // FormCfg2[5] copies the enable flag decoded for FormCfg2[6], so the
                            // two are switched together.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var waring1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(waring1 / 10.0, 2) - 273).ToString("F2"));
                            var protect1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));
                            var rCover1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(rCover1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                //写5#偏移表
                case 0xA6:
                    {
                        // Reply to a table write. It carries three big-endian 16-bit values, each
                        // multiplied by 10 and assigned to the SetValue properties of
                        // SystemCfgs[5].
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            int index = 0;
                            var chargestayV = (ushort)((data[index++] << 8) + data[index++]);
                            // For example, raw 365 is stored as 3650. num is not checked here, so
                            // the success flag is shown for any non-null payload.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = chargestayV * 10;
                            var chargeOscV = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = chargeOscV * 10;

                            var rateSOC = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = rateSOC * 10;
                            // The success flag is shown for one second on a background task so the
                            // confirmation does not hold up AnalyseData.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //写7#偏移表
                case 0xED:
                    {
                        // Reply to a table write. One big-endian 16-bit value is stored unscaled
                        // in SystemCfgs[3].Configs[0].
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            int index = 0;
                            // For example, bytes 0x01 0x2C give 300.
                            var protectstayTime = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = protectstayTime;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                //写8#偏移表
                case 0xEB:
                    {
                        // Protocol setting reply. The three fields are taken only when the payload
                        // is exactly three bytes long.
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            int index = 0;
                            // The bytes are taken in order: CAN protocol, RS485 protocol, then
                            // mode.
                            if (data.Length == 0x03)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = data[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
                                BmsInstance.ProtocolSetting.Mode = data[index++];
                            }
                            else
                            {
                                // Any other payload length, including empty, sets all three
                                // settings to -1. This is how an unrecognised reply is marked.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                // RestoreStatus runs for any non-null payload, before num is checked. This branch
                // does not reset the TaskManager counters or raise Analysed.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        //恢复默认
                        GlobalMaster.RestoreStatus();

                        // With a non-zero num nothing beyond RestoreStatus happens. With num 0, a
                        // payload longer than 25 bytes whose first byte is 0xE5 is compared with
                        // the fixed table. Shorter payloads, or those starting with another byte,
                        // show neither flag.
                        if (_rpack.num == 0)
                        {
                            var data = _rpack.Bytes;
                            if (data.Length > 25 && data[0] == 0xE5)
                            {
                                // SequenceEqual needs all of the first 25 bytes to match the table
                                // in order. The first-byte test above only skips the comparison
                                // early. A match shows success for one second, and anything else
                                // shows the error flag for two seconds.
                                byte[] match = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5,
                        0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (data.Take(25).SequenceEqual(match))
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
                // Handles every command byte not listed above, provided the payload is non-null. A
                // null payload changes nothing.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // A non-zero num restores status and shows the error flag for two
                            // seconds. The branch then leaves without resetting the counters or
                            // raising Analysed.
                            if (_rpack.num != 0)
                            {
                                //恢复默认
                                GlobalMaster.RestoreStatus();

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                            // With num 0 the reply is treated as a plain acknowledgement: the
                            // counters are reset, Analysed is raised and the success flag is shown
                            // for one second.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
        #endregion
    }
}
