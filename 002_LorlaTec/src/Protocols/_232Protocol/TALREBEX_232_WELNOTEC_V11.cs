/*
 * Decodes replies from a battery management device received over the serial link and writes their
 * contents into the shared BmsInstance model, the global status and the UI flags. AnalyseData
 * switches on the reply's command byte. Most branches call GlobalMaster.RestoreStatus, then walk
 * the payload with a running index, reading big-endian 16-bit fields, scaling them and storing
 * them as monitoring data, configuration entries or version strings. Live readings (0x42) and
 * alarm bits (0x44) both target the pack chosen by BmsInstance.SelectPack, and 0x44 reads the
 * current stored by 0x42. Configuration replies come in write/read pairs that advance a "k/15"
 * progress text, and UI-bound collections are changed only through the dispatcher.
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
using Panuon.UI.Silver;
using Panuon.UI.Silver.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 带三串测压排V1.1通信协议
    /// </summary>
    public partial class TALREBEX_232_WELNOTEC_V11 : RS232Protocal
    {
        #region 通过定义结构体来解析数据

        /// <summary>
        /// 解析设备返回数据总入口
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            //数据类型
            switch (_rpack.cmd)
            {
                #region 0x63命令
                //开关机、休眠
                case 0x63:
                    // A status value of 9 in the 0x63 reply is treated as a failed power/sleep
                    // toggle and raises a warning notice. Any other value counts as success and
                    // flashes the success flag. Both paths first call RestoreStatus, so the
                    // pending-command state is cleared whatever the outcome.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates a UI element, so it goes through the dispatcher.
                        // CheckBeginInvokeOnUI runs the action at once when already on the UI
                        // thread and queues it there otherwise. The resource lookups inside the
                        // lambda are made when it runs, not when the reply is parsed.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3d, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the success-flash pattern used across the file: a background
                        // task raises ShowSuccess, sleeps one second, then lowers it. The sleep is
                        // on the task, not on the parsing thread. Two replies inside the same
                        // second share the one flag, so the first task to finish lowers it for
                        // both.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0x00命令
                /*
                 *支持读取软件版本了
                 */
                case 0x00:
                    // The version reply is accepted only when it carries at least 20 bytes.
                    // Shorter or missing payloads leave OldProtocol unchanged and skip
                    // RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and then every NUL and every
                        // space is removed, including spaces inside the text. For example, padded
                        // bytes "V1.0 A\0\0" become "V1.0A".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                #endregion

                #region 0x90命令
                //获取BMS模组数量
                case 0x90:
                    // The first payload byte is the module count and is passed to InitPACKS. An
                    // empty but non-null payload would fail on Bytes[0], because the branch checks
                    // only for null.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication counter and the timeout counter are both indexed by
                        // SerialConnectViewModel.SelectPack, which is not the
                        // BmsInstance.SelectPack used by the data branches. Zeroing both and
                        // setting Analysed marks the exchange for that slot as answered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                #endregion

                #region 0x42命令
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the address and InfoLen from the
                        // frame. Only packs[0] is used below, so a multi-pack reply contributes
                        // its first pack alone.
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // Sums all cell voltages so they can be checked against the pack's own
                            // total before anything is stored.
                            double single_total = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;

                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                single_total += item;
                            }

                            // The reply is dropped unless the cell sum lies within 80% to 120% of
                            // the reported pack voltage. With PackAllVoltage 52000, sums from
                            // 41600 to 62400 pass. A rejected frame returns straight away, so no
                            // field of the monitoring data is half-updated and RestoreStatus is
                            // not called.
                            if (single_total < analog.packs[0].PackAllVoltage * 0.8 || single_total > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames. This branch and the 0x44
                                // failure paths all add to it.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // MonitoringData is indexed with SelectPack - 1, so SelectPack is
                            // treated as 1-based: pack 1 maps to element 0. Total voltage is
                            // divided by 1000, so a raw 52000 is stored as 52.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            // Current is a signed raw value divided by 100. A raw -1250 becomes
                            // -12.5, and the sign is what 0x44 later reads as charge versus
                            // discharge.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scaling as the pack
                            // totals (÷1000 and ÷100). The capacity totals below are copied
                            // unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                analog.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                analog.packs[0].IndependentCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity =
                                analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity =
                                analog.packs[0].AllRemainingCapacity;
                            // The cell list, the extreme cells and the voltage spread are updated
                            // only when the reply reports at least one cell. Otherwise the
                            // previous cell data stays in place.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is bound to the view, so it is cleared and
                                // refilled on the UI thread. The lambda captures analog, so it
                                // still reads this reply's values even if it runs after later
                                // frames have been parsed.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their alarm and balancing flags,
                                    // which come from the 0x44 reply, are saved before the list is
                                    // cleared. This keeps the flags from blinking off each time
                                    // 0x42 rebuilds the list.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> _Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> _Balanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _Alarms.Add(item.Alarm);
                                            _Balanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the new cell count is
                                        // no larger than the number saved, and then they are taken
                                        // by position. If a reply grows from 16 to 20 cells, all
                                        // 20 get AlarmEnum.None and not balanced until the next
                                        // 0x44 fills them in.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                analog.packs[0].SingleBatteryVoltages[i],
                                                (analog.packs[0].BatteryNum <= _Alarms.Count ? (PACKData.AlarmEnum)_Alarms[i] : PACKData.AlarmEnum.None),
                                                analog.packs[0].BatteryNum <= _Balanceds.Count ? _Balanceds[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill there are no earlier flags to keep, so
                                        // the cells are created with voltage only and the
                                        // SingleBatteryVoltage defaults for the rest.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Max and Min are set on the calling thread straight from the
                                // reply array, not from the UI list. These values can therefore be
                                // current before the queued UI rebuild has run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and 1 is added to give a
                                // 1-based cell number. For voltages [3300, 3320, 3320] the maximum
                                // 3320 is reported as cell 2, not cell 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf<double>(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf<double>(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is max minus min in the raw cell units. For 3320 and
                                // 3290 it is 30.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt only when the reply reports any sensors. As
                            // with the cells, the bound collection is changed only on the UI
                            // thread.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                //0729 界面用的集合，不能随便断掉，可能会报错
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Earlier per-sensor alarms from 0x44 are kept across the
                                    // rebuild. Unlike the cell case, each one is reused by its own
                                    // index whenever the index is inside the saved list.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> _Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _Alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are labelled as the MOS and
                                            // environment sensors, and the ones before them are
                                            // numbered from 1. With TemperatureNum 6, indexes 0 to
                                            // 3 become header+"1" to header+"4", index 4 is MOS
                                            // and index 5 is ENV. With a count of 1, index 0
                                            // equals count-1, so the only sensor is labelled ENV.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings are tenths above an offset of 2730,
                                                // rounded to one decimal. A raw 2981 gives (2981 -
                                                // 2730) × 0.1 = 25.1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (i < _Alarms.Count() ? (PACKData.AlarmEnum)_Alarms[i] : PACKData.AlarmEnum.None)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (i < _Alarms.Count() ? (PACKData.AlarmEnum)_Alarms[i] : PACKData.AlarmEnum.None)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (i < _Alarms.Count() ? (PACKData.AlarmEnum)_Alarms[i] : PACKData.AlarmEnum.None)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill, sensors are created without alarm
                                        // state, using the same labelling and conversion as above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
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

                            // CurrentMonitoringData is pointed at the selected pack's entry, the
                            // same object just updated, not a copy. The UI collections inside it
                            // may still be waiting on the dispatcher at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is reached only when the reply passes the cross-check,
                            // so a dropped 0x42 leaves the pending status in place.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack. The frame is logged
                            // only if logging is enabled, and it is always counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion

                #region 0x44命令
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Exceptions during alarm decoding are caught so that a malformed 0x44 is
                        // counted as an error instead of escaping AnalyseData.
                        try
                        {
                            // PACKAlarms decodes the alarm and status bytes with the same address
                            // and InfoLen handling as the analog reply. Only packs[0] is read.
                            var alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarm != null && alarm.packs[0] != null)
                            {
                                // The pack-level voltage alarm is stored globally, not per pack.
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into per-cell flags by
                                // BalancedStatus2Array. The result is indexed by cell position in
                                // the loop below.
                                var balance = this.BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                // Cell alarms are written only when the alarm array length equals
                                // the number of cells built by the last 0x42. If the counts
                                // differ, for example because 0x44 arrives before the first 0x42,
                                // the cell flags are left alone.
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm =
                                        alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced =
                                        balance[i];
                                    }
                                }

                                // Sensor alarms follow the same rule: they are applied only when
                                // their count matches the Temperatures collection built from 0x42.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
                                        alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Bit 0x80 of the second protection byte marks the pack as fully
                                // charged.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;

                                // The low two bits of the third protection byte carry the
                                // Bluetooth (0x01) and WiFi (0x02) status.
                                BmsInstance.PackStates.BTStatus = (alarm.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarm.packs[0].ProtectStates3 & 0x02) == 0x02;

                                // InstructionsStates bits are tested one at a time. For example,
                                // 0x26 sets charge MOS (0x02), discharge MOS (0x04) and ACin
                                // (0x20), and leaves the heater (0x80) and limit (0x01) off.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;

                                // ControlStates bit 0x40 drives the system-lock flag, and
                                // InstructionsStates bit 0x01 drives Limit.
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarm.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction come from the current stored by
                                // the last 0x42, not from this reply. A current of exactly 0
                                // leaves both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // The LED-alarm and limit-enable bits are inverted: a set bit
                                // means disabled. The beep bit is not inverted. For ControlStates
                                // 0x21, LED alarm is off, limit is on and beep is on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                                // The fault, protection and warning texts are built by
                                // GetFaultStr, GetProtectStr and GetAlarmStr and kept per pack.
                                // The "Current" copies below mirror the selected pack for display.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);

                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates, alarm.packs[0].ProtectStates3);

                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus makes this run only once. The first 0x44 after
                                // DefaultStatus is raised copies the inverted ControlStates bit
                                // 0x08 into the system config entry, and later replies leave that
                                // entry alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only after a fully decoded alarm reply.
                                // Failures go to errIndex without restoring.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAlarms yields no first pack. The frame is
                                // logged only when logging is on, and it is always counted.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including an index overrun inside the decoders, is
                            // logged with its details when logging is on and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }


                    }
                    break;
                #endregion

                #region 0xC1命令
                /// <summary>
                /// 读取主机软件的版本号
                /// </summary>
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The host software version is the first 20 bytes decoded as ASCII, with
                        // NULs and spaces removed. GetString throws if the payload holds fewer
                        // than 20 bytes.
                        string swVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = swVersion;
                    }
                    break;
                #endregion

                #region 0xC6命令

                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is split so that the last 10 bytes hold the hardware version
                        // and everything before them holds the software version. A 30-byte payload
                        // gives a 20-byte software string and a 10-byte hardware string. Fewer
                        // than 10 bytes makes the length negative and GetString throws.
                        var len = _rpack.Bytes.Length - 10;
                        string pacsoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");

                        BmsInstance.PACESoftWareVersion = pacsoftwareVersion;

                        string hardVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardVersion;

                    }
                    break;
                #endregion

                #region 0xC2命令
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The character count is half of InfoLen. The first 20 characters form the
                        // BMS info string, and any further characters form the pack info string.
                        // For InfoLen 80, len is 40: 20 characters go to BMS and 20 to PACK.
                        int len = _rpack.InfoLen / 2;
                        bool hasPack = false;
                        var packLen = len - 20;
                        string bms = string.Empty;
                        string pack = string.Empty;

                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // Each step decodes the whole payload to ASCII and takes a single
                                // character. The result matches decoding once, but it needs Bytes
                                // to cover len characters or Substring throws.
                                string data = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bms += data;
                            }
                            else
                            {
                                hasPack = true;
                                if (i - 20 < packLen)
                                {
                                    string data = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack += data;
                                }
                            }
                        }
                        bms = bms.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when the reply is longer than 20 characters, so
                        // a BMS-only reply leaves any earlier pack info in place. BMSInfo is
                        // written every time.
                        if (hasPack)
                        {
                            pack = pack.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pack;
                        }
                        BmsInstance.BMSInfo = bms;
                    }
                    break;
                #endregion

                #region 0xA1命令 
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty 0xA1 payload marks the end of the stored records. Reading stops
                        // by clearing IsReadBoardRecords, and nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        else
                        {
                            try
                            {
                                byte[] bytes = _rpack.Bytes;
                                // Each record is stored as pack 1. Fields are read in a fixed
                                // order, so the running index must advance exactly as the layout
                                // lays them out.
                                SinglePackData record = new SinglePackData();
                                record.PackNo = 1;

                                int index = 0;
                                string time = string.Empty;
                                // The first six bytes are year offset from 2000, month, day, hour,
                                // minute and second. They are not zero-padded, unlike the 0xB1
                                // clock reply, so a month byte of 3 prints as "3".
                                time += (int)bytes[index++] + 2000;
                                time += "-";
                                time += bytes[index++];
                                time += "-";
                                time += bytes[index++];
                                time += " ";
                                time += bytes[index++];
                                time += ":";
                                time += bytes[index++];
                                time += ":";
                                time += bytes[index++];
                                record.DataTime = time;

                                // The record number is one more than the count of records already
                                // in BoardData. Records are added on the UI thread, so this count
                                // reflects only additions that have already run.
                                record.Index = BmsInstance.BoardData.Count() + 1;

                                // A count byte is followed by that many big-endian 16-bit cell
                                // voltages. The high byte comes first: bytes 0x0C, 0xE4 give 3300.
                                int singleVoltageNum = bytes[index++];
                                for (int i = 0; i < singleVoltageNum; i++)
                                {
                                    record.SingleBMSVoltages.Add((UInt16)(bytes[index++] << 8) + bytes[index++]);
                                }

                                int TemNum = bytes[index++];
                                for (int i = 0; i < TemNum; i++)
                                {
                                    // The temperature count and values use the 2730-offset tenths
                                    // encoding. A raw 2981 gives (2981 - 2730) / 10 = 25.1.
                                    double value = ((UInt16)(bytes[index++] << 8) + bytes[index++] - 2730) / 10d;
                                    record.Temperatures.Add(value);
                                }

                                // Only the shifted high byte is cast to Int16, and that cast gives
                                // the value its sign. Bytes 0xFF, 0x38 give -256 + 56 = -200,
                                // which is then divided by 100.
                                record.Current = (Int16)(bytes[index++] << 8) + bytes[index++];
                                record.Current = record.Current / 100;

                                // The total voltage is unsigned and divided by 1000. The two
                                // capacities are unsigned and multiplied by 10.
                                record.TotalVoltage = (UInt16)(bytes[index++] << 8) + bytes[index++];
                                record.TotalVoltage = record.TotalVoltage / 1000;
                                record.RemainingCapacity = (UInt16)(bytes[index++] << 8) + bytes[index++];
                                record.RemainingCapacity = record.RemainingCapacity * 10;

                                record.FullCapacity = (UInt16)(bytes[index++] << 8) + bytes[index++];
                                record.FullCapacity = record.FullCapacity * 10;

                                // SOC is remaining over full capacity as a percentage, rounded and
                                // clamped to 0–100. For 5000 of 10000 it is 50. A full capacity of
                                // 0 with some remaining charge gives infinity, which the upper
                                // clamp turns into 100.
                                double value1 = Math.Round((double)record.RemainingCapacity / (double)record.FullCapacity * 100);
                                if (value1 > 100)
                                {
                                    value1 = 100;
                                }
                                if (value1 < 0)
                                {
                                    value1 = 0;
                                }
                                record.SOC = value1;

                                // Five status bytes follow in a fixed order. They are passed to
                                // the string builders below, in positions that differ from the
                                // 0x44 reply.
                                var ProtectStates1 = bytes[index++];
                                var ProtectStates2 = bytes[index++];
                                var MosState = bytes[index++];
                                var hardwareStatus1 = bytes[index++];
                                var hardwareStatus2 = bytes[index++];

                                Byte MonitoringState = 0x00;
                                // The monitoring byte is optional: it is read only if the payload
                                // has a byte left, and otherwise it stays 0x00.
                                if (bytes.Count() >= (index + 1))
                                {
                                    MonitoringState = bytes[index++];
                                }

                                // The cell extremes and spread are taken from this record's
                                // voltages. Any exception during parsing, such as an index overrun
                                // from a short record, ends record reading in the catch below.
                                record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                                record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                                record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;


                                // The record's texts reuse the live decoders with different
                                // inputs: MosState feeds the fault decoder with a zero second
                                // byte, the monitoring byte stands in the instruction slot, and
                                // the third protection byte is null.
                                record.ErrMsg = GetFaultStr(MosState, 0x00);
                                record.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, MonitoringState, null);
                                record.WarnningMsg = GetAlarmStr(hardwareStatus1, hardwareStatus2);

                                // While isGenedSaveRecordsCloumn is false, each record asks the
                                // view to build table columns sized to its cell and sensor counts.
                                // The message is sent on the calling thread before the record is
                                // queued.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added and the table scrolled to the last row on
                                // the UI thread, because BoardData is bound to the view.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(record);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });

                            }
                            catch (Exception)
                            {
                                // A record that fails to parse stops further reading instead of
                                // being skipped.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }

                    }
                    else
                    {
                        // A null payload also stops record reading. In this command only, the null
                        // case is handled explicitly instead of being ignored.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion

                #region 0x92命令
                case 0x92:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var timeDatas = _rpack.Bytes;
                        int index = 0;
                        var value = timeDatas[index++];
                        // The single payload byte is stored in the first entry of system config
                        // group 12. The 0x94 reply below fills the second entry in the same way.
                        BmsInstance.SystemCfgs[12].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0x94命令
                case 0x94:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var timeDatas = _rpack.Bytes;
                        int index = 0;
                        var value = timeDatas[index++];
                        // Same layout as 0x92, targeting the second entry of config group 12.
                        BmsInstance.SystemCfgs[12].Configs[1].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xB1命令
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var timeDatas = _rpack.Bytes;
                        string time = string.Empty;

                        int index = 0;
                        // The clock is six bytes: year offset from 2000, then month, day, hour,
                        // minute and second, each padded to two digits with "D2". Bytes 24, 3, 5,
                        // 9, 7, 2 give "2024-03-05 09:07:02".
                        time += (int)timeDatas[index++] + 2000;
                        time += "-";
                        time += timeDatas[index++].ToString("D2");
                        time += "-";
                        time += timeDatas[index++].ToString("D2");
                        time += " ";
                        time += timeDatas[index++].ToString("D2");
                        time += ":";
                        time += timeDatas[index++].ToString("D2");
                        time += ":";
                        time += timeDatas[index++].ToString("D2");

                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xD0/0xD1命令

                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A write acknowledgement. A nonzero num flashes the error flag for two
                        // seconds and stops the executing indicator. A zero num only advances the
                        // progress text.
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
                        // Configuration transfer runs as fifteen numbered steps: each write/read
                        // pair sets ReadStatu to its step number, and 0xE6/0xE7 clear it at the
                        // end.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        var bytesData = _rpack.Bytes;

                        int index = 0;
                        // Layout of this threshold reply: an enable byte, then warning, protect
                        // and recovery values as big-endian unsigned 16-bit numbers, then a delay
                        // byte. This one goes to FormCfg1[0] as step 1.
                        BmsInstance.FormCfg1[0].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 warnningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        // Each threshold is multiplied by 0.001 and shown with three decimals. A
                        // raw 3600 (0x0E10) becomes "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnningValue * 0.001, 3).ToString("F3"));

                        UInt16 protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectValue * 0.001, 3).ToString("F3"));

                        UInt16 protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue * 0.001, 3).ToString("F3"));

                        byte protectionDelayValue = bytesData[index++];
                        // The delay byte is multiplied by 100 for display, so 5 becomes "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                #endregion

                #region 0xD2命令 0xD3命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;

                        // The same threshold layout as 0xD1, stored in FormCfg1[1] as step 2.
                        BmsInstance.FormCfg1[1].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 warnningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnningValue * 0.001, 3).ToString("F3"));

                        UInt16 protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectValue * 0.001, 3).ToString("F3"));

                        UInt16 protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(
                            Math.Round(protectionRecoveryValue * 0.001, 3).ToString("F3"));

                        byte protectionDelayValue = bytesData[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                #endregion

                #region 0xD4命令 0xD5命令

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The step number is not in command order: 0xD4/0xD5 report step 4, while
                        // 0xD6/0xD7 report step 3.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;

                        // The same threshold layout, stored in FormCfg1[2] as step 4.
                        BmsInstance.FormCfg1[2].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 warnningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnningValue * 0.001, 3).ToString("F3"));

                        UInt16 protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectValue * 0.001, 3).ToString("F3"));

                        UInt16 protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(
                            Math.Round(protectionRecoveryValue * 0.001, 3).ToString("F3"));

                        byte protectionDelayValue = bytesData[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                #endregion

                #region 0xD6命令  0xD7命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgement for step 3.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        var bytesData = _rpack.Bytes;

                        int index = 0;

                        // The same threshold layout, stored in FormCfg1[3] as step 3.
                        BmsInstance.FormCfg1[3].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 warnningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnningValue * 0.001, 3).ToString("F3"));

                        UInt16 protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectValue * 0.001, 3).ToString("F3"));

                        UInt16 protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(
                            Math.Round(protectionRecoveryValue * 0.001, 3).ToString("F3"));

                        byte protectionDelayValue = bytesData[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                #endregion

                #region 0xD8命令  0xD9命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;

                        // Layout of this reply: an enable byte, a 16-bit SOC value, a 16-bit
                        // equilibrium time and a difference byte, all for BmsCfgs[0]. These are
                        // passed as numbers, not formatted strings.
                        BmsInstance.BmsCfgs[0].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        // SOC and equilibrium time are stored unscaled, as big-endian values.
                        // Bytes 0x00, 0x32 give 50.
                        UInt16 soc = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(soc);

                        UInt16 equilibriumTime = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(equilibriumTime);

                        byte equilibriumDifference = bytesData[index++];
                        // The difference byte is scaled by 100, so 3 becomes 300.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(equilibriumDifference * 100);
                    }
                    break;

                #endregion
                #region 0xDA命令 0xDB命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        var bytesData = _rpack.Bytes;

                        int index = 0;
                        // Layout of the current limits reply: an enable byte, signed 16-bit charge
                        // and discharge currents, then a protection-time byte, all for BmsCfgs[2].
                        BmsInstance.BmsCfgs[2].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        // The signed cast lets negative currents through, and Math.Abs stores only
                        // the size. Bytes 0xFF, 0x9C give (Int16)0xFF00 + 0x9C = -256 + 156 =
                        // -100, stored as 100.
                        Int16 chargeCurrent = (Int16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(chargeCurrent));
                        Int16 dischargeCurrent = (Int16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dischargeCurrent));

                        // The protection time is scaled by 100, so 2 becomes 200.
                        byte currentProtectionTime = bytesData[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(currentProtectionTime * 100);
                    }
                    break;
                #endregion

                #region 0xE2命令  0xE3命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // There is no enable byte here. A signed current (stored as its absolute
                        // value) and a time byte scaled by 25 go to entries 3 and 4 of BmsCfgs[2].
                        // A time byte of 4 becomes 100.
                        Int16 power_charge_current = (Int16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(power_charge_current));

                        byte power_current_protectionTime = bytesData[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(power_current_protectionTime * 25);
                    }
                    break;
                #endregion

                #region 0xDC命令  0xDD命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // Temperature thresholds: an enable byte, then charge warning, protect and
                        // recovery values for FormCfg2[0], then the matching discharge triple for
                        // FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 charge_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        // Raw values are tenths of a degree on an absolute scale. Dividing by 10
                        // and subtracting 273 gives degrees, shown with two decimals. A raw 3231
                        // becomes 323.1 - 273 = "50.10", the same result as the 2730-offset
                        // formula used for live readings.
                        BmsInstance.FormCfg2[0].SetWarnningValue(
                            (Math.Round((double)charge_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 charge_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(
                            (Math.Round((double)charge_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 charge_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(
                            (Math.Round((double)charge_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));

                        // The discharge entry has no enable byte of its own and copies the charge
                        // entry's enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 disCharge_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(
                            (Math.Round((double)disCharge_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 disCharge_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(
                            (Math.Round((double)disCharge_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 disCharge_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(
                            (Math.Round((double)disCharge_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 0xDE命令  0xDF命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        var bytesData = _rpack.Bytes;

                        int index = 0;
                        // The same two-triple temperature layout, stored in FormCfg2[1] and
                        // FormCfg2[3] for step 10.
                        BmsInstance.FormCfg2[1].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 charge_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(
                            (Math.Round((double)charge_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 charge_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(
                            (Math.Round((double)charge_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 charge_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(
                            (Math.Round((double)charge_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));

                        // The second triple again takes its enable state from the first.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 disCharge_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(
                            (Math.Round((double)disCharge_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 disCharge_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(
                            (Math.Round((double)disCharge_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 disCharge_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(
                            (Math.Round((double)disCharge_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 0xE4命令 0xE5命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;

                        // This reply holds one time byte, read without advancing the index, scaled
                        // by 25 and stored in entry 5 of BmsCfgs[2]. A byte of 2 becomes 50.
                        byte power_current_protectionTime = bytesData[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(power_current_protectionTime * 25);
                    }
                    break;
                #endregion

                #region 0xA8命令  0xA0命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;

                        // Two big-endian unsigned values. The first is divided by 1000 into entry
                        // 2 of BmsCfgs[3], and the second is stored unscaled into entry 3. Bytes
                        // 0x03, 0xE8 give 1.0.
                        UInt16 soc_quzou = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(soc_quzou / 1000d);

                        UInt16 current_quzou = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(current_quzou);
                    }
                    break;
                #endregion

                #region 0xB5命令  0xB6命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;

                        // The same two-value layout as 0xA0, stored in entries 0 and 1 of
                        // BmsCfgs[3] for step 12.
                        UInt16 soc_time = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(soc_time / 1000d);

                        UInt16 current_time = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(current_time);
                    }
                    break;
                #endregion

                #region 0xAE命令  0xAF命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // Three values for BmsCfgs[1]: a 16-bit value divided by 1000, a 16-bit
                        // value stored as is, and a single day byte.
                        UInt16 system_close_mah = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(system_close_mah / 1000d);

                        UInt16 system_close_minute = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(system_close_minute);

                        byte system_close_day = bytesData[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(system_close_day);
                    }
                    break;
                #endregion

                #region 0xE0命令  0xE1命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        var bytesData = _rpack.Bytes;

                        int index = 0;
                        // An enable byte followed by one temperature triple, stored in FormCfg2[4]
                        // with the /10 - 273 conversion.
                        BmsInstance.FormCfg2[4].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 env_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(
                            (Math.Round((double)env_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 env_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(
                            (Math.Round((double)env_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 env_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(
                            (Math.Round((double)env_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));

                    }
                    break;
                #endregion

                #region 0xE6命令 
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final write acknowledgement. The executing indicator is turned off
                        // at once whatever the status, and the progress text is cleared to end the
                        // sequence.
                        BmsInstance.ShowExecuting = false;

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
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                #endregion

                #region 0xE7命令 
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final read. It stops the executing indicator and clears the progress
                        // text before parsing, so the error flash lambda here needs no reset of
                        // ShowExecuting.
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
                        BmsInstance.ReadStatu = string.Empty;
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // An enable byte, then two temperature triples: the first goes to
                        // FormCfg2[6], the second to FormCfg2[5], which copies the enable state of
                        // [6].
                        BmsInstance.FormCfg2[6].IsEnable = bytesData[index++] == 0x00 ? false : true;

                        UInt16 env_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(
                            (Math.Round((double)env_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 env_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(
                            (Math.Round((double)env_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 env_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(
                            (Math.Round((double)env_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 ctrl_warningValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(
                            (Math.Round((double)ctrl_warningValue / 10, 2) - 273).ToString("F2"));

                        UInt16 ctrl_protectValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(
                            (Math.Round((double)ctrl_protectValue / 10, 2) - 273).ToString("F2"));

                        UInt16 ctrl_protectionRecoveryValue = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(
                            (Math.Round((double)ctrl_protectionRecoveryValue / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 0xA6命令
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // Three big-endian SOC thresholds, each multiplied by 10 and assigned to
                        // the SetValue property of config group 5. A raw 8 becomes 80.
                        UInt16 system_lock_soc = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = system_lock_soc * 10;
                        UInt16 system_limit_soc = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = system_limit_soc * 10;
                        UInt16 system_close_soc = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = system_close_soc * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xED命令
                case 0xED:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // One big-endian unsigned value stored unscaled in config group 3. Bytes
                        // 0x01, 0x2C give 300.
                        UInt16 protocolTime = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = protocolTime;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xEB命令

                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // A valid reply is exactly three bytes: CAN protocol, RS485 protocol and
                        // mode, copied as raw numbers.
                        if (bytesData.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytesData[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytesData[index++];
                            BmsInstance.ProtocolSetting.Mode = bytesData[index++];
                        }
                        else
                        {
                            // Any other length sets all three to -1, which marks the setting as
                            // unread.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion

                #region 0x60命令

                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // The lists are length-prefixed: a CAN count with that many serial bytes,
                        // then an RS485 count with its serial bytes.
                        byte canNumber = bytesData[index++];
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int i = 0; i < canNumber; i++)
                        {
                            // Items are appended to the existing lists. Nothing in this branch
                            // clears them first, so a repeated reply adds its serials again.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytesData[index++]));
                        }
                        byte rsNumber = bytesData[index++];
                        BmsInstance.RS485ProtocolNumber = rsNumber;
                        for (int i = 0; i < rsNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytesData[index++]));
                        }
                    }
                    break;
                #endregion

                #region 0x61命令
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        byte number = bytesData[index++];
                        // The request bytes carried in PACKCOMMAND decide how the reply is read:
                        // byte 0 equal to 0 selects ASCII names, byte 1 equal to 1 selects the
                        // RS485 list (anything else selects CAN), and byte 2 is the expected name
                        // count.
                        bool isEN = _rpack.PACKCOMMAND[0] == 0x00;
                        // Names are applied only when the reply's count equals the requested
                        // count. Otherwise the whole reply is ignored, after RestoreStatus.
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            // Each entry is a serial byte followed by a NUL-terminated name. The
                            // index moves past the terminator, so the next entry starts right
                            // after it.
                            var item = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < number; i++)
                            {
                                byte protocolNumber = bytesData[index++];
                                string protocolname = "";
                                if (isEN)
                                {
                                    // For ASCII names, characters are read one at a time until a
                                    // NUL or the end of the payload.
                                    while (index < bytesData.Length)
                                    {
                                        string ch = Encoding.ASCII.GetString(bytesData, index++, 1);
                                        if (ch == '\0'.ToString())
                                        {
                                            break;
                                        }
                                        protocolname += ch;
                                    }
                                }
                                else
                                {
                                    // For other names, raw bytes are collected up to the NUL so
                                    // they can be decoded as a whole, since one character may span
                                    // several bytes.
                                    List<byte> nameData = new List<byte>();
                                    while (index < bytesData.Length)
                                    {
                                        byte ch = bytesData[index++];
                                        if (ch == 0x00)
                                        {
                                            break;
                                        }
                                        nameData.Add(ch);
                                    }
                                    // A name whose first byte has high nibble E (0xE0–0xEF, the
                                    // lead byte of a three-byte UTF-8 character) is decoded as
                                    // UTF-8, and anything else as GB2312. An empty name fails the
                                    // test and decodes to an empty string.
                                    if (BitConverter.ToString(nameData.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolname = Encoding.UTF8.GetString(nameData.ToArray());
                                    }
                                    else
                                    {
                                        protocolname = Encoding.GetEncoding("GB2312").GetString(nameData.ToArray());
                                    }
                                }
                                // Names are matched by serial number, not by position. A serial
                                // missing from the list built by 0x60 is skipped.
                                var curItem = item.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (curItem != null)
                                {
                                    curItem.ProtocolName = protocolname;
                                }
                            }
                        }

                    }

                    break;
                #endregion

                #region 0x62命令
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytesData = _rpack.Bytes;
                        int index = 0;
                        // A valid reply is two bytes: the active CAN serial, then the active RS485
                        // serial. Each is turned into its position in the list from 0x60.
                        if (bytesData.Length == 2)
                        {
                            var cancmd = bytesData[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                // If no list item has the serial, the setting keeps its previous
                                // value.
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cancmd)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            var rscmd = bytesData[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rscmd)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both outcomes, which separates this reply from
                            // 0xEB, where -1 means unread.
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
                #endregion

                #region 0x64 命令
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Unlike most branches, this does not call RestoreStatus. Like 0x90, it
                        // resets the communication counter for the connected slot and marks the
                        // exchange as answered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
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
                            var bytesData = _rpack.Bytes;
                            int index = 0;
                            // Byte 0 is a support flag: 1 means the payload follows, 0 means
                            // unsupported, and any other value is treated as an error.
                            bool isSupport = bytesData[index++] == 0x01;
                            if (isSupport)
                            {
                                //设置模式
                                byte chipModel = bytesData[index++];
                                // The connection state byte maps 0–4 to localized texts. Any other
                                // value shows the literal "Unknown".
                                switch (chipModel)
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
                                //MAC 地址
                                byte[] macData = new byte[6];
                                // The next six bytes are copied out and shown as 12 hex digits
                                // without separators.
                                Array.Copy(_rpack.Bytes, index, macData, 0, 6);

                                string strMacData = BitConverter.ToString(macData).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = strMacData;
                                index += 6;

                                //主机名
                                byte hostLen = bytesData[index++];
                                // The host name, brand, chip ID and version are each
                                // length-prefixed ASCII. The index must move past each string
                                // exactly, or every later field is read from the wrong offset.
                                string strHostName = Encoding.ASCII.GetString(_rpack.Bytes, index, hostLen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = strHostName;
                                index += hostLen;

                                //商标标示
                                byte brandLen = bytesData[index++];
                                string strBrandName = Encoding.ASCII.GetString(_rpack.Bytes, index, brandLen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = strBrandName;
                                index += brandLen;

                                //芯片类型
                                byte chiptype = bytesData[index++];
                                // The chip type is a single byte shown as its decimal number.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = chiptype.ToString();

                                //芯片ID长度
                                byte chipIDlen = bytesData[index++];
                                // NULs are removed and the ends trimmed. The version string below
                                // instead removes every space.
                                string strChipIDver = Encoding.ASCII.GetString(_rpack.Bytes, index, chipIDlen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = strChipIDver;
                                index += chipIDlen;


                                byte verLen = bytesData[index++];
                                string strVerData = Encoding.ASCII.GetString(_rpack.Bytes, index, verLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = strVerData;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (bytesData[0] == 0x00)
                            {
                                // Reached when byte 0 is 0x00. It flashes the unsupported flag for
                                // two seconds.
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
                #endregion

                #region 0x66 命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var bytesData = _rpack.Bytes;
                            int index = 0;
                            // Byte 0 is the support flag, as in 0x64. A supported reply carries
                            // one length-prefixed version string for config group 9.
                            bool isSupport = bytesData[index++] == 0x01;
                            if (isSupport)
                            {
                                byte verLen = bytesData[index++];
                                string strVerData = Encoding.ASCII.GetString(_rpack.Bytes, index, verLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = strVerData;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (bytesData[0] == 0x00)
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
                #endregion

                #region 0x67 命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var bytesData = _rpack.Bytes;
                            // This reply carries a status byte at offset 5: 0 is success, 1
                            // unsupported, and anything else an error.
                            if (bytesData[5] == 0x00)
                            {
                                // Bytes 3 and 4 form a big-endian sub-command. 0x0F04 fills config
                                // group 10 and 0x0F05 fills group 11, and any other value flashes
                                // an error.
                                int cmdValue = (bytesData[3] << 8) + bytesData[4];
                                switch (cmdValue)
                                {
                                    case 0x0F04:
                                        if (bytesData[8] > 0)
                                        {
                                            // A positive byte at offset 8 is shown with a "
                                            // dbm*(-1)" suffix, so 65 reads "65 dbm*(-1)".
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytesData[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            // A zero byte shows a localized name-plus-error text
                                            // in place of the value and flashes the error flag.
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
                                        if (bytesData[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytesData[8] + " dbm*(-1)";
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
                            else if (bytesData[5] == 0x01)
                            {
                                // Reached when the status byte is 1. The unsupported flag is
                                // flashed for two seconds.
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
                #endregion

                #region 0x80 命令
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var bytesData = _rpack.Bytes;
                            int index = 0;
                            // The first two bytes pick localized texts: 0 gives "external" or
                            // "normal", and any nonzero value gives "internal" or "abnormal".
                            BmsInstance.MCUFreqClockType = bytesData[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytesData[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            // The operating time is a big-endian unsigned value shown as plain
                            // digits.
                            UInt16 worktime = (UInt16)((bytesData[index++] << 8) + bytesData[index++]);
                            BmsInstance.InternalMCUOperatingTime = worktime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                #endregion

                #region 0xFF 命令

                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytesData = _rpack.Bytes;
                            // Only a zero-status reply longer than 25 bytes that starts with 0xE5
                            // is examined. Any other reply is restored without a banner.
                            if (bytesData.Length > 25 && bytesData[0] == 0xE5)
                            {
                                byte[] chixushibj = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes are compared with the fixed table. A match
                                // flashes success and leaves the switch at once, so the error
                                // flash below is not reached.
                                if (bytesData.Take(25).SequenceEqual(chixushibj))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                }
                                // A reply that starts with 0xE5 but does not match the table
                                // flashes the error flag.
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
                #endregion

                default:
                    // Commands not listed above are treated as plain acknowledgements. A non-null
                    // payload restores status and flashes error or success according to num.
                    if (_rpack.Bytes != null)
                    {
                        // A nonzero num is an error and is shown for two seconds. A zero num is
                        // success and is shown for one second.
                        if (_rpack.num != 0)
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
        #endregion
    }
}
