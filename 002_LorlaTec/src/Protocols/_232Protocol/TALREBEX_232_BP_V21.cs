/*
 * Decodes replies from a battery management system received over a serial link and copies the
 * results into shared state. AnalyseData switches on the reply's command byte and reads the
 * payload in order, with 16-bit fields taken high byte first. It writes into BmsInstance: per-pack
 * monitoring data, alarm and protection text, threshold forms, version strings and protocol lists.
 * Observable collections are changed through the UI dispatcher, and success or error flags are
 * pulsed from pool threads. Protocol names (0x61) and the current protocol selection (0x62) look
 * up entries that only the list reply (0x60) adds, so that reply must come first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;

using Common = LorlaTec.Common;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Monitoring;
using LorlaTec.Interface;
using LorlaTec.Service;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V21 : Abstract.RS232Protocal
    {
        #region 本机通讯协议
        /// <summary>
        /// Handles one received reply: picks a branch by _rpack.cmd, reads _rpack.Bytes from index
        /// 0, and updates BmsInstance, GlobalMaster and TaskManager. Most branches first check that
        /// Bytes is not null and call GlobalMaster.RestoreStatus. Many branches treat a non-zero
        /// _rpack.num as an error. Monitoring data is always indexed as SelectPack - 1, so
        /// SelectPack must be 1-based and within MonitoringData. Some branches raise exceptions on
        /// payloads that are too short, and only the 0x44 and 0xA1 branches catch them.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {

            // Each case label is an HSCMDDefine value cast to byte, so it compares directly with
            // the command byte. The 0xFF reply has no enum member and is matched by the literal
            // 255. Any command without a case falls through to the default branch.
            switch (_rpack.cmd)
            {
                #region 0x63：切换主机地址
                // For this reply, a num of 9 is the failure code, and every other value counts as
                // success.
                case (byte)HSCMDDefine.MasterID:
                    if (_rpack.num == 9)
                    {
                        // Status is restored on both paths, before any message is shown, so the
                        // caller is no longer waiting when the notice appears.
                        GlobalMaster.RestoreStatus();
                        // Notice is a UI element, so it is posted to the dispatcher. AnalyseData
                        // itself can run on the thread that reads the serial port.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();

                        // Pulses the success flag: it is set, the pool thread sleeps one second,
                        // and then it is cleared. AnalyseData returns at once. Every later
                        // StartNew block with ShowSuccess or ShowErr uses the same pattern, with
                        // two seconds for errors.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 0x00：解析通讯协议
                // Only accepts payloads of at least 20 bytes. A shorter payload leaves OldProtocol
                // and the status unchanged.
                case (byte)HSCMDDefine.Protocol:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Decodes the whole payload as ASCII and removes every NUL and space. For
                        // example, the bytes for "AB 1" followed by two zero bytes become "AB1".
                        string oldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = oldProtocol;
                    }
                    break;
                #endregion
                #region 0x90：解析屏高位地址
                // The first payload byte is passed to InitPACKS, so this branch needs at least one
                // byte. It does not call RestoreStatus.
                case (byte)HSCMDDefine.PackAdr:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        TaskManager _taskManager = BootStrapper.Resolve<TaskManager>();
                        // Resets the communication entry for the pack chosen in
                        // SerialConnectViewModel and sets Analysed, both on the TaskManager that
                        // BootStrapper resolves.
                        _taskManager.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        _taskManager.Analysed = true;
                    }
                    break;
                #endregion
                #region 0x42：解析采集量
                // Reads the measurement reply. PACKAnalog parses the payload using the reply
                // address and InfoLen, and only packs[0] is used afterwards.
                case (byte)HSCMDDefine.Analog:
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            #region 总电压检查
                            // Plausibility check: the sum of the cell voltages must lie between
                            // 80% and 120% of PackAllVoltage. For PackAllVoltage 52000 the band is
                            // 41600 to 62400. Sixteen cells of 3300 sum to 52800 and pass, while a
                            // frame with cells missing would fall below the band.
                            double _singleSum = 0;
                            // CurrentAdr is assigned before the check, so a frame that is rejected
                            // still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                _singleSum += item;
                            }
                            if (_singleSum < analog.packs[0].PackAllVoltage * 0.8 || _singleSum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame only counts an error and returns.
                                // MonitoringData, CurrentMonitoringData and the status stay as
                                // they were.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            #endregion

                            // Converts the raw fields into display units. Voltages are divided by
                            // 1000, so 52800 becomes 52.8. Currents are divided by 100, so -1250
                            // becomes -12.5. SOH, SOC, cycle count and capacities are copied
                            // unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100d;
                            // Cell data is only touched when the frame reports at least one cell.
                            // Otherwise the list and the max/min fields keep their previous
                            // values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                #region 更新数据
                                // The cell list is rebuilt on the UI thread. The closure captures
                                // analog, so it reads the same frame even if it runs after
                                // AnalyseData has returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Keeps the alarm and balance flags that the 0x44 reply set,
                                    // so a new voltage frame does not wipe them. Old values are
                                    // reused only when BatteryNum is no larger than the old count.
                                    // For example, 16 old cells and BatteryNum 16 keeps each flag
                                    // by index, but BatteryNum 18 resets all of them to 0 and
                                    // false.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> _alarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> _isBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _alarms.Add(item.Alarm);
                                            _isBalanced.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Cells are numbered from 1 for display, and the voltages
                                        // are taken from the first BatteryNum entries of the
                                        // array.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= _alarms.Count ? _alarms[i] : 0, analog.packs[0].BatteryNum <= _isBalanced.Count ? _isBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                #endregion
                                #region 单体电压与均衡状态
                                // Max and Min run over the whole SingleBatteryVoltages array, not
                                // only the first BatteryNum entries.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                                double _maxValue = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage;
                                double _minValue = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                                // Array.IndexOf returns the first match, and +1 turns it into a
                                // 1-based cell number. For [3300, 3350, 3350], the maximum is at
                                // cell 2 and the minimum at cell 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, _maxValue) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, _minValue) + 1;

                                // The spread is kept in the raw unit of the cell voltages, with no
                                // division by 1000.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = _maxValue - _minValue;
                                #endregion
                            }
                            // Temperature channels are rebuilt on the UI thread in the same way as
                            // the cells, keeping earlier alarms by index where the old list has an
                            // entry.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                #region 更新数据
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> _alarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // The last two channels are named as MOS and environment
                                        // temperatures, and the earlier ones are numbered from 1.
                                        // The value is (raw - 2730) * 0.1 rounded to one decimal,
                                        // so 2980 gives 25.0. With TemperatureNum 6, indexes 0 to
                                        // 3 are numbered, index 4 is MOS and index 5 is
                                        // environment.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // With TemperatureNum 1, index 0 equals TemperatureNum
                                            // - 1, so the only channel is labelled as environment.
                                            // With TemperatureNum 2, the channels are MOS and
                                            // environment, with no numbered ones.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _alarms.Count() ? _alarms[i] : AlarmEnum.正常));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _alarms.Count() ? _alarms[i] : AlarmEnum.正常));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _alarms.Count() ? _alarms[i] : AlarmEnum.正常));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                                #endregion
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry. The
                            // collection updates queued above may still be pending on the
                            // dispatcher at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack. Like the voltage
                            // check, it counts an error and leaves the data and the status
                            // untouched.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion
                #region 0x44：解析告警量
                // Reads the alarm and status reply. Any exception inside the try block, including
                // an index error from a short payload, is logged when logging is enabled and
                // counted in errIndex.
                case (byte)HSCMDDefine.Alarm:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                                // The two equalisation bytes become a flag array that the loop
                                // below indexes per cell. It needs at least as many entries as
                                // SingleBatteryAlarms.
                                bool[] _isBalanced = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });

                                // Per-cell alarms are applied only when their count equals the
                                // current cell list, for example after a 0x42 reply has filled it.
                                // If the counts differ, nothing is copied, and the existing
                                // entries keep their old alarm and balance values.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = _isBalanced[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are written only
                                // when their count equals the current temperature list.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Bit 7 (0x80) of the second protection byte marks the pack as
                                // fully charged.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;

                                // The bits of InstructionsStates are 0x02 charge MOS, 0x04
                                // discharge MOS, 0x80 heater, 0x20 AC input and 0x01 limit. For
                                // example, 0x26 sets charge, discharge and AC input, and clears
                                // heater and limit.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                // The current direction comes from the current stored by the last
                                // 0x42 reply, not from this frame. A current of exactly zero makes
                                // both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // For the LED alarm and the limit, a set bit in ControlStates
                                // means disabled, so their results are inverted. The beep bit
                                // (0x01) is read directly: set means enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                                // The fault, protection and warning texts are stored per pack and
                                // then copied into the Current properties that the selected view
                                // reads.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // One-shot copy: while DefaultStatus is true, the inverted bit
                                // 0x08 of ControlStates goes into the "0x99_0809" system setting.
                                // DefaultStatus is then cleared, so later replies leave that
                                // setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // Status is restored only after a frame has been applied
                                // successfully. The failure paths below leave it as it was.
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
                        catch (Exception _ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + _ex?.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #endregion
                #region 0xC1：解析软件版本
                // Takes exactly the first 20 bytes as ASCII, so the payload must be at least 20
                // bytes long. NULs and spaces are removed.
                case (byte)HSCMDDefine.SVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                #endregion
                #region 0xC6：解析PACE版本
                // The last 10 bytes are the hardware version and everything before them is the
                // PACE software version. For a 30-byte payload, bytes 0 to 19 form the software
                // version and bytes 20 to 29 the hardware version. The payload needs at least 10
                // bytes.
                case (byte)HSCMDDefine.PACEVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _cutoff = _rpack.Bytes.Length - 10;
                        string paceSoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, _cutoff).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceSoftwareVersion;
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, _cutoff, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                #endregion
                #region 0xC2：解析产品厂商信息
                // Reads the manufacturer reply. Half of InfoLen is taken as the number of payload
                // characters, the first 20 become BMSInfo and the rest become PACKInfo. For
                // example, InfoLen 80 gives 40 characters, split 20 and 20. With InfoLen 40 or
                // less, PACKInfo keeps its previous value.
                case (byte)HSCMDDefine.FactoryInfo:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _cutoff = _rpack.InfoLen / 2;
                        byte[] _bms = new byte[20];
                        bool _needPack = false;
                        int _packLength = _cutoff - 20;
                        byte[] _pack = new byte[Math.Max(_packLength, 0)];
                        string _bmsStr = string.Empty;
                        string _packStr = string.Empty;
                        for (int i = 0; i < _cutoff; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by index from the ASCII text of the
                                // whole payload, so the payload must hold at least _cutoff bytes.
                                string _character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _bmsStr += _character;
                            }
                            else
                            {
                                _needPack = true;
                                if (i - 20 < _packLength)
                                {
                                    string _character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _packStr += _character;
                                }
                            }
                        }
                        _bmsStr = _bmsStr.Replace("\0", "").Replace(" ", "");
                        if (_needPack)
                        {
                            _packStr = _packStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _packStr;
                        }
                        BmsInstance.BMSInfo = _bmsStr;
                    }
                    break;
                #endregion
                #region 历史记录来食用
                #region 0xA1：解析报文记录
                // Reads stored history records, one record per reply. An empty payload means there
                // are no more records and ends reading. A null payload ends reading too, via the
                // else branch below.
                case (byte)HSCMDDefine.BoardRecords:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                SinglePackData _pack = new SinglePackData();

                                // Every record is filed under pack 1, whichever pack is selected.
                                _pack.PackNo = 1;

                                int index = 0;
                                #region 时间
                                // Builds the time stamp from six bytes: the year byte is added to
                                // 2000, and the other parts are written without zero padding,
                                // unlike the 0xB1 branch. The text is stored as it is, not parsed
                                // as a date.
                                string _time = string.Empty;
                                _time += (_rpack.Bytes[index++] + 2000);
                                _time += "-";
                                _time += _rpack.Bytes[index++];
                                _time += "-";
                                _time += _rpack.Bytes[index++];
                                _time += " ";
                                _time += _rpack.Bytes[index++];
                                _time += ":";
                                _time += _rpack.Bytes[index++];
                                _time += ":";
                                _time += _rpack.Bytes[index++];
                                _pack.DataTime = _time;
                                // Records are numbered from 1 by the size of BoardData when they
                                // are parsed. The Add itself is queued to the UI thread later.
                                _pack.Index = BmsInstance.BoardData.Count + 1;
                                #endregion
                                #region 单体电压
                                // A count byte comes first, followed by that many big-endian
                                // 16-bit cell voltages. The index then continues at the
                                // temperature count.
                                int _singleBATCount = _rpack.Bytes[index++];

                                for (int i = 0; i < _singleBATCount; i++)
                                {
                                    _pack.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]));
                                }
                                #endregion
                                #region 温度
                                int _tempCount = _rpack.Bytes[index++];


                                for (int i = 0; i < _tempCount; i++)
                                {
                                    // Temperatures are converted as (raw - 2730) / 10. For
                                    // example, 2980 gives 25.0.
                                    _pack.Temperatures.Add((((UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) - 2730) / 10d);
                                }
                                #endregion

                                // The current is signed: the bytes 0xFF, 0x38 read as -200 and
                                // give -2.0. Total voltage is divided by 1000, and both capacities
                                // are multiplied by 10.
                                _pack.Current = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 100d;
                                _pack.TotalVoltage = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 1000d;
                                _pack.RemainingCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                                _pack.FullCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                                // The SOC is the rounded ratio of remaining to full capacity,
                                // clamped to the range 0 to 100.
                                double _soc = Math.Round(_pack.RemainingCapacity / _pack.FullCapacity * 100);
                                if (_soc > 100)
                                    _soc = 100;
                                if (_soc < 0)
                                    _soc = 0;
                                _pack.SOC = _soc;

                                // The five status bytes that follow feed the protection, fault and alarm
                                // text below.
                                byte _protectState1 = _rpack.Bytes[index++];
                                byte _protectState2 = _rpack.Bytes[index++];
                                byte _faultState = _rpack.Bytes[index++];
                                byte _alarmState1 = _rpack.Bytes[index++];
                                byte _alarmState2 = _rpack.Bytes[index++];
                                // The third protection byte is optional. It is read only when the
                                // payload has a byte left after the five status bytes, and
                                // otherwise it stays 0.
                                byte _protectState3 = 0;
                                if (_rpack.Bytes.Count() >= index + 1)
                                    _protectState3 = _rpack.Bytes[index++];

                                // Max and Min throw on an empty voltage list, so a record with a
                                // cell count of zero ends in the catch below and stops reading.
                                _pack.SingleMaxVoltage = _pack.SingleBMSVoltages.Max();
                                _pack.SingleMinVoltage = _pack.SingleBMSVoltages.Min();
                                _pack.SingleVoltageDiff = _pack.SingleMaxVoltage - _pack.SingleMinVoltage;

                                // Only one fault byte is stored per record, so 0 is passed as the
                                // second byte.
                                _pack.ErrMsg = GetFaultStr(_faultState, 0);
                                _pack.ProtectMsg = GetProtectStr(_protectState1, _protectState2, _protectState3);
                                _pack.WarnningMsg = GetAlarmStr(_alarmState1, _alarmState2);

                                // Asks the view to generate the record columns from this record's
                                // cell and temperature counts while isGenedSaveRecordsCloumn is
                                // false. This branch itself never sets that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(_pack.SingleBMSVoltages.Count(), _pack.Temperatures.Count()), "GenBoardColumn");
                                }

                                // BoardData is bound to the UI, so the record is added on the
                                // dispatcher, and then the view is told to scroll to the last row.
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate ()
                                {
                                    BmsInstance.BoardData.Add(_pack);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any failure while parsing, such as an index past the end of a
                                // short payload, ends reading. The record is not added.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion
                #endregion
                #region 0xB1：解析日历时钟
                // Formats the device clock with two-digit fields. The bytes 24, 3, 5, 9, 7, 2
                // would read as year 2024, month 03 and so on. Six bytes are required.
                case (byte)HSCMDDefine.CheckTime:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string _time = string.Empty;
                        _time += (_rpack.Bytes[0] + 2000);
                        _time += "-";
                        _time += _rpack.Bytes[1].ToString("D2");
                        _time += "-";
                        _time += _rpack.Bytes[2].ToString("D2");
                        _time += " ";
                        _time += _rpack.Bytes[3].ToString("D2");
                        _time += ":";
                        _time += _rpack.Bytes[4].ToString("D2");
                        _time += ":";
                        _time += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = _time;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 0xD0：切换报警使能页
                // Acknowledges a write step of the threshold sequence. A non-zero num clears
                // ShowExecuting and pulses the error flag for two seconds. The progress text
                // "Writing (n/15)" is set in either case. The switch branches further down follow
                // this same pattern with their own step numbers.
                case (byte)HSCMDDefine.AlarmFormSwitch1:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                #endregion
                #region 0xD1：读取报警使能
                // Reads threshold page 1 into FormCfg1[0]. The layout is one enable byte, then
                // three big-endian 16-bit values (warning, protection, recovery) divided by 1000
                // and shown with three decimals, then a delay byte multiplied by 100. For example,
                // 0x0E, 0x10 is 3600, shown as "3.600", and a delay of 20 becomes "2000". Parsing
                // goes on even when num is non-zero.
                case (byte)HSCMDDefine.AlarmForm1_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        int _packIndex = 0;

                        // The enable flag is true for any non-zero byte. At least 10 payload bytes
                        // are read in total.
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _warning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        UInt16 _protect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        UInt16 _recovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                #endregion
                #region 0xD2：切换报警使能页
                // Write acknowledgement for threshold page 2, shown as step 2 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch2:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                #endregion
                #region 0xD3：读取报警使能
                // Same layout as 0xD1, written into FormCfg1[1].
                case (byte)HSCMDDefine.AlarmForm2_ReadEnable:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        int _packIndex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _warning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        UInt16 _protect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        UInt16 _recovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                #endregion
                #region 0xD4：切换报警使能页
                // Write acknowledgement that sets the progress label to step 4 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                #endregion
                #region 0xD5：读取报警使能
                // Same layout as 0xD1, written into FormCfg1[2]. The progress label shows step 4
                // of 15.
                case (byte)HSCMDDefine.AlarmForm3_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        int _packIndex = 0;

                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _warning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        UInt16 _protect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        UInt16 _recovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                #endregion
                #region 0xD6：切换报警使能页
                // Write acknowledgement that sets the progress label to step 3 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                #endregion
                #region 0xD7：读取报警使能
                // Same layout as 0xD1, written into FormCfg1[3]. The progress label shows step 3
                // of 15.
                case (byte)HSCMDDefine.AlarmForm4_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        int _packIndex = 0;

                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _warning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(_warning / 1000.0, 3).ToString("F3"));
                        UInt16 _protect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(_protect / 1000.0, 3).ToString("F3"));
                        UInt16 _recovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(_recovery / 1000.0, 3).ToString("F3"));
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                #endregion
                #region 0xD8：切换报警使能页
                // Write acknowledgement for step 5 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                #endregion
                #region 0xD9：读取报警使能
                // Reads an enable byte, two unscaled 16-bit values and a delay byte into
                // BmsCfgs[0]. There is no recovery field, and the delay is multiplied by 100. The
                // values go to SetValue as numbers, not as formatted text.
                case (byte)HSCMDDefine.AlarmForm5_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        int _packIndex = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _warning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(_warning);
                        UInt16 _protect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(_protect);
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(_delay * 100);
                    }
                    break;
                #endregion
                #region 0xDA：切换报警使能页
                // Write acknowledgement for step 6 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                #endregion
                #region 0xDB：读取报警使能
                // Reads into BmsCfgs[2]. The two values are signed 16-bit and only their magnitude
                // is stored. For example, 0xFF, 0x9C is -100 and is stored as 100. The delay byte
                // is multiplied by 100.
                case (byte)HSCMDDefine.AlarmForm6_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        int _packIndex = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        Int16 _warning = (short)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(_warning));
                        Int16 _protect = (short)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(_protect));
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_delay * 100);
                    }
                    break;
                #endregion
                #region 0xDC：切换报警使能页
                // Write acknowledgement for step 9 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch9:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                #endregion
                #region 0xDD：读取报警使能
                // Reads two groups of three temperatures (13 bytes in all) under one enable byte:
                // the first group goes to FormCfg2[0] and the second to FormCfg2[2]. Each value is
                // raw / 10 rounded to two decimals, minus 273. For example, 2981 gives 298.1 - 273
                // = 25.10, which matches the 0x42 conversion of the same raw value.
                case (byte)HSCMDDefine.AlarmForm9_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        int _packIndex = 0;

                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _chargeWarning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(_chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _chargeProtect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(_chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _chargeRecovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(_chargeRecovery / 10.0, 2) - 273).ToString("F2"));

                        // The second group has no enable byte of its own and copies the flag just
                        // read.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 _dischargeWarning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(_dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _dischargeProtect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(_dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _dischargeRecovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(_dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                #region 0xDE：切换报警使能页
                // Write acknowledgement for step 10 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch10:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                #endregion
                #region 0xDF：读取报警使能
                // Same two-group layout as 0xDD, written into FormCfg2[1] and FormCfg2[3].
                case (byte)HSCMDDefine.AlarmForm10_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        int _packIndex = 0;

                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _chargeWarning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(_chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _chargeProtect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(_chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _chargeRecovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(_chargeRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 _dischargeWarning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(_dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _dischargeProtect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(_dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _dischargeRecovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(_dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                #region 0xE2：切换报警使能页
                // Write acknowledgement for step 7 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch11:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                #endregion
                #region 0xE3：读取报警使能
                // Has no enable byte. A signed 16-bit value is stored as its magnitude in
                // BmsCfgs[2].Configs[3]. A delay byte multiplied by 25 goes into Configs[4], so 8
                // becomes 200.
                case (byte)HSCMDDefine.AlarmForm11_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        int _packIndex = 0;
                        Int16 _protect = (short)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(_protect));
                        byte _delay = _rpack.Bytes[_packIndex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_delay * 25);
                    }
                    break;
                #endregion
                #region 0xE4：切换报警使能页
                // Write acknowledgement for step 11 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch12:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                #endregion
                #region 0xE5：读取报警使能
                // A single delay byte, multiplied by 25, goes into BmsCfgs[2].Configs[5]. This
                // completes the group that 0xDB and 0xE3 also fill.
                case (byte)HSCMDDefine.AlarmForm12_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        int _packIndex = 0;
                        byte _delay = _rpack.Bytes[_packIndex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_delay * 25);
                    }
                    break;
                #endregion
                #region 0xA8：切换报警使能页
                // Write acknowledgement for step 13 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch14:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                #endregion
                #region 0xA0：读取报警使能
                // Fills the second half of BmsCfgs[3]: a voltage divided by 1000 as a double, so
                // 3450 becomes 3.45, and an unscaled 16-bit delay. The first half is filled by
                // 0xB6.
                case (byte)HSCMDDefine.AlarmForm13_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        int _packIndex = 0;

                        UInt16 _voltage = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(_voltage / 1000.0);
                        UInt16 _delay = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(_delay);
                    }
                    break;
                #endregion
                #region 0xB5：切换报警使能页
                // Write acknowledgement for step 12 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch16:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                #endregion
                #region 0xB6：读取报警使能
                // Fills BmsCfgs[3].Configs[0] with a voltage divided by 1000, and Configs[1] with
                // an unscaled 16-bit voltage difference.
                case (byte)HSCMDDefine.AlarmForm16_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        int _packIndex = 0;

                        UInt16 _voltage = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(_voltage / 1000.0);
                        UInt16 _voltageDifference = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(_voltageDifference);
                    }
                    break;
                #endregion
                #region 0xAE：切换报警使能页
                // Write acknowledgement for step 8 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch15:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                #endregion
                #region 0xAF：读取报警使能
                // Fills BmsCfgs[1]: a cut-off voltage divided by 1000, an unscaled cut-off current
                // and a one-byte value. Five bytes are required.
                case (byte)HSCMDDefine.AlarmForm15_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        int _packIndex = 0;
                        UInt16 _cutOffVoltage = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(_cutOffVoltage / 1000.0);
                        UInt16 _cutOffCurrent = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(_cutOffCurrent);
                        // The byte is stored without scaling.
                        byte _lowWarning = _rpack.Bytes[_packIndex++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(_lowWarning);
                    }
                    break;
                #endregion
                #region 0xE0：切换报警使能页
                // Write acknowledgement for step 14 of 15.
                case (byte)HSCMDDefine.AlarmFormSwitch17:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                #endregion
                #region 0xE1：读取报警使能
                // One group of three temperatures under its own enable byte, converted as in 0xDD
                // and stored in FormCfg2[4].
                case (byte)HSCMDDefine.AlarmForm17_ReadEnable:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        int _packIndex = 0;

                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _warning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(_warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _protect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(_protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _recovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(_recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                #region 0xE6：切换报警使能页
                // The last write acknowledgement in the sequence. ShowExecuting is cleared on
                // every reply and ReadStatu is emptied, so the progress label disappears.
                case (byte)HSCMDDefine.AlarmFormSwitch18:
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                #endregion
                #region 0xE7：读取报警使能
                // The last read in the sequence, so ShowExecuting is cleared here directly rather
                // than in the error task. The high group fills FormCfg2[6] and the low group fills
                // FormCfg2[5], both under one enable byte and converted as in 0xDD.
                case (byte)HSCMDDefine.AlarmForm18_ReadEnable:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int _packIndex = 0;

                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[_packIndex++] != 0 ? true : false;
                        UInt16 _highWarning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(_highWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _highProtect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(_highProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _highRecovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(_highRecovery / 10.0, 2) - 273).ToString("F2"));

                        // The low group copies the high group's enable flag, because the reply
                        // carries only one enable byte.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 _lowWarning = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(_lowWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _lowProtect = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(_lowProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 _lowRecovery = (ushort)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(_lowRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 0xA6：读取均衡设置
                // Reads three big-endian 16-bit values, each multiplied by 10, into SystemCfgs[5].
                // Here SetValue is a property that is assigned, not the method called in the
                // threshold branches. For example, 0x01, 0x2C is 300 and is stored as 3000.
                case (byte)HSCMDDefine.CFG_ReadEqual:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _packIndex = 0;
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = ((UInt16)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++])) * 10;
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = ((UInt16)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++])) * 10;
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = ((UInt16)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++])) * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 0xED：读取系统参数
                // One unscaled 16-bit value goes into SystemCfgs[3].Configs[0], followed by a
                // success pulse.
                case (byte)HSCMDDefine.CFG_ReadSysDelay:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _packIndex = 0;

                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (UInt16)((_rpack.Bytes[_packIndex++] << 8) + _rpack.Bytes[_packIndex++]);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 0xEB:切换通讯协议模式
                // A 3-byte payload carries the CAN protocol, the RS485 protocol and the mode, in
                // that order. Any other length sets all three to -1.
                case (byte)HSCMDDefine.Com:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _packIndex = 0;
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[_packIndex++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[_packIndex++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[_packIndex++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion
                #region 0x60:读取当前通讯协议列表
                // The layout is a CAN count byte and that many serials, then an RS485 count byte
                // and its serials. For example, 02 05 07 01 03 gives CAN serials 5 and 7 and RS485
                // serial 3. The entries are appended to the existing lists.
                case (byte)HSCMDDefine.CommandExchangeMode_GetList:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _packIndex = 0;
                        byte _canCount = _rpack.Bytes[_packIndex++];
                        BmsInstance.CANProtocolNumber = _canCount;
                        for (int i = 0; i < _canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(_rpack.Bytes[_packIndex++]));
                        }

                        byte _rs485Count = _rpack.Bytes[_packIndex++];
                        BmsInstance.RS485ProtocolNumber = _rs485Count;
                        for (int i = 0; i < _rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(_rpack.Bytes[_packIndex++]));
                        }
                    }
                    break;
                #endregion
                #region 0x61:读取协议名称
                case (byte)HSCMDDefine.CommandExchangeMode_GetName:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _packIndex = 0;
                        byte _nameCount = _rpack.Bytes[_packIndex++];
                        // The request bytes echoed in PACKCOMMAND steer this branch. Byte 0 being
                        // 0 selects ASCII names. Byte 1 being 0x01 selects the RS485 list, and any
                        // other value the CAN list. Byte 2 must equal the name count in the reply,
                        // otherwise the reply is ignored.
                        bool _isAscii = _rpack.PACKCOMMAND[0] == 0x00;
                        if (_nameCount == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<Model.Setting.ProtocolItem> _protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < _nameCount; i++)
                            {
                                byte protocolNumber = _rpack.Bytes[_packIndex++];
                                string protocolName = "";
                                if (_isAscii)
                                {
                                    // Each name runs up to a zero byte or to the end of the
                                    // payload. Its serial byte comes directly before it.
                                    while (_packIndex < _rpack.Bytes.Length)
                                    {
                                        // 解析每个字符
                                        string _character = Encoding.ASCII.GetString(_rpack.Bytes, _packIndex++, 1);
                                        if (_character == "\0") // 判断是否为结束标记
                                        {
                                            break;
                                        }
                                        protocolName += _character;
                                    }
                                }
                                else
                                {
                                    List<byte> _nameBytes = new List<byte>();
                                    while (_packIndex < _rpack.Bytes.Length)
                                    {
                                        // 解析每个字符
                                        byte _nameByte = _rpack.Bytes[_packIndex++];
                                        if (_nameByte == 0) // 判断是否为结束标记
                                        {
                                            break;
                                        }
                                        _nameBytes.Add(_nameByte);
                                    }
                                    // The bytes are turned into a hex string to check the first
                                    // hex digit. If the first byte is between 0xE0 and 0xEF, the
                                    // name is decoded as UTF-8, otherwise as GB2312. An empty name
                                    // takes the GB2312 path and gives an empty string.
                                    string _hex = BitConverter.ToString(_nameBytes.ToArray()).Replace("-", "");
                                    if (_hex.StartsWith("E"))
                                    {
                                        protocolName = System.Text.Encoding.UTF8.GetString(_nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        Encoding _encoding = Encoding.GetEncoding("GB2312");
                                        protocolName = _encoding.GetString(_nameBytes.ToArray());
                                    }

                                }
                                // The name is attached to the entry whose serial matches. A serial
                                // that the 0x60 reply did not add is dropped.
                                Model.Setting.ProtocolItem item = _protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                #endregion
                #region 0x62:读取当前通讯协议配置
                // Two bytes, a CAN serial and an RS485 serial, are turned into positions in the
                // lists from 0x60. For example, with CAN serials [5, 7], a first byte of 7 sets
                // CanProtocol to 1. A serial that is not found leaves the previous value. Mode is
                // set to -2 on both paths.
                case (byte)HSCMDDefine.CommandExchangeMode_GetCurrent:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _packIndex = 0;
                        if (_rpack.Bytes.Length == 2)
                        {
                            byte canSerial = _rpack.Bytes[_packIndex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = _rpack.Bytes[_packIndex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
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
                #endregion
                #region 0xFF:响应返回
                // A generic reply with num 0. Only payloads longer than 25 bytes that start with
                // 0xE5 are judged: if the first 25 bytes equal the fixed table, success is pulsed,
                // otherwise error is pulsed. Other payloads restore the status without a pulse.
                case 255:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                byte[] success = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };

                                if (_rpack.Bytes.Take(25).SequenceEqual(success))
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
                #endregion
                #region 默认:响应返回
                // Any other command with a payload: a non-zero num pulses the error flag for two
                // seconds, and zero pulses success for one second. The status is restored on both
                // paths.
                default:
                    if (_rpack.Bytes != null)
                    {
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
                    #endregion
            }
        }
        #endregion

        /// <summary>
        /// Command codes of the replies AnalyseData decodes; each value is the one its case's region names.
        /// </summary>
        public enum HSCMDDefine : byte
        {
            /// <summary>
            /// Each value is cast to byte for a case label in AnalyseData, so all values must stay
            /// distinct, or the switch no longer compiles.
            /// </summary>
            MasterID = 0x63,
            Protocol = 0x00,
            PackAdr = 0x90,
            Analog = 0x42,
            Alarm = 0x44,
            SVersion = 0xC1,
            PACEVersion = 0xC6,
            FactoryInfo = 0xC2,
            BoardRecords = 0xA1,
            CheckTime = 0xB1,
            AlarmFormSwitch1 = 0xD0,
            AlarmForm1_ReadEnable = 0xD1,
            AlarmFormSwitch2 = 0xD2,
            AlarmForm2_ReadEnable = 0xD3,
            AlarmFormSwitch3 = 0xD4,
            AlarmForm3_ReadEnable = 0xD5,
            AlarmFormSwitch4 = 0xD6,
            AlarmForm4_ReadEnable = 0xD7,
            AlarmFormSwitch5 = 0xD8,
            AlarmForm5_ReadEnable = 0xD9,
            AlarmFormSwitch6 = 0xDA,
            AlarmForm6_ReadEnable = 0xDB,
            AlarmFormSwitch9 = 0xDC,
            AlarmForm9_ReadEnable = 0xDD,
            AlarmFormSwitch10 = 0xDE,
            AlarmForm10_ReadEnable = 0xDF,
            AlarmFormSwitch11 = 0xE2,
            AlarmForm11_ReadEnable = 0xE3,
            AlarmFormSwitch12 = 0xE4,
            AlarmForm12_ReadEnable = 0xE5,
            /// <summary>
            /// Paired in AnalyseData with AlarmForm13_ReadEnable, and both show step 13 of 15 in
            /// the progress label.
            /// </summary>
            AlarmFormSwitch14 = 0xA8,
            AlarmForm13_ReadEnable = 0xA0,
            AlarmFormSwitch16 = 0xB5,
            AlarmForm16_ReadEnable = 0xB6,
            AlarmFormSwitch15 = 0xAE,
            AlarmForm15_ReadEnable = 0xAF,
            AlarmFormSwitch17 = 0xE0,
            AlarmForm17_ReadEnable = 0xE1,
            AlarmFormSwitch18 = 0xE6,
            AlarmForm18_ReadEnable = 0xE7,
            CFG_ReadEqual = 0xA6,
            CFG_ReadSysDelay = 0xED,
            Com = 0xEB,
            CommandExchangeMode_GetList = 0x60,
            CommandExchangeMode_GetName = 0x61,
            CommandExchangeMode_GetCurrent = 0x62
        }

        /// <summary>
        /// Variants built on this protocol hand over the BMS they serve; BmsInstance resolves that same instance.
        /// </summary>
        public TALREBEX_232_BP_V21(BMS bms)
        {
        }
    }
}
