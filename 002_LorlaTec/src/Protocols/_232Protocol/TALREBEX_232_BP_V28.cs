/*
 * Turns each reply frame received from the device into state on the shared BmsInstance view model,
 * choosing a handler by the frame's command code. Most handlers first zero the selected pack's
 * communication and TimeOutTimes entries in TaskManager and set its Analysed flag. They then
 * decode big-endian fields from the payload into monitoring values, alarm and status flags,
 * version strings, history records, protocol lists or configuration forms. Configuration replies
 * also advance a "Reading"/"Writing (n/15)" progress text. The 0x44 handler depends on 0x42: it
 * applies per-cell and per-sensor alarms only when the lists 0x42 built have matching lengths.
 * UI-bound collections are changed through the dispatcher, while status flags are raised and reset
 * from separate tasks that sleep in between.
 */
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V28 : RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply. _rpack.cmd selects the case and _rpack.Bytes is the payload;
        /// most cases do nothing when it is null. _rpack.num is read as a reply status, and most
        /// cases treat any nonzero value as failure. _rpack.adr and InfoLen are handed to the pack
        /// parsers. MonitoringData and the per-pack state arrays are indexed with
        /// BmsInstance.SelectPack - 1, so that value is taken as 1-based. The TaskManager arrays
        /// are indexed directly by SerialConnectViewModel.SelectPack. An early return skips the
        /// rest of a case; otherwise each case ends at its break.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Reply to a setting command. A num of 9 is the only value handled as failure
                // here, and neither branch touches the TaskManager counters.
                case 0x63://设置命令返回
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus runs on both branches, before the failure notice here and
                        // before the success flash below.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is a UI call, so it is marshalled to the dispatcher. Its
                        // message comes from two resource keys and its title from the
                        // SoftwareSetting key, with 3 as its display argument and an error icon.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        // Returning here keeps the success flash below from also running after a
                        // failure.
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // ShowSuccess is raised for one second on a separate task, so the sleep never
                    // blocks the thread parsing frames. The same pattern, with two seconds,
                    // flashes ShowErr and ShowUnSup in the cases below.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // Text reply for the older protocol. A payload shorter than 20 bytes is ignored
                // completely: no RestoreStatus and no counter update.
                case 0x00://获取旧协议数据
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and every space is
                        // removed, including inner ones, so "AB 12\0\0" becomes "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");

                    }
                    break;
                // InitPACKS receives only the first payload byte; any further bytes are not read.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These three statements mark a reply as received for the selected pack:
                        // TaskManager's communication and TimeOutTimes entries at
                        // SerialConnectViewModel.SelectPack are zeroed and Analysed is set. Most
                        // cases below repeat them, and a path that skips them leaves those
                        // counters as they were.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Analog monitoring reply. Only packs[0] of the parsed result is used. The frame
                // is rejected and counted in errIndex when packs[0] is null or when the cell sum
                // disagrees with the reported total.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the raw payload using the frame's adr and InfoLen.
                        PACKAnalog packanalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packanalog != null && packanalog.packs[0] != null)
                        {
                            double sumVol = 0;
                            // CurrentAdr is set before validation, so it changes even when the
                            // voltage check below rejects the frame.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // The cells are summed in the same raw units as PackAllVoltage, so the
                            // two can be compared before any scaling.
                            foreach (var item in packanalog.packs[0].SingleBatteryVoltages)
                            {
                                sumVol += item;
                            }

                            // Plausibility check: the cell sum must lie between 80% and 120% of
                            // the reported total. With PackAllVoltage 52000 the accepted range is
                            // 41600 to 62400, so cells summing to 53000 pass and cells summing to
                            // 30000 fail. An empty cell array sums to 0 and fails unless the total
                            // is also 0.
                            if (sumVol < (packanalog.packs[0].PackAllVoltage * 0.8) || sumVol > (packanalog.packs[0].PackAllVoltage * 1.2) )
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    // The log entry is written only when SysConfig.Log is true.
                                    // errIndex is counted either way, and the return leaves every
                                    // MonitoringData field and the TaskManager counters untouched.
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            //电压电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (packanalog.packs[0].PackAllVoltage) / 1000.0;
                            // Current is divided by 100 and keeps its sign, so a raw -1250 becomes
                            // -12.5. The 0x44 handler later reads this sign to set
                            // NomalChargeCurrent and NomalDisChargeCurrent.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (packanalog.packs[0].PackCurrent) / 100.0;
                            // SOH, SOC, Cycles and the capacity fields are copied unscaled, unlike
                            // the voltages and currents.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packanalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packanalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packanalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packanalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packanalog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values: 1000 for voltage and 100 for current.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packanalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packanalog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packanalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packanalog.packs[0].AllRemainingCapacity;

                            //单体电压
                            if (packanalog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is bound to the UI, so it is rebuilt on the
                                // dispatcher. CheckBeginInvokeOnUI can queue this work, so the
                                // statements after the block may run before the list is rebuilt;
                                // they read packanalog directly rather than the list.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // written by the 0x44 handler, are saved before Clear and
                                    // reapplied by position. A fresh voltage frame therefore does
                                    // not wipe the last alarm and balance state.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)//本身单体电池有内容
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> tempBalance = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage sbItem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            tempAlarm.Add(sbItem.Alarm);
                                            tempBalance.Add(sbItem.IsBalanced);
                                        }
                                        // Clear followed by re-adding replaces every item. The two
                                        // saved lists are the only state carried over from the old
                                        // items.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packanalog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved alarm and balance values are reused only when
                                            // the new cell count is not larger than the old list.
                                            // With 16 cached cells and BatteryNum 16, each cell
                                            // keeps its state. With BatteryNum 17, every cell gets
                                            // alarm 0 and not balanced. Cell numbers start at 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packanalog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)((packanalog.packs[0].BatteryNum <= tempAlarm.Count) ? tempAlarm[i] : 0), (packanalog.packs[0].BatteryNum <= tempBalance.Count) ? tempBalance[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        //本身没有缓存数据
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packanalog.packs[0].BatteryNum; i++)
                                        {
                                            // Without cached cells, each entry is built from only
                                            // its number and voltage through the two-argument
                                            // constructor.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packanalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Max and min are taken from the raw array on the parsing thread,
                                // so they do not wait for the dispatched rebuild above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packanalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packanalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and +1 makes the index
                                // 1-based like the cell numbers. For [3300, 3350, 3350] the max is
                                // 3350 and MaxSingleIndex is 2, not 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packanalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packanalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in raw units: 3350 - 3300 gives 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            //温度
                            if (packanalog.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the dispatcher for the same reason
                                // as the cells. Labels depend on position: the last entry gets
                                // ENVTemperatureHeader, the one before it MOSTemperatureHeader,
                                // and all earlier ones TemperatureHeader plus a 1-based number.
                                // With TemperatureNum 6, entries 0 to 3 are numbered 1 to 4, entry
                                // 4 is MOS and entry 5 is environment. With TemperatureNum 1, the
                                // only entry is labelled environment.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, a saved alarm is reused for each index
                                    // that existed in the old list, even when the sensor count
                                    // grew.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)//本身温度有内容
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo sbItem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tempAlarm.Add(sbItem.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Every index from 0 to TemperatureNum - 1 falls into
                                        // exactly one of the three branches below.
                                        for (int i = 0; i < packanalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (packanalog.packs[0].TemperatureNum - 2))
                                            {
                                                // The raw reading is offset by 2730, scaled by 0.1
                                                // and rounded to one decimal. For example, 2980
                                                // gives (2980 - 2730) * 0.1 = 25.0, and 2630 gives
                                                // -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < tempAlarm.Count()) ? tempAlarm[i] : 0)));
                                            }
                                            else if (i == (packanalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < tempAlarm.Count()) ? tempAlarm[i] : 0)));
                                            }
                                            else if (i == (packanalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < tempAlarm.Count()) ? tempAlarm[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //本身没有缓存数据
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packanalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (packanalog.packs[0].TemperatureNum - 2))
                                            {
                                                // Without cached entries, the same labels and
                                                // conversion are used but no alarm argument is
                                                // passed.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (packanalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (packanalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is assigned from the selected-pack entry only
                            // after all scalar fields above are written; the dispatched collection
                            // rebuilds may still be pending.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Counters are cleared only on this success path. Both rejection paths
                            // in this case count errIndex instead.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // This branch is reached when PACKAnalog produces no usable packs[0].
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and status reply. The whole body is in try/catch, so a parse or indexing
                // exception is logged (when logging is on) and counted in errIndex instead of
                // leaving AnalyseData. This case never resets the TaskManager counters.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packalarms = null;
                            // PACKAlarms decodes the payload with the same adr and InfoLen inputs
                            // as the 0x42 parser.
                            packalarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packalarms != null && packalarms.packs[0] != null)
                            {
                                //电压报警
                                BmsInstance.VAlarm = packalarms.packs[0].PACKAllVoltage;

                                // The two equalisation bytes are turned into a bool array. It is
                                // indexed by cell position below, alongside SingleBatteryAlarms.
                                bool[] IsBalance = BalancedStatus2Array(new byte[] { packalarms.packs[0].EqualisationStates1, packalarms.packs[0].EqualisationStates2 });
                                // Alarms are applied in place only when the current cell list has
                                // exactly as many entries as the alarm array. A 0x42 frame must
                                // therefore have built the list first. Until then, or after the
                                // cell count changes, this frame's per-cell alarms are dropped.
                                if (packalarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packalarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packalarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        // Items are updated in place rather than rebuilt, so the
                                        // voltages set by the 0x42 handler stay.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packalarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = IsBalance[i];
                                    }
                                }

                                //温度
                                if (packalarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packalarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packalarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packalarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Status bits are decoded by mask: FullyCharge is bit 0x80 of
                                // ProtectStates2, and BTStatus and WIFIStatus are bits 0x01 and
                                // 0x02 of ProtectStates3.
                                BmsInstance.PackStates.FullyCharge = (packalarms.packs[0].ProtectStates2 & (0x80)) == (0x80);
                                BmsInstance.PackStates.BTStatus = (packalarms.packs[0].ProtectStates3 & (0x01)) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (packalarms.packs[0].ProtectStates3 & (0x02)) == 0x02;
                                // InstructionsStates carries five flags here: 0x01 Limit, 0x02
                                // charge MOS, 0x04 discharge MOS, 0x20 ACin and 0x80 heater
                                // enable. A value of 0x26 sets charge MOS, discharge MOS and ACin
                                // and clears the other two.
                                BmsInstance.PackStates.UpdateChargeMOSState((packalarms.packs[0].InstructionsStates & (0x02)) == (0x02));
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packalarms.packs[0].InstructionsStates & (0x04)) == (0x04));
                                BmsInstance.PackStates.UpdateHeaterEnable((packalarms.packs[0].InstructionsStates & (0x80)) == (0x80));

                                BmsInstance.PackStates.ACin = (packalarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packalarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // In ControlStates, 0x40 (system lock) and 0x01 (beep) mean
                                // enabled when set, while 0x20 (LED alarm) and 0x10 (limit) are
                                // inverted. A ControlStates of 0x41 therefore enables lock, beep,
                                // LED alarm and limit.
                                BmsInstance.PackStates.UpdateSystemLockEnable((packalarms.packs[0].ControlStates & (0x40)) == (0x40));
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent stored by the last accepted 0x42 frame, not from
                                // this frame. A current of exactly 0 clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packalarms.packs[0].ControlStates & (0x20)) == (0x20)));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packalarms.packs[0].ControlStates & (0x10)) == (0x10)));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packalarms.packs[0].ControlStates & (0x01)) == 0x01);

                                // Fault, protection and warning texts are stored per pack at
                                // SelectPack - 1 and then copied to the Current* properties.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packalarms.packs[0].ErrStates, packalarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packalarms.packs[0].ProtectStates1, packalarms.packs[0].ProtectStates2, packalarms.packs[0].InstructionsStates, packalarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packalarms.packs[0].AlarmStates1, packalarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus makes this a one-shot. Only the first successful
                                // 0x44 after the flag is set copies the inverted 0x08 bit of
                                // ControlStates into that system config entry. It then clears the
                                // flag, so later frames leave the entry alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packalarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus runs only when the frame was applied; the failure
                                // paths skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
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
                // Firmware version: exactly the first 20 payload bytes are decoded as ASCII, with
                // all NULs and spaces removed.
                case 0xC1://获取BMS固件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var plainText = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = plainText;
                    }
                    break;
                case 0xC6://PACE版本号
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The payload is split from the end: the last 10 bytes are the hardware
                        // version and everything before them is the PACE software version. A
                        // 30-byte payload gives 20 bytes of software text and 10 of hardware text.
                        int len = _rpack.Bytes.Length;
                        int sLen = len - 10;
                        string plainText = Encoding.ASCII.GetString(_rpack.Bytes, 0, sLen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = plainText;
                        string htext = Encoding.ASCII.GetString(_rpack.Bytes, sLen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = htext;
                    }
                    break;
                // BMS and PACK info reply. The split between the two is driven by InfoLen, not by
                // Bytes.Length.
                case 0xC2://获取BMS基本信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // InfoLen counts hex characters, two per data byte, so the byte count is
                        // half of it. The first 20 bytes are BMS info and the rest is pack info.
                        // Example: InfoLen 80 gives 40 bytes: 20 for BMS, 20 for PACK.
                        var len = _rpack.InfoLen / 2;
                        byte[] BMSTempArr = new byte[20];
                        // hasPACKInfo turns true only when the loop reaches index 20, that is,
                        // when more than 20 bytes are declared. With InfoLen 30 (15 bytes), every
                        // byte goes to BMSInfoStr and PACKInfo keeps its previous value.
                        bool hasPACKInfo = false;
                        int PACKLen = len - 20;
                        byte[] PACKTempArr = new byte[Math.Max(PACKLen, 0)];
                        string BMSInfoStr = string.Empty;
                        string PACKInfoStr = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding gives one char per byte, so Substring(i, 1) is
                                // payload byte i.
                                var item = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfoStr += item;
                            }
                            else
                            {
                                hasPACKInfo = true;
                                // Inside the loop i < len, so (i - 20) < len - 20 always holds and
                                // each byte past index 19 is appended.
                                if ((i - 20) < PACKLen)
                                {
                                    var item = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PACKInfoStr += item;
                                }
                            }
                        }
                        BMSInfoStr = BMSInfoStr.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is assigned only when pack bytes were declared, while BMSInfo
                        // is always assigned, even when it ends up empty.
                        if (hasPACKInfo)
                        {
                            PACKInfoStr = PACKInfoStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKInfoStr;
                        }
                        BmsInstance.BMSInfo = BMSInfoStr;

                    }
                    break;
                // History record reply. Each frame carries one record, which is appended to
                // BoardData. An empty payload, a null payload or any exception while walking the
                // bytes (such as a frame shorter than its counts promise) clears
                // IsReadBoardRecords.
                case 0xA1://获取数据记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // An empty payload ends record reading before any record is built; the
                        // counters above have already been reset.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // PackNo is fixed at 1 for every record built here.
                            SinglePackData record = new SinglePackData();
                            record.PackNo = 1;
                            int offset = 0;
                            string time = string.Empty;
                            // The time is six bytes read in order: year offset by 2000, then
                            // month, day, hour, minute and second. Unlike the 0xB1 handler, the
                            // fields are not zero-padded, so a month byte of 3 gives "3" here but
                            // "03" there.
                            time = time + (_rpack.Bytes[offset++] + 2000).ToString();
                            time += "-";
                            time += (_rpack.Bytes[offset++]).ToString();
                            time += "-";
                            time += (_rpack.Bytes[offset++]).ToString();
                            time += " ";
                            time += (_rpack.Bytes[offset++]).ToString();
                            time += ":";
                            time += (_rpack.Bytes[offset++]).ToString();
                            time += ":";
                            time += (_rpack.Bytes[offset++]).ToString();

                            record.DataTime = time;
                            // Index is the current BoardData count plus 1, read on this thread,
                            // while the add itself is queued to the dispatcher below.
                            record.Index = BmsInstance.BoardData.Count() + 1;
                            // Cell voltages follow as a count byte and that many big-endian 16-bit
                            // values. C# evaluates operands left to right, so the shifted byte is
                            // read before the low byte: 0x0C 0xE4 gives 0x0CE4 = 3300.
                            int cellCount = _rpack.Bytes[offset++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                record.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                            }

                            // The temperature block has the same shape as the cells: a count byte,
                            // then that many 16-bit raw values.
                            int TemperatureNum = _rpack.Bytes[offset++];
                            for (int i = 0; i < TemperatureNum; i++)
                            {
                                // Temperatures use the same 2730 offset and divide-by-10 as the
                                // live data, so a raw 0x0BA4 (2980) becomes 25.0.
                                double Temperature = ((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / 10.0;
                                record.Temperatures.Add(Temperature);
                            }


                            // Current is cast to short, so values of 0x8000 and above come out
                            // negative: 0xFB 0x1E is -1250, which gives -12.5.
                            record.Current = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
                            // Total voltage stays unsigned and is divided by 1000, while both
                            // capacities below are multiplied by 10, so 0x03 0xE8 becomes 10000.
                            record.TotalVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
                            record.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            record.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            // The capacity ratio is scaled to percent, rounded to zero decimals
                            // and then clamped, so any result above 100 becomes 100 and any result
                            // below 0 becomes 0.
                            record.SOC = Math.Round(record.RemainingCapacity / record.FullCapacity * 100, 0);
                            if (record.SOC > 100) { record.SOC = 100; }
                            if (record.SOC < 0) { record.SOC = 0; }


                            // Five status bytes follow the capacities in fixed order: two
                            // protection bytes, one fault byte and two warning bytes.
                            byte Pro1 = _rpack.Bytes[offset++];
                            byte Pro2 = _rpack.Bytes[offset++];
                            byte Err = _rpack.Bytes[offset++];
                            byte Alarm1 = _rpack.Bytes[offset++];
                            byte Alarm2 = _rpack.Bytes[offset++];
                            // The trailing command byte is optional. A record that ends after the
                            // warning bytes passes 0 to GetProtectStr in its place.
                            byte cmd = 0;
                            if (_rpack.Bytes.Count() >= (offset + 1))
                            {
                                cmd = _rpack.Bytes[offset++];
                            }

                            record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                            record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                            record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;

                            // GetFaultStr gets 0 as its second byte because a record carries only
                            // one fault byte. Protection uses the three-argument GetProtectStr
                            // form here, while the 0x44 handler passes four bytes.
                            record.ErrMsg = GetFaultStr(Err, 0);
                            record.ProtectMsg = GetProtectStr(Pro1, Pro2, cmd);
                            record.WarnningMsg = GetAlarmStr(Alarm1, Alarm2);

                            // The column-generation message carries this record's cell and
                            // temperature counts and is sent while isGenedSaveRecordsCloumn is
                            // false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The add to BoardData and the ScrollLast1 message run together on the
                            // dispatcher, so the scroll request comes after the new row.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(record);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // A parsing failure drops the partial record and ends reading; no log
                            // entry or errIndex count is made here.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends reading, and this path returns without
                        // resetting the TaskManager counters.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // Device clock reply: six bytes, with the year offset by 2000 and the other fields
                // zero-padded to two digits, so an hour byte of 9 becomes "09".
                case 0xB1://获取BMS当前时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        string Time = string.Empty;
                        Time = Time + (_rpack.Bytes[0] + 2000).ToString();
                        Time += "-";
                        Time += _rpack.Bytes[1].ToString("D2");
                        Time += "-";
                        Time += _rpack.Bytes[2].ToString("D2");
                        Time += " ";
                        Time += _rpack.Bytes[3].ToString("D2");
                        Time += ":";
                        Time += _rpack.Bytes[4].ToString("D2");
                        Time += ":";
                        Time += _rpack.Bytes[5].ToString("D2");

                        BmsInstance.BMSTime = Time;

                        // A clock reply also flashes ShowSuccess for one second.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });


                    }
                    break;
                // Configuration write acknowledgements like this one only report progress. A
                // nonzero num clears ShowExecuting and flashes ShowErr for two seconds. No return
                // follows, so ReadStatu still advances for a failed step. Step numbers do not
                // follow code order: 0xD0 is 1, 0xD2 2, 0xD6 3, 0xD4 4, 0xD8 5, 0xDA 6, 0xE2 7,
                // 0xAE 8, 0xDC 9, 0xDE 10, 0xE4 11, 0xB5 12, 0xA8 13, 0xE0 14, and 0xE6 empties
                // the text.
                case 0xD0://写基本参数配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read replies parse their payload after the same status and progress handling.
                // This layout is shared by 0xD1, 0xD3, 0xD5 and 0xD7. It starts with an enable
                // byte (any nonzero value is true) and three big-endian values divided by 1000 and
                // shown with three decimals. A delay byte times 100 follows. Bytes 01 0E 10 0E D8
                // 0D 48 05 give enabled, "3.600", "3.800", "3.400" and "500".
                case 0xD1://读基本参数配置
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

                        int start = 0;
                        BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        // Each pair is read high byte first, and the post-increments advance start
                        // one byte at a time, so start is 8 after the delay byte.
                        ushort Voltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((Voltage / 1000.0), 3).ToString("F3"));
                        ushort Voltage2 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((Voltage2 / 1000.0), 3).ToString("F3"));
                        ushort DVoltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((DVoltage / 1000.0), 3).ToString("F3"));
                        byte ProecDelay = _rpack.Bytes[start++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((ProecDelay * 100).ToString());
                    }
                    break;
                case 0xD2://写基本参数配置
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
                case 0xD3://读基本参数配置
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

                        // Same layout as 0xD1, written to FormCfg1[1] as progress step 2.
                        int start = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort Voltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((Voltage / 1000.0), 3).ToString("F3"));
                        ushort Voltage2 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((Voltage2 / 1000.0), 3).ToString("F3"));
                        ushort DVoltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((DVoltage / 1000.0), 3).ToString("F3"));
                        byte ProecDelay = _rpack.Bytes[start++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((ProecDelay * 100).ToString());

                    }
                    break;
                case 0xD4://写基本参数配置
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
                case 0xD5://读基本参数配置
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

                        // 0xD5 fills FormCfg1[2] but is shown as step 4, while 0xD7 below fills
                        // FormCfg1[3] as step 3.
                        int start = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort Voltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((Voltage / 1000.0), 3).ToString("F3"));
                        ushort Voltage2 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((Voltage2 / 1000.0), 3).ToString("F3"));
                        ushort DVoltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((DVoltage / 1000.0), 3).ToString("F3"));
                        byte ProecDelay = _rpack.Bytes[start++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((ProecDelay * 100).ToString());

                    }
                    break;
                case 0xD6://写基本参数配置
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
                case 0xD7://读基本参数配置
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

                        int start = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort Voltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((Voltage / 1000.0), 3).ToString("F3"));
                        ushort Voltage2 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((Voltage2 / 1000.0), 3).ToString("F3"));
                        ushort DVoltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((DVoltage / 1000.0), 3).ToString("F3"));
                        byte ProecDelay = _rpack.Bytes[start++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((ProecDelay * 100).ToString());
                    }
                    break;
                case 0xD8://写基本参数配置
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
                case 0xD9://读基本参数配置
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

                        // Fills BmsCfgs[0]: an enable byte, two unsigned 16-bit values passed
                        // unscaled to Configs[0] and Configs[1], and a byte times 100 for
                        // Configs[2]. Bytes 00 00 64 00 0A 03 give disabled, 100, 10 and 300.
                        int start = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort Current = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Current);
                        ushort Time = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Time);
                        byte Recover = _rpack.Bytes[start++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(Recover * 100);
                    }
                    break;
                case 0xDA://写基本参数配置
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

                    }
                    break;
                case 0xDB://读基本参数配置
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

                        // Fills BmsCfgs[2] Configs[0] to [2]. The two values are read as signed
                        // and only their magnitudes are stored, so 0xFF 0x38 (-200) is stored as
                        // 200.
                        int start = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        short Current = (short)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Current));
                        short Current1 = (short)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Current1));
                        byte Recover = _rpack.Bytes[start++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Recover * 100);
                    }
                    break;
                case 0xDC://写基本参数配置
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
                    }
                    break;
                case 0xDD://读基本参数配置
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

                        // One frame carries two threshold groups that share the leading enable
                        // byte. The first three 16-bit values go to FormCfg2[0] and the next three
                        // to FormCfg2[2]. Each value is divided by 10, rounded to two decimals and
                        // offset by 273, so 0x0CA3 (3235) becomes 323.5 - 273 = "50.50".
                        int start = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort HT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((HT / 10.0), 2) - 273).ToString("F2"));
                        ushort HT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((HT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort HTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((HTR / 10.0), 2) - 273).ToString("F2"));

                        // The second group has no enable byte of its own and copies the first
                        // group's.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort LT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((LT / 10.0), 2) - 273).ToString("F2"));
                        ushort LT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((LT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort LTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((LTR / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE://写基本参数配置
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
                    }
                    break;
                case 0xDF://读基本参数配置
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

                        // Same layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3] with the
                        // shared enable flag.
                        int start = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort HT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((HT / 10.0), 2) - 273).ToString("F2"));
                        ushort HT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((HT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort HTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((HTR / 10.0), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort LT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((LT / 10.0), 2) - 273).ToString("F2"));
                        ushort LT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((LT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort LTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((LTR / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2://写基本参数配置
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

                    }
                    break;
                case 0xE3://读基本参数配置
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

                        // There is no enable byte here. A signed 16-bit value stores its magnitude
                        // in BmsCfgs[2].Configs[3], and a byte times 25 goes to Configs[4], so
                        // 0x04 gives 100.
                        int start = 0;
                        short Current = (short)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Current));
                        byte Recover = _rpack.Bytes[start++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Recover * 25);
                    }
                    break;
                case 0xE4://写基本参数配置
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
                case 0xE5://读基本参数配置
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
                        // A single byte times 25 fills BmsCfgs[2].Configs[5]; anything after it is
                        // not read.
                        int start = 0;
                        byte Recover = _rpack.Bytes[start];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Recover * 25);
                    }
                    break;
                case 0xA8://写基本参数配置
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
                    }
                    break;
                case 0xA0://读基本参数配置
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

                        // Two unsigned values: the first is divided by 1000 into
                        // BmsCfgs[3].Configs[2] and the second goes unscaled into Configs[3].
                        // Bytes 0D 48 00 1E give 3.4 and 30.
                        int start = 0;
                        ushort voltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);
                        ushort delay = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);



                    }
                    break;
                case 0xB5://写基本参数配置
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

                    }
                    break;
                case 0xb6://读基本参数配置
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
                        // Fills the other half of BmsCfgs[3], Configs[0] (divided by 1000) and
                        // Configs[1] (unscaled), mirroring 0xA0, which fills Configs[2] and
                        // Configs[3].
                        int start = 0;
                        ushort voltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000.0);
                        ushort voltageDifference = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(voltageDifference);


                    }
                    break;
                case 0xAE://写基本参数配置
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

                    }
                    break;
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
                        // Fills BmsCfgs[1] with a value divided by 1000 and an unscaled value. The
                        // trailing byte is stored as is, unlike the recovery bytes multiplied by
                        // 100 or 25 in other cases.
                        int start = 0;
                        ushort cutOffVoltage = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        ushort cutOffCurrent = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte Recover = _rpack.Bytes[start++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Recover);
                    }
                    break;
                case 0xE0://写基本参数配置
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
                    }
                    break;
                case 0xE1://读基本参数配置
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
                        // A single group of three temperature values with its own enable byte goes
                        // to FormCfg2[4], using the same divide-by-10 and minus-273 conversion.
                        int start = 0;
                        BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort HT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((HT / 10.0), 2) - 273).ToString("F2"));
                        ushort HT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((HT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort HTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((HTR / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write step: ShowExecuting is cleared on every reply here, not only on
                // error, and the progress text is emptied.
                case 0xE6://写基本参数配置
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
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                // Final read step: it clears ShowExecuting and the progress text. It then fills
                // FormCfg2[6] and, through the shared enable byte, FormCfg2[5], the reverse index
                // order of 0xDD and 0xDF.
                case 0xE7://读基本参数配置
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
                        BmsInstance.ReadStatu = "";

                        int start = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[start++] != 0x00) ? true : false;
                        ushort HT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((HT / 10.0), 2) - 273).ToString("F2"));
                        ushort HT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((HT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort HTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((HTR / 10.0), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort LT = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((LT / 10.0), 2) - 273).ToString("F2"));
                        ushort LT1 = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((LT1 / 10.0), 2) - 273).ToString("F2"));
                        ushort LTR = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((LTR / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Capacity reply: three unsigned 16-bit values, each multiplied by 10, so
                        // 03 E8 gives 10000. num is not examined, so success is flashed whenever a
                        // payload is present.
                        int start = 0;
                        ushort remainingCapacity = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        // SetValue is assigned here as a property, not called as a method as in
                        // the BmsCfgs cases.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        ushort fullCapacity = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        ushort designCapacity = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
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
                        // A single unsigned 16-bit value is stored unscaled in
                        // SystemCfgs[3].Configs[0].
                        int start = 0;
                        ushort startUpCurrent = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Only a payload of exactly 3 bytes is read, as CAN protocol, RS485 protocol and
                // mode values; any other length sets all three to -1.
                case 0xEB: //机柜用参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int start = 0;
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[start++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[start++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[start++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol lists: a count byte followed by that many serial bytes for CAN, then
                // the same for RS485. Bytes 02 05 07 01 09 give CAN serials 5 and 7 and RS485
                // serial 9. Items are appended to whatever the lists already hold, since this case
                // does not clear them.
                case 0x60: //协议列表
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int start = 0;
                        byte canProtocol = _rpack.Bytes[start++];
                        BmsInstance.CANProtocolNumber = canProtocol;
                        for (int i = 0; i < canProtocol; i++)
                        {
                            // Each serial byte becomes a new ProtocolItem; its name is filled in
                            // when a 0x61 reply matches that serial.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[start++]));
                        }

                        byte rs485Protocol = _rpack.Bytes[start++];
                        BmsInstance.RS485ProtocolNumber = rs485Protocol;
                        for (int i = 0; i < rs485Protocol; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[start++]));
                        }
                    }
                    break;
                // Protocol names for items already in a list. This case calls RestoreStatus but
                // never resets the TaskManager counters.
                case 0x61: //协议列表独立需求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        int start = 0;
                        byte nameCount = _rpack.Bytes[start++];

                        // PACKCOMMAND[0] chooses the decoding: 0x00 means ASCII names, and
                        // anything else means raw bytes with encoding detection.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0x00;
                        // The name count must equal PACKCOMMAND[2]; otherwise the whole frame is
                        // ignored and no names change.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] of 0x01 selects the RS485 list, and any other value
                            // selects the CAN list.
                            var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // Each entry is a protocol serial byte followed by its NUL-terminated
                            // name. The terminator is consumed, so start lands on the next serial.
                            // A name without a terminator runs to the end of the payload.
                            for (int i = 0; i < nameCount; i++)
                            {
                                byte protocolNumber = _rpack.Bytes[start++];
                                string name = "";
                                if (isAscii)
                                {
                                    // The ASCII path decodes one byte at a time and stops at the
                                    // first NUL or at the end of the payload.
                                    while(start < _rpack.Bytes.Length) 
                                    {
                                        string letter = Encoding.ASCII.GetString(_rpack.Bytes, start++, 1);
                                        if (letter == "\0") break; // 遇到 0 号字符就退出循环
                                        name += letter;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (start < _rpack.Bytes.Length)
                                    {
                                        byte letter = _rpack.Bytes[start++];
                                        if (letter == 0) break; // 遇到 0 号字符就退出循环
                                        nameBytes.Add(letter);
                                    }
                                    // Non-ASCII names pick their decoder from the first byte. A
                                    // hex string starting with "E" means a first byte from 0xE0 to
                                    // 0xEF, which is decoded as UTF-8. Anything else, including an
                                    // empty name, goes to GB2312. A first byte of 0xE5 selects
                                    // UTF-8, while 0xC4 selects GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }

                                // Names are matched by ProtocolSerial, and a serial that is not in
                                // the chosen list is skipped without error.
                                var item = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                // Selected protocols: a 2-byte payload holds the CAN and RS485 serials, which a
                // linear search turns into list positions. With CAN serials 5 and 7 in the list
                // and a CAN byte of 7, CanProtocol becomes 1. A serial missing from its list
                // leaves that setting unchanged.
                case 0x62: //3种序号
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int start = 0;
                        if (_rpack.Bytes.Length == 2)
                        {
                            byte canSerial = _rpack.Bytes[start++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = _rpack.Bytes[start++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            // Mode is set to -2 on both paths here, whereas the 0xEB case uses -1.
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
                // Network module info. A nonzero num flashes the error and returns. Otherwise the
                // first payload byte is a status: 1 means fields follow, 0 shows the unsupported
                // flag and any other value the error flag. TimeOutTimes is not reset in this case.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        int start = 0;
                        // After this status byte start is 1, so the mode byte below is payload
                        // byte 1.
                        switch (_rpack.Bytes[start++])
                        {
                            case 1:
                                {
                                    // Mode values 0 to 4 map to resource strings; any other value
                                    // shows the literal "Unknown" instead of a resource lookup.
                                    switch (_rpack.Bytes[start++]) //工作模式
                                    {
                                        case 0x00:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                            break;
                                        case 0x01:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                            break;
                                        case 0x02:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                            break;
                                        case 0x03:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                            break;
                                        case 0x04:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                            break;
                                        default:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                            break;
                                    }

                                    byte[] macValue = new byte[6];
                                    // The six bytes are rendered as upper-case hex with the
                                    // separators removed, so 0A 1B ... gives "0A1B...".
                                    Array.Copy(_rpack.Bytes, start, macValue, 0, 6); // 拷贝 MAC 地址字节
                                    string macHexString = BitConverter.ToString(macValue).Replace("-", "");// MAC 地址转换为十六进制字符串
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macHexString;
                                    start += 6;

                                    // The remaining text fields are length-prefixed: a length
                                    // byte, then that many ASCII bytes, and start moves past them
                                    // before the next length is read.
                                    byte codeLen = _rpack.Bytes[start++];
                                    // code, Sn and ver drop NULs and trim only leading and
                                    // trailing whitespace, while sver below removes every space.
                                    string code = Encoding.ASCII.GetString(_rpack.Bytes, start, codeLen).Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = code;
                                    start += codeLen;

                                    byte SnLen = _rpack.Bytes[start++];
                                    string Sn = Encoding.ASCII.GetString(_rpack.Bytes, start, SnLen).Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = Sn;
                                    start += SnLen;

                                    // The pair value is a single byte shown as its decimal number,
                                    // with no length prefix.
                                    byte pair = _rpack.Bytes[start++];
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = pair.ToString();

                                    byte verLen = _rpack.Bytes[start++];
                                    string ver = Encoding.ASCII.GetString(_rpack.Bytes, start, verLen).Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ver;
                                    start +=  verLen;

                                    byte sverLen = _rpack.Bytes[start++];
                                    string sver = Encoding.ASCII.GetString(_rpack.Bytes, start, sverLen).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = sver;
                                    // Success is flashed only after every field has been parsed
                                    // and stored.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                break;
                            case 0:
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                break;
                            default:
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                                break;
                        }
                    }
                    break;
                // Single text value: status byte 1 is followed by a length byte and that many
                // ASCII bytes, with NULs and spaces removed. TimeOutTimes is not reset here
                // either.
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        int start = 0;
                        if (_rpack.Bytes[start++] == 1)
                        {
                            byte byteLen = _rpack.Bytes[start++];
                            string dms = Encoding.ASCII.GetString(_rpack.Bytes, start, byteLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = dms;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            // Bytes[0] is the status byte already read above, so 0 shows the
                            // unsupported flag and any other value the error flag.
                            if (_rpack.Bytes[0] == 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                // MCU status: two flag bytes and a big-endian unsigned 16-bit counter shown as
                // decimal text, so 01 2C gives "300".
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        int start = 0;
                        // A 0 byte selects the "external" label and any other value "internal".
                        BmsInstance.MCUFreqClockType = _rpack.Bytes[start++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal"); //MCU频率选择

                        // Likewise, 0 means normal and any nonzero value abnormal.
                        BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[start++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal"); //串口发送异常
                        ushort mcuOperatingTime = (ushort)((_rpack.Bytes[start++] << 8) + _rpack.Bytes[start++]);//内部MCU运行时间
                        BmsInstance.InternalMCUOperatingTime = mcuOperatingTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // RestoreStatus runs for any non-null payload, whatever the status.
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num falls through to the outer break with no feedback beyond
                        // RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            // Feedback is given only for payloads longer than 25 bytes whose first
                            // byte is 0xE5; other payloads get none.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                byte[] successMessage = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes are compared byte by byte against the fixed
                                // table. A match flashes success and any difference flashes the
                                // error.
                                if (_rpack.Bytes.Take(25).SequenceEqual(successMessage))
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
                                break;
                            }
                        }
                    }
                    break;
                // Any other command code. A nonzero num restores status, flashes the error and
                // returns without touching the counters. A zero num resets the counters and
                // flashes success. A null payload does nothing at all.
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
                            return;
                        }
                        // Counters are reset only after the status check passes, so a failed reply
                        // to an unlisted command leaves them unchanged.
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
