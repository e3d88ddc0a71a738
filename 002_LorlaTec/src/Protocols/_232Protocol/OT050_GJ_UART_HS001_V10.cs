/*
 * Decodes reply frames from the battery unit's serial link and copies the decoded values into
 * shared model state. AnalyseData switches on the command byte of a RecivePack. Live telemetry
 * (0x42) and alarm flags (0x44) update the selected pack's MonitoringData entry and PackStates;
 * version and time replies fill text fields; board records are appended to BoardData;
 * configuration replies fill the FormCfg1, FormCfg2, BmsCfgs and SystemCfgs entries. Most branches
 * call GlobalMaster.RestoreStatus once a frame is accepted, and many report progress through
 * ReadStatu or flash ShowSuccess/ShowErr from a background task. 0x44 depends on an earlier 0x42
 * having built the cell and temperature lists, because it copies alarms only when the list lengths
 * match.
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
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT050_GJ_UART_HS001_V10 : RS232Protocal
    {

        /// <summary>
        /// Entry point for one parsed reply. The command byte picks a branch, and each branch acts
        /// only when Bytes is non-null. A null payload falls through to break and changes nothing.
        /// Multi-byte fields are read big-endian as (high &lt;&lt; 8) + low; for example, 0x0C,0xE4
        /// gives 3300. The configuration branches run in pairs: one code acknowledges a write step
        /// and reports "Writing (k/15)", and its partner carries the read-back data and reports
        /// "Reading (k/15)".
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Codes without their own case go to default, which only flashes success or error
            // depending on num.
            switch (_rpack.cmd)
            {
                // Legacy protocol name reply. The payload must be at least 20 bytes; a shorter one
                // is ignored without restoring status.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        // For example, a 19-byte payload breaks here, so OldProtocol keeps its
                        // previous value and RestoreStatus is not called.
                        if (_rpack.Bytes.Length<20)
                        {
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        // The whole buffer is decoded as ASCII, and every NUL and every space is
                        // removed, not just padding at the ends. For example, "AB 12\0\0" becomes
                        // "AB12".
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                    }
                    break;
                #region 读取
                // Pack count or initialisation reply. It resets the per-pack communication and
                // timeout counters so the task loop treats the selected pack as answering.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed to InitPACKS; the rest of the
                        // payload is not read.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These TaskManager arrays are indexed directly by
                        // SerialConnectViewModel.SelectPack, without the "- 1" that MonitoringData
                        // indexing uses elsewhere in this method.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Marks that a reply has been decoded, for the TaskManager side to act on.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // Clears the timeout counter for the same slot as the communication
                        // counter above.
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Live analog data. The frame is parsed into PACKAnalog, only its first pack is
                // used, and the frame is checked for plausibility before any MonitoringData field
                // is written. Both failure paths log when logging is enabled, bump errIndex and
                // return without RestoreStatus.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true only when the first PACKCOMMAND byte is
                        // 0xFF. The address and InfoLen come from the same packet.
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        // Fixed at 0, so a reply carrying several packs still updates only the
                        // selected pack's entry, using the first pack's data.
                        int packindex =0;
                        // The null-conditional covers analog itself, then the packs array must
                        // exist and its first element must be non-null; anything else takes the
                        // length-error branch below.
                        if (analog?.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null)
                        {
                            // The address is recorded before the voltage check, so a frame
                            // rejected below still changes CurrentAdr. After the check, scalar
                            // fields are written on the calling thread: pack voltage divided by
                            // 1000 (53000 gives 53.0), current divided by 100 (-1250 gives -12.5),
                            // and SOH, SOC, cycles and capacities copied unscaled.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Plausibility check: the cell voltages must sum to within 80% to 120%
                            // of the reported pack voltage. For example, with a pack voltage of
                            // 53000 the accepted range is 42400 to 63600, so a sum of 52000 passes
                            // and a sum of 40000 is rejected.
                            double temSum = 0;
                            foreach (var tem in analog.packs[packindex].SingleBatteryVoltages)
                            {
                                // The sum runs over the whole SingleBatteryVoltages array, not
                                // just the first BatteryNum entries.
                                temSum += tem;
                            }
                            //根据单体电压之和与总电压关系判断是否接收正确
                            if (temSum < analog.packs[packindex].PackAllVoltage * 0.8 || temSum > analog.packs[packindex].PackAllVoltage * 1.2)
                            {
                                // Only the log line depends on SysConfig.Log; errIndex is counted
                                // either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    Common.LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                            // errIndex counts frames rejected in this method (0x42 and 0x44
                            // failures).
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // Leaves before MonitoringData, CurrentMonitoringData or status
                                // are touched, so the screen keeps the last accepted values.
                                return;
                            }
                            //总电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000.0;
                            //总电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100.0;

                            //健康度
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                            //荷电状态
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                            //循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;

                            //剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;

                            //满容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;

                            //单体数
                            if (analog.packs[packindex].BatteryNum > 0)
                            {
                                // The cell list is rebuilt in a dispatcher callback on the UI
                                // thread, so it may run after the max/min lines below. Those lines
                                // run on the current thread and read the parsed array, not the
                                // collection. BmsInstance.SelectPack is read when the callback
                                // runs, not when it is queued.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's Alarm and IsBalanced
                                    // are saved by position before clearing. These values come
                                    // from 0x44 replies, and without this step every 0x42 refresh
                                    // would blank them until the next 0x44.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {

                                        // Snapshot of per-cell alarm states taken in list order,
                                        // so index i matches cell i+1.
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        // Snapshot of per-cell balancing flags taken in list
                                        // order, parallel to oldAlarms.
                                        ObservableCollection<bool> oldRestistances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                            oldRestistances.Add(item.IsBalanced);
                                        }
                                        // The list is cleared and refilled instead of updated in
                                        // place, so a change in BatteryNum is reflected directly.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Runs BatteryNum times, so SingleBatteryVoltages must
                                        // hold at least BatteryNum values.
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                        {
                                            // Saved alarm and balance values are reused only when
                                            // the new cell count does not exceed the old one. For
                                            // example, 16 old and 16 new cells keep every value,
                                            // while 15 old and 16 new cells reset all to alarm 0
                                            // and not balanced. Cells are numbered from 1.
                                            // packs[0] here is the same pack as packs[packindex].
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0), analog.packs[0].BatteryNum <= oldRestistances.Count ? oldRestistances[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, or a list left empty earlier, so there are
                                        // no alarms to keep and cells use the constructor's
                                        // defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                        {
                                            // Cell numbers are 1-based (i + 1), matching the
                                            // display numbering used in the preserving branch.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min run over the whole parsed array. The index lines
                                // that follow use Array.IndexOf, so ties resolve to the first
                                // occurrence, stored as a 1-based position.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                // For example, voltages {3300, 3350, 3350, 3290} give max 3350 at
                                // index 2, min 3290 at index 4, and a difference of 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                //查找第一个最大值的索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                                //查找第一个最小值的索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                //电池间的电压差
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //温度数
                            if (analog.packs[packindex].TemperatureNum > 0)
                            {
                                // The temperature list is rebuilt on the UI thread in the same
                                // way. Readings convert as (raw - 2730) * 0.1, rounded to one
                                // decimal; for example, 2980 gives 25.0 and 2700 gives -3.0. The
                                // last two channels are labelled MOS and environment, and the
                                // others get a numbered header.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only alarm states are carried over for temperatures; there
                                    // is no balancing flag to keep.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {

                                        // Alarm snapshot in list order, used by index when the
                                        // list is rebuilt.
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        {
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        }
                                        // With TemperatureNum = 6, indices 0 to 3 become header +
                                        // "1" to "4", index 4 the MOS entry and index 5 the
                                        // environment entry. The three branches cover every i, so
                                        // each channel adds exactly one entry.
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                        {
                                            // Numbered sensors occupy every slot except the last
                                            // two.
                                            if (i < analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                // Unlike the cell list, the alarm is kept per index
                                                // whenever i is within the old count. For example,
                                                // going from 5 to 6 channels keeps the first five
                                                // alarms and gives the sixth 0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                // Second-to-last channel, with a fixed MOS label and
                                                // no number.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1)
                                            {
                                                // Last channel, with a fixed environment label and
                                                // no number.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill, so no alarm values are passed and the
                                        // TemperatureInfo defaults apply.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // Points the "current" view at the same MonitoringData object as the
                            // selected pack, so later field changes appear through both
                            // references.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Status is restored only on this success path. Both rejection paths
                            // return without calling it.
                            GlobalMaster.RestoreStatus();
                            // Returns rather than breaking; the effect is the same, because
                            // nothing follows the switch.
                            return;
                        }
                        else {
                            // Reached when PACKAnalog has no usable first pack; counted the same
                            // way as a voltage-check failure.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                Common.LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                // Alarm and state flags. The whole decode is inside try, so any exception while
                // parsing or indexing is logged (when enabled) and counted in errIndex instead of
                // escaping AnalyseData. The flag passed to PACKAlarms is always false here, unlike
                // 0x42.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            // As in 0x42, only the first pack of the reply is used.
                            int packindex =0;
                            // A missing first pack is treated as a parse failure. It breaks
                            // without RestoreStatus, so the previous alarm state stays on screen.
                            if (alarms == null || alarms.packs[packindex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    Common.LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex ++;
                                break;
                            }
                            // The address is updated only after the pack check passes.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            //整包电压告警
                            BmsInstance.VAlarm = alarms.packs[packindex].PACKAllVoltage;

                            //被动均衡状态
                            var bstates = BalancedStatus2Array(new byte[] { alarms.packs[packindex].EqualisationStates1, alarms.packs[packindex].EqualisationStates2 });

                            //单体告警状态
                            if (alarms.packs[packindex].SingleBatteryAlarms != null&& BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count== alarms.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                // Per-cell alarms and balance flags are copied only when the alarm
                                // array length equals the current SingleBatteries count built by
                                // 0x42. If 0x42 has not run yet, or the counts differ, this step
                                // is skipped silently.
                                for (int i = 0; i < alarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                {
                                    // Writes into the existing SingleBatteryVoltage objects in
                                    // place, so the list is not rebuilt.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[packindex].SingleBatteryAlarms[i];
                                    // bstates comes from BalancedStatus2Array applied to the two
                                    // equalisation bytes and is indexed by cell position.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bstates[i];
                                }
                            }
                            //温度告警状态
                            if (alarms.packs[packindex].TemperatureAlarms != null&& BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count== alarms.packs[packindex].TemperatureAlarms.Length)
                            {
                                // Same rule for temperatures: alarms are applied only when the
                                // count matches the list from the last 0x42 reply.
                                for (int i = 0; i < alarms.packs[packindex].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[packindex].TemperatureAlarms[i];
                                }
                            }
                            #region 仪表状态栏数据
                            // Bit 7 of ProtectStates2 marks full charge. In InstructionsStates,
                            // bit 0 is read as the rated-limit flag, bit 1 as charge MOS, bit 2 as
                            // discharge MOS, bit 5 as AC input and bit 7 as heater enable.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;

                            //充电Mos指示
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x02) == 0x02);

                            //放电Mos指示
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x04) == 0x04);


                            // Mask 0x80 tests bit 7; for example, InstructionsStates 0x86 sets
                            // heater, charge MOS and discharge MOS all to true.
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[packindex].InstructionsStates & 0x80) == 0x80);

                            // Bit 5 (0x20) of InstructionsStates.
                            BmsInstance.PackStates.ACin = (alarms.packs[packindex].InstructionsStates & 0x20) == 0x20;

                            //额定状态指示
                            BmsInstance.PackStates.Limit = (alarms.packs[packindex].InstructionsStates & 0x01) == 0x01;

                            // Charge and discharge indicators come from the sign of the current
                            // stored by the last 0x42 reply, not from this frame. A current of
                            // exactly 0 clears both; -12.5 sets only discharge.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                            // Strictly negative current counts as discharging.
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;


                            // Inverted bit: ControlStates bit 5 set means the LED alarm is
                            // reported as disabled. For example, 0x21 gives LED off and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[packindex].ControlStates & 0x20) == 0x20));
                            // Also inverted: bit 4 set disables the limit.
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[packindex].ControlStates & 0x10) == 0x10));
                            // Not inverted: bit 0 set enables the beep alarm.
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packindex].ControlStates & 0x01) == 0x01);
                            #endregion


                            //故障状态
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[packindex].ErrStates);

                            //保护状态
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[packindex].ProtectStates1, alarms.packs[packindex].ProtectStates2, alarms.packs[packindex].InstructionsStates);

                            //告警状态
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[packindex].AlarmStates1, alarms.packs[packindex].AlarmStates2);

                            // The Current* fields mirror the selected pack's entries in the
                            // per-pack arrays filled just above.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // Only the first 0x44 decoded while DefaultStatus is true copies the
                            // buzzer setting into system config "0x99_0809". Clearing the flag
                            // afterwards means later replies leave that setting as it is. The
                            // value is the inverse of ControlStates bit 3.
                            if (DefaultStatus)
                            {
                                //蜂鸣器是否告警
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                // Reset here so the copy above happens once per time DefaultStatus
                                // is set.
                                DefaultStatus = false;
                            }

                            // Reached only when every step above succeeded.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Covers any failure in the block, including index errors inside the
                            // helpers.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                Common.LogHelper.WriteLog($"解析44命令失败,丢弃，" + ex);
                            }
                            // Counted like the other 0x42 and 0x44 rejections; status is not
                            // restored.
                            BootStrapper.Resolve<TaskManager>().errIndex ++;
                        }
                    }
                    break;
                // Software version. The payload must be exactly 20 bytes; any other length is
                // ignored and leaves status unrestored.
                case 0xC1:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Decodes all 20 bytes and removes every NUL and every space, including
                        // ones between words.
                        var sys = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sys;
                        // Unlike 0x42, the address is set after the text has been stored.
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;

                // BMS and pack information strings. The character count comes from InfoLen, not
                // from Bytes.Length.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        #region 解析
                        // count is the number of characters used, taken as half of InfoLen. The
                        // first 20 characters form the BMS info string, and any characters beyond
                        // that form the pack info. packlength is count − 20.
                        int count = _rpack.InfoLen / 2;

                        // Allocated but not read later in this branch.
                        byte[] system = new byte[20];
                        bool haspackversion = false;
                        // Can be negative when count is below 20; Math.Max on the next line keeps
                        // the array size at zero or more.
                        int packlength = count - 20;
                        byte[] packs = new byte[Math.Max(packlength, 0)];
                        string sys = string.Empty;
                        string pack = string.Empty;
                        // For example, InfoLen 60 gives count 30, so characters 0 to 19 form sys
                        // and 20 to 29 form pack. With InfoLen 40 or less, haspackversion stays
                        // false and PACKInfo keeps its previous value.
                        for (int i = 0; i < count; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on each iteration and one character
                                // is taken at position i, so the payload must hold at least count
                                // characters.
                                var word = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                sys += word;
                            }
                            else
                            {
                                haspackversion = true;
                                // Since i < count and packlength = count - 20, this check holds
                                // for every i in this branch.
                                if ((i - 20) < packlength)
                                {
                                    var word = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack += word;
                                }
                            }
                        }
                        // NUL and space characters are removed from the whole string, not just
                        // padding at the ends.
                        sys = sys.Replace("\0", "")?.Replace(" ", "");
                        if (haspackversion == true)
                        {
                            pack = pack.Replace("\0", "")?.Replace(" ", "");
                            // Set only when the reply was longer than 20 characters.
                            BmsInstance.PACKInfo = pack;
                        }
                        BmsInstance.BMSInfo = sys;
                        #endregion
                    }
                    break;
                #endregion
                // One board history record per reply. An empty payload marks the end of reading
                // and clears IsReadBoardRecords. Layout: 6 time bytes, a cell count N and N words,
                // a temperature count M and M words, then current, total voltage, remaining and
                // full capacity words, 5 status bytes and an optional sixth.
                case 0xA1:
                    #region 板级通讯数上传
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty but non-null payload ends the read; it differs from null, which
                        // is handled in the else below.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] data = _rpack.Bytes;
                            // The pack number is always 1 for board records.
                            SinglePackData info = new SinglePackData
                            {
                                PackNo = 1
                            };
                            int index = 0;
                            string time = string.Empty;
                            // The year byte is added to 2000 before concatenation. Fields are not
                            // zero-padded, unlike the 0xB1 time reply.
                            time += data[index++] + 2000;  //数据年
                            time += "-";
                            time += data[index++];  //数据月
                            time += "-";
                            time += data[index++];  //数据日
                            time += " ";
                            time += data[index++];  //数据时
                            time += ":";
                            time += data[index++];  //数据分
                            time += ":";
                            time += data[index++];  //数据秒

                            info.DataTime = time;
                            // Sequence number is 1-based and taken from the current BoardData
                            // count at parse time, before this record is added.
                            info.Index = BmsInstance.BoardData.Count() + 1;//记录序号
                            // The count byte decides how many two-byte cell voltages follow; cells
                            // are stored as raw ushort values.
                            int count = data[index++];
                            for (int i = 0; i < count; i++)
                            {
                                // Big-endian pair; for example, 0x0C,0xE4 gives 3300.
                                info.SingleBMSVoltages.Add((ushort)((data[index++] << 8) + data[index++]));
                            }
                            // The same index continues, so the temperature count byte follows
                            // directly after the last cell word.
                            count = data[index++];
                            for (int i = 0; i < count; i++)
                            {
                                // Same conversion as the live data; for example, 0x0B,0xA4 gives
                                // 2980, which becomes 25.0.
                                double value = (((ushort)((data[index++] << 8) + data[index++])) - 2730) / 10.0;
                                info.Temperatures.Add(value);
                            }
                            // The cast to short keeps the sign; for example, 0xFB,0x1E gives
                            // -1250, which becomes -12.5.
                            info.Current = ((short)((data[index++] << 8) + data[index++])) / 100.0;  //充放电电流
                            info.TotalVoltage = ((ushort)((data[index++] << 8) + data[index++])) / 1000.0;  //总电压
                            // Capacities are stored as the raw word multiplied by 10; for example,
                            // 500 gives 5000.
                            info.RemainingCapacity = ((ushort)((data[index++] << 8) + data[index++])) * 10; //剩余容量
                            info.FullCapacity = ((ushort)((data[index++] << 8) + data[index++])) * 10; //满容量
                            // SOC comes from the two capacities, rounded to a whole number, and is
                            // then clamped to the range 0 to 100.
                            var soc = Math.Round(info.RemainingCapacity / info.FullCapacity * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            info.SOC = soc; //荷电状态
                            // The five status bytes are routed by how they are used below: p1 and
                            // p2 (with p6) go to protection, p3 and p5 to alarms, and p4 to
                            // faults.
                            var p1 = data[index++];
                            var p2 = data[index++];
                            var p3 = data[index++];
                            var p4 = data[index++];
                            var p5 = data[index++];
                            // Defaults to 0 when the reply ends right after p5, so the protection
                            // text is then built from p1 and p2 only.
                            byte p6 = 0;
                            // True when at least one byte remains after p5.
                            if (data.Count() >= index + 1)
                            {
                                p6 = data[index++];
                            }
                            #region  告警信息汇总
                            // An empty cell list makes Max throw, and the catch below then stops
                            // record reading.
                            info.SingleMaxVoltage = info.SingleBMSVoltages.Max();
                            info.SingleMinVoltage = info.SingleBMSVoltages.Min();
                            info.SingleVoltageDiff = info.SingleMaxVoltage - info.SingleMinVoltage;
                            info.ErrMsg = GetFaultStr(p4);
                            info.ProtectMsg = GetProtectStr(p1, p2, p6);
                            info.WarnningMsg = GetAlarmStr(p3, p5);
                            #endregion     
                            // Asks listeners on "GenBoardColumn" to build columns sized to this
                            // record's cell and temperature counts. This code does not set
                            // isGenedSaveRecordsCloumn itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(info.SingleBMSVoltages.Count(), info.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread, and the "ScrollLast1" message
                            // is sent after the add in the same callback.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(info);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decode error, including reading past the end of a short payload,
                            // stops record reading without logging.
                            BmsInstance.IsReadBoardRecords = false;

                        }
                    }
                    else
                    {
                        // A null payload also ends reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    #endregion
                    break;
                // Device clock. The first six bytes give year (offset from 2000), month, day,
                // hour, minute and second, each zero-padded to two digits, for example "2001-02-03
                // 04:05:06". A one-second success flash follows.
                case 0xB1:
                    #region 系统时间读回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        string time = string.Empty;
                        time += data[0] + 2000;  //数据年
                        time += "-";
                        time += data[1].ToString("D2");  //数据月
                        time += "-";
                        time += data[2].ToString("D2");  //数据日
                        time += " ";
                        time += data[3].ToString("D2");  //数据时
                        time += ":";
                        time += data[4].ToString("D2");  //数据分
                        time += ":";
                        time += data[5].ToString("D2");  //数据秒
                        BmsInstance.BMSTime = time;
                        //应答成功
                        Task.Factory.StartNew(() =>
                        {
                            // ShowSuccess is set true, then cleared after one second.
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 1 of 15. A non-zero num means the device refused the
                // write. Execution stops being shown and a two-second error flash starts, but
                // ReadStatu is still set to this step. The same pattern repeats for every write
                // acknowledgement below.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // num comes from the packet and is treated as a result code: zero means
                        // success, anything else means error.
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
                        // Step numbers follow the device sequence, not case order. Write steps are
                        // D0=1, D2=2, D6=3, D4=4, D8=5, DA=6, E2=7, AE=8, DC=9, DE=10, E4=11,
                        // B5=12, A8=13, E0=14, and E6 ends the sequence.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read-back for FormCfg1[0]: an enable byte, three words in thousandths (warning,
                // protection, recovery) and a delay byte scaled by 100. The fields are decoded
                // even when num reports an error. FormCfg1[1] to [3] below use the same layout.
                case 0xD1:
                    #region 设备保护配置01（读）
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Read steps also run out of case order: D1=1, D3=2, D7=3, D5=4, D9=5,
                        // DB=6, E3=7, AF=8, DD=9, DF=10, E5=11, B6=12, A0=13, E1=14, and E7 ends
                        // the sequence.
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //单体过压告警
                        BmsInstance.FormCfg1[0].IsEnable = _bytes[index++] == 0 ? false : true;
                        // For example, 0x0E,0x10 gives 3600, and the warning becomes "3.6".
                        // Default ToString drops trailing zeros.
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString());
                        //单体过压保护
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value / 1000.0, 3).ToString());
                        //恢复值
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        // The recovery value uses "F3" and always shows three decimals; for
                        // example, 3600 gives "3.600", while the warning and protection values do
                        // not.
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        //保护延时
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_bytes[index++] * 100).ToString());
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 2, same pattern as 0xD0.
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
                // Read-back for FormCfg1[1], same byte layout and scaling as 0xD1.
                case 0xD3:
                    #region 设备保护配置02（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //过放告警
                        BmsInstance.FormCfg1[1].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString());
                        //单体过压保护
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        // Protection word, divided by 1000 like the others.
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value / 1000.0, 3).ToString());
                        //恢复值
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        //保护延时
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_bytes[index++] * 100).ToString());
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 4, although it comes before 0xD6 (step 3) in this
                // switch.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read-back for FormCfg1[2], step 4, same layout as 0xD1.
                case 0xD5:
                    #region 设备保护配置03（读）充电电压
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //充电电压告警
                        BmsInstance.FormCfg1[2].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString());
                        //充电电压保护
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value / 1000.0, 3).ToString());
                        //恢复值
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        //保护延时
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_bytes[index++] * 100).ToString());
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 3.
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
                // Read-back for FormCfg1[3], step 3, same layout as 0xD1.
                case 0xD7:
                    #region 设备保护配置04（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //放电电压告警
                        BmsInstance.FormCfg1[3].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString());
                        //放电电压保护
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value / 1000.0, 3).ToString());
                        //恢复值
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        //保护延时
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_bytes[index++] * 100).ToString());
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 5.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read-back for BmsCfgs[0]: an enable byte, two unscaled words and a delay byte
                // multiplied by 100.
                case 0xD9:
                    #region 电芯压差保护设定（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //电芯压差保护
                        BmsInstance.BmsCfgs[0].IsEnable = _bytes[index++] == 0 ? false : true;
                        //单体压差保护
                        ushort value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        // The raw word goes to SetValue without dividing by 1000, unlike the
                        // FormCfg1 replies.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                        //压差恢复
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value);
                        //保护延时
                        byte time = _bytes[index++];
                        // The delay byte is scaled by 100; for example, 20 gives 2000.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(time * 100);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 6.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read-back for BmsCfgs[2]: an enable byte, two signed words stored as absolute
                // values and a delay byte multiplied by 100.
                case 0xDB:
                    #region 电池级温度保护设置（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //电池级温度保护告警
                        BmsInstance.BmsCfgs[2].IsEnable = _bytes[index++] == 0 ? false : true;
                        //充电温度保护
                        short value = (short)((_bytes[index++] << 8) + _bytes[index++]);
                        // Read as a signed short, then made positive; for example, 0xFF,0xF6 gives
                        // -10, which is stored as 10, and 0x00,0x0A also gives 10.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                        //放电温度保护
                        value = (short)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value));
                        //保护延时
                        byte time = (byte)(_bytes[index++]);
                        // Same delay scaling as 0xD9.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(time * 100);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 7.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read-back step 7, which fills more BmsCfgs[2] entries. There is no enable byte,
                // so the signed word starts at offset 0.
                case 0xE3:
                    #region 放电温度恢复（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //放电温度恢复
                        short value = (short)((_bytes[index++] << 8) + _bytes[index++]);
                        // The absolute value is taken as in 0xDB, so a negative reading is stored
                        // as positive.
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                        //充电恢复电流
                        byte time = (byte)(_bytes[index++]);
                        // The byte is scaled by 25; for example, 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(time*25);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 9.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // One reply fills two entries, FormCfg2[0] and FormCfg2[2], which share one enable
                // byte. It carries six words, each converted as value / 10 rounded to two
                // decimals, minus 273.0.
                case 0xDD:
                    #region 功率保护设置01（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //功率保护设置01功能开关
                        BmsInstance.FormCfg2[0].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        // For example, 3230 gives 323.0 - 273.0 = 50, which "F2" shows as "50.00".
                        // The protection value on the next lines uses default formatting and shows
                        // "50".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #region 数据转换
                        // FormCfg2[2] has no enable byte of its own and copies FormCfg2[0]'s
                        // switch.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #endregion
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 10.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read-back step 10, the same six-word layout as 0xDD, filling FormCfg2[1] and
                // FormCfg2[3].
                case 0xDF:
                    #region 功率保护设置02（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //功率保护设置02功能开关
                        BmsInstance.FormCfg2[1].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #region 数据转换
                        // FormCfg2[3] follows FormCfg2[1]'s enable state.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #endregion
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 11.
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
                // Read-back step 11: a single byte at offset 0, scaled by 25, for
                // BmsCfgs[2].Configs[5].
                case 0xE5:
                    #region 放电恢复电流（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        byte time = (byte)(_bytes[index]);
                        // For example, 8 gives 200.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(time * 25);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 12; its read partner is 0xB6, not 0xA0.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read-back step 13: two words for BmsCfgs[3].Configs[2] (divided by 1000) and
                // Configs[3] (raw).
                case 0xA0:
                    #region 均衡启动参数（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //均衡启动压差
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        // For example, 30 gives 0.03.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value / 1000.0);
                        //均衡启动SOC
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 13.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read-back step 12: two words for BmsCfgs[3].Configs[0] (divided by 1000) and
                // Configs[1] (raw).
                case 0xB6:
                    #region 均衡参数（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //充放电压差开始均衡
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(value / 1000.0);
                        //均衡环路价值
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 8.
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
                // Read-back step 8 for BmsCfgs[1]: a word divided by 1000, a raw word, then a
                // single raw byte.
                case 0xAF:
                    #region 均衡开启参数（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //压差开启事件
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(value / 1000.0);
                        //SOC差值
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                        //允许均衡的最高温度
                        byte tem = (byte)(_bytes[index++]);
                        // Passed unscaled; for example, 45 stays 45.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tem);
                    }
                    #endregion
                    break;
                // Write acknowledgement, step 14.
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
                // Read-back step 14 for FormCfg2[4] alone: an enable byte and three words using
                // the same /10 - 273.0 conversion as 0xDD.
                case 0xE1:
                    #region 充电温度恢复（读）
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
                        #region MyRegion
                        //电芯温度过低
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #endregion
                    }
                    #endregion
                    break;
                // Final write acknowledgement. ShowExecuting is cleared whatever num is, and
                // ReadStatu is emptied to end the progress text.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Cleared before the num check, unlike the earlier steps, which clear it
                        // only on error.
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
                // Final read-back. It ends the progress display like 0xE6 and fills FormCfg2[6]
                // and FormCfg2[5], which share one enable byte, using the /10 - 273.0 conversion
                // for all six words.
                case 0xE7:
                    #region 环境温度保护、显示常用配置数据（读）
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
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //过温告警
                        BmsInstance.FormCfg2[6].IsEnable = _bytes[index++] == 0 ? false : true;
                        var value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        //过温保护
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        //过温恢复
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #region 数据转换
                        // FormCfg2[5] has no enable byte of its own and copies FormCfg2[6]'s.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString());
                        value = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        #endregion
                    }
                    #endregion
                    break;
                // Power settings reply. Three words, each multiplied by 10, are assigned to
                // SystemCfgs[5] through a SetValue property rather than a method. Success is
                // flashed without checking num.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        //放电功率指令
                        int value = (int)((_bytes[index++] << 8) + _bytes[index++]);
                        // For example, 0x01,0x2C gives 300, which is stored as 3000.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                        //充电功率指令
                        value = (int)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value * 10;
                        //电流检测
                        value = (int)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value * 10;
                        //应答成功
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Charge amp-hour limit: one unscaled word for SystemCfgs[3].Configs[0], followed
                // by a success flash.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 限制充电安时数
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        int value = (int)((_bytes[index++] << 8) + _bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        //应答成功
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        #endregion
                    }
                    break;
                // Protocol selection. A 3-byte payload gives a CAN code, an RS485 code and a mode
                // byte. Any other length sets all three settings to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 协议
                        var _bytes = _rpack.Bytes;
                        int index = 0;
                        if (_bytes.Length == 3)
                        {
                            byte can = _bytes[index++];
                            byte rs485 = _bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = _bytes[index++];
                            // Maps the CAN code to its position in CANProtocolCodes. If several
                            // entries share the code, the last one wins; if none matches, the
                            // previous CanProtocol is kept.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            // Same lookup for the RS485 code against RS485ProtocolCodes.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            // -1 marks all three settings as unknown.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                        #endregion
                    }
                    break;
                // Compensation pair 1. Values are stored only when num is 0: the first word raw,
                // the second multiplied by 0.001 (1500 gives 1.5). The message window is shown
                // with the success result either way. 0xF2 and 0xF4 repeat this for pairs 2 and 3.
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        if (_rpack.num == 0)
                        {
                            int index = 0;
                            //驱动器标定电压
                            GlobalMaster.GetSystemConfig("CompensationValue1Cell").SetValue = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            //驱动器标定电流
                            GlobalMaster.GetSystemConfig("CompensationValue1Resistance").SetValue = ((ushort)((_bytes[index++] << 8) + _bytes[index++])) * 0.001;
                        }
                        // Receives true only when num is 0, so a refused reply still opens the
                        // window, as a failure.
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    }
                    break;
                // Same layout as 0xF0, stored under the CompensationValue2 keys.
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        if (_rpack.num == 0)
                        {
                            int index = 0;
                            //高压电芯均衡补偿电压
                            GlobalMaster.GetSystemConfig("CompensationValue2Cell").SetValue = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            //高压电芯均衡补偿电流
                            GlobalMaster.GetSystemConfig("CompensationValue2Resistance").SetValue = ((ushort)((_bytes[index++] << 8) + _bytes[index++])) * 0.001;
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    }
                    break;
                // Same layout as 0xF0, stored under the CompensationValue3 keys.
                case 0xF4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        if (_rpack.num == 0)
                        {
                            int index = 0;
                            //低压电芯均衡补偿电压
                            GlobalMaster.GetSystemConfig("CompensationValue3Cell").SetValue = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            //低压电芯均衡补偿电流
                            GlobalMaster.GetSystemConfig("CompensationValue3Resistance").SetValue = ((ushort)((_bytes[index++] << 8) + _bytes[index++])) * 0.001;
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    }
                    break;

                // Free-form reply checked against a fixed byte prefix. Only replies with num 0 are
                // examined.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num skips the check entirely; status is restored but nothing
                        // is flashed.
                        if (_rpack.num == 0)
                        {
                            var _bytes = _rpack.Bytes;
                            // A reply counts as handled only when it is longer than 25 bytes and
                            // starts with 0xE5. If the first 25 bytes equal this fixed sequence,
                            // success is shown. Any other such reply shows an error. Replies that
                            // fail the outer checks fall through and show nothing.
                            if (_bytes.Length > 25 && _bytes[0] == 0xE5)
                            {
                                // The reference bytes are compared exactly at positions 0 to 24;
                                // bytes from position 25 on are not examined.
                                byte[] rightleft = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (_bytes.Take(25).SequenceEqual(rightleft))
                                {
                                    //应答成功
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
                                // Returns after either flash; the effect is the same as break.
                                return;
                            }
                        }
                    }
                    break;

                // Acknowledgement for any other command code: status is restored, then an error is
                // flashed for two seconds when num is non-zero, otherwise success for one second.
                // A null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        /*应答显示*/
                        if (_rpack.num != 0)
                        {
                            // Restored on both branches before the flash starts.
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else//发送空白报文，接收确认信息
                        {
                            // num 0 is read as an accepted command.
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }
    }
}
