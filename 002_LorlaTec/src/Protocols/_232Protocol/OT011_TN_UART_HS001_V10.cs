/*
 * Decodes one received reply packet per call, picking a branch by its command byte and writing the
 * decoded values into the shared BmsInstance model, the GlobalMaster status and the TaskManager
 * counters. Live data arrives through 0x42 (pack analog values) and 0x44 (alarm and state bits).
 * 0x44 applies per-cell and per-temperature alarms only when the collections built by an earlier
 * 0x42 have matching counts, and it reads the current that 0x42 stored. Settings come back as
 * write/read reply pairs that move a step counter shown in ReadStatu from 1/15 to 14/15, and
 * 0xE6/0xE7 clear it. Most successful branches reset the selected pack's TaskManager communication
 * and timeout entries and set Analysed, while decode failures in 0x42 and 0x44 increment errIndex.
 * Multi-byte fields are big-endian and are read in sequence through a running index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT011_TN_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// The payload is in _rpack.Bytes. A nonzero _rpack.num is treated as a device-side failure
        /// by most setting branches, and 0x63 treats 9 as failure. PACKCOMMAND bytes steer how 0x42
        /// and 0x61 interpret the payload. The method returns nothing; every result is a side
        /// effect on shared state, and several effects are deferred to the UI thread or to pool
        /// tasks, so they can land after the call returns.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // index stays 0 in every branch, so only the first pack decoded from a reply is ever
            // applied, even when the decoder returns several.
            int index = 0;
            switch (_rpack.cmd)
            {
                case 0x63:
                    // Status 9 is the failure case: GlobalMaster status is restored and a
                    // localized error notice is posted through the UI dispatcher. Any other status
                    // counts as success and flashes ShowSuccess.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show must run on the UI thread, so the call is wrapped in
                        // CheckBeginInvokeOnUI. That helper runs the call immediately when already
                        // on the UI thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error); });
                    }
                    else
                    {
                         GlobalMaster.RestoreStatus();
                         // The success flag is raised, held for one second and lowered inside a
                         // pool task, so the sleep never blocks the thread that delivers packets.
                         // Every later ShowSuccess and ShowErr flash uses the same pattern.
                         Task.Factory.StartNew(() => { 
                             BmsInstance.ShowSuccess = true;
                             Thread.Sleep(1000);
                             BmsInstance.ShowSuccess = false;
                         });
                    }
                    break;
                case 0x00:
                    // At least 20 bytes are required, but the whole buffer is then decoded as
                    // ASCII with NULs and spaces removed. This branch leaves the TaskManager
                    // counters untouched.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used, passed to InitPACKS, and the rest
                        // of the payload is ignored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These three writes mark the selected pack as answered: its communication
                        // and timeout entries go back to 0 and Analysed is set. Both arrays are
                        // indexed by SerialConnectViewModel.SelectPack directly, while
                        // MonitoringData elsewhere uses BmsInstance.SelectPack - 1, so the two
                        // selections must stay in step.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {
                        // The flag argument is whether the first PACKCOMMAND byte is 0xFF, and adr
                        // and InfoLen are passed along unchanged. Cell voltages, temperatures and
                        // totals below are all read from the resulting object.
                        PACKAnalog analogs = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, (int)_rpack.InfoLen);
                        index = 0;
                        // A null result, an empty packs array or a null first pack goes to the
                        // else branch, which logs a length error and increments errIndex without
                        // touching the counters.
                        if (analogs != null && analogs.packs != null && analogs.packs.Length > index && analogs.packs[index] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            double tems = 0;
                            // The cell voltages are summed so the frame can be checked against the
                            // pack total that the device reported.
                            foreach (var it in analogs.packs[index].SingleBatteryVoltages)
                            {
                                tems += it;
                            }
                            // Plausibility check: the cell sum must lie within 80% to 120% of the
                            // reported total. For a total of 52000 the sum must fall between 41600
                            // and 62400. Otherwise the frame is logged when logging is enabled,
                            // counted in errIndex and dropped before any field or counter changes.
                            if (tems < analogs.packs[index].PackAllVoltage * 0.8 || tems > analogs.packs[index].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex ++;
                                return;
                            }
                            // Scaling: the total voltage is raw/1000 (52000 becomes 52.0) and the
                            // current is raw/100 (-1250 becomes -12.5). SOH, SOC, cycles and both
                            // capacities are copied unscaled. A later 0x44 reads the sign of
                            // SelectCurrent to decide between charging and discharging.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogs.packs[index].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogs.packs[index].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogs.packs[index].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogs.packs[index].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogs.packs[index].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogs.packs[index].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogs.packs[index].PackFullyCapacity;
                            //单体电压
                            if (analogs.packs[index].BatteryNum > 0)
                            {
                                // The cell collection is bound to the UI, so it is rebuilt through
                                // the dispatcher. When queued, the rebuild can finish after this
                                // method returns and after CurrentMonitoringData has already been
                                // reassigned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // If cells already exist, their Alarm and IsBalanced values
                                    // are saved by position first, so that state set by a previous
                                    // 0x44 survives the rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> bAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> bBalance = new ObservableCollection<bool>();
                                        foreach (var it in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            bAlarms.Add(it.Alarm);
                                            bBalance.Add(it.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogs.packs[index].BatteryNum; i++)
                                        {
                                            // Saved state is reused only when the new cell count
                                            // is no larger than the saved count; otherwise every
                                            // cell restarts with alarm 0 and unbalanced. With 16
                                            // saved cells and 16 new ones, all states carry over;
                                            // with 16 saved and 17 new, none do. Cells are
                                            // numbered from 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(analogs.packs[0].BatteryNum <= bAlarms.Count ? bAlarms[i] : 0), analogs.packs[0].BatteryNum <= bBalance.Count ? bBalance[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill: there is no saved state, so each cell gets
                                        // its 1-based number, its voltage and the default alarm
                                        // and balance values.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogs.packs[index].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[index].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // The extremes are computed on the calling thread from the decoded
                                // array, not from the UI collection, so they do not wait for the
                                // queued rebuild.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogs.packs[index].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogs.packs[index].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so when cells tie the
                                // lower-numbered cell wins, and +1 makes the index 1-based.
                                // Voltages [3300, 3350, 3350] give MaxSingleIndex 2,
                                // MinSingleIndex 1 and a difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogs.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogs.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //温度
                            if (analogs.packs[index].TemperatureNum > 0)
                            {

                                // Temperatures are rebuilt on the UI thread in the same way as
                                // cells. Each raw reading has 2730 subtracted, is scaled by 0.1
                                // and is rounded to one decimal, so 2981 shows as 25.1.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Previous temperature alarms are saved by position. Each one
                                    // is reused whenever its index exists in the saved list,
                                    // unlike the all-or-nothing rule used for cells.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var it in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tAlarms.Add(it.Alarm);

                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Naming is by position: all but the last two entries are
                                        // numbered sensors, the second-to-last gets the MOS header
                                        // and the last gets the environment header. With 6
                                        // readings, indices 0 to 3 become sensors 1 to 4, index 4
                                        // is MOS and index 5 is environment. A single reading is
                                        // labelled environment.
                                        for (int i = 0; i < analogs.packs[index].TemperatureNum; i++)
                                        {
                                            if (i < analogs.packs[index].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogs.packs[index].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < tAlarms.Count() ? tAlarms[i] : 0)));
                                            else if (i == analogs.packs[index].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[index].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < tAlarms.Count() ? tAlarms[i] : 0)));
                                            else if (i == analogs.packs[index].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[index].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < tAlarms.Count() ? tAlarms[i] : 0)));

                                        }
                                    }
                                    else
                                    {
                                        // First fill of temperatures: same naming and conversion
                                        // as above, with no alarms carried over.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogs.packs[index].TemperatureNum; i++)
                                        {
                                            if (i < analogs.packs[index].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogs.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analogs.packs[index].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analogs.packs[index].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[index].Temperatures[i] - 2730) * 0.1, 1)));

                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry. The
                            // pack is marked answered only after the frame has passed every check
                            // above.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Reached when the decoder yields no usable first pack. The frame is
                            // dropped and the timeout counters are not reset, so the selected pack
                            // still counts as unanswered.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex ++;
                        }
                    }
                    break;
                case 0x44://告警状态
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Alarm frames are decoded with a false flag, whereas 0x42 takes its
                            // flag from the first request byte. The whole branch is wrapped in
                            // try/catch, so any exception during decoding or applying is logged
                            // and counted in errIndex instead of propagating.
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            index = 0;
                            if (packAlarms != null && packAlarms.packs[index] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                BmsInstance.VAlarm = packAlarms.packs[index].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into flags that are indexed alongside the per-cell alarms below.
                                bool[] eStatus = BalancedStatus2Array(new byte[] { packAlarms.packs[index].EqualisationStates1, packAlarms.packs[index].EqualisationStates2 });
                                // Per-cell alarms and balance flags are applied only when the cell
                                // collection built by an earlier 0x42 has exactly as many entries.
                                // Otherwise the existing cell states are left alone. Temperatures
                                // below follow the same count rule.
                                if (packAlarms.packs[index].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[index].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[index].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[index].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = eStatus[i];
                                    }
                                }
                                if (packAlarms.packs[index].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[index].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[index].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[index].TemperatureAlarms[i];
                                    }
                                }

                                // The pack is marked answered only on this path; the failure
                                // branch and the catch leave the counters as they were.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                // Single bits: ProtectStates2 bit 7 (128) means full charge. In
                                // InstructionsStates, bit 1 is the charge MOS, bit 2 the discharge
                                // MOS, bit 7 the heater, bit 5 ACin and bit 0 the current limit.
                                // For example, InstructionsStates 0x26 sets charge MOS, discharge
                                // MOS and ACin.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[index].ProtectStates2 & 128) == 128;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[index].InstructionsStates & 2) == 2);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[index].InstructionsStates & 4) == 4);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[index].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[index].InstructionsStates & 32) == 32;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[index].InstructionsStates & 1) == 1;
                                // Charge and discharge direction comes from the sign of the
                                // current stored by the last 0x42, not from this frame. A current
                                // of exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // ControlStates bits 5 and 4 are inverted, so a clear bit means
                                // enabled, while bit 0 is direct. ControlStates 0x01 therefore
                                // enables LED alarm, limit and beep; 0x30 disables all three.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[index].ControlStates & 32) != 32);
                                BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[index].ControlStates & 16) != 16);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[index].ControlStates & 1) == 1);
                                // Fault, protection and warning texts are stored per pack at
                                // SelectPack - 1 and then copied to the Current* properties for
                                // the selected-pack view. The protection text combines both
                                // protect bytes with InstructionsStates.
                                BmsInstance.MalfunctionState[(BmsInstance.SelectPack - 1)] = GetFaultStr(packAlarms.packs[index].ErrStates);
                                BmsInstance.ProtectionState[(BmsInstance.SelectPack - 1)] = GetProtectStr(packAlarms.packs[index].ProtectStates1, packAlarms.packs[index].ProtectStates2, packAlarms.packs[index].InstructionsStates);
                                BmsInstance.WarnningState[(BmsInstance.SelectPack - 1)] = GetAlarmStr(packAlarms.packs[index].AlarmStates1, packAlarms.packs[index].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[(BmsInstance.SelectPack - 1)];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[(BmsInstance.SelectPack - 1)];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[(BmsInstance.SelectPack - 1)];
                                // One-shot: while DefaultStatus is set, the first successful 0x44
                                // sets config 0x99_0809 to the inverse of ControlStates bit 3 and
                                // then clears the flag. Later frames leave that config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                    DefaultStatus = false;
                                }
                                // GlobalMaster status is restored only on this success path.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when the first decoded pack is null. The frame is logged
                                // when enabled, counted in errIndex and otherwise ignored.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex ++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex ++;
                        }
                    }
                    break;
                case 0xC1://软件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Only the first 20 payload bytes form the version, and NULs and spaces
                        // are stripped. A field holding "AB12" followed by sixteen NULs becomes
                        // "AB12".
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                case 0xC2://版本信息
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The character count is half of InfoLen. The first 20 characters become
                        // BMSInfo and the rest become PACKInfo. InfoLen 80 gives 40 characters: 0
                        // to 19 go to BMSInfo and 20 to 39 to PACKInfo. With InfoLen 40 or less,
                        // PACKInfo is not updated.
                        int length = _rpack.InfoLen / 2;
                        bool PACKFlag = false;
                        int PACKLength = length - 20;
                        string BMSInfo = string.Empty;
                        string PACKInfo = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is cut from an ASCII decoding of the full
                                // payload, so character positions equal byte positions.
                                string start = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfo += start;
                            }
                            else
                            {
                                PACKFlag = true;
                                if ((i - 20) < PACKLength)
                                {
                                    string start = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PACKInfo += start;
                                }
                            }
                        }
                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when at least one character beyond the
                        // twentieth was processed; otherwise the previous PACKInfo stays.
                        if (PACKFlag)
                        {
                            PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKInfo;
                        }
                        BmsInstance.BMSInfo = BMSInfo;
                    }
                    break;
                case 0xA1://历史数据
                    if (_rpack.Bytes != null)
                    {
                        // The counters are reset before the payload is validated, so even an empty
                        // or undecodable history reply counts as an answer for the selected pack.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload ends the record read: IsReadBoardRecords goes false and
                        // nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] recv = _rpack.Bytes;
                            // Record layout, read strictly in order: six time bytes; a cell count
                            // byte followed by that many 16-bit voltages; a temperature count byte
                            // followed by that many 16-bit readings; 16-bit current, total
                            // voltage, remaining and full capacity; five status bytes; and an
                            // optional sixth.
                            SinglePackData boardData = new SinglePackData();
                            boardData.PackNo = 1;
                            int recvIndex = 0;
                            string strDateTime = string.Empty;
                            // The year byte is offset by 2000 and the other time fields are not
                            // zero-padded, so a month byte of 3 prints as "3", unlike the padded
                            // 0xB1 branch.
                            strDateTime += (recv[recvIndex++] + 2000).ToString();
                            strDateTime += "-";
                            strDateTime += recv[recvIndex++].ToString();
                            strDateTime += "-";
                            strDateTime += recv[recvIndex++].ToString();
                            strDateTime += " ";
                            strDateTime += recv[recvIndex++].ToString();
                            strDateTime += ":";
                            strDateTime += recv[recvIndex++].ToString();
                            strDateTime += ":";
                            strDateTime += recv[recvIndex++].ToString();
                            boardData.DataTime = strDateTime;
                            // The 1-based row number comes from the collection count on this
                            // thread, before the queued UI add for this record has run.
                            boardData.Index = BmsInstance.BoardData.Count() + 1;
                            {
                                int tCount = recv[recvIndex++];
                                for (int i = 0; i < tCount; i++)
                                {
                                    // In (hi << 8) + lo, C# evaluates operands left to right, so
                                    // the first ++ reads the high byte. Bytes 0x0C 0xE4 give 3300.
                                    boardData.SingleBMSVoltages.Add((ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]));
                                }
                            }
                            {
                                int tCount = recv[recvIndex++];
                                for (int i = 0; i < tCount; i++)
                                {
                                    // Same offset and scale as live temperatures but without
                                    // rounding: bytes 0x0B 0xA5 are 2981, giving 25.1.
                                    double tem = (((ushort)((recv[recvIndex++] << 8) + recv[recvIndex++])) - 2730) / 10.0;
                                    boardData.Temperatures.Add(tem);
                                }
                            }
                            // The current is cast to short, so raw values above 0x7FFF are
                            // negative: 0xFB 0x1E is -1250, giving -12.5 after division by 100.
                            boardData.Current = (short)((recv[recvIndex++] << 8) + recv[recvIndex++]) / 100.0;
                            boardData.TotalVoltage = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]) / 1000.0;
                            // Both capacities are raw values multiplied by 10: a raw 500 becomes
                            // 5000.
                            boardData.RemainingCapacity = (double)(((ushort)((recv[recvIndex++] << 8) + recv[recvIndex++])) * 10);
                            boardData.FullCapacity = (double)(((ushort)((recv[recvIndex++] << 8) + recv[recvIndex++])) * 10);
                            // SOC is derived rather than read: remaining/full*100, rounded to a
                            // whole number and clamped to 0 to 100. Remaining 4000 and full 5000
                            // give 80. A zero full capacity gives Infinity, clamped to 100, or NaN
                            // when remaining is also 0, which neither clamp changes.
                            double soc = Math.Round(boardData.RemainingCapacity / boardData.FullCapacity * 100, 0);
                            if (soc > 100) 
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            boardData.SOC = soc;

                            // Status bytes follow the capacities in this order: two protect bytes,
                            // one fault byte, then two warning bytes.
                            byte prt = recv[recvIndex++];
                            byte prt2 = recv[recvIndex++];
                            byte err = recv[recvIndex++];

                            byte www = recv[recvIndex++];
                            byte pstatu = recv[recvIndex++];

                            // The trailing byte is optional: the condition checks that a byte
                            // exists at recvIndex, and if the payload ends after the warning bytes
                            // the value is 0.
                            byte pstop = (byte)(recv.Count() >= recvIndex + 1 ? recv[recvIndex++] : 0);

                            // Max and Min throw on a record with no cells; the catch below turns
                            // that into the end of the record read.
                            boardData.SingleMaxVoltage = boardData.SingleBMSVoltages.Max();
                            boardData.SingleMinVoltage = boardData.SingleBMSVoltages.Min();
                            boardData.SingleVoltageDiff = boardData.SingleMaxVoltage - boardData.SingleMinVoltage;
                            boardData.ErrMsg = GetFaultStr(err);
                            // The same text helpers as 0x44 are used, with the optional trailing
                            // byte in the InstructionsStates position of GetProtectStr.
                            boardData.ProtectMsg = GetProtectStr(prt, prt2, pstop);
                            boardData.WarnningMsg = GetAlarmStr(www, pstatu);

                            // While isGenedSaveRecordsCloumn is false, each record sends
                            // GenBoardColumn with its own cell and temperature counts; this branch
                            // never sets that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(boardData.SingleBMSVoltages.Count(), boardData.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is appended on the UI thread, and a ScrollLast1 message
                            // follows in the same queued action so it runs after the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(boardData);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding exception, such as reading past the end of the payload,
                            // ends the record read the same way as an empty reply.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        // A null payload also ends the read, without resetting the counters.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1://BMS时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bmsTime = _rpack.Bytes;
                        string strDateTime = string.Empty;
                        // Same six-byte time layout as history records but with D2 padding, so an
                        // hour byte of 8 prints as "08" and the whole string has fixed width.
                        strDateTime += (bmsTime[0] + 2000).ToString();
                        strDateTime += "-";
                        strDateTime += bmsTime[1].ToString("D2");
                        strDateTime += "-";
                        strDateTime += bmsTime[2].ToString("D2");
                        strDateTime += " ";
                        strDateTime += bmsTime[3].ToString("D2");
                        strDateTime += ":";
                        strDateTime += bmsTime[4].ToString("D2");
                        strDateTime += ":";
                        strDateTime += bmsTime[5].ToString("D2");
                        BmsInstance.BMSTime = strDateTime;
                        // The time reply is followed by a one-second success flash, independent of
                        // the status in num.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A nonzero status flashes ShowErr for two seconds and cancels the
                        // executing indicator, but ReadStatu still advances; the step text does
                        // not depend on success.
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
                        // Write acknowledgements carry no data; they only advance the step shown
                        // in ReadStatu. Step numbers do not follow command order: D0/D1 is 1,
                        // D2/D3 is 2, D6/D7 is 3, D4/D5 is 4.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // Layout: an enable byte, three big-endian 16-bit thresholds and a
                        // one-byte delay, 8 bytes in all. Parsing continues even after an error
                        // status.
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        BmsInstance.FormCfg1[0].IsEnable = (recv[recvIndex++] != 0);
                        ushort itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        // Thresholds are raw/1000 formatted with three decimals: 0x0E 0x10 is 3600
                        // and is shown as 3.600.
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        byte tmp = recv[recvIndex++];
                        // The delay byte is multiplied by 100 before formatting, so 30 becomes
                        // 3000.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 2 of 15; its read counterpart is 0xD3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        // Same as 0xD1 but for FormCfg1[1], except that the trailing delay is a
                        // 16-bit value, so the payload is 9 bytes rather than 8.
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (recv[recvIndex++] != 0);
                        ushort itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        // The 16-bit delay is multiplied by 100: 0x01 0x2C is 300 and becomes
                        // 30000.
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((itmp * 100).ToString());
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 4 of 15; the pair D6/D7 is step 3, so steps are ordered by the
                        // sequence and not by command value.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        // Layout identical to 0xD1, applied to FormCfg1[2].
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (recv[recvIndex++] != 0);
                        ushort itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        byte tmp = recv[recvIndex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 3 of 15; its read counterpart is 0xD7.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        // Layout identical to 0xD1, applied to FormCfg1[3].
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (recv[recvIndex++] != 0);
                        ushort itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(itmp / 1000.0, 3).ToString("F3"));

                        byte tmp = recv[recvIndex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 5 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        // BmsCfgs[0] receives the enable byte, two 16-bit values stored unscaled
                        // and unsigned, and the delay byte multiplied by 100.
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        {
                            BmsInstance.BmsCfgs[0].IsEnable = (recv[recvIndex++] != 0);
                            ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);
                            ushort temp1 = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp1);
                            byte tmp = recv[recvIndex++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(tmp * 100);
                        }
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 6 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        // Both thresholds are read as signed 16-bit values and stored as
                        // magnitudes: 0xFF 0x38 is -200 and is stored as 200. The trailing byte is
                        // multiplied by 100.
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (recv[recvIndex++] != 0);
                        short temp = (short)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                        short temp1 = (short)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp1));
                        byte tmp = recv[recvIndex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tmp * 100);
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 9 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        // The payload holds one enable byte followed by six 16-bit readings. The
                        // first three go to FormCfg2[0] and the last three to FormCfg2[2], which
                        // shares FormCfg2[0]'s enable flag.
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (recv[recvIndex++] != 0);

                        ushort itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时警告
                        // Conversion: raw/10, rounded to two decimals, minus 273, printed with two
                        // decimals. For example, 2981 gives 298.1 - 273 = 25.10.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时保护
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时恢复
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));

                        // The second entry has no enable byte of its own in the payload, so it
                        // copies the first one's flag.
                        BmsInstance.FormCfg2[2].IsEnable = (BmsInstance.FormCfg2[0].IsEnable);

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电时警告
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电时保护
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));

                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电时恢复
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 10 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    //放电温度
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
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Same layout and conversion as 0xDD, filling FormCfg2[1] with the first
                        // three values and FormCfg2[3] with the last three; FormCfg2[3] copies
                        // FormCfg2[1]'s enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = (recv[recvIndex++] != 0);
                        ushort itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 越限警告
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电越限保护
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电越限恢复
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = (BmsInstance.FormCfg2[1].IsEnable);
                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电越限警告
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电越限保护
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                        itmp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电越限恢复
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(itmp / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 7 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;

                        // The signed 16-bit value is stored as a magnitude in
                        // BmsCfgs[2].Configs[3]; the following byte is multiplied by 25 into
                        // Configs[4], so a byte of 4 gives 100.
                        short temp = (short)((recv[recvIndex++] << 8) + recv[recvIndex++]);

                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));

                        byte tmp = recv[recvIndex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tmp * 25);
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 11 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Only the first byte is read, multiplied by 25 and stored in
                        // BmsCfgs[2].Configs[5]; any further bytes are ignored.
                        byte tmp = recv[recvIndex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmp * 25);
                    }
                    break;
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
                        // Write acknowledgement for step 13 of 15; its read counterpart is 0xA0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    //总压阈值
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
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // The first 16-bit value is divided by 1000 into BmsCfgs[3].Configs[2];
                        // the second is stored unscaled in Configs[3].
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp);
                    }
                    break;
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
                        // Write acknowledgement for step 12 of 15; its read counterpart is 0xB6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    //电压限制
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
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Same two-value layout as 0xA0, but into BmsCfgs[3].Configs[0] and
                        // Configs[1]: 0x0D 0x48 is 3400 and is stored as 3.4.
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((temp / 1000.0));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp);
                    }
                    break;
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
                        // Write acknowledgement for step 8 of 15; its read counterpart is 0xAF.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    //压差限制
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
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // BmsCfgs[1] receives a 16-bit value divided by 1000, a 16-bit value
                        // unscaled and then one byte unscaled, 5 bytes in all.
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((temp / 1000.0));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp);

                        byte tmp = recv[recvIndex++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp);
                    }
                    break;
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
                        // Write acknowledgement for step 14 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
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
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Only FormCfg2[4] is filled: an enable byte plus three 16-bit temperature
                        // values, using the same raw/10 minus 273 conversion as 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = (recv[recvIndex++] != 0);
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时警告
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时保护
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时恢复
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The final pair clears ShowExecuting unconditionally and empties
                        // ReadStatu, which ends the progress display; an error status still
                        // flashes ShowErr.
                        BmsInstance.ShowExecuting=false;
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
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting=false;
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
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // FormCfg2[6] is filled first and FormCfg2[5] second, the reverse of the
                        // index order in 0xDD. FormCfg2[5] copies FormCfg2[6]'s enable flag.
                        BmsInstance.FormCfg2[6].IsEnable = (recv[recvIndex++] != 0);
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时警告
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时保护
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 放电时恢复
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = (BmsInstance.FormCfg2[6].IsEnable);

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电时警告
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电时保护
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]); // 充电时恢复
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    //实际系统参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Three 16-bit values, each multiplied by 10, are assigned to SetValue,
                        // which is set here as a member rather than called as in the threshold
                        // branches. A raw value of 500 becomes 5000.
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp *10;

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp *10;

                        temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp*10;
                      
                        // The success flash follows without checking num.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // A single 16-bit value is stored unscaled in SystemCfgs[3].Configs[0],
                        // followed by a success flash.
                        ushort temp = (ushort)((recv[recvIndex++] << 8) + recv[recvIndex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    //设置协议号
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Exactly three bytes are expected: CAN code, RS485 code and mode. Codes
                        // are turned into list positions by scanning CANProtocolCodes and
                        // RS485ProtocolCodes. With no break, the last matching position wins, and
                        // an unknown code leaves the previous setting. Any other length sets all
                        // three to -1.
                        if (recv.Length == 3)
                        {
                            byte cancode = recv[recvIndex++];
                            byte r485code = recv[recvIndex++];
                            BmsInstance.ProtocolSetting.Mode = recv[recvIndex++];
                            for(int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == cancode)
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == r485code)
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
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
                case 0x60:
                    //读取CAN和RS485数量
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Layout: a CAN count, that many protocol serial bytes, an RS485 count and
                        // that many serials. Bytes [2, 1, 3, 1, 5] give CAN items 1 and 3 and
                        // RS485 item 5. Items are added to whatever the lists already hold.
                        byte canCount = recv[recvIndex++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(recv[recvIndex++]));
                        }
                        byte r485Count = recv[recvIndex++];
                        BmsInstance.RS485ProtocolNumber = r485Count;
                        for (int i = 0; i < r485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(recv[recvIndex++]));
                        }


                    }
                    break;
                case 0x61://读取协议名称
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // The first byte is the entry count and must equal the third request byte,
                        // otherwise the reply is ignored. The second request byte picks the list:
                        // 1 for RS485, any other value for CAN.
                        var num = recv[recvIndex++];
                        // When the first request byte is 0, names are read one byte at a time as
                        // ASCII; otherwise the raw bytes are collected and an encoding is chosen.
                        var isu16 = (_rpack.PACKCOMMAND[0] == 0);
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            var temList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num; i++)
                            {
                                // Each entry is a serial byte followed by a zero-terminated name;
                                // the name loop also stops at the end of the payload.
                                byte protocolNumber = recv[recvIndex++];
                                string protocolName = "";
                                if (isu16)
                                {
                                    while (recvIndex < recv.Length)
                                    {
                                        string tmp = Encoding.ASCII.GetString(recv, recvIndex++, 1);
                                        if (tmp == "\0") break;
                                        protocolName += tmp;
                                    }
                                }
                                else
                                {
                                    var tmpBts = new List<byte>();
                                    while (recvIndex < recv.Length)
                                    {
                                        var by = recv[recvIndex++];
                                        if (by == 0) break;
                                        tmpBts.Add(by);
                                    }
                                    // The encoding is chosen from the first byte: a hex string
                                    // starting with E (first byte 0xE0 to 0xEF) is decoded as
                                    // UTF-8, anything else as GB2312. An empty name gives an empty
                                    // hex string and takes the GB2312 path.
                                    string prex = BitConverter.ToString(tmpBts.ToArray()).Replace("-", "");
                                    if (prex.StartsWith("E"))
                                        protocolName = Encoding.UTF8.GetString(tmpBts.ToArray());
                                    else
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(tmpBts.ToArray());
                                }
                                // Names are matched by ProtocolSerial against items previously
                                // added by 0x60; a name whose serial has no item is dropped.
                                var pc = temList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (pc != null)
                                {
                                    pc.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62://通信协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] recv = _rpack.Bytes;
                        int recvIndex = 0;
                        // Two bytes map the CAN and RS485 serials to positions in the lists built
                        // by 0x60, stopping at the first match; an unmatched serial leaves the
                        // previous setting. Mode becomes -2 either way, and a wrong length sets
                        // both protocols to -1.
                        if (recv.Length == 2)
                        {
                            byte cancode = recv[recvIndex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cancode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte r485code = recv[recvIndex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == r485code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }

                    }
                    break;
                case 0xFF://写入配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero status is examined further; a nonzero status shows nothing
                        // beyond the restored GlobalMaster status.
                        if (_rpack.num == 0)
                        {
                            byte[] recv = _rpack.Bytes;
                            // Success requires more than 25 bytes beginning with the fixed 25-byte
                            // prefix below. A payload that starts with 0xE5 but differs within the
                            // prefix flashes ShowErr. A shorter payload, or one not starting with
                            // 0xE5, shows nothing.
                            if (recv.Length > 25 && recv[0] == 0xE5)
                            {
                                byte[] prefixBytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (recv.Take(25).SequenceEqual(prefixBytes))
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
                        }
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // For any other command, a nonzero status restores GlobalMaster status,
                        // flashes ShowErr and breaks before the counters are reset, so the
                        // selected pack still counts as unanswered. A zero status resets the
                        // counters and flashes success. A null payload does nothing.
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
