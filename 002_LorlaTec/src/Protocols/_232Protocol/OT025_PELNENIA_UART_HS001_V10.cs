/*
 * Decodes reply frames from a battery management board for one serial protocol variant into the
 * shared BmsInstance view state, and supplies the threshold rows and settings pages those replies
 * fill. AnalyseData switches on the command byte. Most branches read big-endian fields at a
 * running offset, scale them, and write them into monitoring data, alarm texts, threshold rows or
 * configs, then raise a brief success, error or unsupported flag. Threshold replies address the
 * rows built by GenFormConfig1 and GenFormConfig2 by position. Reply 0x42 must build the cell and
 * temperature lists before 0x44 can attach alarms, because 0x44 applies them only when the counts
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using GalaSoft.MvvmLight.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Panuon.UI.Silver;
using LorlaTec.Service;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.ViewModel.Monitoring;
using System.Collections.ObjectModel;
using System.Threading;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT025_PELNENIA_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1 为 single overvoltage，0xD3 为 single lowvoltage，0xD5 为 charge overvoltage，0xD7 为 charge
        /// overcurrent。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Row order is a contract: the 0xD1, 0xD3, 0xD5 and 0xD7 replies write FormCfg1[0] to
            // [3] by position, so inserting or reordering a tuple here shifts which row each reply
            // fills. Each tuple pairs a localised label with a flag that VoltageRows consumes, and
            // the second row is the only one passed true.
            return VoltageRows((Text("DT_OVERCHARGE_GUARD"), false), (Text("DT_OVERDISCHARGE_GUARD"), true), (Text("Charge", "OVP"), false),
                (Text("CHGOC"), false));
        }

        /// <summary>
        /// 温度行：0xDD 为 charge low、charge high temperature，0xDF 为 discharge low、discharge high temperature，0xE1
        /// 为 environment high temperature，0xE7 为 charge mos high、discharge mos high temperature。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The handlers address FormCfg2 by position: 0xDD fills 0 and 2, 0xDF fills 1 and 3,
            // 0xE1 fills 4, and 0xE7 fills 6 and then 5. The rows this call returns must line up
            // with those indices, and reordering the tuples moves the environment and MOS values
            // onto other rows.
            return ChargeDischargeTemperatureRows(false, (Text("ENVIR_HIGH_TEMP_GUARD"), false), (Text("Discharge", "MOS_HIGH_TEMP_GUARD"), false),
                (Text("Charge", "MOS_HIGH_TEMP_GUARD"), false));
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），按名称读写的焊点检测2页（Soldershts2Setting 加 SOC、TotalVoltages）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The 0x64, 0x66 and 0x67 handlers write SystemCfgs[8], [9], [10] and [11] by
            // position, so the page order returned here has to keep those slots where they are.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The 0xF0 handler looks these values up through GlobalMaster.GetSystemConfig as
            // "Soldershts2SettingSOC" and "Soldershts2SettingTotalVoltages", which is the page
            // name followed by each key. Renaming the page or a key here needs the same change
            // there.
            packs.Add(KeyPage("Soldershts2Setting", false, "SOC", "TotalVoltages"));
            return packs;
        }

        /// <summary>
        /// Called with one received reply frame. cmd selects the branch, num carries the reply's
        /// status code (zero counts as success in many branches), and Bytes holds the payload. Most
        /// branches ignore the frame when Bytes is null. Payloads are indexed without length
        /// checks, so a payload shorter than its branch expects throws out of this method, except
        /// in 0x44 and 0xA1, which wrap their parsing in try/catch.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            // Command bytes not listed below fall to the default branch, which only reports
            // success or error from num.
            switch (cmd)
            {
                // A status of 9 counts as failure and is shown as a warning notice on the UI
                // thread. Any other status, including zero, flashes success.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised for one second on a thread-pool task and then
                        // cleared. The same pattern with two seconds drives ShowErr and ShowUnSup
                        // below. Thread.Sleep blocks only the pool thread, not the caller of
                        // AnalyseData.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00:
                    // Payloads under 20 bytes are dropped without restoring status. A longer
                    // payload is decoded whole as ASCII with NUL and space characters removed, so
                    // "AB 12" followed by two NULs becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte goes to InitPACKS before status is restored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first pack entry of the parsed analog block is used. Its values
                        // go into MonitoringData at SelectPack - 1, so SelectPack is treated as
                        // 1-based.
                        var pack = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (pack != null && pack.packs[0] != null)
                        {
                            double total = 0.0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var voltage in pack.packs[0].SingleBatteryVoltages)
                            {
                                total += voltage;
                            }
                            // Raw fields are scaled here: pack voltage and independent voltage by
                            // 1/1000, and the currents by 1/100. A raw voltage of 52300 becomes
                            // 52.3 and a raw current of 1250 becomes 12.5. SOH, SOC, cycles and
                            // the capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pack.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pack.packs[0].AllRemainingCapacity;
                            // With no cells reported, the cell list and the max/min statistics
                            // keep their previous values. Otherwise the list is rebuilt through
                            // the UI dispatcher, and the queued action reads SelectPack when it
                            // runs, not when it is queued. The statistics further down are
                            // computed at once on the calling thread.
                            if (pack.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each old entry's Alarm and
                                    // IsBalanced, which the 0x44 reply sets, are saved before
                                    // clearing so the rebuilt cells keep them. They are reused
                                    // only if the new cell count is not larger than the old one.
                                    // With 16 old entries, a reply of 16 or 15 cells keeps them by
                                    // position, but 17 cells resets every entry to Normal and not
                                    // balanced.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> AlarmEnums = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> IsBalanced = new ObservableCollection<bool>();
                                        foreach (var temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            AlarmEnums.Add(temp.Alarm);
                                            IsBalanced.Add(temp.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < pack.packs[0].BatteryNum; j++)
                                        {
                                            // Cells are numbered from 1, so cell j gets number j +
                                            // 1 and the j-th raw voltage exactly as reported,
                                            // without scaling.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, pack.packs[0].SingleBatteryVoltages[j], pack.packs[0].BatteryNum <= AlarmEnums.Count ? AlarmEnums[j] : PACKData.AlarmEnum.Normal, pack.packs[0].BatteryNum <= IsBalanced.Count ? IsBalanced[j] : false) { });
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < pack.packs[0].BatteryNum; j++)
                                        {
                                            // Without an earlier list there is nothing to carry
                                            // over, so cells get the constructor defaults for
                                            // alarm and balance.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, pack.packs[0].SingleBatteryVoltages[j]) { });
                                        }
                                    }
                                });
                                // Statistics use the raw voltage array, not the UI list, so they
                                // are up to date even before the dispatcher runs. Array.IndexOf
                                // gives the first matching position, made 1-based. For [3300,
                                // 3310, 3290] the max is 3310 at index 2, the min is 3290 at index
                                // 3, and the difference is 20, all in the same raw units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = (from c in pack.packs[0].SingleBatteryVoltages select c).Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = (from c in pack.packs[0].SingleBatteryVoltages select c).Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // With no temperature readings reported, the temperature list keeps
                            // its previous contents.
                            if (pack.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Temperatures are rebuilt the same way as cells, but alarms
                                    // carry over per position: index j reuses the old alarm
                                    // whenever j is below the old count, and gets Normal
                                    // otherwise.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> AlarmEnums = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            AlarmEnums.Add(temp.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < pack.packs[0].TemperatureNum; j++)
                                        {
                                            // The last two readings are labelled MOS and
                                            // environment, and the rest are numbered from 1. With
                                            // six readings the labels are header 1 to header 4,
                                            // then MOS, then environment. With a single reading,
                                            // index 0 equals TemperatureNum - 1, so the only entry
                                            // is labelled environment.
                                            if (j < pack.packs[0].TemperatureNum - 2)
                                            {
                                                // The conversion subtracts 2730 and scales by 0.1,
                                                // rounded to one decimal, so raw 2980 gives 25.0 and
                                                // raw 2730 gives 0.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((pack.packs[0].Temperatures[j] - 2730) * 0.1, 1), j < AlarmEnums.Count() ? AlarmEnums[j] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (j == pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[j] - 2730) * 0.1, 1), j < AlarmEnums.Count() ? AlarmEnums[j] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (j == pack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[j] - 2730) * 0.1, 1), j < AlarmEnums.Count() ? AlarmEnums[j] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without an earlier list there are no alarms to keep, so
                                        // entries use the TemperatureInfo constructor without an
                                        // alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < pack.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((pack.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                            else if (j == pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                            else if (j == pack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData points at the entry whose lists were just
                            // queued for rebuild. When this runs off the UI thread, its cell and
                            // temperature collections can still hold the previous contents for a
                            // moment after this assignment.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // A parse without a first pack entry is logged only when logging is
                            // switched on in the system config, and it is counted on
                            // TaskManager.errIndex either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Any exception thrown while parsing or applying the status block is
                            // caught below, logged when enabled and counted in errIndex. Values
                            // already written before the exception stay written.
                            var pack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pack == null || pack.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                BmsInstance.VAlarm = pack.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into per-cell flags by
                                // BalancedStatus2Array and indexed by cell position below.
                                bool[] balanced = BalancedStatus2Array(new byte[] { pack.packs[0].EqualisationStates1, pack.packs[0].EqualisationStates2 });
                                // Alarms and balance flags are applied only when the cell list
                                // built by the last 0x42 reply has exactly as many entries as this
                                // block has alarms. On a mismatch, such as before any 0x42 reply
                                // has arrived, they are skipped silently. These writes go straight
                                // to the existing entries on the calling thread.
                                if (pack.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < pack.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                    }
                                }
                                // Temperature alarms follow the same exact-count rule against the
                                // list built by 0x42, which includes its MOS and environment
                                // entries.
                                if (pack.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < pack.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Single bits are tested with a mask and compare: ProtectStates2
                                // bit 0x80 sets FullyCharge, ProtectStates3 bit 0x01 sets
                                // BTStatus, and bit 0x02 sets WIFIStatus.
                                BmsInstance.PackStates.FullyCharge = (pack.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (pack.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (pack.packs[0].ProtectStates3 & 0x02) == 0X02;
                                // InstructionsStates packs several switches: 0x02 charge MOS, 0x04
                                // discharge MOS, 0x80 heater, 0x20 ACin and 0x01 Limit. Each is
                                // tested on its own, so a byte of 0x06 reports both MOS states on
                                // and the rest off.
                                BmsInstance.PackStates.UpdateChargeMOSState((pack.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pack.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((pack.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (pack.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (pack.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Some ControlStates bits are inverted. Bits 0x20 and 0x10 set
                                // mean the LED alarm and the limit are disabled, while bits 0x40
                                // and 0x01 set mean system lock and beep are enabled. For a byte
                                // of 0x21, the LED alarm is off, the limit is on, the beep is on
                                // and the system lock is off.
                                BmsInstance.PackStates.UpdateSystemLockEnable((pack.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction come from the sign of the current
                                // stored by the latest 0x42 reply, not from this block. A current
                                // of exactly zero sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pack.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((pack.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.packs[0].ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning texts are kept per pack at
                                // SelectPack - 1, then copied to the Current properties for
                                // display.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.packs[0].ErrStates, pack.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.packs[0].ProtectStates1, pack.packs[0].ProtectStates2, pack.packs[0].InstructionsStates, pack.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.packs[0].AlarmStates1, pack.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // Only the first status block seen while DefaultStatus is true
                                // copies the inverted 0x08 bit into config "0x99_0809". Clearing
                                // the flag makes later blocks leave that config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logging uses the same SysConfig.Log switch as the other failure
                            // paths, and errIndex is incremented regardless.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xc1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 payload bytes form the software version, with NULs
                        // and spaces removed. Any bytes after them are ignored.
                        string softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                case 0xc6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final 10 bytes are the hardware version and everything before them
                        // is the software version, so a 30-byte payload splits into 20 and 10.
                        var len = _rpack.Bytes.Length - 10;
                        string softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, len) ?? "").Replace("\0", ""). Replace(" ", ""); ;
                        BmsInstance.PACESoftWareVersion = softwareVersion;
                        string hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, len, 10) ?? "").Replace("\0", "").Replace(" ", ""); ;
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is used as the number of payload characters to read.
                        int len = _rpack.InfoLen / 2;
                        byte[] bms = new byte[20];
                        bool pack = false;
                        // dlen is len - 20. With 20 bytes or fewer nothing lands in packstr and
                        // PACKInfo is left untouched.
                        int dlen = len - 20;
                        byte[] data = new byte[Math.Max(dlen, 0)];
                        string bmsstr = string.Empty;
                        string packstr = string.Empty;
                        // Characters 0 to 19 (0x13) form BMSInfo, and up to dlen characters after
                        // them form PACKInfo. InfoLen 64 gives len 32, so 20 characters go to
                        // BMSInfo and 12 to PACKInfo. Each character is taken by decoding the
                        // whole payload as ASCII and cutting one character out.
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 0x13)
                            {
                                var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsstr += str;
                            }
                            else
                            {
                                pack = true;
                                if (i - 0x14 < dlen)
                                {
                                    var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstr += str;
                                }
                            }
                        }
                        bmsstr = bmsstr.Replace("\0", "").Replace(" ", ""); ;
                        // PACKInfo is replaced only when at least one character past the first 20
                        // was read. BMSInfo is replaced on every reply that reaches this point.
                        if (pack)
                        {
                            packstr = packstr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packstr;
                        }
                        BmsInstance.BMSInfo = bmsstr;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and adds nothing. A non-empty
                        // payload is decoded as one stored record.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                var Bytes = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                // Records are tagged as pack 1 whichever pack is selected.
                                data.PackNo = 1;
                                int Index = 0;
                                string dataTime = string.Empty;
                                // The first six bytes hold the year offset from 2000, then month,
                                // day, hour, minute and second. Unlike the 0xb1 reply, fields are
                                // not zero-padded, so a month byte of 5 prints as 5 rather than
                                // 05.
                                dataTime += (Bytes[Index++] + 2000).ToString();
                                dataTime += "-";
                                dataTime += Bytes[Index++].ToString();
                                dataTime += "-";
                                dataTime += Bytes[Index++].ToString();
                                dataTime += " ";
                                dataTime += Bytes[Index++].ToString();
                                dataTime += ":";
                                dataTime += Bytes[Index++].ToString();
                                dataTime += ":";
                                dataTime += Bytes[Index++].ToString();
                                data.DataTime = dataTime;
                                // The record's row number is one past the number of records
                                // already in BoardData.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte comes before the cell voltages. Each voltage is a
                                // big-endian 16-bit raw value kept unscaled, and a count of 0
                                // leaves the list empty.
                                byte num = Bytes[Index++];
                                for (int i = 0; i < num; i++)
                                {
                                    data.SingleBMSVoltages.Add((double)(ushort)((Bytes[Index++] << 8) + Bytes[Index++]));
                                }
                                byte num1 = Bytes[Index++];
                                for (int i = 0; i < num1; i++)
                                {
                                    // Temperatures follow their own count byte and use the same
                                    // 2730 offset as 0x42, but divide by 10.0 without rounding, so
                                    // raw 2980 gives 25.0 and raw 2735 gives 0.5.
                                    double temp = ((ushort)((Bytes[Index++] << 8) + Bytes[Index++]) - 2730) / 10.0;
                                    data.Temperatures.Add(temp);
                                }
                                // Current is read as a signed 16-bit value in hundredths, so bytes
                                // FF 38 give -200 and then -2.0. Total voltage is unsigned in
                                // thousandths, so bytes 13 88 give 5000 and then 5.0.
                                data.Current = ((Int16)((Bytes[Index++] << 8) + Bytes[Index++]) / 100.0);
                                data.TotalVoltage = ((ushort)((Bytes[Index++] << 8) + Bytes[Index++]) / 1000.0);
                                // Both capacities are stored at ten times the raw value.
                                data.RemainingCapacity = ((ushort)((Bytes[Index++] << 8) + Bytes[Index++]) * 10);
                                data.FullCapacity = ((ushort)((Bytes[Index++] << 8) + Bytes[Index++]) * 10);
                                // SOC is remaining over full times 100, rounded and then clamped
                                // into 0 to 100. A remaining capacity above the full one, such as
                                // 12000 against 10000, ends at 100.
                                double asoc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                                if (asoc > 100)
                                {
                                    asoc = 100;
                                }
                                if (asoc < 0)
                                {
                                    asoc = 0;
                                }
                                data.SOC = asoc;
                                // Five status bytes follow in fixed order and feed the message
                                // builders below. The third is the fault code, the first two go
                                // with the optional trailing byte into the protection state, and
                                // the last two form the warning state.
                                byte miAdd = Bytes[Index++];
                                byte pro = Bytes[Index++];
                                byte bms = Bytes[Index++];
                                byte can = Bytes[Index++];
                                byte chk = Bytes[Index++];
                                byte insCmd = 0;
                                // The instruction byte is optional. It is read only if at least
                                // one byte remains after the status bytes; otherwise 0 is passed
                                // to GetProtectStr.
                                if (Bytes.Count() >= Index + 1)
                                {
                                    insCmd = Bytes[Index++];
                                }
                                // A record with no cells makes Max throw
                                // InvalidOperationException, which lands in the catch below and
                                // clears IsReadBoardRecords.
                                data.SingleMaxVoltage = (from c in data.SingleBMSVoltages select c).Max();
                                data.SingleMinVoltage = (from c in data.SingleBMSVoltages select c).Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(bms, 0);
                                data.ProtectMsg = GetProtectStr(miAdd, pro,insCmd);
                                data.WarnningMsg = GetAlarmStr(can, chk);
                                // While the record columns have not been generated, a
                                // GenBoardColumn message carries this record's cell and
                                // temperature counts. The flag itself is not set in this branch.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added and ScrollLast1 is sent through the UI
                                // dispatcher, so BoardData only changes on the UI thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch(Exception ex)
                            {
                                // Any failure while decoding a record stops the record read the
                                // same way an empty payload does, and the exception is not logged.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        // A null payload also clears IsReadBoardRecords here, whereas most other
                        // branches simply ignore a null payload.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xb1://获取设备时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var HEX = _rpack.Bytes;
                        string time = string.Empty;
                        // Each field after the year is zero-padded to two digits with D2, so a
                        // month byte of 5 and a minute byte of 7 appear as 05 and 07.
                        time += (HEX[0] + 2000).ToString();
                        time += "-";
                        time += HEX[1].ToString("D2");
                        time += "-";
                        time += HEX[2].ToString("D2");
                        time += " ";
                        time += HEX[3].ToString("D2");
                        time += ":";
                        time += HEX[4].ToString("D2");
                        time += ":";
                        time += HEX[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the acknowledgement for the first threshold write step. A
                        // nonzero status clears ShowExecuting and shows the error flag for two
                        // seconds on a pool thread. The progress label is updated whatever the
                        // status, so the sequence label still advances after a failed step.
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Progress steps do not follow command order. The write/read pairs map to
                        // steps as D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7,
                        // AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13 and E0/E1 14.
                        // The E6/E7 pair clears the label instead of showing 15/15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // The payload is an enable byte, then three big-endian 16-bit values for
                        // warning, protection and recovery in thousandths, then a one-byte delay,
                        // 8 bytes in all. The 0xD3, 0xD5 and 0xD7 replies use the same layout for
                        // FormCfg1 rows 1 to 3.
                        BmsInstance.FormCfg1[0].IsEnable = (pack[soffset++] != 0x00);
                        // The shift-and-or relies on C# evaluating operands left to right, so the
                        // first soffset++ reads the high byte. Bytes 0E 42 give 0x0E42 = 3650.
                        ushort single_overvoltage_alarm_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        // Values are shown in thousandths with three decimals, so 3650 becomes
                        // "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(single_overvoltage_alarm_threshold / 1000.0, 3).ToString("F3"));
                        ushort single_overvoltage_protection_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(single_overvoltage_protection_threshold / 1000.0, 3).ToString("F3"));
                        ushort single_overvoltage_recover_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(single_overvoltage_recover_threshold / 1000.0, 3).ToString("F3"));
                        byte single_overvoltage_protection_delay = pack[soffset++];
                        // The delay byte is multiplied by 100 and shown as an integer, so 20
                        // becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((single_overvoltage_protection_delay * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 2, with the same status handling as 0xd0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills FormCfg1[1] using the 0xD1 layout.
                        BmsInstance.FormCfg1[1].IsEnable = (pack[soffset++] != 0x00);
                        ushort single_lowvoltage_alarm_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(single_lowvoltage_alarm_threshold / 1000.0, 3).ToString("F3"));
                        ushort single_lowvoltage_protection_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(single_lowvoltage_protection_threshold / 1000.0, 3).ToString("F3"));
                        ushort single_lowvoltage_recover_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(single_lowvoltage_recover_threshold / 1000.0, 3).ToString("F3"));
                        byte single_lowvoltage_protection_delay = pack[soffset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((single_lowvoltage_protection_delay * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Labelled step 4 even though its command code comes before the D6/D7
                        // pair, which is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills FormCfg1[2] using the 0xD1 layout.
                        BmsInstance.FormCfg1[2].IsEnable = (pack[soffset++] != 0x00);
                        ushort charge_overvoltage_alarm_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(charge_overvoltage_alarm_threshold / 1000.0, 3).ToString("F3"));
                        ushort charge_overvoltage_protection_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(charge_overvoltage_protection_threshold / 1000.0, 3).ToString("F3"));
                        ushort charge_overvoltage_recover_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(charge_overvoltage_recover_threshold / 1000.0, 3).ToString("F3"));
                        byte charge_overvoltage_protection_delay = pack[soffset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((charge_overvoltage_protection_delay * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Labelled step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills FormCfg1[3] with the same thousandths and three-decimal formatting
                        // as the voltage rows, so raw 5000 is shown as "5.000".
                        BmsInstance.FormCfg1[3].IsEnable = (pack[soffset++] != 0x00);
                        ushort charge_overcurrent_alarm_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(charge_overcurrent_alarm_threshold / 1000.0, 3).ToString("F3"));
                        ushort charge_overcurrent_protection_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(charge_overcurrent_protection_threshold / 1000.0, 3).ToString("F3"));
                        ushort charge_overcurrent_recover_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(charge_overcurrent_recover_threshold / 1000.0, 3).ToString("F3"));
                        byte charge_overcurrent_protection_delay = pack[soffset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((charge_overcurrent_protection_delay * 100).ToString());
                    }
                    break;
                case 0xD8:
                    //D8
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 5.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9:
                    //D9
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills BmsCfgs[0] with an enable byte and two big-endian 16-bit values
                        // passed to SetValue unscaled, then a byte multiplied by 100, so 3 becomes
                        // 300. Unlike the FormCfg rows, no string formatting happens here.
                        BmsInstance.BmsCfgs[0].IsEnable = (pack[soffset++] != 0x00);
                        ushort total_overvoltage_alarm_threshold = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(total_overvoltage_alarm_threshold);
                        ushort total_overvoltage_protection_delay = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(total_overvoltage_protection_delay);
                        byte total_overvoltage_protection_delay2 = pack[soffset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(total_overvoltage_protection_delay2 * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (pack[soffset++] != 0x00);
                        // These two values are read as signed 16-bit and passed through Math.Abs,
                        // so bytes FF 38 give -200 and store 200. The enable byte goes to
                        // BmsCfgs[2], which the 0xE3 and 0xE5 replies also fill at Configs[3] to
                        // [5].
                        short charge_overcurrent_alarm_threshold = (short)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(charge_overcurrent_alarm_threshold));
                        short charge_overcurrent_protection_threshold = (short)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(charge_overcurrent_protection_threshold));
                        byte charge_overcurrent_protection_delay = pack[soffset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(charge_overcurrent_protection_delay * 100);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 9.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // One enable byte governs both the low row FormCfg2[0] and the high row
                        // FormCfg2[2], which copies it after the low values are set. Six
                        // big-endian values follow, three for low and three for high, 13 bytes in
                        // all.
                        BmsInstance.FormCfg2[0].IsEnable = (pack[soffset++] != 0x00);
                        ushort chargetemperaturelowalarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        // Each threshold is divided by 10.0, rounded to two decimals, and then has
                        // 273.0 subtracted. Raw 3230 gives 323.0 - 273.0 = "50.00", and raw 2730
                        // gives "0.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargetemperaturelowalarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort chargelowtemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargelowtemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort chargelowtemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargelowtemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort chargehightemperaturealarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(chargehightemperaturealarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort chargehightemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(chargehightemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort chargehightemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(chargehightemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 10.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Discharge counterpart of 0xDD: FormCfg2[1] takes the low thresholds and
                        // FormCfg2[3] the high ones, and both share one enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = (pack[soffset++] != 0x00);
                        ushort dischargetemperaturelowalarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(dischargetemperaturelowalarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort dischargelowtemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(dischargelowtemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort dischargelowtemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(dischargelowtemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort dischargehightemperaturealarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargehightemperaturealarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort dischargehightemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargehightemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort dischargehightemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargehightemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 7.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // There is no enable byte here. The payload starts with a signed 16-bit
                        // value whose absolute value is stored in BmsCfgs[2].Configs[3].
                        short cool_overcurrent_alarm_threshold = (short)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(cool_overcurrent_alarm_threshold));
                        byte cool_overcurrent_protection_threshold = pack[soffset++];
                        // The following byte is scaled by 25, so 4 stores 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(cool_overcurrent_protection_threshold * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 11.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // A single byte is scaled by 25 into BmsCfgs[2].Configs[5], so 4 stores
                        // 100. Any further bytes are ignored.
                        byte equilibrium_differential_pressure = pack[soffset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(equilibrium_differential_pressure * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 13, whose read reply is 0xA0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Two big-endian values are stored into BmsCfgs[3].Configs[2] and [3]. The
                        // first is divided by 1000 into a double, so 4800 gives 4.8, and the
                        // second is stored as read.
                        ushort total_voltage_after_voltage_reference = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(total_voltage_after_voltage_reference / 1000.0);
                        ushort capacity_zero_block = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(capacity_zero_block);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 12.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills BmsCfgs[3].Configs[0] and [1] in the same style as 0xA0: the first
                        // value divided by 1000, the second unscaled.
                        ushort total_overvoltage_voltage_reference = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)total_overvoltage_voltage_reference / 1000.0);
                        ushort low_voltage_of_total_voltage = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(low_voltage_of_total_voltage);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 8.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills BmsCfgs[1] with a 16-bit value in thousandths, a 16-bit value
                        // unscaled, then a single byte unscaled, 5 bytes in all.
                        ushort charge_switch_on_voltage = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(charge_switch_on_voltage / 1000.0);
                        ushort charge_off_delay_time = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(charge_off_delay_time);
                        byte charge_switch_shutoff_gear = pack[soffset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(charge_switch_shutoff_gear);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for write step 14.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Fills FormCfg2[4] with an enable byte and three temperature thresholds
                        // in the 0xDD format.
                        BmsInstance.FormCfg2[4].IsEnable = (pack[soffset++] != 0x00);
                        ushort environmenttemperaturehighalarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(environmenttemperaturehighalarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort environmenthightemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(environmenthightemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort environmenthightemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(environmenthightemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last write acknowledgement in the sequence. ShowExecuting is cleared
                        // right away whatever the status, and the progress label is emptied rather
                        // than advanced.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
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
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Last read reply. FormCfg2[6] is filled first, then FormCfg2[5] copies
                        // its enable flag and takes the next three thresholds, 13 bytes in all in
                        // the 0xDD temperature format. ShowExecuting was already cleared before
                        // the status test.
                        BmsInstance.FormCfg2[6].IsEnable = (pack[soffset++] != 0x00);
                        ushort chargemostemperaturehighalarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(chargemostemperaturehighalarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort chargemoshightemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(chargemoshightemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort chargemoshightemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(chargemoshightemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort dischargemoshightemperaturealarm = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(dischargemoshightemperaturealarm / 10.0, 2) - 273.0).ToString("F2"));
                        ushort dischargemoshightemperatureprotection = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(dischargemoshightemperatureprotection / 10.0, 2) - 273.0).ToString("F2"));
                        ushort dischargemoshightemperaturerecovery = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(dischargemoshightemperaturerecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Three big-endian values are stored at ten times their raw value into
                        // SystemCfgs[5].Configs[0] to [2], so raw 100 stores 1000. Success is then
                        // flashed without looking at num.
                        ushort control_charging = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = control_charging * 10;
                        ushort control_discharging = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = control_discharging * 10;
                        ushort control_charging_full = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = control_charging_full * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        ushort total_capacity = (ushort)(pack[soffset++] << 8 | pack[soffset++]);
                        // A single 16-bit value is stored unscaled, and success is flashed
                        // regardless of num.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = total_capacity;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Only a payload of exactly 3 bytes is accepted, as CAN protocol, RS485
                        // protocol and mode; any other length sets all three to -1. These bytes
                        // are stored as raw values, whereas 0x62 stores list positions.
                        if (pack.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = pack[soffset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = pack[soffset++];
                            BmsInstance.ProtocolSetting.Mode = pack[soffset++];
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
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        byte canProtocolNumber = pack[soffset++];
                        BmsInstance.CANProtocolNumber = canProtocolNumber;
                        // The layout is a CAN count, that many protocol serial bytes, then an
                        // RS485 count and its serial bytes. The payload 02 05 06 01 09 gives CAN
                        // items 5 and 6 and RS485 item 9. Items are appended to the lists as they
                        // stand, and nothing here clears the lists first.
                        for (int i = 0; i < canProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(pack[soffset++]));
                        }
                        byte rs485ProtocolNumber = pack[soffset++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                        for (int i = 0; i < rs485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(pack[soffset++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        string protocolName = string.Empty;
                        byte protocolCount = pack[soffset++];
                        // Three PACKCOMMAND bytes steer this branch. Byte 0 chooses how names are
                        // decoded. Byte 1 equal to 1 selects the RS485 list, and any other value
                        // selects the CAN list. Byte 2 must equal the protocol count in the reply,
                        // or the whole reply is ignored.
                        bool e = _rpack.PACKCOMMAND[0] == 0x00;
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            var curList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protocolCount; i++)
                            {
                                // Each entry is a protocol serial byte followed by a
                                // NUL-terminated name, and the last name may also end at the end
                                // of the payload.
                                byte protocolNumber = pack[soffset++];
                                string protocolName0 = "";
                                if (e)
                                {
                                    // When byte 0 is zero, the name is built one ASCII character
                                    // at a time until a NUL.
                                    while (soffset < pack.Length)
                                    {
                                        var c = Encoding.ASCII.GetString(pack, soffset++, 1);
                                        if (c == "\0")
                                        {
                                            break;
                                        }
                                        protocolName0 += c;
                                    }
                                }
                                else
                                {
                                    var list = new List<byte>();
                                    while (soffset < pack.Length)
                                    {
                                        byte b = pack[soffset++];
                                        if (b == 0x0)
                                        {
                                            break;
                                        }
                                        list.Add(b);
                                    }
                                    // The choice looks only at the first hex digit, which is the
                                    // high nibble of the first name byte. A first byte from E0 to
                                    // EF selects UTF-8, and anything else selects GB2312. An empty
                                    // name gives an empty hex string and takes the GB2312 branch.
                                    string hex = BitConverter.ToString(list.ToArray()).Replace("-", "");//查看是否为UTF-8编码
                                    if (hex.StartsWith("E"))
                                    {
                                        protocolName0 = Encoding.UTF8.GetString(list.ToArray());
                                    }
                                    else
                                    {
                                        protocolName0 = Encoding.GetEncoding("GB2312").GetString(list.ToArray());
                                    }
                                }
                                // Names are matched to items by ProtocolSerial from the 0x60
                                // reply. Serials with no matching item are skipped, and if two
                                // items share a serial only the first gets the name.
                                var item = curList.FirstOrDefault((n) => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = protocolName0;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var pack = _rpack.Bytes;
                        int soffset = 0;
                        // Exactly two bytes, a CAN serial and an RS485 serial, are turned into
                        // positions in the lists from 0x60. With CAN serials 3, 7 and 9, a reply
                        // byte of 7 sets CanProtocol to 1. A serial missing from its list leaves
                        // that setting unchanged. Mode is set to -2 on both the accepted and the
                        // rejected path.
                        if (pack.Length == 2)
                        {
                            byte canProtocolSerialNumber = pack[soffset++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocolSerialNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs458ProtocolSerialNumber = pack[soffset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs458ProtocolSerialNumber)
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
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x66, 0x67 and 0x80, this branch resets the communication counter
                        // of the pack selected in SerialConnectViewModel and sets
                        // TaskManager.Analysed, instead of calling RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var pack = _rpack.Bytes;
                            int soffset = 0;
                            // A first payload byte of 1 means data follows, 0 means unsupported,
                            // and any other value is shown as an error.
                            if (pack[soffset++] == 0x01)
                            {
                                byte WiFiConnectPhysicalState = pack[soffset++];
                                // State codes 0 to 4 map to localised labels, and any other value
                                // shows the literal "Unknown".
                                switch (WiFiConnectPhysicalState)
                                {
                                    case 0: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline"); break;
                                    case 1: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork"); break;
                                    case 2: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting"); break;
                                    case 3: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online"); break;
                                    case 4: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound"); break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown"; break;
                                }
                                byte[] bytes = new byte[6];
                                // Six bytes are shown as twelve upper-case hex digits without
                                // separators, so bytes 0A 1B 2C 3D 4E 5F become "0A1B2C3D4E5F".
                                Array.Copy(_rpack.Bytes, soffset, bytes, 0, 6);
                                string hex = BitConverter.ToString(bytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = hex;
                                soffset += 6;
                                // From here on, strings are a length byte followed by that many
                                // ASCII bytes, and the offset moves past the text, so a length of
                                // 5 consumes the next 5 bytes. NULs and spaces are removed from
                                // each string.
                                byte length = pack[soffset++];
                                string ssid = (Encoding.ASCII.GetString(_rpack.Bytes, soffset, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid;
                                soffset += length;
                                length = pack[soffset++];
                                string pwd = (Encoding.ASCII.GetString(_rpack.Bytes, soffset, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = pwd;
                                soffset += length;
                                // This byte is shown as a plain number and is not a length, so no
                                // bytes are skipped after it.
                                length = pack[soffset++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = length.ToString();
                                length = pack[soffset++];
                                string connectedWifi = (Encoding.ASCII.GetString(_rpack.Bytes, soffset, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = connectedWifi;
                                soffset += length;
                                length = pack[soffset++];
                                // The length of this last string is not added to the offset
                                // because nothing is read after it.
                                string connectedWifiIP = (Encoding.ASCII.GetString(_rpack.Bytes, soffset, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = connectedWifiIP;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (pack[0] == 0x00)
                            {
                                // Reached when the first byte is 0, and shows the unsupported flag
                                // for two seconds.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        // Same communication bookkeeping as 0x64, without RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var pack = _rpack.Bytes;
                            int offset = 0;
                            // Same framing as 0x64: a leading 1 is followed by one length-prefixed
                            // ASCII string, which is stored in SystemCfgs[9].Configs[0].
                            if (pack[offset++] == 0x01)
                            {
                                byte length = pack[offset++];
                                string pwd = (Encoding.ASCII.GetString(_rpack.Bytes, offset, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = pwd;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (pack[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        // Same communication bookkeeping as 0x64.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var pack = _rpack.Bytes;
                            // The result code sits at payload byte 5 and the sub-command at bytes
                            // 3 and 4 as a big-endian value. A result of 0 means handled, 1 means
                            // unsupported, and anything else is an error.
                            if (pack[5] == 0x00)
                            {
                                // 0xF03 only flashes success. 0xF04 and 0xF05 show byte 8 in
                                // SystemCfgs[10] and [11], and any other sub-command is shown as
                                // an error.
                                switch (((pack[3] << 8) | pack[4]))
                                {
                                    case 0xF03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0xF04:
                                        // A zero in byte 8 is reported with an error text, while a
                                        // nonzero value such as 65 is shown as "65 dbm*(-1)".
                                        if (pack[8] > 0x00)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = pack[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0xF05:
                                        if (pack[8] > 0x00)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = pack[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (pack[5] == 0x01)
                            {
                                // A result code of 1 in byte 5 shows the unsupported flag for two
                                // seconds.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        // Same communication bookkeeping as 0x64.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var pack = _rpack.Bytes;
                            int offset = 0;
                            // Two flag bytes are each shown as one of two localised words, where 0
                            // selects external and normal. They are followed by a big-endian
                            // 16-bit operating time shown as a number.
                            BmsInstance.MCUFreqClockType = pack[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = pack[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort InternalMCUOperatingTime = (ushort)((pack[offset++] << 8) | pack[offset++]);
                            BmsInstance.InternalMCUOperatingTime = InternalMCUOperatingTime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0x00)
                        {
                            var pack = _rpack.Bytes;
                            // Only a successful reply longer than 25 bytes whose first byte is
                            // 0xE5 is judged. Its first 25 bytes must match the fixed table to
                            // flash success; otherwise an error flashes. A reply of exactly 25
                            // bytes, or one with a different first byte, shows nothing.
                            if (pack.Length > 25 && pack[0] == 0xE5)
                            {
                                byte[] oldStr = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (pack.Take(25).SequenceEqual(oldStr))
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
                case 0xF0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0x00)
                            {
                                var pack = _rpack.Bytes;
                                // Payload byte 0 selects the outcome. A value of 1 means two
                                // values follow, and they are stored into the SOC and
                                // total-voltage settings without any flash. Any other value
                                // flashes success.
                                switch (pack[0])
                                {
                                    case 0x01:
                                        {
                                            GlobalMaster.GetSystemConfig("Soldershts2SettingSOC").SetValue = pack[1];
                                            GlobalMaster.GetSystemConfig("Soldershts2SettingTotalVoltages").SetValue = pack[2];
                                        }
                                        break;
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                }

                            }
                            else
                            {
                                // Status 5 raises a warning notice on the UI thread, and other
                                // nonzero statuses are not shown.
                                if (_rpack.num == 0x05)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, MessageBoxIcon.Warning);
                                    });
                                }
                            }
                        }
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any command not handled above is treated as a plain acknowledgement:
                        // status zero flashes success, anything else flashes an error, and status
                        // is restored either way. A null payload is ignored.
                        if (_rpack.num != 0x00)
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
