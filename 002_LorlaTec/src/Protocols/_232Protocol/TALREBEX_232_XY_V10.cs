/*
 * Decodes replies from a battery management unit on a serial link and copies their values into the
 * shared BmsInstance model and the UI. AnalyseData switches on the reply's command byte. The 0x42
 * and 0x44 replies refresh the monitoring entry at SelectPack − 1. Version and info replies set
 * strings, and parameter replies fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs by reading
 * big-endian fields at a running index. Each parameter command has a write code, whose
 * acknowledgement only advances a "Writing (n/14)" status, and a read code, which also decodes
 * values. Status flags such as ShowSuccess and ShowErr are raised, then cleared by a background
 * task after a sleep.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_XY_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1、0xD3 的名字为 voltage，0xD5、0xD7 为 current（电流）；电压未给高低，检查同 base。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // The rows are built in the order 0xD1, 0xD3, 0xD5, 0xD7. AnalyseData writes those
            // four replies into FormCfg1 indexes 0, 1, 2 and 3 by fixed position. Reordering or
            // inserting a row here would send each reply's values into the wrong row, so both
            // places must change together.
            return VoltageRows((GroupTitle(0xD1, 0, "Voltage"), false), (GroupTitle(0xD3, 0, "Voltage"), true), (GroupTitle(0xD5, 0, "Current"), false),
                (GroupTitle(0xD7, 0, "Current"), false));
        }

        /// <summary>
        /// 温度行：AnalyseData 把各应答的第一组读作 up（上限），第二组读作 down（下限）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // AnalyseData writes FormCfg2 indexes 0 through 6 by fixed position: 0xDD fills 0 and
            // 2, 0xDF fills 1 and 3, 0xE1 fills 4, and 0xE7 fills 6 and 5. The list returned here
            // therefore needs at least seven rows in that order, or those replies throw when
            // indexing.
            return HighLowTemperatureRows();
        }

        /// <summary>
        /// 参数页：应答 0x71 的第 4~12 个值（BmsCfgs[0] 的 3~11 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // AnalyseData writes into BmsCfgs by fixed index: group 0 items 0–11 from 0x71, group
            // 1 items 0–2 from 0xAF, group 2 items 1, 3, 4 and 5 from 0x73, 0xE3 and 0xE5, and
            // group 3 items 0–3 from 0xB6 and 0xA0. Reordering groups or items in this pack has to
            // keep those positions in step.
            return WithXYThresholds(base.GenSettingPack());
        }

        /// <summary>
        /// 读、写全部参数按应答报的 14 步（ReadXYParamSetting、WriteXYParamSetting）；0xE4 写 0xE5 应答所填的 BmsCfgs[2] 的 5 项。
        /// </summary>
        public override void GetParamSetting() { ReadXYParamSetting(); }
        public override void SetParamSetting() { WriteXYParamSetting(); }
        /// <summary>
        /// The delay in BmsCfgs[2].Configs[5] is divided by 25 and truncated to one byte, which
        /// reverses the ×25 applied when 0xE5 is decoded. For example, 200 is sent as 8, and 260
        /// becomes 10.4, which is sent as 10. Only values from 0 to 6375 (255 × 25) fit the single
        /// byte.
        /// </summary>
        public override SendPack SetShortCircuitDelayParameters(BMS bms) { return GenSendPack(0xE4, bms.Adr, (byte)(bms.BmsCfgs[2].Configs[5].DoubleValue / 25)); }

        #region Private Methods

        /// <summary>
        /// Handles one parsed reply and reads only its cmd, num, adr, InfoLen, Bytes and
        /// PACKCOMMAND. Nearly every branch does nothing when Bytes is null. Multi-byte fields are
        /// big-endian: bytes 0x0C 0xE4 give (0x0C &lt;&lt; 8) + 0xE4 = 3300. Most parameter
        /// branches index Bytes without checking its length, so a short payload throws
        /// IndexOutOfRangeException out of this method. Only the 0x44 and 0xA1 branches catch
        /// exceptions.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x63: //写单个值响应
                    // Only num 0x09 is treated as a failure here. Any other num, including other
                    // non-zero values, falls through to the success pulse. Other branches in this
                    // method treat any non-zero num as an error.
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is wrapped in an Action and marshalled with
                        // CheckBeginInvokeOnUI because this method can run off the UI thread.
                        // CheckBeginInvokeOnUI runs it directly when already on the dispatcher
                        // thread and queues it otherwise.
                        Action action = () =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                            ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        };
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(action);
                        break;
                    }

                    GlobalMaster.RestoreStatus();
                    // The success flag is pulsed on a thread-pool task: it is set true, the task
                    // sleeps one second, then it is set false. The sleep happens on that task, so
                    // the receive path is never blocked. The same pattern recurs below, with a
                    // two-second sleep for ShowErr.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;

                case 0x00: //读协议版本响应
                    // Payloads shorter than 20 bytes are ignored entirely, and RestoreStatus is
                    // not called for them. Otherwise the whole payload is read as ASCII, with NUL
                    // padding and spaces removed; for example, "V1.0" followed by NULs becomes
                    // "V1.0".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                    }
                    break;

                case 0x90://初始化PACK响应
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is handed to InitPACKS as-is, so an empty payload
                        // throws here. Unlike most branches, this one does not call RestoreStatus.
                        // Instead it resets the communication counter and timeout count for the
                        // pack selected in SerialConnectViewModel and sets Analysed.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;

                case 0x42://读模拟量信息响应
                    if (_rpack.Bytes != null)
                    {
                        // The analog reply is parsed with the reply's address and InfoLen. A null
                        // packs[0] means the parse failed, and that case goes to the else branch,
                        // which logs it and counts an error.
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, (int)_rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            var sv = 0.0;
                            // CurrentAdr is updated before the plausibility check, so it changes
                            // even when the frame is discarded by the check below.
                            BmsInstance.CurrentAdr=_rpack.adr;
                            foreach (var v in analog.packs[0].SingleBatteryVoltages)
                            {
                                sv += v;
                            }
                            // This is a sanity check: the sum of all cell voltages must lie within
                            // 80%–120% of the reported pack voltage. For example, 16 cells at 3300
                            // sum to 52800. With PackAllVoltage 52000 the bounds are 41600 to
                            // 62400, so the frame is kept. Outside the bounds, the frame is
                            // logged, errIndex is incremented and nothing is updated;
                            // RestoreStatus is not called either.
                            if (sv < analog.packs[0].PackAllVoltage * 0.8 || sv > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // The monitoring entry is addressed as SelectPack − 1, so SelectPack
                            // is 1-based and a value of 0 would throw. Scaling: voltages are
                            // divided by 1000 and currents by 100. For example, PackAllVoltage
                            // 52800 becomes 52.8 and PackCurrent −1550 becomes −15.5. SOH, SOC,
                            // cycles and the capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (analog.packs[0].PackAllVoltage / 1000.0);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (analog.packs[0].PackCurrent / 100.0);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (analog.packs[0].IndependentVoltage / 1000.0);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (analog.packs[0].IndependentCurrent / 100.0);
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is an ObservableCollection, so it is rebuilt on
                                // the UI thread. Each cell's alarm and balance flags come from
                                // 0x44, not from this reply. They are saved by position before
                                // Clear and reapplied, so a voltage refresh does not wipe the last
                                // alarm state.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> Balanceds = new ObservableCollection<bool>();

                                        foreach (var single in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            Alarms.Add(single.Alarm);
                                            Balanceds.Add(single.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when BatteryNum is no
                                            // larger than the saved count. If the cell count
                                            // grows, for example from 15 saved to 16 new cells,
                                            // every cell restarts as Normal and unbalanced instead
                                            // of partially keeping the old flags.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                          analog.packs[0].BatteryNum <= Alarms.Count ? Alarms[i] : PACKData.AlarmEnum.Normal, analog.packs[0].BatteryNum <= Balanceds.Count ? Balanceds[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill the list is empty, so cells are
                                        // created from voltages alone with the constructor's
                                        // default flags.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // These statistics are computed right away on the calling thread
                                // from the raw array, while the list rebuild above is only queued,
                                // so they can update before the cell list does. IndexOf returns
                                // the first match plus one, giving a 1-based cell number; ties
                                // pick the lowest cell. For [3300, 3350, 3350], the max is 3350 at
                                // index 2. VoltageDifference stays in raw units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // The last two readings are labelled as the MOS and environment
                                // sensors, and all earlier ones are numbered with
                                // TemperatureHeader plus i + 1. With six readings, i from 0 to 3
                                // are numbered 1–4, i 4 is MOS and i 5 is ENV. With a single
                                // reading, only the ENV entry is produced. Each value is (raw −
                                // 2730) × 0.1, rounded to one decimal: 2980 gives 25.0.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var temps in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            Alarms.Add(temps.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Unlike the cell list, saved temperature alarms are
                                            // reused per position whenever one exists at index i,
                                            // even if the sensor count changed. Positions beyond
                                            // the saved count start as Normal.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), Alarms.Count <= i ? PACKData.AlarmEnum.Normal : Alarms[i]));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), Alarms.Count <= i ? PACKData.AlarmEnum.Normal : Alarms[i]));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), Alarms.Count <= i ? PACKData.AlarmEnum.Normal : Alarms[i]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill the temperatures are created without
                                        // an alarm argument and use the constructor's default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the same per-pack entry.
                            // RestoreStatus is reached only when the frame passed the voltage
                            // check.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // This branch is reached when packs[0] came back null from the analog
                            // parse.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                case 0x44: //读告警信息
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                             // Parsing and applying the alarm reply both run inside the try block.
                             // Any exception, such as a cell index past the balance array, is
                             // logged by the catch and counted in errIndex instead of escaping.
                             PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, (int)_rpack.InfoLen);//读保护告警信息
                            // A null packs[0] means the alarm parse failed. The break exits the
                            // switch from inside the try block, skipping RestoreStatus.
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into one flag per cell, and
                            // the flags are indexed in step with SingleBatteryAlarms below.
                            bool[] balanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms are applied only when the counts match exactly. If
                            // this reply arrives before any 0x42 has built the cell list, or after
                            // the cell count changed, the cells are left untouched.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (var i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                }
                            }

                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (var i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Status bits are tested individually. ProtectStates2 bit 7 means
                            // fully charged. InstructionsStates bit 1 is the charge MOS, bit 2 the
                            // discharge MOS, bit 7 the heater, bit 5 ACin and bit 0 Limit. For
                            // example, InstructionsStates 0x06 turns both MOS states on and the
                            // others off.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42 reply, not from this reply. A current of
                            // zero sets both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // In ControlStates, bits 5 and 4 are inverted: a set bit means
                            // disabled. Bit 0 is read directly. For example, 0x21 gives LED alarm
                            // off, limit on and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                            // The three state strings are stored per pack and then copied to the
                            // Current* properties for the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            //做一次性设备配置自动识别：一次性协议，自动识别蜂鸣器功能不支持
                            if (DefaultStatus)
                            {
                                // This sets the config to true when ControlStates bit 3 is clear,
                                // and to false when it is set. Clearing DefaultStatus afterwards
                                // limits this to the first successful alarm reply while the flag
                                // is raised.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                    }
                    break;

                case 0xc1: // 读软件版本 响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are read. A payload shorter than 20 bytes
                        // makes GetString throw after RestoreStatus has already run.
                        var ver0 = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver0;
                    }
                    break;

                case 0xc6:// 读PACE版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes are read as the hardware version and everything before
                        // them as the software version. A 30-byte payload splits into bytes 0–19
                        // and 20–29. A payload under 10 bytes gives a negative offset and throws.
                        var offset = _rpack.Bytes.Length - 10;
                        var ver0 = (Encoding.ASCII.GetString(_rpack.Bytes, 0, offset) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = ver0;
                        var ver2 = (Encoding.ASCII.GetString(_rpack.Bytes, offset, 10) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = ver2;
                    }
                    break;

                case 0xc2://读BMS信息响应（制造商名称）
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is taken as the character count. The first 20 characters
                        // become the manufacturer name and every character after that goes into
                        // the pack name. For example, InfoLen 80 gives 40 characters, split 20 and
                        // 20. A count larger than the payload makes Substring throw.
                        var lenOfManufacturerName = (int)_rpack.InfoLen / 2;
                        var bytes = new byte[20];
                        var ischecked = false;
                        var lessByte = lenOfManufacturerName - 20;
                        var lastbytes = new byte[Math.Max(lessByte, 0)];
                        var manufacturerName = string.Empty;
                        var pack_name = string.Empty;

                        for (var i = 0; i < lenOfManufacturerName; i++)
                        {
                            if (i <= 19)
                            {
                                var s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                manufacturerName += s;
                            }
                            else
                            {
                                ischecked = true;
                                if (i - 20 < lessByte)
                                {
                                    var s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack_name += s;
                                }
                            }
                        }
                        manufacturerName = manufacturerName.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is only overwritten when more than 20 characters were present.
                        // Otherwise it keeps its previous value.
                        if (ischecked)
                        {
                            pack_name = pack_name.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pack_name;
                        }
                        BmsInstance.BMSInfo = manufacturerName;
                    }
                    break;

                case 0xA1: //历史记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty record payload ends the history read by clearing
                        // IsReadBoardRecords. The parse failures caught below and a null payload
                        // end it the same way.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            var numbers = _rpack.Bytes;

                            var pack = new SinglePackData();
                            pack.PackNo = 1;

                            int index = 0;
                            string time = string.Empty;
                            // The first six bytes are year offset by 2000, then month, day, hour,
                            // minute and second. They are not zero-padded, so a month byte of 3
                            // prints as "3", unlike the padded 0xB1 format below.
                            time += (numbers[index++] + 2000).ToString();
                            time += "-";
                            time += numbers[index++].ToString();
                            time += "-";
                            time += numbers[index++].ToString();
                            time += " ";
                            time += numbers[index++].ToString();
                            time += ":";
                            time += numbers[index++].ToString();
                            time += ":";
                            time += numbers[index++].ToString();
                            pack.DataTime = time;

                            // The record number is 1-based and taken from the count at parse time.
                            // The record itself is added to BoardData later, on the UI thread.
                            pack.Index = BmsInstance.BoardData.Count()+1;

                            // A count byte is followed by that many 16-bit cell voltages, then a
                            // count byte with that many 16-bit temperatures. Each temperature is
                            // (raw − 2730) / 10, so 2980 gives 25.
                            int batteryCount = numbers[index++];
                            for (int i = 0; i < batteryCount; i++)
                            {
                                pack.SingleBMSVoltages.Add((ushort)((numbers[index++] << 8) + numbers[index++]));
                            }

                            int tempCount = numbers[index++];
                            for (int i = 0; i < tempCount; i++)
                            {
                                double temp = ((ushort)((numbers[index++] << 8) + numbers[index++]) - 2730) / 10d;
                                pack.Temperatures.Add(temp);
                            }

                            // Current is read as a signed 16-bit value: bytes 0xFF 0x9C give −100,
                            // which becomes −1.00. Total voltage is divided by 1000, and both
                            // capacities are multiplied by 10.
                            pack.Current = ((short)((numbers[index++] << 8) + numbers[index++])) / 100.0;

                            pack.TotalVoltage = ((ushort)((numbers[index++] << 8) + numbers[index++])) / 1000.0;

                            pack.RemainingCapacity = ((ushort)((numbers[index++] << 8) + numbers[index++])) * 10;

                            pack.FullCapacity = ((ushort)((numbers[index++] << 8) + numbers[index++])) * 10;

                            // SOC is derived from the two capacities, rounded to a whole number
                            // and clamped to the range 0–100.
                            Double soc = Math.Round((pack.RemainingCapacity / pack.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            pack.SOC = soc;

                            // The next five bytes are taken in order as adr, ab1, ab2, ab3 and
                            // CheckNum. They feed the fault, protect and alarm formatters below as
                            // shown.
                            byte adr = numbers[index++];
                            byte ab1 = numbers[index++];
                            byte ab2 = numbers[index++];
                            byte ab3 = numbers[index++];
                            byte CheckNum = numbers[index++];

                            byte B0D = 0x00;

                            // B0D is read only when at least one byte remains after CheckNum.
                            // Otherwise it stays 0x00.
                            if (numbers.Count() >= index + 1)
                            {
                                B0D = numbers[index++];
                            }

                            // Max and Min throw on an empty list. A record with zero cells
                            // therefore lands in the catch and stops the history read.
                            pack.SingleMaxVoltage = pack.SingleBMSVoltages.Max();
                            pack.SingleMinVoltage = pack.SingleBMSVoltages.Min();

                            pack.SingleVoltageDiff = pack.SingleMaxVoltage - pack.SingleMinVoltage;

                            pack.ErrMsg = GetFaultStr(ab2, 0x00);
                            pack.ProtectMsg = GetProtectStr(adr, ab1, B0D);
                            pack.WarnningMsg = GetAlarmStr(ab3, CheckNum);

                            // Grid columns are requested once, sized from this record's cell and
                            // temperature counts. This branch does not set
                            // isGenedSaveRecordsCloumn itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(pack.SingleBMSVoltages.Count(), pack.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the UI, so the add and the scroll request run
                            // through the dispatcher, in that order.
                            Action action = () =>
                            {
                                BmsInstance.BoardData.Add(pack);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            };
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(action);

                        }
                        catch (Exception)
                        {
                            // A record shorter than its own counts require throws
                            // IndexOutOfRangeException, and the read stops here.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                case 0xB1: //读秒信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        var time = string.Empty;
                        // Same six-byte time layout as the history records, but each field except
                        // the year is padded to two digits; a month byte of 3 prints as "03". At
                        // least six bytes are required.
                        time += (datas[0] + 2000).ToString();
                        time += "-";
                        time += datas[1].ToString("D2");
                        time += "-";
                        time += datas[2].ToString("D2");
                        time += " ";
                        time += datas[3].ToString("D2");
                        time += ":";
                        time += datas[4].ToString("D2");
                        time += ":";
                        time += datas[5].ToString("D2");
                        BmsInstance.BMSTime = time;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xD0: // 升级进度响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgement pattern: a non-zero num hides the executing
                        // indicator and flashes ShowErr for two seconds. The progress text is
                        // advanced either way, so a failed step still moves the count forward.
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
                        // Write step 1 of 14. The step numbers are hard-coded per command: 0xD0 is
                        // 1, 0xD2 is 2, 0xD6 is 3, 0xD4 is 4, 0x70 is 5, 0x72 is 6, 0xE2 and 0xAE
                        // are both 7, 0xDC is 8, 0xDE is 9, 0xE4 is 10, 0xB5 is 11, 0xA8 is 12 and
                        // 0xE0 is 13, with 0xE6 clearing the text.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/14)";
                    }
                    break;

                case 0xD1: // 读告警报文内容响应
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
                        // Read step 1. The read replies follow the same numbering with their own
                        // codes, and 0xE7 clears the text at the end.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Layout: one enable byte, then three 16-bit thresholds each divided by
                        // 1000 and shown with three decimals, then one delay byte multiplied by
                        // 100. For example, bytes 0x0E 0x10 give 3600, shown as "3.600", and a
                        // delay byte of 20 gives "2000". The payload needs at least 8 bytes.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(voltage / 1000.0, 3)).ToString("F3"));
                        ushort voltage1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(voltage1 / 1000.0, 3)).ToString("F3"));
                        ushort voltage2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(voltage2 / 1000.0, 3)).ToString("F3"));
                        byte times = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((times * 100).ToString());
                    }
                    break;

                case 0xD2: // 单体工作电压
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
                        // Write step 2: an acknowledgement only, no values are decoded.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/14)";
                    }
                    break;

                case 0xD3: // 单体工作电压响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Same 8-byte layout as 0xD1, written into FormCfg1 row 1.
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(voltage / 1000.0, 3)).ToString("F3"));
                        ushort voltage1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(voltage1 / 1000.0, 3)).ToString("F3"));
                        ushort voltage2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(voltage2 / 1000.0, 3)).ToString("F3"));
                        byte times = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((times * 100).ToString());
                    }
                    break;

                case 0xD4: // 放电电流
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
                        // Write step 4. This acknowledgement is numbered after 0xD6, which reports
                        // step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/14)";
                    }
                    break;

                case 0xD5: // 放电电流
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Same 8-byte layout and /1000 scaling as the voltage rows, written into
                        // FormCfg1 row 2. Raw 5000 is shown as "5.000".
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        ushort current = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(current / 1000.0, 3)).ToString("F3"));
                        ushort current1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(current1 / 1000.0, 3)).ToString("F3"));
                        ushort current2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(current2 / 1000.0, 3)).ToString("F3"));
                        byte times = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((times * 100).ToString());
                    }
                    break;

                case 0xD6: //充电电流响应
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
                        // Write step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/14)";
                    }
                    break;

                case 0xD7: // 充电电流响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Same 8-byte layout, written into FormCfg1 row 3.
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        ushort current = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(current / 1000.0, 3)).ToString("F3"));
                        ushort current1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(current1 / 1000.0, 3)).ToString("F3"));
                        ushort current2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(current2 / 1000.0, 3)).ToString("F3"));
                        byte times = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((times * 100).ToString());
                    }
                    break;

                case 0x70: // 温差阈值响应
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
                        // Write step 5.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/14)";
                    }
                    break;

                case 0x71: // 温差阈值响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Twelve values in 14 bytes fill BmsCfgs[0] items 0–11 in order. Only item
                        // 1 is scaled, by 1/10: bytes 0x01 0xF4 give 500, stored as 50.0. Items 2
                        // and 11 are 16-bit values; the rest are single bytes stored raw.
                        var warnning = bytes[index++];

                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnning);

                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect / 10.0);

                        ushort protection = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(protection);
                        byte change = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(change);
                        byte times = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(times);
                        byte warnningDuring = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[5].SetValue(warnningDuring);
                        byte protectionDuring = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[6].SetValue(protectionDuring);
                        byte scale = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[7].SetValue(scale);
                        byte discharge = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[8].SetValue(discharge);
                        byte averge = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[9].SetValue(averge);
                        byte placeRes = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[10].SetValue(placeRes);
                        ushort resRatio = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[11].SetValue(resRatio);
                    }
                    break;

                case 0x72: // SOH配置响应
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
                        // Write step 6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/14)";
                    }
                    break;

                case 0x73: // SOH配置响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The single SOH byte is multiplied by 100 before storing, so a byte of 1
                        // is stored as 100.
                        byte SOH = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(SOH * 100);
                    }
                    break;

                case 0xDC: // 充电MOS管响应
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
                        // Write step 8.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/14)";
                    }
                    break;

                case 0xDD: // 充电MOS管响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // One enable byte, then three 16-bit upper values for FormCfg2 row 0, then
                        // three lower values for row 2; row 2 shares row 0's enable flag. Each
                        // value is raw / 10, rounded to two decimals, minus 273, so raw 3230 shows
                        // as "50.00". The payload needs 13 bytes.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        ushort up = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(up / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(up1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(up2 / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort down = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(down / 10.0, 2) - 273.0).ToString("F2"));
                        ushort down1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(down1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort down2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(down2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xDE: // 放电MOS管响应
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
                        // Write step 9.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/14)";
                    }
                    break;

                case 0xDF: // 放电MOS管响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Same 13-byte layout as 0xDD, with the upper values going to FormCfg2 row
                        // 1 and the lower values to row 3, which copies row 1's enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        ushort up = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(up / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(up1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(up2 / 10.0, 2) - 273.0).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        ushort down = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(down / 10.0, 2) - 273.0).ToString("F2"));
                        ushort down1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(down1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort down2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(down2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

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
                        // Write step 7, the same number 0xAE reports.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/14)";
                    }
                    break;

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The current is read as signed and stored as its absolute value, so bytes
                        // 0xFF 0x38 (−200) are stored as 200. The following time byte is
                        // multiplied by 25: a byte of 4 is stored as 100.
                        short current = (short)((bytes[index++] << 8) + bytes[index++]);
                        //数据设置
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(current));
                        var ctime = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(ctime * 25);
                    }
                    break;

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
                        // Write step 10: the acknowledgement for the short-circuit delay sent by
                        // SetShortCircuitDelayParameters.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/14)";
                    }
                    break;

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The single byte is multiplied by 25, the inverse of the /25 in
                        // SetShortCircuitDelayParameters. A byte of 8 reads as 200, and 200 is
                        // written back as 8.
                        var ttime = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(ttime * 25);
                    }
                    break;

                case 0xA8: //写执行功能设置响应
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
                        // Write step 12, even though this code sorts before 0xA0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/14)";
                    }
                    break;

                case 0xA0: //读执行功能设置响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The first 16-bit value is divided by 1000 into BmsCfgs[3] item 2. The
                        // second is stored raw into item 3.
                        var voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);
                        var mosTempr = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(mosTempr);
                    }
                    break;

                case 0xB5: //自均衡功能阈值响应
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
                        // Write step 11.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/14)";
                    }
                    break;

                case 0xB6: //  自均衡功能阈值响应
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The first 16-bit value is divided by 1000 into BmsCfgs[3] item 0, so
                        // 3400 becomes 3.4. The second is stored raw into item 1.
                        var votage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(votage / 1000.0));
                        ushort startVotage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(startVotage);
                    }
                    break;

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
                        // Write step 7, shared with 0xE2.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/14)";
                    }
                    break;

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Fills BmsCfgs[1] items 0–2 from a 16-bit value divided by 1000, a raw
                        // 16-bit value and a raw byte. The payload needs 5 bytes.
                        var warnningVotage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(warnningVotage / 1000.0));
                        ushort warnningDelayTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(warnningDelayTime);
                        byte retryTimes = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(retryTimes);
                    }
                    break;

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
                        // Write step 13.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/14)";
                    }
                    break;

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/14)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Only an enable byte and three upper values are read, all into FormCfg2
                        // row 4, using the same /10 − 273 conversion. The payload needs 7 bytes.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        ushort up = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(up / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(up1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(up2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last write acknowledgement always hides the executing indicator and
                        // clears the progress text, whether num reports success or not.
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

                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last read reply also hides the executing indicator and clears the
                        // progress text before decoding.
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
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Same 13-byte layout as 0xDD, but the first group goes to FormCfg2 row 6
                        // and the second to row 5, the reverse of the lower-index-first order used
                        // by 0xDD and 0xDF. Row 5 copies row 6's enable flag.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        ushort up = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(up / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(up1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort up2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(up2 / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort down = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(down / 10.0, 2) - 273.0).ToString("F2"));
                        ushort down1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(down1 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort down2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(down2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xA6://写系统参数值响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Three 16-bit values are each multiplied by 10 into SystemCfgs[5] items
                        // 0–2; bytes 0x01 0x2C give 300, stored as 3000. Here SetValue is assigned
                        // as a property, unlike the BmsCfgs SetValue calls. Success is pulsed
                        // without checking num.
                        ushort dsgAh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = dsgAh * 10;
                        ushort dsgOcct = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = dsgOcct * 10;
                        ushort alarmDsgOcct = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = alarmDsgOcct * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xed: // 写单个配置值响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // A single 16-bit value is stored unscaled into SystemCfgs[3] item 0,
                        // followed by a success pulse.
                        ushort bacth = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = bacth;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xeb://读设置参数响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Only a payload of exactly three bytes is accepted. Any other length sets
                        // all three settings to −1.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        }
                        else
                        {

                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                case 0x60://读BMS支持的设备协议号列表响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Layout: a count byte, then that many CAN protocol numbers, then a count
                        // byte and that many RS485 numbers. For example, [2, 5, 7, 1, 3] gives CAN
                        // 5 and 7 and RS485 3. The lists are appended to, not cleared, so a
                        // repeated reply adds the entries again.
                        var canProtocolNumber = bytes[index++];
                        BmsInstance.CANProtocolNumber = canProtocolNumber;
                        for (int i = 0; i < canProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                        var rs485ProtocolNumber = bytes[index++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                        for (int i = 0; i < rs485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;

                case 0x61://读BMS支持设备协议名称列表响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        string name = string.Empty;
                        byte num = bytes[index++];
                        // PACKCOMMAND[0] == 0 selects plain ASCII names. PACKCOMMAND[1] == 1
                        // selects the RS485 list, otherwise the CAN list. Names are applied only
                        // when the count byte equals PACKCOMMAND[2].
                        bool flag = _rpack.PACKCOMMAND[0] == 0;
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            var protocols = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num; i++)
                            {
                                // Each entry is a protocol number followed by a NUL-terminated
                                // name. For example, [1, 5, 'A', 'B', 0] names protocol 5 "AB".
                                // Without a NUL, the name runs to the end of the payload.
                                var number = bytes[index++];
                                var name_temp = "";
                                if (flag)
                                {
                                    while (index < bytes.Length)
                                    {
                                        string value = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (value == "\0") break;
                                        name_temp += value;
                                    }
                                }
                                else
                                {

                                    List<byte> resultB = new List<byte>();

                                    while (index < bytes.Length)
                                    {

                                        byte value = bytes[index++];
                                        if (value == 0) break;
                                        resultB.Add(value);
                                    }
                                    // The hex string starts with "E" when the first byte is
                                    // between 0xE0 and 0xEF, the lead-byte range of a three-byte
                                    // UTF-8 sequence. Such names are decoded as UTF-8 and all
                                    // others as GB2312. An empty name takes the GB2312 branch and
                                    // yields an empty string.
                                    if (BitConverter.ToString(resultB.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name_temp = Encoding.UTF8.GetString(resultB.ToArray());
                                    }
                                    else
                                    {
                                        name_temp = Encoding.GetEncoding("GB2312").GetString(resultB.ToArray());
                                    }



                                }
                                // Names attach only to items that an earlier 0x60 reply added. A
                                // number with no matching item is skipped.
                                var protocolItem = protocols.FirstOrDefault(n => n.ProtocolSerial == number);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = name_temp;
                                }

                            }
                        }
                    }
                    break;

                case 0x62://读BMS当前设备协议号响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Exactly two bytes are expected: a CAN protocol number, then an RS485
                        // number. Each is turned into its position in the matching list. A number
                        // not in the list leaves the previous index unchanged. Mode is set to −2
                        // here, whereas 0xeb uses −1 for an invalid reply.
                        if (bytes.Length == 2)
                        {
                            byte am = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == am)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte com = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == com)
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

                case 0xff://读设置参数响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is compared only when num is 0, the payload is longer than
                        // 25 bytes and it starts with 0xE5. Its first 25 bytes must equal the
                        // fixed table to count as success; any other content flashes the error
                        // flag. Payloads failing the outer checks get RestoreStatus only, with no
                        // pulse.
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                var check = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(check))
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
                    // Any other command with a payload reports success when num is 0 and an error
                    // otherwise. A null payload is ignored without calling RestoreStatus.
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

        #endregion Private Methods
    }
}
