/*
 * Decodes response frames from a battery management unit on this RS-232 protocol variant and
 * writes the results into the shared BmsInstance model that the monitoring and settings views
 * read. AnalyseData switches on the command byte of each received pack, parses its payload as
 * big-endian fields, scales the values and stores them in MonitoringData, PackStates, the config
 * collections or DMParameter. Changes to bound collections and notices go through
 * DispatcherHelper, and transient flags such as ShowSuccess and ShowErr are raised briefly on
 * thread-pool tasks. Most branches call GlobalMaster.RestoreStatus once a frame is accepted. The
 * 0x64, 0x66, 0x67, 0x68 and 0x80 branches instead reset TaskManager's communication counter for
 * the selected pack and set Analysed. GenSystemSettingPack supplies the settings pages that
 * several of these branches write into.
 */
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
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// HS001_UN_DATA_V35协议
    /// </summary>
    public partial class HS001_PC_232_BP_UN_DATA_V35 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base class builds its collection first and WithB35Pages receives it complete.
            // The 0x64, 0x66 and 0x67 branches of AnalyseData write into SystemCfgs[8] through
            // SystemCfgs[11], so those entries must already exist before any such response
            // arrives, or the indexing there throws.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Handles one received pack by switching on its command byte. Payload offsets start at 0
        /// of _rpack.Bytes. A 16-bit field is built as (first &lt;&lt; 8) + second; C# evaluates
        /// operands left to right, so in data[index++] &lt;&lt; 8 the first byte read becomes the
        /// high byte. Branches return once they have handled a frame. When Bytes is null or a
        /// length test fails they fall to break without restoring status, and the caller sees
        /// nothing changed except, in some branches, the error counter.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // Reply to a toggle or set command. A num of 9 is reported to the user as a
                // failure in a warning notice. Any other num restores status and flashes the
                // success flag.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice is a UI element, so it is queued onto the dispatcher instead of
                        // being shown from the thread that received the frame.
                        DispatcherHelper.CheckBeginInvokeOnUI(delegate
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Raises ShowSuccess for one second on a thread-pool task, so the Sleep
                        // never blocks the receive path. The same fire-and-forget pattern is used
                        // for every ShowSuccess, ShowErr and ShowUnSup flash below. Because
                        // nothing awaits the task, two quick replies can overlap, and the earlier
                        // task may lower the flag while the later one still expects it raised.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    return;
                // Accepts the identification reply only when it carries 20 bytes or more. A
                // shorter or null payload falls through to break, so status is not restored and
                // OldProtocol keeps its previous value.
                case 0x00:// Recognize_BP_V20
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, then every NUL and every space is
                        // removed, including those in the middle. For example "AB 12\0\0" becomes
                        // "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        return;
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed to InitPACKS. RestoreStatus runs
                        // after it, so a throw inside InitPACKS leaves status unrestored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                        return;
                    }
                    break;
                // Analog telemetry for the currently selected pack. The values are checked for
                // plausibility, scaled into MonitoringData[SelectPack - 1], and the cell and
                // temperature lists are rebuilt on the UI thread.
                case 0x42:// Get_Analog_Data
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the bytes using the frame's address and InfoLen. Only
                        // packs[0] is read below, whatever the address.
                        Interface.PACKAnalog pack = new Interface.PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (pack != null && pack.packs[0] != null)
                        {
                            // Plausibility check. The cell voltages are summed and the sum must
                            // lie within 80% to 120% of the reported pack voltage. For a pack
                            // value of 52000 the accepted sum is 41600 to 62400; a sum of 40000
                            // rejects the whole frame.
                            double total = 0;
                            // CurrentAdr is written before the plausibility check, so a frame that
                            // is later rejected still updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double d in pack.packs[0].SingleBatteryVoltages)
                            {
                                total += d;
                            }
                            if (total < (pack.packs[0].PackAllVoltage * 0.8) || total > (pack.packs[0].PackAllVoltage * 1.2))
                            {
                                // Logging is optional and controlled by SysConfig.Log. errIndex is
                                // counted whether or not anything is logged.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame only increments TaskManager.errIndex. It
                                // returns without RestoreStatus, so none of the monitoring fields
                                // below change.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // All fields go to slot SelectPack - 1, which treats SelectPack as
                            // 1-based and requires it to be at least 1. Pack voltage is divided by
                            // 1000 and current by 100. For example 52000 becomes 52.0 and 1550
                            // becomes 15.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[0].Cycles;
                            // Remaining and full capacity are copied unscaled. The 0xa1 record
                            // parser multiplies its capacity fields by 10, so the two paths differ
                            // in scale.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values: 1000 for voltage and 100 for current.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[0].IndependentCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pack.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pack.packs[0].AllRemainingCapacity;

                            // With BatteryNum 0 the cell list, the max/min fields and the voltage
                            // difference all keep their earlier values.
                            if (pack.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection bound to the view, so
                                // it is rebuilt on the dispatcher. MvvmLight's
                                // CheckBeginInvokeOnUI runs the code at once when already on the
                                // UI thread and otherwise queues it, so the max/min fields below
                                // may be written before the list is rebuilt.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // An existing list is read first so that each cell's Alarm and
                                    // IsBalanced, set by earlier 0x44 frames, can be carried into
                                    // the rebuilt entries.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalanceds = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage sbv in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(sbv.Alarm);
                                            isBalanceds.Add(sbv.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are carried over only when the new cell
                                            // count does not exceed the old one; otherwise every
                                            // cell restarts with alarm 0 and not balanced. For
                                            // example, 16 old cells and BatteryNum 16 keep all
                                            // flags, BatteryNum 15 keeps the first 15, and
                                            // BatteryNum 17 resets all of them. The cells are
                                            // numbered from 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i], pack.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, pack.packs[0].BatteryNum <= isBalanceds.Count ? isBalanceds[i] : false, false));
                                        }

                                    }
                                    else
                                    {
                                        // With no previous list there are no flags to keep, so the
                                        // constructor without alarm and balance arguments is used.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Max and min come straight from the parsed array on the calling
                                // thread and do not wait for the queued UI rebuild.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, and 1 is
                                // added to make it a 1-based cell number. For voltages {3300,
                                // 3350, 3350} the maximum index is 2 and the minimum index is 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // Uses the two fields just stored. With a maximum of 3350 and a
                                // minimum of 3300 the stored difference is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }
                            // With TemperatureNum 0 the temperature list keeps its previous
                            // entries.
                            if (pack.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, previous temperature alarms are kept
                                    // per index whenever i is below the old count. If the count
                                    // grows from 4 to 6, entries 0 to 3 keep their alarms and
                                    // entries 4 and 5 start at 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo sbv in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(sbv.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two probes are labelled MOS and ambient,
                                            // and the rest are numbered. With 6 probes, indexes 0
                                            // to 3 become header+1 through header+4, index 4 is
                                            // MOS and index 5 is ambient. With a single probe,
                                            // index 0 matches TemperatureNum - 1 and is labelled
                                            // ambient only. With two probes the pair is MOS and
                                            // ambient.
                                            if (i < pack.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value has 2730 subtracted, is scaled by
                                                // 0.1 and is rounded to one decimal. A raw 2980
                                                // gives (2980 - 2730) × 0.1 = 25.0, and a raw 2700
                                                // gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((pack.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((pack.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((pack.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < alarms.Count() ? alarms[i] : 0));

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The fresh-list path uses the same labels and conversion
                                        // but the constructor without an alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                        {

                                            if (i < pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((pack.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((pack.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((pack.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is set to the same slot object that was just
                            // updated, so views bound to it see the new values. RestoreStatus
                            // follows only on this accepted path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                            return;
                        }
                        else
                        {
                            // This is reached when PACKAnalog yields no first pack. The frame is
                            // logged as a length error and counted in errIndex like a failed
                            // plausibility check.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                // Alarm and status frame. It fills cell and temperature alarms, balance flags, the
                // PackStates bits and the fault, protection and warning text for the selected
                // pack. Any exception inside is logged and counted, not thrown.
                case 0x44://BP_UN_DATA_V35
                    if (_rpack.Bytes != null)
                    {
                        try
                        {

                            // PACKAlarms is built from the same bytes, address and InfoLen. A
                            // missing first pack is logged and counted, as in 0x42.
                            Interface.PACKAlarms pack = new Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pack == null || pack.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // VAlarm receives the pack-voltage alarm value from this frame
                            // directly.
                            BmsInstance.VAlarm = pack.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are turned into a per-cell array by
                            // BalancedStatus2Array, and the loop below reads it by cell index.
                            bool[] balanced = BalancedStatus2Array(new byte[2] { pack.packs[0].EqualisationStates1, pack.packs[0].EqualisationStates2 });
                            // Cell alarms are applied only when the existing list has exactly as
                            // many entries as the frame has alarms. A 0x44 reply that arrives
                            // before any 0x42 has built the list changes no cell.
                            if (pack.packs[0].SingleBatteryAlarms!=null&&BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < pack.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.packs[0].SingleBatteryAlarms[i];
                                    // balanced[i] is read for every cell. An array shorter than
                                    // the cell count throws here, and the catch below then logs
                                    // and counts the frame.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }

                            // Temperature alarms follow the same rule: they are written only when
                            // the list length equals the number of temperature alarms.
                            if (pack.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < pack.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.packs[0].TemperatureAlarms[i];
                                }
                            }
                            //SOC
                            BmsInstance.PackStates.FullyCharge = (pack.packs[0].ProtectStates2 & 0x80) == 0x80;
                            //BMS蓝牙状态和WIFI
                            BmsInstance.PackStates.BTStatus = (pack.packs[0].ProtectStates3 & 1) == 1;
                            // ProtectStates3 bit 0 drives the Bluetooth flag and bit 1 drives the
                            // WiFi flag. FullyCharge above comes from bit 0x80 of ProtectStates2.
                            BmsInstance.PackStates.WIFIStatus = (pack.packs[0].ProtectStates3 & 2) == 2;
                            //充放电MOSFET状态
                            BmsInstance.PackStates.UpdateChargeMOSState((pack.packs[0].InstructionsStates & 0x02) == 0x02 ? true : false);
                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin, 0x01 Limit. In ControlStates, 0x40 is system lock
                            // and 0x01 is beep. The LED-alarm and limit enables are inverted, so
                            // bits 0x20 and 0x10 set mean disabled.
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pack.packs[0].InstructionsStates & 0x04) == 0x04 ? true : false);
                            //加热状态使能状态
                            BmsInstance.PackStates.UpdateHeaterEnable((pack.packs[0].InstructionsStates & 0x80) == 0x80 ? true : false);
                            //电池簇ACIN状态指示
                            BmsInstance.PackStates.ACin = (pack.packs[0].InstructionsStates & 0x20) == 0x20 ? true : false;
                            //电池簇LIMIT状态指示
                            BmsInstance.PackStates.Limit = (pack.packs[0].InstructionsStates & 0x01) == 0x01 ? true : false;
                            //除能状态
                            BmsInstance.PackStates.UpdateSystemLockEnable((pack.packs[0].ControlStates & 0x40) == 0x40 ? true : false);
                            // The charge and discharge direction flags come from the sign of
                            // SelectCurrent as stored by the latest 0x42 frame, not from this
                            // frame. A current of exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            //指示灯告警状态
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pack.packs[0].ControlStates & 0x20) == 0x20 ? true : false));
                            //电池簇LIMIT功能除能状态
                            BmsInstance.PackStates.UpdateLimitEnable(!((pack.packs[0].ControlStates & 0x10) == 0x10 ? true : false));
                            //BEEP报警使能状态
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.packs[0].ControlStates & 0x01) == 0x01 ? true : false);
                            //4BMS故障状态
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.packs[0].ErrStates, pack.packs[0].ErrStates2);

                            //BMS保护状
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.packs[0].ProtectStates1, pack.packs[0].ProtectStates2, pack.packs[0].InstructionsStates, pack.packs[0].ProtectStates3);

                            //BMS警告状态
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.packs[0].AlarmStates1, pack.packs[0].AlarmStates2);

                            // The Current* properties mirror the per-pack arrays for the selected
                            // pack, so views bound to them see the values just stored.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // One-shot initialisation. The first 0x44 frame after DefaultStatus is
                            // set copies ControlStates bit 0x08, inverted, into the system config
                            // "0x99_0809" and then clears the flag. Later frames leave that
                            // setting alone until DefaultStatus is set again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.packs[0].ControlStates & 0x08) == 0x08 ? true : false);
                                DefaultStatus = false;
                            }
                            // RestoreStatus is reached only after every assignment above succeeds.
                            // The catch path returns without it.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            // Any exception here, such as a short frame or an out-of-range
                            // SelectPack, is written to the log with its details when logging is
                            // on and always counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                // The software version reply reads a fixed 20 bytes from offset 0. The payload
                // therefore needs at least 20 bytes; this branch has no try block, so a shorter
                // one throws out of AnalyseData.
                case 0xc1:// Send_MCU_Info
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Strips all NUL and space characters, so padding disappears and so do any
                        // spaces inside the version text.
                        string type = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = type;
                        return;
                    }
                    break;
                // The payload splits into two parts: the last 10 bytes are the hardware version
                // and everything before them is the software version.
                case 0xc6:// Get_PACE_Software_Version_PMF_Reserved
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // For a 30-byte payload, PACKIndex is 20, so bytes 0 to 19 form the
                        // software version and bytes 20 to 29 the hardware version. The payload
                        // needs at least 10 bytes; fewer makes the first count negative and
                        // GetString throws.
                        int PACKIndex = _rpack.Bytes.Length - 10;
                        string pacestype = Encoding.ASCII.GetString(_rpack.Bytes, 0, PACKIndex).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = pacestype;
                        string hardtype = Encoding.ASCII.GetString(_rpack.Bytes, PACKIndex, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardtype;


                        return;
                    }
                    break;

                // BMS and PACK information reply. The first 20 characters belong to BMSInfo and
                // any further characters, up to InfoLen / 2, belong to PACKInfo.
                case 0xc2:// Get_MCU_Info

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // len is half of InfoLen. For example, an InfoLen of 80 gives len 40:
                        // characters 0 to 19 go to sBMSInfo and characters 20 to 39 go to
                        // sPACKInfo.
                        int len = _rpack.InfoLen / 2;
                        bool bHasPACKInfo = false;
                        int packLen = len - 20;
                        string sBMSInfo = string.Empty;
                        string sPACKInfo = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            // Each character is taken by decoding the whole payload as ASCII and
                            // picking position i. The payload must therefore hold at least len
                            // bytes, or Substring throws.
                            if (i <= 19)
                            {
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                sBMSInfo += s;
                            }
                            else
                            {
                                // Any index past 19 marks that PACK information is present, even
                                // if it later turns out to be all NULs or spaces.
                                bHasPACKInfo = true;
                                if (i - 20 < packLen)
                                {
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    sPACKInfo += s;
                                }
                            }
                        }
                        sBMSInfo = sBMSInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is overwritten only when len exceeds 20. Otherwise it keeps its
                        // previous value, while BMSInfo is replaced every time.
                        if (bHasPACKInfo)
                        {
                            sPACKInfo = sPACKInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = sPACKInfo;
                        }
                        BmsInstance.BMSInfo = sBMSInfo;
                        return;
                    }
                    break;
                // One stored history record per frame, appended to BoardData. An empty payload
                // ends the record read, and a null payload or any parse exception clears
                // IsReadBoardRecords.
                case 0xa1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A zero-length payload is the end of the record stream.
                        // IsReadBoardRecords is cleared after status has been restored.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] sfData = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // PackNo is fixed at 1 for every record from this command.
                            data.PackNo = 1;
                            int offsetPos = 0;
                            string DateTime = String.Empty;
                            // The timestamp is built from six bytes in order: year, month, day,
                            // hour, minute, second. The year byte has 2000 added, and the other
                            // fields are not zero-padded, so a month byte of 3 appears as "3". The
                            // 0xb1 branch pads the same fields to two digits.
                            DateTime += (sfData[offsetPos++] + 2000).ToString();
                            DateTime += "-";
                            DateTime += sfData[offsetPos++].ToString();
                            DateTime += "-";
                            DateTime += sfData[offsetPos++].ToString();
                            DateTime += " ";
                            DateTime += sfData[offsetPos++].ToString();
                            DateTime += ":";
                            DateTime += sfData[offsetPos++].ToString();
                            DateTime += ":";
                            DateTime += sfData[offsetPos++].ToString();
                            data.DataTime = DateTime;
                            // Index is the BoardData count plus one at parse time. The record
                            // itself is added later on the dispatcher.
                            data.Index = BmsInstance.BoardData.Count() + 1;


                            //单体数量
                            int bmsCount = sfData[offsetPos++];
                            // A one-byte count is followed by that many 16-bit cell voltages. A
                            // count byte of 16 consumes 32 bytes.
                            for (int i = 0; i < bmsCount; i++)
                            {
                                data.SingleBMSVoltages.Add((UInt16)((sfData[offsetPos++] << 8) + sfData[offsetPos++]));
                            }
                            //温度数量
                            int temCount = sfData[offsetPos++];
                            for (int i = 0; i < temCount; i++)
                            {
                                // Each temperature is a 16-bit value minus 2730, divided by 10. A
                                // raw 2980 becomes 25.0.
                                UInt16 uiTEM = (UInt16)((sfData[offsetPos++] << 8) + sfData[offsetPos++]);
                                double key = (uiTEM - 2730) / 10d;
                                data.Temperatures.Add(key);
                            }
                            // Current is cast to short before dividing by 100, so it keeps its
                            // sign. The bytes FF 38 give -200, which is stored as -2.0.
                            data.Current = (short)((sfData[offsetPos++] << 8) + sfData[offsetPos++]) / 100d;
                            //总压
                            data.TotalVoltage = (ushort)((sfData[offsetPos++] << 8) + sfData[offsetPos++]) / 1000d;
                            // Both capacity fields are multiplied by 10, so a raw 500 is stored as
                            // 5000.
                            data.RemainingCapacity = (ushort)((sfData[offsetPos++] << 8) + sfData[offsetPos++]) * 10;
                            data.FullCapacity = (ushort)((sfData[offsetPos++] << 8) + sfData[offsetPos++]) * 10;

                            // SOC is remaining over full times 100, rounded to a whole number and
                            // clamped to 0 to 100. For remaining 5000 and full 10000 it is 50.
                            // With full 0, a nonzero remaining gives infinity, which is clamped to
                            // 100, while 0 over 0 gives NaN, which neither clamp changes.
                            double soc = Math.Round((data.RemainingCapacity / (double)(data.FullCapacity)) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes are read in a fixed order; their roles are decided
                            // by the message builders below, not by the variable names.
                            byte iAdr = sfData[offsetPos++];
                            byte iWarnnning1 = sfData[offsetPos++];
                            byte iWarnnning2 = sfData[offsetPos++];
                            byte iProtect1 = sfData[offsetPos++];
                            byte iProtect2 = sfData[offsetPos++];
                            byte iProtect3 = 0;
                            // The sixth status byte is read only if the payload still holds a byte
                            // at offsetPos. Shorter records leave it 0.
                            if (sfData.Count() >= offsetPos + 1)
                            {
                                iProtect3 = sfData[offsetPos++];
                            }

                            // Two positions are skipped without any length check. The optional
                            // reads that follow then simply find no bytes left and keep their
                            // default of 0.
                            offsetPos++;//byte			CHK;校验值	

                            offsetPos++;//byte			END;包尾	

                            byte supend = 0;//byte			SuppendENDByte;补充包尾
                            // The four trailing bytes are each optional and read in this order:
                            // supend, fan, recordingStatus, CalibrationStatus. A record that ends
                            // early keeps 0 for all the missing ones.
                            if (sfData.Count() >= offsetPos + 1)
                            {
                                supend = sfData[offsetPos++];
                            }

                            //byte			FanOpen;	风扇开关
                            byte fan = 0;
                            if (sfData.Count() >= offsetPos + 1)
                            {
                                fan = sfData[offsetPos++];
                            }

                            byte recordingStatus = 0;
                            if (sfData.Count() >= offsetPos + 1)
                            {
                                recordingStatus = sfData[offsetPos++];
                            }
                            byte CalibrationStatus = 0;
                            if (sfData.Count() >= offsetPos + 1)
                            {
                                CalibrationStatus = sfData[offsetPos++];
                            }
                            // Max and Min throw on an empty list, so a record with a cell count of
                            // 0 ends in the catch block, which clears IsReadBoardRecords.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

               
                            // Assembles the text columns: iWarnnning2, supend and fan feed
                            // GetFaultStr; iAdr, iWarnnning1 and iProtect3 feed GetProtectStr with
                            // null as the fourth argument; iProtect1 and iProtect2 feed
                            // GetAlarmStr; the two status bytes feed GetStatusStr.
                            data.ErrMsg = GetFaultStr(iWarnnning2, supend, fan);
                            data.ProtectMsg = GetProtectStr(iAdr, iWarnnning1, iProtect3, null);
                            data.WarnningMsg = GetAlarmStr(iProtect1, iProtect2);
                            data.RecordReason = GetStatusStr(recordingStatus, CalibrationStatus);
                            // Until isGenedSaveRecordsCloumn is set, each record asks the view
                            // through the Messenger token "GenBoardColumn" to build columns for
                            // its cell and temperature counts. This happens before the record is
                            // added.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the view, so the add and the "ScrollLast1"
                            // message run on the dispatcher. The scroll request therefore follows
                            // the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any exception while parsing, such as a record shorter than its
                            // counts imply, stops the record read instead of propagating. Status
                            // was already restored above.
                            BmsInstance.IsReadBoardRecords = false;
                        }

                    }
                    else
                    {
                        // A null payload also ends the record read. It returns without restoring
                        // status.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // Device clock reply. It uses the same six-byte layout as the 0xa1 timestamp, but
                // every field after the year is padded to two digits with "D2", so a month byte of
                // 3 appears as "03".
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] data = _rpack.Bytes;
                        string DateTime = String.Empty;
                        DateTime += (data[0] + 2000).ToString();
                        DateTime += "-";
                        DateTime += (data[1]).ToString("D2");
                        DateTime += "-";
                        DateTime += (data[2]).ToString("D2");
                        DateTime += " ";
                        DateTime += (data[3]).ToString("D2");
                        DateTime += ":";
                        DateTime += (data[4]).ToString("D2");
                        DateTime += ":";
                        DateTime += (data[5]).ToString("D2");
                        BmsInstance.BMSTime = DateTime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;
                // Write acknowledgement for step 1 of the 15-step configuration sequence. A
                // nonzero num flashes the error flag for two seconds, but the step label is still
                // advanced.
                case 0xd0:// Set_Analog_Conifg		BP_UN_DATA_V35
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if(_rpack.num!=0)
                        {
                            // On failure the executing indicator is dropped and ShowErr is raised
                            // for two seconds on a background task. The method itself returns at
                            // once.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // ReadStatu shows the localized "Writing" text followed by the step
                        // number. The step numbers follow the sequence order, not the order of the
                        // command codes.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        return;
                    }
                    break;
                // Read reply for step 1. Layout: an enable byte, three 16-bit values for warning,
                // protection and recovery, and one delay byte. It fills FormCfg1[0].
                case 0xd1:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        // The voltage thresholds are divided by 1000 and shown with three
                        // decimals, so a raw 3650 becomes "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(iSetting / 1000d, 3).ToString("F3"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(iStart / 1000d, 3).ToString("F3"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(iRecover / 1000d, 3).ToString("F3"));
                        byte delay = data[index++];
                        // The delay byte is multiplied by 100, so a byte of 10 is shown as "1000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());

                        return;
                    }
                    break;
                // Write acknowledgement for step 2. It updates status the same way as the 0xd0
                // branch.
                case 0xd2:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 2. It has the 0xd1 layout and scaling and fills FormCfg1[1].
                case 0xd3:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        // As with 0xd1, a raw 2800 becomes "2.800".
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(iSetting / 1000d, 3).ToString("F3"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(iStart / 1000d, 3).ToString("F3"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(iRecover / 1000d, 3).ToString("F3"));
                        byte delay = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());

                        return;
                    }
                    break;
                // Write acknowledgement labelled as step 4, although its command code comes before
                // the one labelled step 3.
                case 0xd4:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply labelled step 4. It has the 0xd1 layout and scaling and fills
                // FormCfg1[2].
                case 0xd5:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(iSetting / 1000d, 3).ToString("F3"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(iStart / 1000d, 3).ToString("F3"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(iRecover / 1000d, 3).ToString("F3"));
                        byte delay = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());

                        return;
                    }
                    break;
                // Write acknowledgement labelled step 3.
                case 0xd6:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply labelled step 3. It has the 0xd1 layout and scaling and fills
                // FormCfg1[3].
                case 0xd7:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(iSetting / 1000d, 3).ToString("F3"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(iStart / 1000d, 3).ToString("F3"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(iRecover / 1000d, 3).ToString("F3"));
                        byte delay = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());

                        return;
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xd8:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 5. Layout: an enable byte, two 16-bit values and one delay
                // byte, written into BmsCfgs[0]. The two values are stored unscaled.
                case 0xd9:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(iSetting);
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(iStart);
                        byte delay = data[index++];
                        // The delay byte is multiplied by 100, as in the FormCfg1 readers, so a
                        // byte of 5 becomes 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);

                        return;
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xda:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 6. It fills BmsCfgs[2] with the same layout as 0xd9, but the
                // values are signed.
                case 0xdb:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
                        // The two bytes are read as a signed short and stored as an absolute
                        // value. FF 9C gives -100, which is stored as 100; 00 64 also gives 100.
                        short iSetting = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(iSetting));
                        short iStart = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(iStart));
                        byte delay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        return;
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xdc:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 9. One enable byte is followed by two groups of three 16-bit
                // temperature values. The first group fills FormCfg2[0] and the second fills
                // FormCfg2[2]; there is no delay byte.
                case 0xdd:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        // Temperature thresholds are divided by 10, rounded to two decimals, and
                        // then 273 is subtracted. A raw 3230 becomes 323.0 - 273 = "50.00", and a
                        // raw 2530 becomes "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));
                        // The second group has no enable byte of its own, so FormCfg2[2] copies
                        // the enable state just read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));
                        return;
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xde:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 10. It has the 0xdd layout: the first group fills
                // FormCfg2[1], and FormCfg2[3] shares its enable state and takes the second group.
                case 0xdf:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));
                        return;
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xe2:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 7. One signed 16-bit value is stored as an absolute value in
                // BmsCfgs[2].Configs[3], and one delay byte goes to Configs[4].
                case 0xe3:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        short iSetting = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(iSetting));
                        byte delay = data[index++];
                        // This delay uses a factor of 25, not 100, so a byte of 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);

                        return;
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xe4:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 11. Only the first byte is read; it is multiplied by 25 and
                // stored in BmsCfgs[2].Configs[5]. A byte of 8 gives 200.
                case 0xe5:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        byte delay = data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);

                        return;
                    }
                    break;
                // Write acknowledgement for step 13.
                case 0xa8:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 13. It fills BmsCfgs[3].Configs[2] and [3], the same group
                // that 0xb6 fills at positions 0 and 1.
                case 0xa0:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 chargerVoltage = (UInt16)((data[index++] << 8) + data[index++]);
                        // The first value is divided by 1000, so 54000 becomes 54.0. The second
                        // value is stored unscaled.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(chargerVoltage / 1000d);
                        UInt16 chargerCurrent = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(chargerCurrent);

                        return;
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xb5:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 12. It has the same layout as 0xa0 but fills
                // BmsCfgs[3].Configs[0] and [1].
                case 0xb6:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 chargerVoltage = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)chargerVoltage / 1000d);
                        UInt16 chargerCurrent = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(chargerCurrent);

                        return;
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xae:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 8. A voltage divided by 1000, a current stored unscaled and
                // one state byte fill BmsCfgs[1].Configs[0] to [2].
                case 0xaf:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 chargerVoltage = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)chargerVoltage / 1000d);
                        UInt16 chargerCurrent = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(chargerCurrent);
                        byte chargerState = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(chargerState);

                        return;
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xe0:// Set_Analog_Conifg		BP_UN_DATA_V35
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
                        return;
                    }
                    break;
                // Read reply for step 14. It has a single enable byte and one group of three
                // temperature values, converted as in 0xdd, and fills FormCfg2[4].
                case 0xe1:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));
                        return;
                    }
                    break;
                // Write acknowledgement for the last step. It clears ShowExecuting and empties
                // ReadStatu whether or not num reports a failure.
                case 0xe6:// Set_Analog_Conifg		BP_UN_DATA_V35
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = string.Empty;
                        return;
                    }
                    break;
                // Read reply for the last step. It ends the read sequence by clearing
                // ShowExecuting and ReadStatu, then fills FormCfg2[6] and then FormCfg2[5].
                case 0xe7:// Get_Analog_Conifg		BP_UN_DATA_V35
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0;
                        UInt16 iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        UInt16 iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        UInt16 iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));
                        // Here the first group goes to FormCfg2[6], and FormCfg2[5] takes the
                        // second group and copies that enable state. This is the reverse of the
                        // index order used in 0xdd and 0xdf.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        iSetting = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(iSetting / 10d, 2) - 273).ToString("F2"));
                        iStart = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(iStart / 10d, 2) - 273).ToString("F2"));
                        iRecover = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(iRecover / 10d, 2) - 273).ToString("F2"));

                        return;
                    }
                    break;
                // Three 16-bit values, each multiplied by 10, fill SystemCfgs[5].Configs[0] to
                // [2]. A raw 150 becomes 1500.
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 iVest = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = iVest * 10;
                        UInt16 iNew = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = iNew * 10;
                        UInt16 iNewest = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = iNewest * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;
                // One 16-bit value is stored unscaled in SystemCfgs[3].Configs[0], followed by the
                // success flash.
                case 0xed://气压校准上下限
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 iVest = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = iVest;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;
                // Exactly three bytes are expected: the CAN protocol, the RS-485 protocol and the
                // mode. Any other length sets all three to -1.
                case 0xeb://运维参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
                            BmsInstance.ProtocolSetting.Mode = data[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                        return;
                    }
                    break;
                // The payload lists the available protocols as a count byte followed by that many
                // serial bytes, first for CAN and then for RS-485. The counts are stored, and the
                // items are appended without clearing either list here.
                case 0x60://读取485协议列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        int CNumber = data[index++];
                        BmsInstance.CANProtocolNumber = (byte)CNumber;
                        for (int i = 0; i < CNumber; i++)
                        {
                            // ProtocolItem is built from its serial only. Names are filled in
                            // later by 0x61 replies.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                        int RNumber = data[index++];
                        BmsInstance.RS485ProtocolNumber = (byte)RNumber;
                        for (int i = 0; i < RNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                        return;
                    }
                    break;
                // Protocol name reply. The first byte is a count. Each entry is a serial byte
                // followed by a NUL-terminated name, and each name is stored on the list item
                // whose serial matches.
                case 0x61://读取协议名称
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        byte number = data[index++];
                        // PACKCOMMAND holds the request that produced this reply. Byte 0 chooses
                        // how names are decoded, and byte 1 chooses which list receives them.
                        bool isRS485 = _rpack.PACKCOMMAND[0] == 0;
                        // Entries are processed only when the returned count equals the count that
                        // was requested in PACKCOMMAND[2]. Otherwise the reply is acknowledged but
                        // ignored.
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            // A PACKCOMMAND[1] of 0x01 targets the RS-485 list, and any other
                            // value targets the CAN list. The decoding choice depends separately
                            // on PACKCOMMAND[0].
                            ObservableCollection<ProtocolItem> protocolItems = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < number; i++)
                            {
                                byte protocolNumber = data[index++];

                                string protocolName = "";
                                if (isRS485)
                                {
                                    // ASCII names are read one byte at a time until a NUL or the
                                    // end of the payload. The NUL itself is consumed, so index
                                    // lands on the next entry's serial byte.
                                    while (index < data.Length)
                                    {
                                        string tempChar = System.Text.Encoding.ASCII.GetString(data, index++, 1);
                                        if (tempChar == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolName += tempChar;
                                        }
                                    }
                                }
                                else
                                {
                                    List<byte> readBytes = new List<byte>();
                                    while (index < data.Length)
                                    {
                                        byte tempByte = data[index++];
                                        if (tempByte == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            readBytes.Add(tempByte);
                                        }
                                        
                                    }
                                    // A hex rendering that starts with "E" means the first byte
                                    // lies in 0xE0 to 0xEF, which is a UTF-8 lead byte for a
                                    // three-character sequence. Such names are decoded as UTF-8,
                                    // and everything else as GB2312. An empty name yields an empty
                                    // hex string and decodes to an empty name.
                                    if(BitConverter.ToString(readBytes.ToArray()).Replace("-","").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(readBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(readBytes.ToArray());
                                    }
                                }
                                // Serials with no matching item are skipped quietly. If several
                                // items share a serial, only the first one gets the name.
                                ProtocolItem protocol = protocolItems.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = protocolName;
                                }
                            }
                        }
                        return;
                    }
                    break;
                // Two bytes are expected, a CAN serial and an RS-485 serial. Each is mapped to its
                // position in the matching list, which the 0x60 branch must have filled already.
                case 0x62://读取当前协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data.Length == 2)
                        {
                            byte canNum = data[index++];
                            for(int i=0;i<BmsInstance.CANProtocolList.Count();i++)
                            {
                                if(BmsInstance.CANProtocolList[i].ProtocolSerial==canNum)
                                {
                                    // CanProtocol stores the list position, not the serial. With
                                    // serials {3, 7, 9} and canNum 7 it becomes 1. A serial not in
                                    // the list leaves the previous value unchanged.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Num = data[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Num)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches, so it differs from the -1 that
                            // the 0xeb branch uses for a bad reply.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        return;
                    }
                    break;
                // Bluetooth and WiFi module status. Instead of RestoreStatus, this branch resets
                // the selected pack's communication counter and sets Analysed, and it fills
                // SystemCfgs[8].Configs[0] to [6].
                case 0x64://蓝牙模块状态查询
                    if (_rpack.Bytes != null)
                    {
                        // The counter index comes from SerialConnectViewModel.SelectPack, not
                        // BmsInstance.SelectPack, and is used unchanged as an array index.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A nonzero num flashes the error flag and skips parsing, but the counter
                        // reset above has already happened.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // A first byte of 1 means module data follows. Layout: a status byte, 6
                        // MAC bytes, then a length-prefixed name, a length-prefixed password, a
                        // WiFi id byte, a length-prefixed WiFi name and a length-prefixed WiFi
                        // password.
                        if (data[index++] == 1)
                        {
                            //在线状态
                            byte connectStatus = data[index++];
                            // Status codes 0 to 4 map to localized texts. Any other value is shown
                            // as the literal "Unknown", which is not localized.
                            switch (connectStatus)
                            {
                                case 0:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 1:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 2:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 3:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 4:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            //MAC地址
                            byte[] macBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
                            // BitConverter renders each MAC byte as two uppercase hex digits
                            // separated by dashes, and the dashes are removed, so six bytes give
                            // twelve characters.
                            string mac = BitConverter.ToString(macBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                            index += 6;
                            //名称长度及名称
                            byte nameLen = data[index++];
                            // Each length prefix is a single byte, so each string is at most 255
                            // bytes. index is advanced by the prefix value so that the next field
                            // starts right after the string.
                            string blueName = Encoding.ASCII.GetString(_rpack.Bytes, index, nameLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = blueName;
                            index += nameLen;
                            //密码长度及密码
                            byte pwdLen = data[index++];
                            string blueBPwd = Encoding.ASCII.GetString(_rpack.Bytes, index, pwdLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = blueBPwd;
                            index += pwdLen;
                            //wifi ID号
                            byte wifiId = data[index++];
                            // The WiFi id is stored as its decimal text, so a byte of 5 becomes
                            // "5".
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = wifiId.ToString();
                            //Wifi名长度及名称
                            byte wifiNameLen = data[index++];
                            string wifiName = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNameLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = wifiName;
                            index += wifiNameLen;
                            //wifi密码长度及密码
                            byte wifiPwdLen = data[index++];
                            string wifiPwd = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiPwdLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = wifiPwd;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            return;
                        }
                        else
                        {
                            //当前BMS不支持
                            if (data[0] == 0)
                            {
                                // A first byte of 0 is shown as "unsupported" for two seconds. Any
                                // other value except 1 is shown as an error.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                return;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }

                        }
                    }
                    break;
                // Single-string module query. A first byte of 1 is followed by a length-prefixed
                // ASCII string, stored in SystemCfgs[9].Configs[0] with NULs and spaces removed.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data[index++] == 1)
                        {
                            //MAC地址
                            byte nameLen = data[index++];
                            string mac = Encoding.ASCII.GetString(_rpack.Bytes, index, nameLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = mac;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            return;
                        }
                        else
                        {
                            //当前BMS不支持
                            if (data[0] == 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                return;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }

                        }
                    }
                    break;
                // Module command reply. Byte 5 is a result code: 0 is success, 1 is unsupported
                // and anything else is an error. Bytes 3 and 4 form the sub-command that decides
                // what to update.
                case 0x67:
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
                        byte[] data = _rpack.Bytes;
                        if (data[5] == 0)
                        {
                            // Sub-command 0x0f03 only flashes success. 0x0f04 and 0x0f05 read a
                            // signal value from byte 8 into SystemCfgs[10] and SystemCfgs[11]. Any
                            // other code flashes the error flag.
                            switch ((data[3] << 8) + data[4])
                            {
                                case 0x0f03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0f04:
                                    if (data[8] > 0)
                                    {
                                        // A nonzero byte 8 is shown as its number followed by "
                                        // dbm*(-1)", so 65 appears as "65 dbm*(-1)". A 0 is
                                        // treated as a failure.
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";

                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        // A zero reading replaces the value with the localized
                                        // name label plus an error text and flashes ShowErr.
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0f05:
                                    if (data[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";

                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;

                                default:

                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }

                        }
                        else
                        {
                            //当前BMS不支持
                            if (data[5] == 1)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                return;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }

                        }
                    }
                    break;
                // Pass-through reply from an attached module. It sets IsPassThrough, resets the
                // timeout and communication counters for the selected pack and then updates
                // DMParameter. A success or failure notice follows, and ShowExecuting is cleared
                // at the end.
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().IsPassThrough = true;

                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] data = _rpack.Bytes;
                            // Layout: bytes 2 and 3 are the sub-command, byte 4 is the response
                            // code, bytes 5 and 6 are the payload length, and the payload starts
                            // at byte 7.
                            int commandresponse = data[4];
                            string info = "";
                            // length matters only for the string fields. For example, 00 14 reads
                            // 20 bytes starting at offset 7.
                            int length = (data[5] << 8 | data[6]);

                            int comand = data[2] << 8 | data[3];
                        switch (comand)
                        {
                            case 0x0500:
                                // Sub-command 0x0500 reads one flag byte each from offsets 7 to 12
                                // and 14 to 18; offset 13 is not read. A flag of 1 selects the
                                // positive text. Signal is the raw number as text.
                                BmsInstance.DMParameter.GpsSignal = data[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.Signal = data[8].ToString();
                                BmsInstance.DMParameter.SimCard = data[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.NetworkReg = data[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.Tcp = data[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ServerTimeOut = data[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.NetWork = data[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ModuleStatus = data[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                BmsInstance.DMParameter.GpsStatus = data[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                BmsInstance.DMParameter.SimStatus = data[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                BmsInstance.DMParameter.ModuleSwitch = data[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");

                                break;
                            case 0x0500 + 0x02:
                                // The server field is a fixed 40 bytes and the port a fixed 6
                                // bytes, joined with ":". Padding bytes inside these fields are
                                // kept in the text.
                                string pServer = Encoding.ASCII.GetString(data, 7, 40) ?? "";
                                string pPort = Encoding.ASCII.GetString(data, 47, 6) ?? "";
                                BmsInstance.DMParameter.ReadIp = pServer + ":" + pPort;
                                break;
                            case 0x0500 + 0x03:
                                // These 16-bit counters are big-endian, so 01 2C gives 300.
                                BmsInstance.DMParameter.ReadSatelliteNumOfBoard = data[7] << 8 | data[8];
                                break;
                            case 0x0500 + 0x05:
                                BmsInstance.DMParameter.ReadMileage = data[7] << 8 | data[8];
                                break;
                            case 0x0500 + 0x06:
                                BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                break;
                            case 0x0500 + 0x07:
                                BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                break;
                            case 0x0500 + 0x09:
                                BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                break;
                            case 0x0500 + 0x0b:
                                BmsInstance.DMParameter.ReadLoggingTime = data[7];
                                break;
                            case 0x0500 + 0x0c:
                                BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                break;
                            case 0x0500 + 0x0f:
                                string sServer = Encoding.ASCII.GetString(data, 7, 40) ?? "";
                                string sPort = Encoding.ASCII.GetString(data, 47, 6) ?? "";
                                BmsInstance.DMParameter.ReadOtherIp = sServer + ":" + sPort;


                                break;
                            case 0x0500 + 0x11:
                                // Two 32-bit big-endian frequencies are read from offsets 7 to 10
                                // and 11 to 14. The bytes 00 00 0E 10 give 3600.
                                BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (data[7] << 24) + (data[8] << 16) + (data[9] << 8) + data[10];
                                BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (data[11] << 24) + (data[12] << 16) + (data[13] << 8) + data[14];
                                break;
                            case 0x0500 + 0x13:
                                BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                break;
                            case 0x0580:
                                BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                break;
                            case 0x0580 + 0x01:
                                BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                // Only this sub-command turns the response code into detail text
                                // for the failure notice. Codes above 5 leave it empty.
                                switch (commandresponse)
                                {
                                    case 0x00:
                                        info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                        break;
                                    case 0x01:
                                        info = "CHKSUM ERROR";
                                        break;
                                    case 0x02:
                                        info = "WRITE FLASH ERROR";
                                        break;
                                    case 0x03:
                                        info = "FLASH ADDRESS ERROR";
                                        break;
                                    case 0x04:
                                        info = "UPDATA ERROR";
                                        break;
                                    case 0x05:
                                        info = "OTHER ERROR";
                                        break;
                                }

                                break;
                        }

                        // Response code 0 shows a success notice. Any other code shows a failure
                        // notice followed by info, which is empty unless the 0x0581 branch set it.
                        if (commandresponse == 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3.0, MessageBoxIcon.Success);
                            });
                        }
                        else
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3.0, MessageBoxIcon.Warning);
                            });
                        }
                        BmsInstance.ShowExecuting = false;
                    }
                    }
                    catch (Exception)
                    {

                        // The exception is rethrown unchanged, so any failure in this branch
                        // reaches the caller of AnalyseData.
                        throw;
                    }
                    break;
                // MCU diagnostics: a clock-source byte, a status byte and a 16-bit operating time.
                // Each byte is tested only against 0.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // A byte of 0 maps to "external" and any other value to "internal". The
                        // next byte, when 0, maps to "normal".
                        BmsInstance.MCUFreqClockType = data[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = data[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        ushort operatingTime = (ushort)((data[index++] << 8) + data[index++]);
                        // The operating time is shown as unscaled decimal text, so 01 F4 becomes
                        // "500".
                        BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;

                // Generic reply. When num is 0 and the payload is longer than 25 bytes, its first
                // 25 bytes are compared with a fixed byte sequence: a match flashes success and a
                // mismatch flashes the error flag. Other payloads only restore status.
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num == 0)
                        {
                            byte[] data = _rpack.Bytes;
                            if (data.Length > 25 && data[0] == 0xE5)
                            {
                                // The comparison table is exactly 25 bytes long and starts with
                                // 0xE5, matching the first-byte test above, so Take(25) and
                                // SequenceEqual compare sequences of equal length.
                                byte[] compareBytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (data.Take(25).SequenceEqual(compareBytes))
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
                // Any other command code: a nonzero num flashes the error flag and 0 flashes
                // success, and both paths restore status first. A null payload does nothing.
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
                        }
                        else
                        {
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
