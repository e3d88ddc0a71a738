/*
 * Turns each reply frame from a battery management board on a serial link into updates on the
 * shared BmsInstance model, the TaskManager counters and GlobalMaster status. AnalyseData switches
 * on the frame's command byte. Analog frames (0x42) rebuild the cell and temperature lists on the
 * UI thread, and alarm frames (0x44) then write alarm, balance and state flags into those same
 * lists, so a 0x42 has to arrive first for the alarms to land. Parameter read replies decode
 * big-endian fields into the configuration forms, while write acknowledgements only step a
 * "(n/15)" progress text. A nonzero _rpack.num is treated as a device error in most handlers and
 * raises a timed error banner.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;
#pragma warning disable CS0169

namespace LorlaTec.Protocols._232Protocol;

public partial class BS_PACE_232_BP_V14 : RS232Protocal
{
    /// <summary>
    /// Calls the base setup first so the shared monitoring objects exist, then turns on display of
    /// the gyroscope lock and passive limit current 1 states, whose values are filled in later by
    /// the 0x44 handler.
    /// </summary>
    public override void InitMonitoringData()
    {
        base.InitMonitoringData();
        BmsInstance.PackStates.ShowGyroscopeLock = true;
        BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
    }

    /// <summary>
    /// Dispatches one received frame by _rpack.cmd. Every branch ignores a frame whose Bytes is
    /// null. Most successful branches call GlobalMaster.RestoreStatus. Commands not listed fall
    /// through to the default branch, which only shows a success or error banner based on
    /// _rpack.num.
    /// </summary>
    public override void AnalyseData(RecivePack _rpack)
    {
        switch (_rpack.cmd)
        {
            case 0x00:
                // The whole payload, which must be at least 20 bytes, is read as ASCII. NULs and
                // spaces are then stripped, so a padded "V1.0\0\0  " is stored as "V1.0".
                if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                {
                    GlobalMaster.RestoreStatus();
                    BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                }
                break;

            case 0x90:
                if (_rpack.Bytes != null)
                {
                    // The first payload byte is handed to InitPACKS. This branch never calls
                    // RestoreStatus.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // The communication slot and the timeout counter for the pack selected in the
                    // serial connection view model are both reset to 0, and Analysed is set, so
                    // the task manager sees this pack as answering again.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                }
                break;

            case 0x42:
                if (_rpack.Bytes != null)
                {
                    // The second argument is true only when the first byte of PACKCOMMAND is 0xFF.
                    // Only the pack at index 0 of the result is used below.
                    var _comInfo = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                    var packindex = 0;
                    if (_comInfo != null && _comInfo.packs != null && _comInfo.packs.Length > packindex && _comInfo.packs[packindex] != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        // Adds up the raw cell voltages so the sum can be checked against the pack
                        // total that the frame reports.
                        var cellVoltageSum = 0.0;
                        foreach (var item in _comInfo.packs[packindex].SingleBatteryVoltages)
                        {
                            cellVoltageSum += item;
                        }

                        // The raw cell sum must lie between 80% and 120% of the raw pack total, so
                        // both have to use the same scale. Example: 16 cells of 3300 give 52800; a
                        // total of 53000 allows 42400 to 63600 and passes, while a total of 30000
                        // allows 24000 to 36000 and the frame is dropped.
                        if (cellVoltageSum < _comInfo.packs[packindex].PackAllVoltage * 0.8 || cellVoltageSum > _comInfo.packs[packindex].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {

                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }

                            // A rejected frame bumps the shared error counter and returns at once,
                            // so neither the monitoring data nor RestoreStatus is touched.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }

                        // SelectPack is 1-based, hence the -1. Voltages are divided by 1000 and
                        // currents by 100, so a raw current of -1250 becomes -12.5. SOH, SOC,
                        // cycles and the capacities are copied unscaled.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _comInfo.packs[packindex].PackAllVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _comInfo.packs[packindex].PackCurrent / 100.0; // 电流1ADC
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _comInfo.packs[packindex].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _comInfo.packs[packindex].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _comInfo.packs[packindex].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _comInfo.packs[packindex].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _comInfo.packs[packindex].PackFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _comInfo.packs[packindex].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _comInfo.packs[packindex].IndependentCurrent / 100.0; // 电流1ADC

                        if (_comInfo.packs[packindex].BatteryNum > 0)
                        {
                            // The cell list is rebuilt through DispatcherHelper so that the
                            // collection is changed on the UI thread. The lambda may run after the
                            // lines that follow it, which read the frame's array directly and do
                            // not wait for it.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The alarm and balance flags left by the last 0x44 are copied out
                                // before Clear, so that rebuilding the voltages does not wipe
                                // them.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    var alarmLast = new System.Collections.ObjectModel.ObservableCollection<AlarmEnum>();
                                    var balancedLast = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                    foreach (var aItem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        alarmLast.Add(aItem.Alarm);
                                        balancedLast.Add(aItem.IsBalanced);
                                    }

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (var index = 0; index < _comInfo.packs[packindex].BatteryNum; index++)
                                    {
                                        // Old flags are reused by index only when the old list
                                        // held at least BatteryNum entries; otherwise every cell
                                        // restarts as AlarmEnum.正常 and not balanced. Example: 16
                                        // old entries and 16 new cells keep their flags, but 16
                                        // old entries and 20 new cells reset all of them.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(index + 1, _comInfo.packs[packindex].SingleBatteryVoltages[index], alarmLast.Count >= _comInfo.packs[packindex].BatteryNum ? alarmLast[index] : AlarmEnum.正常, _comInfo.packs[packindex].BatteryNum <= balancedLast.Count ? balancedLast[index] : false));
                                    }
                                }
                                else
                                {
                                    // With no earlier entries there is nothing to keep, so the
                                    // cells are created with only their 1-based number and
                                    // voltage.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (var index = 0; index < _comInfo.packs[packindex].BatteryNum; index++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(index + 1, _comInfo.packs[packindex].SingleBatteryVoltages[index]));
                                    }
                                }
                            });
                            //给最高最低单体电压赋值
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _comInfo.packs[packindex].SingleBatteryVoltages.Max();
                            // Max and Min scan the whole raw voltage array, not only the first
                            // BatteryNum entries. Array.IndexOf returns the first match, and +1
                            // makes the index 1-based. Example: [3300, 3310, 3290] gives max 3310
                            // at index 2 and min 3290 at index 3.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _comInfo.packs[packindex].SingleBatteryVoltages.Min();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_comInfo.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_comInfo.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                            // The difference stays in the raw cell unit; for the example above it
                            // is 20.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        if (_comInfo.packs[packindex].TemperatureNum > 0)
                        {
                            // Temperatures are rebuilt on the UI thread in the same way. Here each
                            // old alarm is kept whenever its index exists in the old list, instead
                            // of the all-or-nothing rule used for cells.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    var temperatureAlarmLast = new System.Collections.ObjectModel.ObservableCollection<AlarmEnum>();
                                    foreach (var aItem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        temperatureAlarmLast.Add(aItem.Alarm);
                                    }

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (var index = 0; index < _comInfo.packs[packindex].TemperatureNum; index++)
                                    {
                                        // All sensors except the last two are labelled as numbered
                                        // cell sensors from 1; the one before last is the MOS
                                        // sensor and the last is the environment sensor. Example:
                                        // TemperatureNum 6 gives four numbered entries, then MOS,
                                        // then ENV. With TemperatureNum 1, only the ENV entry is
                                        // made.
                                        if (index < _comInfo.packs[packindex].TemperatureNum - 2)
                                        {
                                            // The value is converted as (raw - 2730) * 0.1 and
                                            // rounded to one decimal, so a raw 2980 becomes 25.0
                                            // and a raw 2630 becomes -10.0.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((_comInfo.packs[packindex].Temperatures[index] - 2730) * 0.1, 1), index < temperatureAlarmLast.Count() ? temperatureAlarmLast[index] : AlarmEnum.正常));
                                        }

                                        else if (index == _comInfo.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_comInfo.packs[packindex].Temperatures[index] - 2730) * 0.1, 1), index < temperatureAlarmLast.Count() ? temperatureAlarmLast[index] : AlarmEnum.正常));
                                        }
                                        else if (index == _comInfo.packs[packindex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_comInfo.packs[packindex].Temperatures[index] - 2730) * 0.1, 1), index < temperatureAlarmLast.Count() ? temperatureAlarmLast[index] : AlarmEnum.正常));
                                        }

                                    }
                                }
                                else
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (var index = 0; index < _comInfo.packs[packindex].TemperatureNum; index++)
                                    {
                                        if (index < _comInfo.packs[packindex].TemperatureNum - 2)
                                        {
                                            // Same labels and conversion as the branch above, but
                                            // with no earlier alarms to carry over.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((_comInfo.packs[packindex].Temperatures[index] - 2730) * 0.1, 1)));
                                        }

                                        else if (index == _comInfo.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_comInfo.packs[packindex].Temperatures[index] - 2730) * 0.1, 1)));
                                        }
                                        else if (index == _comInfo.packs[packindex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_comInfo.packs[packindex].Temperatures[index] - 2730) * 0.1, 1)));
                                        }

                                    }
                                }
                            });

                        }
                        // The current view is pointed at the same element just filled in, and the
                        // status is restored only after a frame has been fully accepted.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        // This branch is reached when PACKAnalog gave no pack at index 0. It is
                        // logged as a length error and counted like a rejected total voltage.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {

                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }

                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
                break;

            case 0x44:
                if (_rpack.Bytes != null)
                {
                    // Any exception while decoding or applying the alarm frame is caught below,
                    // logged and counted in errIndex, so one bad frame does not end monitoring.
                    try
                    {
                        var packAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        var packindex = 0;
                        if (packAlarm != null && packAlarm.packs[packindex] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            BmsInstance.VAlarm = packAlarm.packs[packindex].PACKAllVoltage;
                            // Joins the two equalisation state values into a single set of balance
                            // flags, read below by cell index.
                            var balancedStates = BalancedStatus2Array([packAlarm.packs[packindex].EqualisationStates1, packAlarm.packs[packindex].EqualisationStates2]);
                            // Alarms are written only when the cell list that the last 0x42 built
                            // has exactly as many entries as this frame reports. On any mismatch
                            // the per-cell alarms and balance flags are left unchanged.
                            if (packAlarm.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarm.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                for (var index = 0; index < packAlarm.packs[packindex].SingleBatteryAlarms.Length; index++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].Alarm = packAlarm.packs[packindex].SingleBatteryAlarms[index];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].IsBalanced = balancedStates[index];
                                }
                            }
                            // The temperature alarm count must likewise match the list built by
                            // 0x42, including its MOS and ENV entries; otherwise they are skipped.
                            if (packAlarm.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarm.packs[packindex].TemperatureAlarms.Length)
                            {
                                for (var index = 0; index < packAlarm.packs[packindex].TemperatureAlarms.Length; index++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[index].Alarm = packAlarm.packs[packindex].TemperatureAlarms[index];
                                }
                            }

                            #region 设置4.4命令解析出的PACK状态值
                            // Bit meanings: ProtectStates2 bit 7 is fully charged.
                            // InstructionsStates bit 1 is the charge MOS, bit 2 the discharge MOS,
                            // bit 7 the heater, bit 5 ACin and bit 0 the limit. Example:
                            // InstructionsStates 0x06 marks both MOS on, with heater, ACin and
                            // limit off.
                            BmsInstance.PackStates.FullyCharge = (packAlarm.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarm.packs[packindex].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarm.packs[packindex].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.Heater = (packAlarm.packs[packindex].InstructionsStates & 0x80) == 0x80;
                            // The system lock and gyroscope lock are read from bits 7 and 6 of the
                            // second equalisation state value, not from InstructionsStates.
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarm.packs[0].EqualisationStates2 & 0x80) == 0x80);
                            BmsInstance.PackStates.GyroscopeLock = (packAlarm.packs[0].EqualisationStates2 & 0x40) == 0x40;
                            BmsInstance.PackStates.ACin = (packAlarm.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarm.packs[packindex].InstructionsStates & 0x01) == 0x01;
                            // The current direction comes from SelectCurrent as stored by the last
                            // accepted 0x42. A current of exactly zero leaves both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // In ControlStates, bit 6 set means passive limit current 1 is on and
                            // bit 0 set means the beep is on, while bits 5 and 4 are inverted: a
                            // clear bit means enabled. Example: 0x20 gives LED alarm disabled,
                            // limit enabled and beep off.
                            BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((packAlarm.packs[packindex].ControlStates & 0x40) == 0x40);
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarm.packs[packindex].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((packAlarm.packs[packindex].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarm.packs[packindex].ControlStates & 0x01) == 0x01);
                            // The fault, protection and warning texts are stored per pack by
                            // SelectPack and then copied to the Current fields the view reads.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarm.packs[packindex].ErrStates, packAlarm.packs[packindex].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarm.packs[packindex].ProtectStates1, packAlarm.packs[packindex].ProtectStates2, packAlarm.packs[packindex].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarm.packs[packindex].AlarmStates1, packAlarm.packs[packindex].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // A one-shot step. While DefaultStatus is set, the inverted bit 3 of
                            // ControlStates is copied into the "0x99_0809" system config and the
                            // flag is cleared, so later alarm frames leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            #endregion
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {

                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }

                    }
                    catch (Exception exx)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + exx);
                        }

                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
                break;

            case 0xc1:
                // Accepted only when the payload is exactly 20 bytes; the text is then stripped of
                // NULs and spaces the same way as for 0x00.
                if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                {
                    GlobalMaster.RestoreStatus();
                    var softwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");

                    BmsInstance.SoftWareVersion = softwareVersion;
                    BmsInstance.CurrentAdr = _rpack.adr;
                }

                break;

            case 0xc2:
                if (_rpack.Bytes != null)
                {
                    BmsInstance.CurrentAdr = _rpack.adr;
                    GlobalMaster.RestoreStatus();
                    // Half of InfoLen is taken as the number of characters. The first 20 become
                    // the BMS text and any that follow become the pack text. Example: InfoLen 60
                    // gives 30 characters, 20 for the BMS and 10 for the pack.
                    int slen = _rpack.InfoLen / 2;
                    var haspackinfo = false;
                    var packInfoLen = slen - 20;
                    byte[] packInfoBytes = new byte[Math.Max(packInfoLen, 0)];
                    var bmsInfo = string.Empty;
                    var packInfo = string.Empty;


                    for (int i = 0; i < _rpack.InfoLen / 2; i++)
                    {
                        // Substring(i, 1) picks character i of the ASCII decoding of the whole
                        // payload.
                        if (i <= 19)
                        {
                            string character = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1));
                            bmsInfo += character;
                        }
                        else
                        {
                            haspackinfo = true;
                            if ((i - 20) < packInfoLen)
                            {
                                string character = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1));
                                packInfo += character;
                            }
                        }
                    }

                    bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                    // PACKInfo is replaced only when at least one character beyond the first 20
                    // was present; with InfoLen 40 or less it keeps its earlier value.
                    if (haspackinfo)
                    {
                        packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = packInfo;
                    }

                    BmsInstance.BMSInfo = bmsInfo;
                }
                break;

            case 0xa1:
                // Each non-empty 0xa1 frame is one stored record. An empty payload, a null payload
                // or a parse exception sets IsReadBoardRecords to false, which ends the record
                // reading.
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
                            var recivedatas = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = 1;//不显示组号
                            int i = 0;

                            var recordTime = string.Empty;
                            // The first six bytes give year (offset from 2000), month, day, hour,
                            // minute and second, joined without zero padding, unlike the D2 format
                            // used for 0xb1.
                            recordTime += recivedatas[i++] + 2000;
                            recordTime += "-";
                            recordTime += recivedatas[i++].ToString();
                            recordTime += "-";
                            recordTime += recivedatas[i++].ToString();
                            recordTime += " ";
                            recordTime += recivedatas[i++].ToString();
                            recordTime += ":";
                            recordTime += recivedatas[i++].ToString();
                            recordTime += ":";
                            recordTime += recivedatas[i++].ToString();
                            data.DataTime = recordTime;
                            // Rows are numbered from 1 in arrival order, using the count before
                            // this record is added.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            int cellCount;
                            // A count byte is followed by that many big-endian 16-bit cell values;
                            // bytes 0x0C, 0xE4 give 3300.
                            cellCount = recivedatas[i++];
                            for (var nLoop = 0; nLoop < cellCount; nLoop++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((recivedatas[i++] << 8) + recivedatas[i++]));
                            }

                            int temperatureCount;
                            temperatureCount = recivedatas[i++];
                            for (var nLoop = 0; nLoop < temperatureCount; nLoop++)
                            {
                                // Each temperature is a count-prefixed big-endian value converted
                                // as (raw - 2730) / 10, so 0x0B, 0xA4 (2980) gives 25.0.
                                var temperature = ((ushort)((recivedatas[i++] << 8) + recivedatas[i++]) - 2730) / 10.0;
                                data.Temperatures.Add(temperature);
                            }
                            // The current is signed and divided by 100, so 0xFF, 0x38 gives -200,
                            // which is -2.0. The total voltage is divided by 1000, and both
                            // capacities are multiplied by 10.
                            data.Current = ((short)((recivedatas[i++] << 8) + recivedatas[i++])) / 100.0;
                            data.TotalVoltage = ((ushort)((recivedatas[i++] << 8) + recivedatas[i++])) / 1000.0;
                            data.RemainingCapacity = ((ushort)((recivedatas[i++] << 8) + recivedatas[i++])) * 10;
                            data.FullCapacity = ((ushort)((recivedatas[i++] << 8) + recivedatas[i++])) * 10;
                            // SOC is derived from the two capacities, rounded to a whole number
                            // and then clamped to the range 0 to 100.
                            double soc = data.RemainingCapacity / data.FullCapacity * 100;
                            soc = Math.Round(soc, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow in a fixed order. The instruction byte is
                            // optional: it is read only if the payload holds one more byte, and
                            // otherwise it stays 0x00.
                            var protect0 = recivedatas[i++];
                            var protect1 = recivedatas[i++];
                            var err = recivedatas[i++];
                            var alm0 = recivedatas[i++];
                            var alm1 = recivedatas[i++];
                            byte instructionState = 0x00;
                            if (recivedatas.Count() >= i + 1)
                            {
                                instructionState = recivedatas[i++];
                            }

                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // A record carries a single fault byte, so 0 is passed for the second
                            // fault value.
                            data.ErrMsg = GetFaultStr(err, 0);
                            data.ProtectMsg = GetProtectStr(protect0, protect1, instructionState);
                            data.WarnningMsg = GetAlarmStr(alm0, alm1);
                            // The grid columns are requested, sized by this record's cell and
                            // temperature counts, only while isGenedSaveRecordsCloumn is false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new Model.DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added on the UI thread, followed by a "ScrollLast1"
                            // message so the view can move to the newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new { }, "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                }
                else
                {
                    BmsInstance.IsReadBoardRecords = false;
                }
                break;

            case 0xb1:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var recivedatas = _rpack.Bytes;
                    var BMSTime = string.Empty;
                    // Same six-byte time layout as 0xa1, but month through second are padded to
                    // two digits.
                    BMSTime += recivedatas[0] + 2000;
                    BMSTime += "-";
                    BMSTime += recivedatas[1].ToString("D2");
                    BMSTime += "-";
                    BMSTime += recivedatas[2].ToString("D2");
                    BMSTime += " ";
                    BMSTime += recivedatas[3].ToString("D2");
                    BMSTime += ":";
                    BMSTime += recivedatas[4].ToString("D2");
                    BMSTime += ":";
                    BMSTime += recivedatas[5].ToString("D2");
                    BmsInstance.BMSTime = BMSTime;

                    // The success banner is raised on a pool thread for one second, so the serial
                    // handler does not block.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            #region BMS,保护参数寄存器设置，只考虑单包
            case 0xd0:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Write acknowledgements share one pattern: a nonzero num clears the executing
                    // flag and shows the error banner for two seconds. The progress text is
                    // updated either way, and the step numbers do not follow command order.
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
            case 0xd1:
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

                    // Read layout: an enable byte, then warning, protection and recovery as
                    // big-endian values divided by 1000 and shown with three decimals, then a
                    // delay byte times 100. Example: 0x0E, 0x10 (3600) shows "3.600", and a delay
                    // of 10 shows "1000". The fields are parsed even when num is nonzero.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.FormCfg1[0].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((protection / 1000.0), 3).ToString("F3"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                    var delay = datas[i++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                }
                break;

            case 0xd2:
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
            case 0xd3:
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

                    // Same layout as 0xd1, stored in the second FormCfg1 entry.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.FormCfg1[1].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((protection / 1000.0), 3).ToString("F3"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                    var delay = datas[i++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                }
                break;

            case 0xd4:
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
            case 0xd5:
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

                    // Same layout as 0xd1, stored in the third FormCfg1 entry, while the progress
                    // text says step 4.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.FormCfg1[2].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((protection / 1000.0), 3).ToString("F3"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                    var delay = datas[i++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                }
                break;

            case 0xd6:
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
            case 0xd7:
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

                    // Same layout as 0xd1, stored in the fourth FormCfg1 entry, shown as step 3.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.FormCfg1[3].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((protection / 1000.0), 3).ToString("F3"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                    var delay = datas[i++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                }
                break;

            case 0xd8:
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

            case 0xd9:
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

                    // Enable byte, then warning and protection passed through unscaled, then a
                    // delay byte times 100, all into the first BmsCfgs group.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.BmsCfgs[0].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                    var delay = datas[i++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                }
                break;

            case 0xda:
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
            case 0xdb:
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

                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = datas[i++] != 0x00;

                    // These two fields are read as signed 16-bit values and stored as their
                    // magnitude; 0xFF, 0x9C gives -100, which is stored as 100.
                    var warning = (short)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                    var protection = (short)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                    var delay = datas[i++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                }
                break;

            case 0xdc:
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
            case 0xdd:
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

                    // Two threshold sets share one enable byte. Each value is divided by 10, then
                    // 273 is subtracted and two decimals are shown, so a raw 2980 shows "25.00".
                    // The first set fills FormCfg2[0] and the second fills FormCfg2[2].
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.FormCfg2[0].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    ushort secondWarning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((secondWarning / 10.0), 2) - 273).ToString("F2"));
                    ushort secondProtection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((secondProtection / 10.0), 2) - 273).ToString("F2"));
                    ushort secondRecovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.0), 2) - 273).ToString("F2"));


                }
                break;

            case 0xde:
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
            case 0xdf:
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

                    // Same two-set layout as 0xdd, filling FormCfg2[1] and then FormCfg2[3], with
                    // the enable byte copied from the first set.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    BmsInstance.FormCfg2[1].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    ushort secondWarning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((secondWarning / 10.0), 2) - 273).ToString("F2"));
                    ushort secondProtection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((secondProtection / 10.0), 2) - 273).ToString("F2"));
                    ushort secondRecovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.0), 2) - 273).ToString("F2"));
                }
                break;
            case 0xe2:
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
            case 0xe3:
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

                    // No enable byte here. The signed protection value is stored as its magnitude,
                    // and the delay byte is multiplied by 25, so 4 becomes 100.
                    var datas = _rpack.Bytes;
                    int i = 0;
                    var protection = (short)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                    var delay = datas[i++];
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                }
                break;

            case 0xe4:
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
            case 0xe5:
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

                    var datas = _rpack.Bytes;
                    int i = 0;
                    // Only the first byte is read, and it is multiplied by 25 like the 0xe3 delay.
                    var shortCircuitDelay = datas[i];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                }
                break;
            #endregion

            #region CAN通讯故保护值设置、读取
            case 0xa8:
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

            case 0xa0:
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

                    var datas = _rpack.Bytes;
                    int i = 0;

                    // Two big-endian fields: a voltage divided by 1000 and a delay kept unscaled,
                    // stored in the fourth BmsCfgs group.
                    var sleepVoltage = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                    var sleepDelay = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                }
                break;

            case 0xb5:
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

            case 0xb6:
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

                    var datas = _rpack.Bytes;
                    int i = 0;

                    // Same layout as 0xa0, filling the first two entries of the fourth BmsCfgs
                    // group: a start voltage divided by 1000 and a difference kept unscaled.
                    var balanceStartVoltage = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000.0);
                    var balanceVoltageDiff = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                }
                break;

            case 0xae:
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

            case 0xaf:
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

                    var datas = _rpack.Bytes;
                    int i = 0;

                    // A voltage divided by 1000 and a current kept unscaled, then a single low SOC
                    // byte, all into the second BmsCfgs group.
                    var cutOffVoltage = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                    var cutOffCurrent = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                    var lowSocWarning = datas[i++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);

                }
                break;

            case 0xe0:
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

            case 0xe1:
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

                    var datas = _rpack.Bytes;
                    int i = 0;
                    // A single threshold set in the 0xdd temperature format, stored in
                    // FormCfg2[4].
                    BmsInstance.FormCfg2[4].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                }
                break;

            case 0xe6:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // As the last step, this clears the executing flag directly rather than inside
                    // the banner task, and empties the progress text.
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
            case 0xe7:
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

                    var datas = _rpack.Bytes;
                    int i = 0;
                    // The final read, in the two-set 0xdd format. It fills FormCfg2[6] first and
                    // then FormCfg2[5], which takes the same enable byte.
                    BmsInstance.FormCfg2[6].IsEnable = datas[i++] != 0x00;
                    ushort warning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));
                    ushort protection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));
                    ushort recovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    ushort secondWarning = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((secondWarning / 10.0), 2) - 273).ToString("F2"));
                    ushort secondProtection = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((secondProtection / 10.0), 2) - 273).ToString("F2"));
                    ushort secondRecovery = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.0), 2) - 273).ToString("F2"));

                }
                break;
            #endregion

            #region BMS,系统参数寄存器设置，只考虑单包
            case 0xa6:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var datas = _rpack.Bytes;
                    int i = 0;
                    // Three big-endian capacities, each multiplied by 10. SetValue is assigned
                    // here rather than called, and num is not checked before success is shown.
                    ushort remainingCapacity = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                    ushort fullCapacity = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                    ushort designCapacity = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            case 0xed:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var datas = _rpack.Bytes;
                    int i = 0;
                    // One big-endian value stored unscaled, followed by the one-second success
                    // banner.
                    ushort startUpCurrent = (ushort)((datas[i++] << 8) + datas[i++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                break;
            #endregion

            #region 地址，波特率，通讯模式
            case 0xeb:
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();

                    var datas = _rpack.Bytes;
                    int i = 0;
                    // Only a three-byte payload is decoded, as CAN protocol code, RS485 protocol
                    // code and mode. Any other length marks all three settings as -1.
                    if (datas.Length == 3)
                    {
                        var canProt = datas[i++];
                        var rsProt = datas[i++];
                        BmsInstance.ProtocolSetting.Mode = datas[i++];
                        // Codes are turned into list positions by a full scan. If no entry
                        // matches, the setting keeps its earlier value; if several match, the last
                        // one wins.
                        for (int t = 0; t < CANProtocolCodes.Count(); t++)
                        {
                            if (CANProtocolCodes[t].Code == canProt)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = t;
                            }
                        }
                        for (int t = 0; t < RS485ProtocolCodes.Count(); t++)
                        {
                            if (RS485ProtocolCodes[t].Code == rsProt)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = t;
                            }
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
            #endregion

            #region 系统命令:ID 0x9f 子命令功能 0xff
            case 0xff:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Sub-responses are handled only when num is 0 and the payload is
                        // non-empty, and the first byte selects which one.
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            byte[] datas = _rpack.Bytes;
                            switch (datas[0])
                            {
                                case 0xe5:
                                    if (datas.Length > 25)
                                    {
                                        // A success banner is shown only when the payload is
                                        // longer than 25 bytes and starts with this fixed 25-byte
                                        // prefix; a longer payload without that prefix shows the
                                        // error banner instead.
                                        if (datas.Take(25).SequenceEqual<byte>([0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a]))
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
                                    break;

                                case 0xef:
                                    // The threshold is big-endian from bytes 1 and 2, so 0x01,
                                    // 0xF4 gives 500. Bytes 3 and 4 become "Enable" only when they
                                    // equal 0x01, and "Disable" otherwise.
                                    CommunicationAntiTheftThreshold = (datas[1] << 8) + datas[2];
                                    CommunicationAntiTheftEnableState = datas[3] == 0x01 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = datas[4] == 0x01 ? "Enable" : "Disable";
                                    break;

                                default:
                                    // Any other leading byte is used only when the payload is
                                    // exactly 6 bytes; it is then passed whole to
                                    // GlobalMaster.Jiami and the result is stored in RandomChar.
                                    if (datas.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(datas).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                }
                break;
            #endregion

            default:
                // For unlisted commands a nonzero num shows the two-second error banner, and zero
                // shows the one-second success banner, after restoring status in both cases.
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
