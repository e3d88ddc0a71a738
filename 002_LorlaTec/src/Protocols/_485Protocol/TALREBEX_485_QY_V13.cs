/*
 * Decodes reply frames from a battery management system over RS-485 and pushes their contents into
 * the shared BmsInstance model, its settings collections and summary objects; it also builds the
 * setting pages that some of those replies fill. AnalyseData switches on the reply's command byte.
 * Monitoring replies (0x42 analog values, 0x44 alarms and states, 0x43 system summary) refresh
 * live data. Paired write/read replies in the 0xA0–0xE7 range step a parameter transfer whose
 * progress, numbered out of 15, appears in ReadStatu. Most handlers call
 * GlobalMaster.RestoreStatus and then flash ShowSuccess or ShowErr on a pool thread for one or two
 * seconds. Edits to UI-bound lists are queued on the UI dispatcher, while scalar properties are
 * set from the calling thread.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V13 : RS485Protocal
    {
        /// <summary>
        /// 参数页：0xAF 应答的第四个值过充延时（BmsCfgs[1] 的 3 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The 0xAF read handler writes four values into BmsCfgs[1].Configs[0] to Configs[3],
            // so whatever pages come back here must keep those four rows, in that order, in the
            // second parameter page.
            return WithOverChargeDelay(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设定页：应答 0xF2（SystemCfgs[8]，第五个值为勾选）、0xF3（[9]）、0xF5（[10]，第一个值为勾选，两行同取第二个值）的值。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts from the base system pages and appends three pages after them. The summary
            // above places these at SystemCfgs[8], [9] and [10], the fixed indexes that the 0xF2,
            // 0xF3 and 0xF5 handlers write to. Adding or removing base pages, or reordering the
            // Add calls below, would shift which page each reply lands in.
            var packs = base.GenSystemSettingPack();
            // Row order matters here. The 0xF2 handler writes the reply's first four values into
            // Configs[1] to Configs[4] and its fifth byte into Configs[0], which is why the row
            // keyed by the fifth value comes first.
            var heat = SystemPage("0xF2", SystemRow("0xF2_5", "0xF2 5"), SystemRow("0xF2_1", "0xF2 1"), SystemRow("0xF2_2", "0xF2 2"), SystemRow("0xF2_3", "0xF2 3"),
                SystemRow("0xF2_4", "0xF2 4"));
            // Configs[0] takes the flag byte that starts the 0xF5 reply. Configs[1] and Configs[2]
            // receive the two converted 16-bit readings that follow it.
            var open = SystemPage("0xF5", SystemRow("0xF5_1", "0xF5 1"), SystemRow("0xF5_2", "0xF5 2"), SystemRow("0xF5_2", "0xF5 2"));
            // The first row of each of these two pages is filled through BValue from a byte
            // compared with 1, so it is switched from a text box to a check box. The other rows
            // stay text inputs and are filled through SetValue.
            foreach (var row in new[] { heat.Configs[0], open.Configs[0] })
            {
                row.IsTextBox = false;
                row.IsCheckBox = true;
            }
            packs.Add(heat);
            // The 0xF3 page is built by the frame helper rather than from named rows; its handler
            // writes a single 32-bit value into Configs[0].
            packs.Add(FramePage(0xF3, 1, 1));
            packs.Add(open);
            return packs;
        }

        /// <summary>
        /// Dispatches one decoded reply by _rpack.cmd. Almost every case ignores a reply whose
        /// Bytes is null. Read replies are decoded big-endian from offset 0 with a running index,
        /// so each case depends on the exact byte layout and on the payload being long enough. For
        /// any case not wrapped in try/catch, a short array throws IndexOutOfRangeException out of
        /// this method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Reply to a command whose status code arrives in num. A value of 9 shows a
                // warning notice on the UI thread; any other value flashes the success indicator
                // for one second. The status is restored in both branches before the feedback is
                // shown.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is marshalled to the UI dispatcher because AnalyseData may
                        // run on the receiving thread. The notice's title and message come from
                        // resource keys.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised and cleared on a pool thread, so the caller does not
                        // wait through the one-second Thread.Sleep. Every success and error flash
                        // below uses the same pattern.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // The whole payload is decoded as ASCII, then NUL and space characters are
                // removed; for example, "AB C\0\0" becomes "ABC". Replies shorter than 20 bytes
                // are dropped without restoring the status.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // The first payload byte is passed to InitPACKS. After that, the selected
                // connection's communication counter is cleared and the task manager is marked as
                // having analysed a reply.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                // Analog monitoring reply for the selected pack, parsed by PACKAnalog. The result
                // is rejected when the parsed first pack is null, or when the cell voltages do not
                // add up to within 80–120 % of the reported pack voltage. Either rejection is
                // logged when logging is on and counted in errIndex.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {

                        double vol = 0;
                        PACKAnalog packs = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packs != null && packs.packs[0] != null)
                        {
                            // Sums all cell voltages into vol. CurrentAdr is updated before the
                            // sanity check, so it changes even for frames that are then dropped.
                            vol = 0; BmsInstance.CurrentAdr = _rpack.adr; foreach (var item in packs.packs[0].SingleBatteryVoltages) { vol += item; }
                            // Example: a pack voltage of 51200 allows a cell sum from 40960 to
                            // 61440. Sixteen cells of 3200 sum to 51200 and pass, while a sum of
                            // 40000 is rejected. The break leaves the switch, so none of the
                            // fields below are touched.
                            if (vol < packs.packs[0].PackAllVoltage * 0.8 || vol > packs.packs[0].PackAllVoltage * 1.2)
                            {
                                // When logging is enabled, the message records both the reported
                                // pack voltage and the summed cell voltage, which makes a rejected
                                // frame easy to compare.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析42命令失败，总电压:" + packs.packs[0].PackAllVoltage.ToString() + "单体电压:" + vol.ToString() + ",丢弃"); }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // MonitoringData is indexed with SelectPack − 1, so SelectPack is
                            // treated as 1-based. Voltages divide by 1000 and currents by 100, so
                            // a raw current of -1500 becomes -15.0. SOH, SOC, cycles and
                            // capacities are only converted, not scaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packs.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packs.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packs.packs[0].SOH / 1.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packs.packs[0].SOC / 1.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packs.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packs.packs[0].PackRemainingCapacity / 1.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packs.packs[0].PackFullyCapacity / 1.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packs.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packs.packs[0].IndependentCurrent / 100.0;
                            // Cell data is refreshed only when the reply reports at least one
                            // cell; otherwise the previous cell list and min/max values stay as
                            // they were.
                            if (packs.packs[0].BatteryNum > 0)
                            {
                                // The bound cell collection is rebuilt on the UI thread, but that
                                // work is only queued. The min/max lines that follow therefore run
                                // before or alongside the rebuild, and they read the parsed array
                                // rather than the collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before clearing, the existing alarm and balancing flags are
                                    // copied so they survive the rebuild. They are reused only
                                    // when the old list was at least as long as the new cell
                                    // count. Example: 16 old entries and 16 new cells keep every
                                    // flag. 15 old entries and 16 new cells reset all flags to 0
                                    // and false until the next 0x44 reply refills them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm); isBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i], packs.packs[0].BatteryNum <= alarms.Count ? (PACKData.AlarmEnum)alarms[i] : 0, packs.packs[0].BatteryNum <= isBalanced.Count ? isBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Array.IndexOf returns the first matching position, so when two
                                // cells share the extreme voltage the lower-numbered one is
                                // reported; the + 1 makes it a 1-based cell number. Example:
                                // voltages {3300, 3350, 3350} give max 3350 at cell 2, min 3300 at
                                // cell 1, and a difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packs.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packs.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are labelled by position. Every sensor except the last
                            // two gets the numbered header; the second-to-last is the MOS reading
                            // and the last is the environment reading. Example with six sensors:
                            // indices 0–3 become header 1 to 4, index 4 is MOS and index 5 is
                            // environment. A single sensor is labelled environment.
                            if (packs.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // As with the cells, old temperature alarms are kept by
                                    // position. Here each index reuses its old alarm when one
                                    // exists and gets 0 otherwise, even if the list changed
                                    // length.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> temperatures = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            temperatures.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                        {

                                            if (i < packs.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings convert by subtracting 2730 and
                                                // scaling by 0.1, rounded to one decimal. For
                                                // example, 2980 becomes 25.0 and 2630 becomes -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i >= temperatures.Count() ? 0 : temperatures[i]));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i >= temperatures.Count() ? 0 : temperatures[i]));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i >= temperatures.Count() ? 0 : temperatures[i]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The list is being filled for the first time, so entries
                                        // are created without alarm values; the same labelling and
                                        // conversion as above apply.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                        {

                                            if (i < packs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry only
                            // after a frame passes the checks, and the status is restored last.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parsed first pack is null; the frame is dropped and
                            // counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃"); }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Alarm and state reply for the selected pack. All parsing sits in try/catch, so
                // any exception, including index errors from a short payload, is logged when
                // logging is enabled and counted in errIndex instead of leaving AnalyseData.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {

                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            // On failure, break leaves the switch straight from inside the try,
                            // which skips the counter resets at the end of this case.
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析44命令失败,丢弃"); }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into a per-cell bool array
                            // by BalancedStatus2Array; entry i is used as cell i's balancing flag
                            // below.
                            bool[] balancedStatus = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balancing are copied only when the cell list
                            // already has exactly as many entries as the alarm array. That list is
                            // built by the 0x42 handler on the UI thread, so until its rebuild has
                            // run, mismatched alarm values from this reply are skipped.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStatus[i];
                                }
                            }
                            // The same length rule applies to temperature alarms: they are written
                            // only when the temperature list built by the 0x42 handler matches the
                            // reply's count.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Each flag is a single bit. ProtectStates2 bit 0x80 marks fully
                            // charged. In InstructionsStates, 0x02 is the charge MOS, 0x04 the
                            // discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit. ErrStates2
                            // bit 0x40 drives the system-lock flag. Example: InstructionsStates
                            // 0x86 sets charge MOS, discharge MOS and heater, and clears ACin and
                            // Limit.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.Heater = (alarms.packs[0].InstructionsStates & 0x80) == 0x80;
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ErrStates2 & (0x40)) == 0x40);
                            // The charge and discharge current flags come from the sign of
                            // SelectCurrent stored by the latest 0x42 reply, not from this frame.
                            // A current of exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED-alarm and limit enables are inverted bits (0x20 and 0x10 set
                            // mean disabled), while the beep enable at bit 0x01 is direct.
                            // Example: ControlStates 0x21 disables the LED alarm, enables the
                            // limit and enables beeping.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                            // The per-pack fault, protection and warning texts are stored at
                            // SelectPack − 1, then mirrored into the Current… properties for the
                            // selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].ProtectStates3, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // Only the first alarm reply after DefaultStatus is set copies the
                            // inverted ControlStates bit 0x08 into system setting 0x99_0809.
                            // Clearing the flag keeps later replies from overwriting that setting.
                            if (DefaultStatus == true)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // A successful parse resets this connection's communication counter
                            // and timeout count, both indexed by the serial view model's
                            // SelectPack, and marks the reply as analysed.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析44命令失败,丢弃，" + ex); }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Software version: the first 20 payload bytes are decoded as ASCII with NULs and
                // spaces removed, so the payload must hold at least 20 bytes.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string value = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = value;
                    }
                    break;
                // The payload ends with a 10-byte hardware version, and everything before it is
                // the software version. Example: a 30-byte payload gives bytes 0–19 as software
                // and bytes 20–29 as hardware. A payload shorter than 10 bytes makes count
                // negative, and GetString then throws.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int count = _rpack.Bytes.Length - 10;
                        string value1 = Encoding.ASCII.GetString(_rpack.Bytes, 0, count).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = value1;
                        string value2 = Encoding.ASCII.GetString(_rpack.Bytes, count, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = value2;
                    }
                    break;
                // Information strings: num is half of InfoLen. The first 20 characters become
                // BMSInfo and anything after them becomes PACKInfo. Example: InfoLen 80 gives num
                // 40, so characters 0–19 go to BMSInfo and 20–39 to PACKInfo. With num of 20 or
                // less, PACKInfo keeps its previous value.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int num = _rpack.InfoLen / 2;
                        byte[] first = new byte[20];
                        bool hasAdrInfo = false;
                        // sencondNum is negative when num is under 20, so the array size is
                        // clamped at 0 to keep the allocation valid.
                        var sencondNum = num - 20;
                        //第2部分，长度未知
                        byte[] second = new byte[Math.Max(sencondNum, 0)];
                        string first_ASCI = string.Empty;
                        string second_ASCI = string.Empty;

                        // Each character is taken by decoding the whole payload again and picking
                        // position i, so the payload must decode to at least num characters or
                        // Substring throws.
                        for (int i = 0; i < num; i++)
                        {
                            if (i <= 19)
                            {
                                string tempStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                first_ASCI += tempStr;
                            }
                            else
                            {
                                hasAdrInfo = true;
                                // Always true once i is past 19, since sencondNum equals num − 20;
                                // hasAdrInfo records that a second part existed.
                                if (i - 20 < sencondNum)
                                {
                                    string tempStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    second_ASCI += tempStr;
                                }
                            }
                        }
                        // NULs and spaces are removed only after both parts are assembled, so
                        // padding inside the first 20 characters does not shift where the second
                        // part begins.
                        first_ASCI = first_ASCI.Replace("\0", "").Replace(" ", "");
                        if (hasAdrInfo)
                        {
                            second_ASCI = second_ASCI.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = second_ASCI;
                        }

                        BmsInstance.BMSInfo = first_ASCI;
                    }
                    break;

                // Each reply carries one stored record. An empty payload ends the read by clearing
                // IsReadBoardRecords, and any exception while parsing does the same.
                case 0xA1://历史记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            var b = _rpack.Bytes;
                            var d = new SinglePackData();
                            // PackNo records the pack that is selected when the reply is parsed.
                            d.PackNo = BmsInstance.SelectPack;
                            int iTmp = 0;
                            string temp = string.Empty;
                            // Timestamp: the year byte plus 2000, then month, day, hour, minute
                            // and second as plain numbers without zero padding, unlike the 0xB1
                            // handler. For example, a month byte of 3 gives "3", not "03".
                            temp += b[iTmp++] + 2000;
                            temp += "-";
                            temp += b[iTmp++];
                            temp += "-";
                            temp += b[iTmp++];
                            temp += " ";
                            temp += b[iTmp++];
                            temp += ":";
                            temp += b[iTmp++];
                            temp += ":";
                            temp += b[iTmp++];
                            d.DataTime = temp;
                            // Index numbers records from 1 in arrival order. It is read from
                            // BoardData.Count before the record is added on the UI thread.
                            d.Index = BmsInstance.BoardData.Count + 1;
                            // Cell voltages: a count byte followed by that many big-endian 16-bit
                            // values. C# evaluates operands left to right, so the first byte read
                            // is the high byte; for example, 0x0C, 0x80 gives 3200.
                            var voltageNum = b[iTmp++];
                            for (int i = 0; i < voltageNum; i++)
                            {
                                d.SingleBMSVoltages.Add((b[iTmp++] << 8) + b[iTmp++]);
                            }
                            // Temperatures: a count byte, then 16-bit values converted as (raw −
                            // 2730) / 10, so 2980 gives 25.0.
                            var tempNum = b[iTmp++];
                            for (int i = 0; i < tempNum; i++)
                            {
                                var temperature = (((b[iTmp++] << 8) + b[iTmp++]) - 2730) / 10.0;
                                d.Temperatures.Add(temperature);
                            }
                            // Current is read as a signed 16-bit value and divided by 100, so
                            // 0xFF, 0x9C (-100) gives -1.00. Total voltage divides by 1000, and
                            // both capacities multiply by 10.
                            d.Current = ((short)((b[iTmp++] << 8) + b[iTmp++])) / 100.0;
                            d.TotalVoltage = ((b[iTmp++] << 8) + b[iTmp++]) / 1000.0;
                            d.RemainingCapacity = ((b[iTmp++] << 8) + b[iTmp++]) * 10;
                            d.FullCapacity = ((b[iTmp++] << 8) + b[iTmp++]) * 10;
                            // SOC is recomputed from the two capacities and clamped to 0–100.
                            // Example: remaining 500 and full 1000 give 50. A full capacity of 0
                            // with some remaining capacity gives infinity, which the clamp turns
                            // into 100.
                            var soc = Math.Round(d.RemainingCapacity / (double)d.FullCapacity * 100.0, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            d.SOC = soc;
                            // These five status bytes are always read; the bytes after them are
                            // optional and default to 0 when the record ends early.
                            var protect1 = b[iTmp++];
                            var protect2 = b[iTmp++];
                            var err1 = b[iTmp++];
                            var alarm1 = b[iTmp++];
                            var alarm2 = b[iTmp++];
                            byte instruction = 0;
                            // Each optional byte is read only when at least one byte remains. The
                            // two increments after the instruction byte skip two positions
                            // unconditionally, so if the payload ends at or just after the
                            // instruction byte, the remaining optional fields stay 0.
                            if (b.Count() >= iTmp + 1) instruction = b[iTmp++];
                            iTmp++;
                            iTmp++;
                            byte err2 = 0;
                            if (b.Count() >= iTmp + 1) err2 = b[iTmp++];
                            byte protect3 = 0;
                            if (b.Count() >= iTmp + 1) protect3 = b[iTmp++];
                            byte reason1 = 0;
                            if (b.Count() >= iTmp + 1) reason1 = b[iTmp++];
                            byte reason2 = 0;
                            if (b.Count() >= iTmp + 1) reason2 = b[iTmp++];
                            // Max and Min throw on an empty cell list; the catch below turns that
                            // into the end of the record read.
                            d.SingleMaxVoltage = d.SingleBMSVoltages.Max();
                            d.SingleMinVoltage = d.SingleBMSVoltages.Min();
                            d.SingleVoltageDiff = d.SingleMaxVoltage - d.SingleMinVoltage;
                            // Fault, protection, warning and record-reason texts come from the
                            // same formatters as the live alarm reply, with absent optional bytes
                            // passed as 0.
                            d.ErrMsg = GetFaultStr(err1, err2);
                            d.ProtectMsg = GetProtectStr(protect1, protect2, protect3, instruction);
                            d.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            d.RecordReason = GetStatusStr(reason1, reason2);
                            // The first record's cell and temperature counts are sent so the grid
                            // can build its columns. This handler does not set
                            // isGenedSaveRecordsCloumn itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(d.SingleBMSVoltages.Count(), d.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added, and the grid is asked to scroll to the last
                            // row, on the UI thread, because BoardData is a bound collection.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(d);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any parse failure stops the record read, and the partial record is
                            // discarded.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {

                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Device clock reply: the year byte plus 2000, then the other five fields
                // zero-padded to two digits, so a minute byte of 7 shows as "07". A success flash
                // follows.
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var b = _rpack.Bytes;
                        var s = string.Empty;
                        s += b[0] + 2000;
                        s += "-";
                        s += b[1].ToString("D2");
                        s += "-";
                        s += b[2].ToString("D2");
                        s += " ";
                        s += b[3].ToString("D2");
                        s += ":";
                        s += b[4].ToString("D2");
                        s += ":";
                        s += b[5].ToString("D2");
                        BmsInstance.BMSTime = s;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // Write acknowledgement for stage 1. A non-zero num hides the executing indicator
                // and flashes the error for two seconds, but the progress text still advances
                // either way. Stage numbers do not follow command order; for example, 0xD6/0xD7
                // are stage 3 and 0xD4/0xD5 are stage 4.
                case 0xD0:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read reply for stage 1, filling FormCfg1[0]. Layout: an enable byte, then
                // warning, protection and recovery values as big-endian 16-bit thousandths, then
                // one delay byte times 100. Example: 0x0E, 0x10 is 3600 and shows as "3.600"; a
                // delay byte of 5 shows as "500".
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        // Any non-zero enable byte counts as enabled, and the same rule holds in
                        // every read reply below that carries an enable byte.
                        BmsInstance.FormCfg1[0].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = data[i++];
                        {
                            var formCfg1 = BmsInstance.FormCfg1[0];
                            formCfg1.SetProtectionDelayValue((temp * 100) + "");
                        }
                    }
                    break;
                // Write acknowledgement for stage 2, with the same error handling as stage 1.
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
                // Stage 2 read, with the same seven-byte layout as 0xD1, filling FormCfg1[1].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = data[i++];
                        {
                            var formCfg1 = BmsInstance.FormCfg1[1];
                            formCfg1.SetProtectionDelayValue((temp * 100) + "");
                        }
                    }
                    break;
                // Write acknowledgement for stage 4.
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
                // Stage 4 read, with the same layout as 0xD1, filling FormCfg1[2].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = data[i++];
                        {
                            var formCfg1 = BmsInstance.FormCfg1[2];
                            formCfg1.SetProtectionDelayValue((temp * 100) + "");
                        }
                    }
                    break;
                // Write acknowledgement for stage 3.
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
                // Stage 3 read, with the same layout as 0xD1, filling FormCfg1[3].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                        temp = data[i++];
                        {
                            var formCfg1 = BmsInstance.FormCfg1[3];
                            formCfg1.SetProtectionDelayValue((temp * 100) + "");
                        }
                    }
                    break;
                // Write acknowledgement for stage 5.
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
                // Stage 5 read into BmsCfgs[0]: an enable byte, two unsigned 16-bit values passed
                // unscaled, then a delay byte multiplied by 100.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp);
                        temp = data[i++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(temp * 100);
                    }
                    break;
                // Write acknowledgement for stage 6.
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
                // Stage 6 read into BmsCfgs[2]. The two 16-bit values are read as signed and
                // stored as magnitudes, so 0xFF, 0x38 (-200) is stored as 200. The delay byte is
                // multiplied by 100.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (short)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                        temp = (short)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp));
                        temp = data[i++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(temp * 100);

                    }
                    break;
                // Write acknowledgement for stage 9.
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
                // Stage 9 read fills two temperature rows from one frame. The enable byte applies
                // to FormCfg2[0] and is copied to FormCfg2[2]. Bytes 1–6 give FormCfg2[0]'s
                // warning, protection and recovery values, and bytes 7–12 give FormCfg2[2]'s.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        // Temperature conversion: raw / 10 rounded to two decimals, minus 273,
                        // shown with two decimals. For example, 2980 gives 298.0 − 273 = "25.00",
                        // and 2530 gives "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for stage 10.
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
                // Stage 10 read, with the same two-row layout as 0xDD: FormCfg2[1] first, then
                // FormCfg2[3], which shares its enable flag.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for stage 7.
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
                // Stage 7 read: a signed 16-bit value stored as its magnitude into
                // BmsCfgs[2].Configs[3], then one byte times 25 into Configs[4], so a byte of 4
                // becomes 100.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (short)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));
                        var tempByte = data[i++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tempByte * 25);
                    }
                    break;
                // Write acknowledgement for stage 11.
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
                // Stage 11 read: only the first byte is used, multiplied by 25, into
                // BmsCfgs[2].Configs[5].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = data[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(temp * 25);
                    }
                    break;
                // Write acknowledgement for stage 13.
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
                // Stage 13 read: a 16-bit value divided by 1000 into BmsCfgs[3].Configs[2] (3650
                // becomes 3.65), then an unscaled 16-bit value into Configs[3].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp);
                    }
                    break;
                // Write acknowledgement for stage 12.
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
                // Stage 12 read, with the same layout as 0xA0 but filling BmsCfgs[3].Configs[0]
                // and Configs[1].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(temp / 1000.0);
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp);
                    }
                    break;
                // Write acknowledgement for stage 8.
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
                // Stage 8 read into BmsCfgs[1]: a 16-bit value divided by 1000, an unscaled 16-bit
                // value, then two single bytes stored unscaled in Configs[2] and Configs[3]. A
                // payload under six bytes throws.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(temp / 1000.0);
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp);
                        var tempByte = data[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tempByte);
                        tempByte = data[i++];
                        BmsInstance.BmsCfgs[1].Configs[3].SetValue(tempByte);
                    }
                    break;
                // Write acknowledgement for stage 14.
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
                // Stage 14 read: one temperature row, FormCfg2[4], using the same enable byte and
                // conversion as 0xDD.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. The executing indicator is hidden unconditionally
                // and the progress text is cleared, which ends the sequence.
                case 0xE6:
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
                    }
                    break;
                // Final read. It clears the progress text, fills FormCfg2[6] from the first half
                // of the frame, then fills FormCfg2[5] from the second half, sharing FormCfg2[6]'s
                // enable flag. This is the reverse of the index order used by 0xDD and 0xDF.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var data = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[i++] == 0 ? false : true;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));

                        // Assigned after FormCfg2[6] is decoded, so FormCfg2[5] copies the flag
                        // that was just read.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // System page 5: three big-endian 16-bit values, each multiplied by 10, so 0x00,
                // 0x32 (50) becomes 500.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp * 10;
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp * 10;
                        temp = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One unscaled big-endian 16-bit value into the first row of system page 3.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Heating reply. A flag byte goes to Configs[1] and a byte to Configs[2]; two
                // 16-bit values times 10 go to Configs[3] and Configs[4]. The last byte checks the
                // box in Configs[0] only when it equals 1; any other value unchecks it.
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int i = 0;
                        var isEnable = data[i++];
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = isEnable;
                        var temp_T = data[i++];
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = temp_T;
                        var warmTemper_T = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = warmTemper_T * 10;
                        var stopTemper_F = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[8].Configs[4].SetValue = stopTemper_F * 10;
                        var isOnlyHEAT = data[i++];
                        BmsInstance.SystemCfgs[8].Configs[0].BValue = isOnlyHEAT == 1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One big-endian 32-bit value built with int shifts: 0x00, 0x00, 0x01, 0x2C gives
                // 300, and a first byte of 0x80 or more yields a negative number.
                case 0xF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int i = 0;
                        var temp = (data[i++] << 24) + (data[i++] << 16) + (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[9].Configs[0].SetValue = temp;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A leading flag byte checks Configs[0] only when it equals 1. It is followed by
                // two 16-bit readings, each converted as raw / 10 − 273, so 3230 gives 50.0.
                case 0xF5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int i = 0;
                        var isOpen = data[i++];
                        BmsInstance.SystemCfgs[10].Configs[0].BValue = isOpen == 1;
                        var tempRaw = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[10].Configs[1].SetValue = (Math.Round(tempRaw / 10.0, 2)) - 273;
                        tempRaw = (data[i++] << 8) + data[i++];
                        BmsInstance.SystemCfgs[10].Configs[2].SetValue = (Math.Round(tempRaw / 10.0, 2)) - 273;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Current protocol setting: exactly three bytes give the CAN protocol, the RS-485
                // protocol and the mode. Any other length sets all three to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int i = 0;
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[i++];
                            BmsInstance.ProtocolSetting.Mode = data[i++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                    }
                    break;
                // Protocol lists: a CAN count followed by that many serial bytes, then an RS-485
                // count and its serials. Entries are appended without clearing the lists, so a
                // repeated reply adds its serials again.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var values = _rpack.Bytes;
                        int i = 0;
                        var canProotocolNumber = values[i++];
                        BmsInstance.CANProtocolNumber = canProotocolNumber;
                        for (int j = 0; j < canProotocolNumber; j++)
                        {
                            BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(values[i++]));
                        }
                        var rs485Proctocol = values[i++];
                        BmsInstance.RS485ProtocolNumber = rs485Proctocol;
                        for (int j = 0; j < rs485Proctocol; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(values[i++]));
                        }
                    }
                    break;
                // Protocol names for one list, parsed according to the request bytes in
                // PACKCOMMAND. [0] equal to 0x00 selects ASCII names; [1] equal to 0x01 targets
                // the RS-485 list, otherwise the CAN list. The reply is used only when its entry
                // count equals [2].
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var values = _rpack.Bytes;
                        int i = 0;
                        var protocolNumber = values[i++];
                        bool ascillMode = _rpack.PACKCOMMAND[0] == 0x00;
                        if (protocolNumber == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int j = 0; j < protocolNumber; j++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The name bytes are consumed even when no list item has that
                                // serial, which keeps later entries aligned.
                                var serial = values[i++];
                                string value = "";
                                if (ascillMode)
                                {
                                    // ASCII mode reads one character at a time until a NUL or the
                                    // end of the payload, so the last name may run to the end
                                    // without a terminator.
                                    while (i < values.Length)
                                    {
                                        var b = Encoding.ASCII.GetString(values, i++, 1);
                                        if (b == "\0")
                                        {
                                            break;
                                        }
                                        value += b;
                                    }
                                }
                                else
                                {
                                    List<byte> bs = new List<byte>();
                                    while (i < values.Length)
                                    {
                                        var b = values[i++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        bs.Add(b);
                                    }
                                    // Byte mode picks the decoder from the first byte's high
                                    // nibble. A first byte of 0xE4 makes the hex string start with
                                    // "E" and is decoded as UTF-8, while 0xC4 is decoded as
                                    // GB2312. An empty name never starts with "E" and decodes to
                                    // an empty string.
                                    if (BitConverter.ToString(bs.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        value = Encoding.UTF8.GetString(bs.ToArray());
                                    }
                                    else
                                    {
                                        value = Encoding.GetEncoding("GB2312").GetString(bs.ToArray());
                                    }

                                }

                                // Names are matched by ProtocolSerial, so the list must already
                                // hold the serials, for example from a 0x60 reply.
                                var protocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == serial);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = value;
                                }
                            }

                        }
                    }
                    break;
                // Selected protocols: two bytes, the CAN serial then the RS-485 serial, each
                // converted to its position in the matching list. A serial that is not found
                // leaves the previous selection in place. Mode is set to -2 in both branches, and
                // any length other than 2 sets both selections to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var values = _rpack.Bytes;
                        int i = 0;
                        if (values.Length == 2)
                        {
                            var b = values[i++];
                            for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)
                            {
                                if (BmsInstance.CANProtocolList[j].ProtocolSerial == b)
                                {
                                    // The stored selection is the list position j, not the serial
                                    // itself; for example, serial 7 at position 2 stores 2.
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                    break;
                                }
                            }
                            var b1 = values[i++];
                            for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                            {
                                if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == b1)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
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
                // System summary across modules. The first byte is the module count. IsInitPack
                // stays true after the first call, so later summaries call UpdatePackNum only when
                // the count differs from PACKNum.
                case 0x43:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var values = _rpack.Bytes;
                        int i = 0;
                        var module = values[i++];
                        BmsInstance.SummaryData.ModuleNum = module;
                        if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != module)
                        {
                            BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                            BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(module);
                        }
                        // System voltage is an unsigned 16-bit value stored raw. Current is a
                        // signed 32-bit value divided by 100, and the three capacities that follow
                        // are 32-bit values times 10.
                        var vol = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.SystemVoltage = vol;
                        // Shifts are done on int, so a first byte of 0x80 or more makes the value
                        // negative. Example: 0xFF, 0xFF, 0xFF, 0x9C gives -100, stored as -1.00.
                        var current = (values[i++] << 24) + (values[i++] << 16) + (values[i++] << 8) + values[i++];
                        BmsInstance.SummaryData.SystemCurrent = ((int)current) / 100.0;
                        var remainingCap = (values[i++] << 24) + (values[i++] << 16) + (values[i++] << 8) + values[i++];
                        BmsInstance.SummaryData.SystemRemainCapacity = (int)remainingCap * 10;
                        var fullfyCap = (values[i++] << 24) + (values[i++] << 16) + (values[i++] << 8) + values[i++];
                        BmsInstance.SummaryData.SystemFullyCapacity = (int)fullfyCap * 10;
                        var designCap = (values[i++] << 24) + (values[i++] << 16) + (values[i++] << 8) + values[i++];
                        BmsInstance.SummaryData.SystemDesignCapacity = (int)designCap * 10;
                        // Requested charge and discharge currents are signed 16-bit values divided
                        // by 10; their voltages are unsigned 16-bit values times 100.
                        var chgCurrent = (short)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.RequestCHGCurrent = chgCurrent / 10.0;
                        var chgVol = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.RequestCHGVoltage = chgVol * 100;
                        var dsgCurrent = (short)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.RequestDSGCurrent = dsgCurrent / 10.0;
                        var dsgVol = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.RequestDSGVoltage = dsgVol * 100;
                        // Arguments are evaluated left to right, so the first of the two command
                        // bytes is passed as the first argument.
                        BmsInstance.SummaryData.InscByte = GetChargeCMDStr(values[i++], values[i++]);
                        // The SOC, SOH and cycle extremes are each followed by a one-byte module
                        // address; cycle counts are unsigned 16-bit values.
                        var MAXSOC = values[i++];
                        BmsInstance.SummaryData.MAXSOC = MAXSOC;
                        var MAXSOCAdr = values[i++];
                        BmsInstance.SummaryData.MAXSOCAdr = MAXSOCAdr;
                        var MINSOC = values[i++];
                        BmsInstance.SummaryData.MINSOC = MINSOC;
                        var MINSOCAdr = values[i++];
                        BmsInstance.SummaryData.MINSOCAdr = MINSOCAdr;
                        var MAXSOH = values[i++];
                        BmsInstance.SummaryData.MAXSOH = MAXSOH;
                        var MAXSOHAdr = values[i++];
                        BmsInstance.SummaryData.MAXSOHAdr = MAXSOHAdr;
                        var MINSOH = values[i++];
                        BmsInstance.SummaryData.MINSOH = MINSOH;
                        var MINSOHAdr = values[i++];
                        BmsInstance.SummaryData.MINSOHAdr = MINSOHAdr;
                        ushort MAXCycles = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXCycles = MAXCycles;
                        var MAXCyclesAdr = values[i++];
                        BmsInstance.SummaryData.MAXCyclesAdr = MAXCyclesAdr;
                        ushort MINCycles = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINCycles = MINCycles;
                        var MINCyclesAdr = values[i++];
                        BmsInstance.SummaryData.MINCyclesAdr = MINCyclesAdr;
                        // Temperatures here are unsigned 16-bit raw values divided by 10, rounded
                        // to one decimal, minus 273, so 2980 gives 25.0.
                        ushort MAXMOSTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXMOSTemp = (Math.Round(MAXMOSTemp / 10.0, 1)) - 273;
                        var MAXMOSTempAdr = values[i++];
                        BmsInstance.SummaryData.MAXMOSTempAdr = MAXMOSTempAdr;
                        ushort MINMOSTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINMOSTemp = (Math.Round(MINMOSTemp / 10.0, 1)) - 273;
                        var MINMOSTempAdr = values[i++];
                        BmsInstance.SummaryData.MINMOSTempAdr = MINMOSTempAdr;
                        ushort MAXENVTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXENVTemp = (Math.Round(MAXENVTemp / 10.0, 1)) - 273;
                        var MAXENVTempAdr = values[i++];
                        BmsInstance.SummaryData.MAXENVTempAdr = MAXENVTempAdr;
                        ushort MINENVTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINENVTemp = (Math.Round(MINENVTemp / 10.0, 1)) - 273;
                        var MINENVTempAdr = values[i++];
                        BmsInstance.SummaryData.MINENVTempAdr = MINENVTempAdr;
                        // The cell voltage and cell temperature extremes carry two-byte addresses
                        // instead of the one-byte addresses used above.
                        ushort MAXVoltage = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXVoltage = MAXVoltage;
                        ushort MAXVoltageAdr = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXVoltageAdr = MAXVoltageAdr;
                        ushort MINVoltage = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINVoltage = MINVoltage;
                        ushort MINVoltageAdr = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINVoltageAdr = MINVoltageAdr;
                        ushort MAXCellTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXCellTemp = (Math.Round(MAXCellTemp / 10.0, 1)) - 273;
                        ushort MAXCellTempAdr = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MAXCellTempAdr = MAXCellTempAdr;
                        ushort MINCellTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINCellTemp = (Math.Round(MINCellTemp / 10.0, 1)) - 273;
                        ushort MINCellTempAdr = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.MINCellTempAdr = MINCellTempAdr;
                        var AverageSOC = values[i++];
                        BmsInstance.SummaryData.AverageSOC = AverageSOC;
                        var AverageSOH = values[i++];
                        BmsInstance.SummaryData.AverageSOH = AverageSOH;
                        ushort AverageCellTemp = (ushort)((values[i++] << 8) + values[i++]);
                        BmsInstance.SummaryData.AverageCellTemp = (Math.Round(AverageCellTemp / 10.0, 1)) - 273;
                        // Four status bytes are turned into text by the protection and warning
                        // formatters, one byte each.
                        BmsInstance.SummaryData.Protect1 = GetProtect1Str(values[i++]);
                        BmsInstance.SummaryData.Protect2 = GetProtect2Str(values[i++]);
                        BmsInstance.SummaryData.Warning1 = GetWarning1Str(values[i++]);
                        BmsInstance.SummaryData.Warning2 = GetWarning2Str(values[i++]);
                        // Maximum and minimum current are 32-bit values multiplied by 10, each
                        // followed by a one-byte address.
                        var MAXCurrent = (values[i++] << 24) + (values[i++] << 16) + (values[i++] << 8) + values[i++];
                        BmsInstance.SummaryData.MAXCurrent = (int)MAXCurrent * 10;
                        var MAXCurrentAdr = values[i++];
                        BmsInstance.SummaryData.MAXCurrentAdr = MAXCurrentAdr;
                        var MINCurrent = (values[i++] << 24) + (values[i++] << 16) + (values[i++] << 8) + values[i++];
                        BmsInstance.SummaryData.MINCurrent = (int)MINCurrent * 10;
                        var MINCurrentAdr = values[i++];
                        BmsInstance.SummaryData.MINCurrentAdr = MINCurrentAdr;
                        // Three variable-length lists follow: faulted, charge-protected and
                        // discharge-protected modules. Each is a count byte and that many address
                        // bytes joined with commas. Example: count 3 with 1, 4, 7 gives "1,4,7";
                        // count 0 gives an empty string.
                        var FaultModuleNum = values[i++];
                        BmsInstance.SummaryData.FaultModuleNum = FaultModuleNum;
                        string FaultModuleAdr = string.Empty;
                        for (int j = 0; j < FaultModuleNum; j++)
                        {
                            FaultModuleAdr += values[i++] + (j == FaultModuleNum - 1 ? "" : ",");
                        }
                        BmsInstance.SummaryData.FaultModuleAdr = FaultModuleAdr;
                        int CHGPModuleNum = values[i++];
                        BmsInstance.SummaryData.CHGPModuleNum = CHGPModuleNum;
                        string CHGPModuleAdr = string.Empty;
                        for (int j = 0; j < CHGPModuleNum; j++)
                        {
                            CHGPModuleAdr += values[i++] + (j == CHGPModuleNum - 1 ? "" : ",");
                        }
                        BmsInstance.SummaryData.CHGPModuleAdr = CHGPModuleAdr;
                        int DSGPModuleNum = values[i++];
                        BmsInstance.SummaryData.DSGPModuleNum = DSGPModuleNum;
                        string DSGPModuleAdr = string.Empty;
                        for (int j = 0; j < DSGPModuleNum; j++)
                        {
                            DSGPModuleAdr += values[i++] + (j == DSGPModuleNum - 1 ? "" : ",");
                        }
                        BmsInstance.SummaryData.DSGPModuleAdr = DSGPModuleAdr;
                    }
                    break;

                // Only a status num of 0 with more than 25 bytes starting with 0xE5 gets feedback.
                // The first 25 bytes are then compared with a fixed byte sequence: a match flashes
                // success and a mismatch flashes the error. Any other reply only restores the
                // status.
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var values = _rpack.Bytes;
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xe5)
                            {
                                byte[] first25 = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                var result = _rpack.Bytes.Take(25).SequenceEqual(first25);
                                if (result)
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
                // Any other command with a payload is treated as a plain acknowledgement: a
                // non-zero num flashes the error for two seconds, and zero flashes success for one
                // second. Replies with null Bytes are ignored.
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
