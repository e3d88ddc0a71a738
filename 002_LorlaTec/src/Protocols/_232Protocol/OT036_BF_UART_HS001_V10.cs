/*
 * Decodes replies from a battery pack controller and adjusts the form, parameter and
 * system-setting page layouts inherited from RS232Protocal. AnalyseData switches on each reply's
 * command byte and reads the payload as mostly big-endian fields. It writes the results into
 * BmsInstance, GlobalMaster configs and TaskManager counters, so its branches share state rather
 * than return values. Parameter reads and writes come as replies labelled with a step out of 15,
 * and the sequence closes with 0xE6/0xE7. The 0x44 branch reuses the cell count, temperature count
 * and current left by the last 0x42 reply, and 0x61/0x62 search the lists that 0x60 fills.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT036_BF_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1~0xD7 的名字为 voltage、soc、acin、outside（均未给高低，检查同 base）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // AnalyseData fills FormCfg1 by the fixed indexes 0 to 3 from the 0xD1, 0xD3, 0xD5 and
            // 0xD7 replies, one reply per position in that order, so the number and order of the
            // pairs passed here matter to anyone changing those replies.
            return VoltageRows((Text("Voltage"), false), (Text("SOC"), true), (Text("ACin"), true), (Text("external"), false));
        }

        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Besides the charge group mentioned above, the 0xE3 branch also writes
            // BmsCfgs[2].Configs[3] and [4], and 0xE5 writes BmsCfgs[2].Configs[5], all by fixed
            // index, so whatever pack list BmsCfgs ends up holding must have those positions when
            // those replies are parsed.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），0x37 应答按名称填的风扇设置页。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // AnalyseData writes these pages by fixed index: SystemCfgs[8] entries 0 to 6 from
            // 0x64, SystemCfgs[9].Configs[0] from 0x66, and Configs[1] of SystemCfgs[10] and
            // SystemCfgs[11] from 0x67, so their positions in the returned collection have to stay
            // put.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The 0x37 branch looks up exactly these three keys with FanSetting placed in front of
            // each, for example FanSettingFanCloseTemperature, so the page name and key names here
            // and the strings there have to change together.
            packs.Add(KeyPage("FanSetting", false, "FanHalfSpeedOpenTemperature", "FanFullSpeedOpenTemperature", "FanCloseTemperature"));
            return packs;
        }

        /// <summary>
        /// Runs once per received frame: cmd picks the branch and Bytes holds the payload. Most
        /// branches do nothing when Bytes is null. Decoding walks Bytes with a running cursor cnt,
        /// so a payload shorter than its layout raises IndexOutOfRangeException; only the 0x44 and
        /// 0xA1 branches catch and absorb it. Results reach shared state partly on the calling
        /// thread and partly through DispatcherHelper on the UI thread, so a later frame can be
        /// decoded before the UI work queued by an earlier one has run.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte rcmd = _rpack.cmd;
            switch (rcmd)
            {
                case 0x63:
                    {
                        // A num of 9 is handled apart from the rest. The communication and timeout
                        // counters for the pack selected in SerialConnectViewModel, not
                        // BmsInstance, are zeroed, and Analysed is set. A warning notice with the
                        // YouNeedToDial0 text is queued on the UI thread, and the branch returns
                        // before RestoreStatus. Any other num counts as success.
                        if (_rpack.num == 9)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                            });
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised on a thread-pool task that sleeps one second
                        // and lowers it again, so the thread decoding frames is not held. The same
                        // pattern appears throughout the branches below, with ShowErr or ShowUnSup
                        // held for two seconds instead.
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00:
                    {
                        // Payloads shorter than 20 bytes are ignored entirely, RestoreStatus
                        // included. Longer ones are decoded whole as ASCII with every NUL and
                        // space removed, so a padded "AB 12" followed by NUL bytes is stored as
                        // "AB12".
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0","").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90:
                    {
                        // Only the first payload byte is passed to InitPACKS, and that call runs
                        // before RestoreStatus; a non-null but empty payload would throw at
                        // Bytes[0] before either happens.
                        if (_rpack.Bytes != null)
                        {
                            //准备硬件信息,并设定需要的箱体盘数
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the frame using adr and InfoLen. A null result or
                            // a null first pack skips to the length-error log further down. Only
                            // packs[0] is read, and its values go into the MonitoringData slot
                            // chosen by BmsInstance.SelectPack, which is 1-based, hence the
                            // repeated SelectPack - 1.
                            var analog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                double singleVoltageSum = 0d;
                                // CurrentAdr is set before the plausibility check, so it changes
                                // even for a frame that the check then drops.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (double singleVoltage in analog.packs[0].SingleBatteryVoltages)
                                {
                                    singleVoltageSum += singleVoltage;
                                }
                                // A frame is dropped when the sum of the cell voltages strays more
                                // than 20% from the reported pack voltage. Example: 16 cells of
                                // 3300 sum to 52800; with PackAllVoltage 53000 the accepted window
                                // is 42400 to 63600, so the frame is kept. A sum of 30000 would be
                                // dropped before any monitoring field changes.
                                if (singleVoltageSum < analog.packs[0].PackAllVoltage * 0.8 || singleVoltageSum > analog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    // errIndex counts discarded frames, and the branch returns
                                    // without calling RestoreStatus.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    return;
                                }
                                // Pack voltage and independent voltage are divided by 1000 and the
                                // currents by 100, so a raw 53000 becomes 53.0 and a raw -1250
                                // becomes -12.5. SOH, SOC, cycles and the capacities are copied
                                // without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                                // Cell rows and the max/min statistics are refreshed only when the
                                // frame reports at least one cell; with zero cells they keep the
                                // values of the previous frame.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // The rebuild is queued through DispatcherHelper so that
                                    // SingleBatteries is changed on the UI thread. The lambda
                                    // captures analog, so it uses this frame's voltages even if it
                                    // runs after the next frame has been decoded.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        var singleBatteries = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries;
                                        // When rows already exist, each row's Alarm and
                                        // IsBalanced, set by 0x44 replies, are saved and reapplied
                                        // by position, but only if the new cell count does not
                                        // exceed the old one. Example: 16 old rows and 16 new
                                        // cells keep their flags, while 16 old rows and 17 new
                                        // cells reset every row to the default alarm and
                                        // unbalanced.
                                        if (singleBatteries.Count > 0)
                                        {
                                            List<PACKData.AlarmEnum> alarms = new List<PACKData.AlarmEnum>();
                                            List<bool> balances = new List<bool>();
                                            foreach (SingleBatteryVoltage battery in singleBatteries)
                                            {
                                                alarms.Add(battery.Alarm);
                                                balances.Add(battery.IsBalanced);
                                            }
                                            singleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                singleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                    analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : default(PACKData.AlarmEnum),
                                                    analog.packs[0].BatteryNum <= balances.Count ? balances[i] : false, false));
                                            }
                                            return;
                                        }
                                        // With no earlier rows, each cell gets a fresh row built
                                        // from its 1-based number and voltage only, with no alarm
                                        // or balance state.
                                        singleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            singleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    });
                                    // Max and min are computed here, off the UI thread, straight
                                    // from the voltage array. Array.IndexOf returns the first
                                    // match, so on ties the lowest cell wins, and the +1 makes the
                                    // index 1-based. Example: voltages 3301, 3298, 3310 give max
                                    // 3310 at cell 3, min 3298 at cell 2, and a difference of 12.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        var temperatures = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures;
                                        int temperatureNum = analog.packs[0].TemperatureNum;
                                        // Temperature alarms are kept by position whenever that
                                        // position existed before, even when the count grows. Cell
                                        // flags, by contrast, are dropped as soon as the cell
                                        // count grows.
                                        if (temperatures.Count > 0)
                                        {
                                            List<PACKData.AlarmEnum> alarms = new List<PACKData.AlarmEnum>();
                                            foreach (TemperatureInfo temperature in temperatures)
                                            {
                                                alarms.Add(temperature.Alarm);
                                            }
                                            temperatures.Clear();
                                            for (int i = 0; i < temperatureNum; i++)
                                            {
                                                // Raw temperatures are tenths of a kelvin offset by
                                                // 2730, so 2980 gives (2980 - 2730) * 0.1 = 25.0.
                                                // The last two readings are labelled MOS and ENV and
                                                // the rest are numbered from 1: six readings give
                                                // header1 to header4, MOS, ENV, and a single reading
                                                // is labelled ENV.
                                                double value = Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1);
                                                PACKData.AlarmEnum alarm = i < alarms.Count ? alarms[i] : default(PACKData.AlarmEnum);
                                                if (i < temperatureNum - 2)
                                                {
                                                    temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), value, alarm));
                                                }
                                                else if (i == temperatureNum - 2)
                                                {
                                                    temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), value, alarm));
                                                }
                                                else if (i == temperatureNum - 1)
                                                {
                                                    temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), value, alarm));
                                                }
                                            }
                                            return;
                                        }
                                        // Without earlier rows the same conversion and naming
                                        // apply, and every reading starts with the default alarm.
                                        temperatures.Clear();
                                        for (int i = 0; i < temperatureNum; i++)
                                        {
                                            double value = Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1);
                                            if (i < temperatureNum - 2)
                                            {
                                                temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), value));
                                            }
                                            else if (i == temperatureNum - 2)
                                            {
                                                temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), value));
                                            }
                                            else if (i == temperatureNum - 1)
                                            {
                                                temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), value));
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData points at the selected pack's record once
                                // the scalar fields are set, while the cell and temperature
                                // rebuilds queued above may still be waiting on the UI thread.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                                return;
                            }
                            // Reached when PACKAnalog returned null or no first pack. The frame is
                            // dropped without RestoreStatus and counted in errIndex, and logging
                            // depends on the SysConfig.Log switch.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // PACKAlarms parses the frame and the null checks guard a missing
                                // first pack. Any exception from the constructor or from the
                                // decoding below is caught at the end of the branch, logged when
                                // logging is on, and counted in errIndex, so a bad 0x44 frame
                                // never reaches the caller.
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarms == null || alarms.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                                var pack = alarms.packs[0];
                                // VAlarm takes the pack voltage alarm before any per-cell work, so
                                // it updates even when the cell counts below disagree.
                                BmsInstance.VAlarm = pack.PACKAllVoltage;
                                // Balance states come from two bytes expanded by
                                // BalancedStatus2Array. They and the per-cell alarms are applied
                                // only when the alarm count equals the number of rows built by the
                                // last 0x42 reply. A frame for a different cell count therefore
                                // leaves the rows untouched rather than misaligning flags.
                                bool[] balanced = BalancedStatus2Array(new byte[] { pack.EqualisationStates1, pack.EqualisationStates2 });
                                if (pack.SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < pack.SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                    }
                                }
                                // Temperature alarms likewise need an exact count match with the
                                // rows the last 0x42 reply built, including its MOS and ENV
                                // entries.
                                if (pack.TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < pack.TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.TemperatureAlarms[i];
                                    }
                                }
                                // Each flag is a single bit test. Example: InstructionsStates 0x26
                                // turns on charge MOS (0x02), discharge MOS (0x04) and ACin
                                // (0x20), while Limit (0x01) and the heater (0x80) stay off.
                                BmsInstance.PackStates.FullyCharge = (pack.ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (pack.ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (pack.ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateFanEnable((pack.ProtectStates3 & 0x80) == 0x80);
                                BmsInstance.PackStates.UpdateChargeMOSState((pack.InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pack.InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((pack.InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (pack.InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (pack.InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((pack.ControlStates & 0x40) == 0x40);
                                // Charge and discharge state come from the sign of SelectCurrent
                                // left by the latest 0x42 reply, not from this frame. A current of
                                // exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0d;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0d;
                                // LED alarm and limit are enabled when their ControlStates bits,
                                // 0x20 and 0x10, are clear, the opposite sense of the beep bit
                                // 0x01.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pack.ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((pack.ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.ControlStates & 0x01) == 0x01);
                                // The three text summaries are stored per pack at SelectPack - 1
                                // and then copied into the Current properties. The protect summary
                                // also receives InstructionsStates and ProtectStates3.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.ErrStates, pack.ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.ProtectStates1, pack.ProtectStates2, pack.InstructionsStates, pack.ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.AlarmStates1, pack.AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // Config 0x99_0809 is written only by the first 0x44 reply after
                                // DefaultStatus becomes true, using the inverted 0x08 bit of
                                // ControlStates. Clearing DefaultStatus keeps later frames from
                                // overwriting that config.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0xc1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Needs at least 20 payload bytes, or GetString throws. Only the first
                            // 20 are decoded, and NULs and spaces are removed.
                            string retVal = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = retVal;
                        }
                    }
                    break;
                case 0xc6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes are the hardware version and everything before
                            // them is the software version, so a 30-byte payload splits into 20
                            // and 10. The payload has to hold at least 10 bytes, because a
                            // negative len makes GetString throw.
                            int len = _rpack.Bytes.Length - 10;
                            string retVal = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = retVal;
                            retVal = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = retVal;
                        }
                    }
                    break;
                case 0xc2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // reads is InfoLen minus 4, halved. Example: InfoLen 84 gives 40
                            // characters, the first 20 for the board serial and the next 20 for
                            // the pack serial. InfoLen 44 gives 20, so no pack serial is read and
                            // PACKInfo keeps its earlier value.
                            int reads = (_rpack.InfoLen - 4) / 2;
                            byte[] bmssn = new byte[20];
                            bool hasPackSN = false;
                            // With 20 or fewer SN bytes, packLen is zero or negative.
                            int packLen = reads - 20;
                            byte[] packsn = new byte[Math.Max(packLen, 0)];
                            string sn = string.Empty;
                            string packSN = string.Empty;
                            // The first two payload bytes are skipped. Character i is cut from the
                            // rest of the payload decoded as ASCII, so it lines up with byte i + 2
                            // of Bytes.
                            var havapackSN = _rpack.Bytes.Skip(2).ToArray();
                            for (int i = 0; i < reads; i++)
                            {
                                if (i <= 19)
                                {
                                    var str = Encoding.ASCII.GetString(havapackSN).Substring(i, 1);
                                    sn += str;
                                }
                                else
                                {
                                    hasPackSN = true;
                                    if (i - 20 < packLen)
                                    {
                                        var str = Encoding.ASCII.GetString(havapackSN).Substring(i, 1);
                                        packSN += str;
                                    }
                                }
                            }
                            // NULs and spaces are stripped from both serials. BMSInfo is set
                            // whenever the loop completes, PACKInfo only when more than 20
                            // characters were read.
                            sn = sn.Replace("\0", "").Replace(" ", "");
                            if (hasPackSN)
                            {
                                packSN = packSN.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packSN;
                            }
                            BmsInstance.BMSInfo = sn;
                        }
                    }
                    break;
                case 0xa1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload ends the board-record read by clearing
                            // IsReadBoardRecords. A null payload and any exception during decoding
                            // end it the same way.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                var retValue = _rpack.Bytes;
                                var data = new SinglePackData();
                                data.PackNo = 1;
                                int cnt = 0;
                                string timeStr = string.Empty;
                                // The record opens with six bytes: year offset from 2000, month,
                                // day, hour, minute, second. They are appended without zero
                                // padding, so a month byte of 3 prints as 3, unlike the padded D2
                                // form used by the 0xB1 branch.
                                timeStr += retValue[cnt++] + 2000;
                                timeStr += '-';
                                timeStr += retValue[cnt++];
                                timeStr += '-';
                                timeStr += retValue[cnt++];
                                timeStr += ' ';
                                timeStr += retValue[cnt++];
                                timeStr += ':';
                                timeStr += retValue[cnt++];
                                timeStr += ':';
                                timeStr += retValue[cnt++];
                                data.DataTime = timeStr;

                                // Index is one past the current BoardData count, so records are
                                // numbered in arrival order once they are added on the UI thread.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                // Cell voltages, then temperatures, each come as a count byte
                                // followed by that many big-endian 16-bit values. Temperatures use
                                // the 2730 offset, so 2980 gives 25.0.
                                int SingleBatteryVoltages = retValue[cnt++];
                                for (int i = 0; i < SingleBatteryVoltages; i++)
                                {
                                    var singlev = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                                    data.SingleBMSVoltages.Add(singlev);
                                }
                                int Temperatures = retValue[cnt++];
                                for (int i = 0; i < Temperatures; i++)
                                {
                                    var temperature = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                                    double temp = (temperature - 2730) / 10d;
                                    data.Temperatures.Add(temp);
                                }
                                // The current is four big-endian bytes combined into a signed
                                // 32-bit int before dividing by 100, so FF FF FF 9C gives -100 and
                                // then -1.00.
                                data.Current = (((retValue[cnt++] << 24) | (retValue[cnt++] << 16) | (retValue[cnt++] << 8) | retValue[cnt++]) / 100d);
                                // Total voltage is divided by 1000, so 53000 gives 53.0. Both
                                // capacities are multiplied by 10, so 1000 gives 10000.
                                data.TotalVoltage = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]) / 1000d;
                                data.RemainingCapacity = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]) * 10;
                                data.FullCapacity = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]) * 10;
                                // SOC is derived from the remaining and full capacities, rounded
                                // to a whole number and clamped to 0 through 100 before it is
                                // stored.
                                var socs = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                                if (socs > 100)
                                    socs = 100;
                                if (socs < 0)
                                    socs = 0;
                                data.SOC = socs;
                                // The first five status bytes are required. protect3, error2,
                                // error3 and the two record-reason bytes are optional and stay 0
                                // when the payload ends first. The two bytes after protect3's slot
                                // are skipped unread even when protect3 itself is missing.
                                byte protect11 = retValue[cnt++];
                                byte protect21 = retValue[cnt++];
                                byte error1 = retValue[cnt++];
                                byte wanning1 = retValue[cnt++];
                                byte wanning2 = retValue[cnt++];
                                byte protect31 = 0;
                                if (retValue.Count() >= cnt + 1)
                                {
                                    protect31 = retValue[cnt++];
                                }
                                cnt++;
                                cnt++;
                                byte error2 = 0;
                                if (retValue.Count() >= cnt + 1)
                                {
                                    error2 = retValue[cnt++];
                                }
                                byte error3 = 0;
                                if (retValue.Count() >= cnt + 1)
                                {
                                    error3 = retValue[cnt++];
                                }
                                byte status1 = 0;
                                if (retValue.Count() >= cnt + 1)
                                {
                                    status1 = retValue[cnt++];
                                }
                                byte status2 = 0;
                                if (retValue.Count() >= cnt + 1)
                                {
                                    status2 = retValue[cnt++];
                                }
                                // With a cell count of zero, Max throws InvalidOperationException;
                                // the catch below then clears IsReadBoardRecords and the record is
                                // not added.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // The fault text takes three error bytes here, and the protect
                                // text receives null as its fourth argument, where the 0x44 branch
                                // passes ProtectStates3.
                                data.ErrMsg = GetFaultStr(error1, error2, error3);
                                data.ProtectMsg = GetProtectStr(protect11, protect21, protect31, null);
                                data.WarnningMsg = GetAlarmStr(wanning1, wanning2);
                                data.RecordReason = GetStatusStr(status1, status2);
                                // Unless isGenedSaveRecordsCloumn is already true, the record's
                                // cell and temperature counts are broadcast through the
                                // GenBoardColumn message. The record is then appended on the UI
                                // thread and ScrollLast1 is sent.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    break;
                case 0xb1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            string utcTimeStr = string.Empty;
                            // The controller clock arrives as six bytes with the year offset from
                            // 2000. Every field after the year is padded to two digits with D2, so
                            // bytes 3 and 9 become 03 and 09.
                            utcTimeStr += retValue[0] + 2000;
                            utcTimeStr += '-';
                            utcTimeStr += retValue[1].ToString("D2");
                            utcTimeStr += '-';
                            utcTimeStr += retValue[2].ToString("D2");
                            utcTimeStr += ' ';
                            utcTimeStr += retValue[3].ToString("D2");
                            utcTimeStr += ':';
                            utcTimeStr += retValue[4].ToString("D2");
                            utcTimeStr += ':';
                            utcTimeStr += retValue[5].ToString("D2");
                            BmsInstance.BMSTime = utcTimeStr;
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xd0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Write acknowledgements carry no data: a nonzero num clears
                            // ShowExecuting and flashes ShowErr for two seconds, and ReadStatu
                            // moves to a Writing label whatever num is. Labels do not follow
                            // command order: D0 is 1/15, D2 2/15, D6 3/15, D4 4/15, D8 5/15, DA
                            // 6/15, E2 7/15, AE 8/15, DC 9/15, DE 10/15, E4 11/15, B5 12/15, A8
                            // 13/15, E0 14/15, and E6 closes.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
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
                case 0xd1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read replies use one layout here: an enable byte, three big-endian
                            // 16-bit values divided by 1000 and shown to three decimals, and a
                            // delay byte times 100. Example: 0E 42 is 3650, shown as 3.650, and a
                            // delay byte of 20 becomes 2000. Decoding goes ahead even when num is
                            // nonzero.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            BmsInstance.FormCfg1[0].IsEnable = (retValue[cnt++] != 0);
                            var voltageWarntValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(voltageWarntValue / 1000d, 3)).ToString("F3"));
                            var voltageThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(voltageThresholdValue / 1000d, 3)).ToString("F3"));
                            var voltageProtectionRecoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(voltageProtectionRecoveryValue / 1000d, 3)).ToString("F3"));
                            byte voltageProtectDelay = retValue[cnt++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((voltageProtectDelay * 100).ToString());
                        }
                    }
                    break;
                case 0xd2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 2 of 15, the same number the 0xD3 reading label uses.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
                case 0xd3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Same nine-byte layout as 0xD1, filling FormCfg1[1]. These values are
                            // divided by 1000 as well, so a raw 1000 shows as 1.000.
                            BmsInstance.FormCfg1[1].IsEnable = retValue[cnt++] != 0;
                            var socWarntValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(socWarntValue / 1000d, 3)).ToString("F3"));
                            var socThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(socThresholdValue / 1000d, 3)).ToString("F3"));
                            var socProtectionRecoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(socProtectionRecoveryValue / 1000d, 3)).ToString("F3"));
                            byte socDelayValue = retValue[cnt++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((socDelayValue * 100).ToString());
                        }
                    }
                    break;
                case 0xd4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // 0xD4 is labelled step 4 while 0xD6 is labelled step 3, so the label
                            // numbers do not follow the command codes.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
                case 0xd5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Same nine-byte layout as 0xD1, filling FormCfg1[2] under the step 4
                            // reading label.
                            BmsInstance.FormCfg1[2].IsEnable = (retValue[cnt++] != 0);
                            var acinWarntValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(acinWarntValue / 1000d, 3)).ToString("F3"));
                            var acinThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(acinThresholdValue / 1000d, 3)).ToString("F3"));
                            var acinProtectionRecoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(acinProtectionRecoveryValue / 1000d, 3)).ToString("F3"));
                            byte acinDelayValue = retValue[cnt++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((acinDelayValue * 100).ToString());
                        }
                    }
                    break;
                case 0xd6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 3 of 15, matching the reading label of 0xD7.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                case 0xd7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Same nine-byte layout as 0xD1, filling FormCfg1[3], the last of the
                            // four rows.
                            BmsInstance.FormCfg1[3].IsEnable = (retValue[cnt++] != 0);
                            var outsideWarntValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(outsideWarntValue / 1000d, 3)).ToString("F3"));
                            var outsideThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(outsideThresholdValue / 1000d, 3)).ToString("F3"));
                            var outsideProtectionRecoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(outsideProtectionRecoveryValue / 1000d, 3)).ToString("F3"));
                            byte outsideDelayValue = retValue[cnt++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((outsideDelayValue * 100).ToString());
                        }
                    }
                    break;
                case 0xd8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 5 of 15, matching the reading label of 0xD9.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xd9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Unlike the form rows, 0xD9 writes BmsCfgs[0] through SetValue with
                            // raw numbers. Warning and threshold stay unscaled and only the delay
                            // byte is multiplied by 100, so byte 5 becomes 500. There is no
                            // recovery value, so the layout is six bytes.
                            BmsInstance.BmsCfgs[0].IsEnable = retValue[cnt++] != 0;
                            var insideWarntValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(insideWarntValue);
                            var insideThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(insideThresholdValue);
                            byte insideProtectionDelayValue = retValue[cnt++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(insideProtectionDelayValue * 100);
                        }
                    }
                    break;
                case 0xda:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 6 of 15, matching the reading label of 0xDB.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xdb:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // The two 16-bit fields are read as signed and stored as magnitudes:
                            // bytes FF 38 form 65336, the short cast turns that into -200, and
                            // Math.Abs stores 200. The values go to BmsCfgs[2], the pack that 0xE3
                            // and 0xE5 extend.
                            BmsInstance.BmsCfgs[2].IsEnable = (retValue[cnt++] != 0);
                            var socialWarntValue = (short)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(socialWarntValue));
                            var socialThresholdValue = (short)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(socialThresholdValue));
                            byte socialProtectionDelayValue = retValue[cnt++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(socialProtectionDelayValue * 100);
                        }
                    }
                    break;
                case 0xdc:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 9 of 15, matching the reading label of 0xDD.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                case 0xdd:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Temperature thresholds are tenths of a kelvin: each is divided by
                            // 10, rounded to two places and reduced by 273, so 3231 gives 323.1 -
                            // 273 = 50.10. One enable byte serves two rows: FormCfg2[0] takes the
                            // first three values and FormCfg2[2] the next three with the same
                            // enable state, for 13 bytes in all.
                            BmsInstance.FormCfg2[0].IsEnable = retValue[cnt++] != 0;
                            var equalValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(equalValue / 10d, 2)) - 273).ToString("F2"));
                            var shaequalValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(shaequalValue / 10d, 2)) - 273).ToString("F2"));
                            var chargingThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(chargingThresholdValue / 10d, 2)) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var heatingValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(heatingValue / 10d, 2)) - 273).ToString("F2"));
                            var shaheatingValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(shaheatingValue / 10d, 2)) - 273).ToString("F2"));
                            var recoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(recoveryValue / 10d, 2)) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xde:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 10 of 15, matching the reading label of 0xDF.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                case 0xdf:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Same 13-byte layout as 0xDD, filling FormCfg2[1] and then
                            // FormCfg2[3], which copies the enable state of FormCfg2[1].
                            BmsInstance.FormCfg2[1].IsEnable = retValue[cnt++] != 0;
                            var firstWarnValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(firstWarnValue / 10d, 2)) - 273).ToString("F2"));
                            var firstProtectValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(firstProtectValue / 10d, 2)) - 273).ToString("F2"));
                            var firstRecoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(firstRecoveryValue / 10d, 2)) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var secondWarnValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(secondWarnValue / 10d, 2)) - 273).ToString("F2"));
                            var secondProtectValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(secondProtectValue / 10d, 2)) - 273).ToString("F2"));
                            var secondRecoveryValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(secondRecoveryValue / 10d, 2)) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xe2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 7 of 15, matching the reading label of 0xE3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xe3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // No enable byte here. A signed 16-bit value and a byte times 25 go to
                            // BmsCfgs[2] entries 3 and 4, then the same pair goes to BmsCfgs[0]; a
                            // byte of 4 becomes 100. As in 0xDB, Math.Abs stores the magnitude of
                            // a negative reading.
                            var souwarValue = (short)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(souwarValue));
                            byte sougarValue = retValue[cnt++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(sougarValue * 25);
                            var corwarValue = (short)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(corwarValue));
                            var corgarValue = retValue[cnt++];
                            BmsInstance.BmsCfgs[0].Configs[4].SetValue(corgarValue * 25);

                        }
                    }
                    break;
                case 0xe4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 11 of 15, matching the reading label of 0xE5.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                case 0xe5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Only the first payload byte is read, multiplied by 25 into
                            // BmsCfgs[2].Configs[5], so byte 6 becomes 150. cnt is not advanced
                            // because nothing follows.
                            byte socialValue = retValue[cnt];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(socialValue * 25);

                        }
                    }
                    break;
                case 0xa8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 13 of 15, matching the reading label of 0xA0.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                case 0xa0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // The first value is divided by 1000 into BmsCfgs[3].Configs[2] and
                            // the second is stored raw in Configs[3]. Bytes 00 64 give 0.1 in the
                            // first slot and 100 in the second.
                            var socialEnable = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(socialEnable / 1000d);
                            var socialVoltage = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(socialVoltage);
                        }
                    }
                    break;
                case 0xb5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 12 of 15, matching the reading label of 0xB6.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                case 0xb6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            // As in 0xA0, the first value is divided by 1000 and the second stored
                            // raw, here into BmsCfgs[3] entries 0 and 1, so 0xB6 and 0xA0 together
                            // fill entries 0 to 3 of that pack.
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            //"均衡启动压差"
                            var equilibriumValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(equilibriumValue / 1000d);
                            //"均衡关闭压差"
                            var shaEquilibriumValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(shaEquilibriumValue);
                        }
                    }
                    break;
                case 0xae:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 8 of 15, matching the reading label of 0xAF.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xaf:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            // Five bytes: a 16-bit value divided by 1000, a raw 16-bit value and a
                            // raw byte, into BmsCfgs[1] entries 0 to 2. For example, 0D 48 is 3400
                            // and is stored as 3.4.
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            //"限充充电电压"
                            var chargingValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(chargingValue / 1000d);
                            //"限充充电电流"
                            var shachargingValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(shachargingValue);
                            //"充电电流密度"
                            byte chargingDensityValue = retValue[cnt++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(chargingDensityValue);
                        }
                    }
                    break;
                case 0xe0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Labelled step 14 of 15, the last numbered write step before 0xE6
                            // ends the sequence.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xe1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // A seven-byte temperature layout for FormCfg2[4]: an enable byte and
                            // three kelvin-tenth values, converted as in 0xDD.
                            BmsInstance.FormCfg2[4].IsEnable = retValue[cnt++] != 0;
                            var equilibriumValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(equilibriumValue / 10d, 2)) - 273).ToString("F2"));
                            var equilibriumThresholdValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(equilibriumThresholdValue / 10d, 2)) - 273).ToString("F2"));
                            var equilibriumNomalValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(equilibriumNomalValue / 10d, 2)) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xe6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // As the final write acknowledgement, 0xE6 clears ShowExecuting at
                            // once, whatever num is, and empties ReadStatu instead of showing a
                            // step number.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                case 0xe7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The final read reply ends the sequence the same way; ShowExecuting
                            // is already cleared, so the error flash only raises ShowErr. It then
                            // fills FormCfg2[6] first and FormCfg2[5] second, the reverse of the
                            // index order in 0xDD and 0xDF, and FormCfg2[5] copies FormCfg2[6]'s
                            // enable state.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            BmsInstance.FormCfg2[6].IsEnable = retValue[cnt++] != 0;
                            var minTempValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(minTempValue / 10d, 2)) - 273).ToString("F2"));
                            var maxTempValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(maxTempValue / 10d, 2)) - 273).ToString("F2"));
                            var nomalTempValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(nomalTempValue / 10d, 2)) - 273).ToString("F2"));


                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var minTempValue1 = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(minTempValue1 / 10d, 2)) - 273).ToString("F2"));
                            var maxTempValue1 = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(maxTempValue1 / 10d, 2)) - 273).ToString("F2"));
                            var nomalTempValue1 = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(nomalTempValue1 / 10d, 2)) - 273).ToString("F2"));                        }
                    }
                    break;
                case 0xa6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Three big-endian 16-bit values, each multiplied by 10, go to
                            // SystemCfgs[5] entries 0 to 2. Bytes 01 F4 give 500 and then 5000.
                            // num is not checked, and the success flash follows.
                            var dischargingValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = (dischargingValue * 10);
                            var dischValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = (dischValue * 10);
                            var bmsValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = (bmsValue * 10);
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xed:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            //"0xED：导通时间"
                            var dischargingValue = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            // A single raw big-endian 16-bit value goes to
                            // SystemCfgs[3].Configs[0] with no scaling, followed by the success
                            // flash.
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = dischargingValue;
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xeb:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Exactly three bytes give the CAN selection, the RS485 selection and
                            // the mode. Any other length sets all three to -1, whereas the 0x62
                            // branch uses -2 for the mode.
                            if (retValue.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = retValue[cnt++];
                                BmsInstance.ProtocolSetting.RS485Protocol = retValue[cnt++];
                                BmsInstance.ProtocolSetting.Mode = retValue[cnt++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Two count-prefixed lists of protocol serial bytes: 02 05 07 01 03
                            // gives CAN serials 5 and 7 and RS485 serial 3. Items are appended to
                            // the existing lists, so a repeated 0x60 reply adds its entries after
                            // those already present.
                            byte cansLen = retValue[cnt++];
                            BmsInstance.CANProtocolNumber = cansLen;
                            for (int i = 0; i < cansLen; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(retValue[cnt++]));
                            }
                            byte rs485Len = retValue[cnt++];
                            BmsInstance.RS485ProtocolNumber = rs485Len;
                            for (int i = 0; i < rs485Len; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(retValue[cnt++]));
                            }
                        }
                    }
                    break;
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            byte protocolsLen = retValue[cnt++];
                            // PACKCOMMAND decides how the reply is read. Byte 0 equal to 0 means
                            // plain ASCII names. Byte 1 equal to 1 picks the RS485 list, and any
                            // other value picks the CAN list. Byte 2 must equal the reply's own
                            // count byte, or the whole reply is ignored.
                            bool IsENStr = _rpack.PACKCOMMAND[0] == 0x00;
                            if (protocolsLen == _rpack.PACKCOMMAND[2])
                            {
                                var protocols = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < protocolsLen; i++)
                                {
                                // Each entry is a serial byte followed by a name that ends at a
                                // NUL byte or at the end of the payload.
                                byte protocolNumber = retValue[cnt++];
                                    string name = "";
                                    if (IsENStr)
                                    {
                                        while (cnt < retValue.Length)
                                        {
                                            // ASCII names are read one byte at a time, and the
                                            // cursor stops just past the terminator, on the next
                                            // entry's serial byte.
                                            string c = Encoding.ASCII.GetString(retValue, cnt++, 1);
                                            if (c == "\0")
                                                break;
                                            name += c;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> chs = new List<byte>();
                                        while (cnt < retValue.Length)
                                        {
                                            byte c = retValue[cnt++];
                                            if (c == 0) break;
                                            chs.Add(c);
                                        }
                                        // Otherwise the first byte picks the encoding.
                                        // BitConverter writes bytes as hex pairs, so a first byte
                                        // from 0xE0 to 0xEF, whose text starts with E, selects
                                        // UTF-8, and anything else selects GB2312. An empty name
                                        // takes the GB2312 path and yields an empty string.
                                        if (BitConverter.ToString(chs.ToArray()).Replace("-", "").StartsWith(@"E"))
                                        {
                                            name = Encoding.UTF8.GetString(chs.ToArray());
                                        }
                                        else
                                        {
                                            name = Encoding.GetEncoding("GB2312").GetString(chs.ToArray());//GBK
                                        }
                                    }
                                // A name is stored only on an item whose serial was listed by
                                // 0x60; entries with unknown serials are read past and discarded.
                                var s = protocols.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (s != null)
                                {
                                    s.ProtocolName = (name);
                                }
                            }
                            }
                        }
                    }
                    break;
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Two bytes give the active CAN and RS485 serials, turned into
                            // positions in the 0x60 lists: serial 7 among CAN serials 5, 7 maps to
                            // index 1. A serial not found leaves that setting unchanged, and any
                            // length other than 2 sets both to -1. The mode becomes -2 in both
                            // cases.
                            if (retValue.Length == 2)
                            {
                                byte canNumber = retValue[cnt++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canNumber)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                byte rs485Number = retValue[cnt++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Number)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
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
                    }
                    break;
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The 0x64, 0x66, 0x67, 0x68, 0x69 and 0x80 branches skip
                            // RestoreStatus and instead zero the communication counter for the
                            // pack selected in SerialConnectViewModel and set Analysed. In 0x64,
                            // 0x66, 0x67 and 0x80 a nonzero num then flashes the error and stops
                            // decoding.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // The first byte is a support flag: 1 means data follows, 0 shows the
                            // unsupported flash, and any other value flashes the error.
                            if (retValue[cnt++] == 0x01)
                            {
                                byte Statu = retValue[cnt++];
                                // Status codes 0 to 4 map to resource texts, and any other code is
                                // shown as the literal Unknown.
                                switch (Statu)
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
                                // The six MAC bytes become uppercase hex with the dashes removed:
                                // 01 02 0A 0B 0C 0D gives 01020A0B0C0D. Next come length-prefixed
                                // ASCII strings for license and serial, one signal byte, then
                                // length-prefixed version and hardware strings. Each length byte
                                // both sizes its read and moves cnt past the string, so license
                                // length 4 reads four bytes and advances cnt by 4.
                                byte[] MAC = new byte[6];
                                Array.Copy(_rpack.Bytes, cnt, MAC, 0, 6);
                                string macString = BitConverter.ToString(MAC).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = (macString);
                                cnt+=6;
                                byte licenseLen = retValue[cnt++];
                                string license = (Encoding.ASCII.GetString(_rpack.Bytes, cnt, licenseLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = (license);
                                cnt += licenseLen;
                                byte pSnLen = retValue[cnt++];
                                string pSn = (Encoding.ASCII.GetString(_rpack.Bytes, cnt, pSnLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = (pSn);
                                cnt += pSnLen;
                                byte csqValue = retValue[cnt++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = (csqValue.ToString());
                                byte versionLen = retValue[cnt++];
                                string version = (Encoding.ASCII.GetString(_rpack.Bytes, cnt, versionLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = (version);
                                cnt += versionLen;
                                byte hardwareLen = retValue[cnt++];
                                string hardware = (Encoding.ASCII.GetString(_rpack.Bytes, cnt, hardwareLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = (hardware);
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (retValue[0] == 0x00)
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
                case 0x66:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // A support flag of 1 is followed by one length-prefixed ASCII serial,
                            // which is stored in SystemCfgs[9].Configs[0]; a flag of 0 shows the
                            // unsupported flash.
                            if (retValue[cnt++] == 0x01)
                            {
                                byte snLen = retValue[cnt++];
                                string sn = (Encoding.ASCII.GetString(_rpack.Bytes, cnt, snLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = (sn);
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (retValue[0] == 0x00)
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
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            var retValue = _rpack.Bytes;
                            // Byte 5 is the result: 0 means success, 1 unsupported, and anything
                            // else an error. On success, bytes 3 and 4 form a big-endian item id
                            // that picks the handling, and unlisted ids flash the error.
                            if (_rpack.Bytes[5] == 0x00)
                            {
                                int individuals = (retValue[3] << 8) + retValue[4];
                                switch (individuals)
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // For 0x0F04 and 0x0F05 a positive byte 8 is written as
                                        // that number followed by " dbm*(-1)", so 65 becomes "65
                                        // dbm*(-1)". Zero instead writes an error text into the
                                        // field and flashes the error.
                                        if (_rpack.Bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() => {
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
                                    case 0x0F05:
                                        if (_rpack.Bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() => {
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
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (_rpack.Bytes[5] == 0x01)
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
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x68:
                    {
                        try
                        {
                            if (_rpack.Bytes != null)
                            {
                                // Pass-through replies also set IsPassThrough and zero the timeout
                                // counter, and num is not checked. Byte 4 is the result, bytes 2
                                // and 3 form a big-endian item id, bytes 5 and 6 a big-endian data
                                // length, and the data starts at index 7.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                byte[] info = _rpack.Bytes;
                                byte infor = info[4];
                                string MSG = "";
                                int infoLen = (info[5] << 8) | (info[6]);
                                int cid = (info[2] << 8) | (info[3] );
                                switch (cid)
                                {
                                    case 0x0500:
                                        {
                                            // Bytes 7 to 18, skipping 13, are each treated as a
                                            // flag: 1 picks the positive resource text and any
                                            // other value the negative one. Signal is byte 8 shown
                                            // as a plain number.
                                            BmsInstance.DMParameter.GpsSignal = info[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.Signal = info[8].ToString();
                                            BmsInstance.DMParameter.SimCard = info[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.NetworkReg = info[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.Tcp = info[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.ServerTimeOut = info[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.NetWork = info[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.ModuleStatus = info[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                            BmsInstance.DMParameter.GpsStatus = info[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                            BmsInstance.DMParameter.SimStatus = info[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                            BmsInstance.DMParameter.ModuleSwitch = info[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        }
                                        break;
                                    case 0x0502:
                                        {
                                                // Address and port are read at fixed widths of 40
                                                // and 6 bytes from offsets 7 and 47 and joined with
                                                // a colon. The length field is not used here, and
                                                // GetString keeps any NUL padding in both parts.
                                                string ip = Encoding.ASCII.GetString(info, 7, 40) ?? "";
                                                string port = Encoding.ASCII.GetString(info, 47, 6) ?? "";
                                                BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                        }
                                        break;
                                    case 0x0503:
                                        {
                                                // Satellite count, and mileage in 0x0505, are
                                                // big-endian 16-bit values in bytes 7 and 8, so 01
                                                // 2C gives 300.
                                                BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (info[7] << 8) | (info[8]);
                                        }
                                        break;
                                    case 0x0505:
                                        {
                                                BmsInstance.DMParameter.ReadMileage = (info[7] << 8) | (info[8]);
                                        }
                                        break;
                                    case 0x0506:
                                        {
                                                // These text items read exactly infoLen bytes from
                                                // index 7, using the length carried in bytes 5 and
                                                // 6, so the payload must hold 7 + infoLen bytes.
                                                BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                        }
                                        break;
                                    case 0x0507:
                                        {
                                                BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                        }
                                        break;
                                    case 0x0509:
                                        {
                                                BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                        }
                                        break;
                                    case 0x050B:
                                        {
                                                BmsInstance.DMParameter.ReadLoggingTime = info[7];
                                        }
                                        break;
                                    case 0x050C:
                                        {
                                                BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                        }
                                        break;
                                    case 0x050F:
                                        {
                                                string ip = Encoding.ASCII.GetString(info, 7, 40) ?? "";
                                                string port = Encoding.ASCII.GetString(info, 47, 6) ?? "";
                                                BmsInstance.DMParameter.ReadOtherIp = ip + ":" + port;
                                        }
                                        break;
                                    case 0x0511:
                                        {
                                            // Two big-endian 32-bit frequencies, from bytes 7 to
                                            // 10 and 11 to 14; 00 00 01 2C gives 300.
                                            BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (info[7]) << 24 | (info[8]) << 16 | (info[9]) << 8 | (info[10]);
                                            BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (info[11]) << 24 | (info[12]) << 16 | (info[13]) << 8 | (info[14]);
                                        }
                                        break;
                                    case 0x0513:
                                        {
                                                BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                        }
                                        break;
                                    case 0x0580:
                                        {
                                            BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                        }
                                        break;
                                    case 0x0581:
                                        {
                                            BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(info, 7, infoLen) ?? "";
                                            // Only the 0x0581 item turns a nonzero result byte,
                                            // codes 1 to 5, into a detail text. For other items
                                            // and other codes MSG stays empty, and the failure
                                            // notice shows only the generic text.
                                            switch (infor)
                                            {
                                                case 0x00:
                                                    MSG = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                                    break;
                                                case 0x00 + 1:
                                                    MSG = "CHKSUM ERROR";
                                                    break;
                                                case 0x00 + 2:
                                                    MSG = "WRITE FLASH ERROR";
                                                    break;
                                                case 0x00 + 3:
                                                    MSG = "FLASH ADDRESS ERROR";
                                                    break;
                                                case 0x00 + 4:
                                                    MSG = "UPDATA ERROR";
                                                    break;
                                                case 0x00 + 5:
                                                    MSG = "OTHER ERROR";
                                                    break;
                                            }
                                        }
                                        break;
                                }

                                // The result byte alone picks the success or warning notice,
                                // queued on the UI thread for every item id, and ShowExecuting is
                                // cleared afterwards.
                                if (infor == 0x00)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"),
                                ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                    });
                                }
                                else
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                        Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ExecutionFailed")} {MSG}",
                                ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                    });
                                }
                                BmsInstance.ShowExecuting = false;
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }


                    }
                    break;
                case 0x69:
                    {
                        try
                        {
                            if (_rpack.Bytes != null)
                            {
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                byte[] bytes = _rpack.Bytes;
                                // The first byte selects the item and the data starts at index 3.
                                // Take(infoLen) clips the data to the computed length, and the
                                // cases below index into that clipped array.
                                byte infoType = bytes[0];
                                int infoLen = bytes[1] | bytes[2];
                                byte[] info = bytes.Skip(3).Take(infoLen).ToArray();
                                string status = null;
                                switch (infoType)
                                {
                                    case 0x02:
                                        // Text items have carriage returns, line feeds, NULs and
                                        // spaces removed; the license in item 0x07 keeps its line
                                        // feeds.
                                        BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(info).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    case 0x03:
                                        {
                                            // Network status codes 0 to 5 map to resource texts.
                                            // Any other code leaves status null, and that null is
                                            // still stored.
                                            switch (info[0])
                                            {
                                                case 0x00:
                                                    status = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                                    break;
                                                case 0x01:
                                                    status = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                                    break;
                                                case 0x02:
                                                    status = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                                    break;
                                                case 0x03:
                                                    status = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                                    break;
                                                case 0x04:
                                                    status = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                                    break;
                                                case 0x05:
                                                    status = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                                    break;
                                            }
                                            BmsInstance.DMParameter.XcReadNetWorkStatus = status;
                                            // Byte 1 is the length of the MAC text, which follows
                                            // as ASCII hex and is regrouped into colon-separated
                                            // pairs: A1B2C3D4E5F6 becomes A1:B2:C3:D4:E5:F6, and
                                            // an odd last character is dropped. The byte after the
                                            // MAC is the serial length, and the serial follows it.
                                            string hex = Encoding.ASCII.GetString(info.Skip(2).Take(info[1]).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                            BmsInstance.DMParameter.XcReadMac = string.Join(":", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));
                                            BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(info.Skip(3 + info[1]).Take(info[2 + info[1]]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        }
                                        break;
                                    case 0x04:
                                        BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(info).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    case 0x05:
                                        // Byte 0 is the SSID length and the SSID follows it, then
                                        // a password length byte and the password. With an SSID
                                        // length of 4, the password length sits at index 5 and the
                                        // password starts at index 6.
                                        BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(info.Skip(1).Take(info[0]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(info.Skip(1 + info[0] + 1).Take(info[1 + info[0]]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    case 0x07:
                                        BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(info).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    case 0x30:
                                        {
                                            // For item 0x30, byte 2 of the data holds the test
                                            // status, codes 1 to 7, and any other code stores
                                            // null. The text goes into XcReadRssi, the same field
                                            // item 0x31 fills with a number.
                                            switch (info[2])
                                            {
                                                case 0x01:
                                                    status = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                                    break;
                                                case 0x02:
                                                    status = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                                    break;
                                                case 0x03:
                                                    status = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                                    break;
                                                case 0x04:
                                                    status = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                                    break;
                                                case 0x05:
                                                    status = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                                    break;
                                                case 0x06:
                                                    status = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                                    break;
                                                case 0x07:
                                                    status = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                                    break;
                                            }
                                            BmsInstance.DMParameter.XcReadRssi = status;
                                        }
                                        break;
                                    case 0x31:
                                        {
                                            // On little-endian hosts the data is reversed so that,
                                            // with exactly four data bytes, they read as a
                                            // big-endian signed int: FF FF FF C4 gives -60.
                                            if (BitConverter.IsLittleEndian)
                                            {
                                                Array.Reverse(info);
                                            }
                                            int rssi = BitConverter.ToInt32(info, 0);
                                            BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }


                    }
                    break;
                case 0x37:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The three fan temperatures are read from byte pairs 0-1, 2-3 and 4-5
                            // only when num is 0. MessageWindowInfo then receives true or false
                            // according to num.
                            if (_rpack.num == 0)
                            {
                                GlobalMaster.GetSystemConfig("FanSettingFanHalfSpeedOpenTemperature").SetValue = GlobalMaster.ByteArray2Int(new byte[] { _rpack.Bytes[0], _rpack.Bytes[1] });
                                GlobalMaster.GetSystemConfig("FanSettingFanFullSpeedOpenTemperature").SetValue = GlobalMaster.ByteArray2Int(new byte[] { _rpack.Bytes[2], _rpack.Bytes[3] });
                                GlobalMaster.GetSystemConfig("FanSettingFanCloseTemperature").SetValue = GlobalMaster.ByteArray2Int(new byte[] { _rpack.Bytes[4], _rpack.Bytes[5] });
                            }
                            GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                        }
                    }
                    break;
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if(_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            var retValue = _rpack.Bytes;
                            int cnt = 0;
                            // Byte 0 equal to 0 means the external clock and byte 1 equal to 0
                            // means normal; any other value gives the opposite text. Bytes 2 and 3
                            // are a big-endian operating time shown as a plain number, so 01 00
                            // gives 256.
                            BmsInstance.MCUFreqClockType = retValue[cnt++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = retValue[cnt++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            var mcuTime = (ushort)((retValue[cnt++] << 8) + retValue[cnt++]);
                            BmsInstance.InternalMCUOperatingTime = mcuTime.ToString();
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xff:
                    {
                        // Acts only when num is nonzero. If the first byte is 0xE5 and the payload
                        // is longer than 25 bytes, its first 25 bytes are compared with the fixed
                        // table: a match flashes success and a mismatch flashes the error. A first
                        // byte of 0xE5 with 25 or fewer bytes shows nothing, and any other first
                        // byte flashes the error.
                        if (_rpack.Bytes != null && _rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            if (bytes[index++] == 0xe5)
                            {
                                if (bytes.Length > 25)
                                {
                                    var record = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    if (Enumerable.SequenceEqual(bytes.Take(25), record))
                                    {
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                }
                            }
                            else
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                default:
                    {
                        // Any other command is treated as a bare acknowledgement. A nonzero num
                        // flashes the error, zero flashes success, and RestoreStatus runs in both
                        // cases. A null payload does nothing.
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                             
                        }
                    }
                    break;
            }
        }
    }
}
