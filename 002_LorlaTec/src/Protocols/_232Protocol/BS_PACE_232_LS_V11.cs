/*
 * Decodes reply packets from a battery management unit on a serial link and stores the results in
 * shared state, mainly BmsInstance. AnalyseData switches on the reply's command byte, and each
 * branch reads big-endian fields at fixed payload offsets, scales them and writes them out. Analog
 * (0x42) and alarm (0x44) replies update the record of the pack at BmsInstance.SelectPack - 1, and
 * history replies (0xA1) append rows. Parameter reads fill settings forms and report "Reading
 * (n/16)", while write acknowledgements report "Writing (n/16)". UI-bound collections change
 * through DispatcherHelper, and brief success or error flags are raised and lowered on thread-pool
 * tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LS_V11 : RS232Protocal
    {
        /// <summary>
        /// Handles one reply. The cmd field selects the branch and Bytes holds the payload. A null
        /// payload leaves everything unchanged except in 0xA1, where it ends the history read. A
        /// nonzero num is shown as an error. Only the 0x42 and 0x44 decoders use adr, PACKCOMMAND
        /// and InfoLen, and 0xC2 uses InfoLen as well. Many parameter branches index Bytes at fixed
        /// offsets without checking its length, so a short payload throws out of this method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x00: //详细软件、硬件版本信息
                    // The payload must hold at least 20 bytes. The whole payload, not only its
                    // first 20 bytes, is read as ASCII, and every NUL and space is removed, so "AB
                    // 12\0\0" becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")?.Replace(" ", "");
                    }
                    break;
                case 0x90://查询通讯协议
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used, and it goes to InitPACKS. A
                        // non-null but empty array throws here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        {
                            // Clears the communication counter and the timeout count that
                            // TaskManager keeps for the pack selected in the serial connection
                            // view. Both arrays are indexed by SelectPack directly, not by
                            // SelectPack - 1 as the monitoring arrays below are.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Analysed is set between the two resets; nothing in this branch sets
                            // it back to false.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                case 0x42: //模拟量数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true when the first PACKCOMMAND byte is 0xFF.
                            // The decoder's result is read through packs[0], and a null packs[0]
                            // is handled below as a length error.
                            var analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, adr: _rpack.adr, _rpack.InfoLen);
                            if (analog != null)
                            {
                                if (analog.packs[0] != null)
                                {
                                    // Plausibility check: the cell voltages are summed and
                                    // compared with the reported pack voltage, and the frame is
                                    // dropped if the sum lies outside 80% to 120% of it. With
                                    // PackAllVoltage 52000, any sum from 41600 to 62400 passes. A
                                    // sum of 40000 fails: it is logged when logging is on,
                                    // errIndex is incremented, and the break leaves the switch
                                    // before any monitoring value changes.
                                    double totalVAlarm = 0.0;
                                    // CurrentAdr is taken from the frame before the plausibility
                                    // check, so a frame the check rejects still changes it.
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    for (int i = 0; i < analog.packs[0].SingleBatteryVoltages.Length; i++)
                                    {
                                        totalVAlarm += analog.packs[0].SingleBatteryVoltages[i];
                                    }
                                    if (totalVAlarm < analog.packs[0].PackAllVoltage * 0.8 || totalVAlarm > analog.packs[0].PackAllVoltage * 1.2)
                                    {
                                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                        {
                                            LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                        }
                                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                        break;
                                    }
                                    // SelectPack is used one-based, so it must be at least 1 and
                                    // no larger than the MonitoringData count. Voltage and current
                                    // are scaled by division: a PackAllVoltage of 52300 becomes
                                    // 52.3, and a PackCurrent of -1250 becomes -12.5. SOH, SOC,
                                    // cycles and both capacities are copied unscaled.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                    // Cell rows, extremes and voltage difference are refreshed
                                    // only when the frame reports at least one cell. With
                                    // BatteryNum 0, the previous values stay.
                                    if (analog.packs[0].BatteryNum > 0)
                                    {
                                        // The rebuild is posted to the UI thread because
                                        // SingleBatteries is an ObservableCollection bound there.
                                        // When this runs off the UI thread, the rebuild happens
                                        // later, so the extremes set below can change before the
                                        // rows do.
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Every frame recreates all rows. The alarm and
                                            // balancing flags that earlier 0x44 replies wrote into
                                            // the rows are therefore saved first and copied onto
                                            // the new rows.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                            {
                                                var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                var balancedList = new ObservableCollection<bool>();
                                                foreach (var s in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    alarms.Add(s.Alarm);
                                                    balancedList.Add(s.IsBalanced);
                                                }

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                {
                                                    // Saved flags are reused only when the old list had
                                                    // at least BatteryNum rows; otherwise every new row
                                                    // gets normal and not balanced. With 16 old rows and
                                                    // BatteryNum 16 the flags carry over, but with 15
                                                    // old rows and BatteryNum 16 all 16 rows fall back.
                                                    // SingleBatteryVoltages must hold at least
                                                    // BatteryNum entries.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.normal, analog.packs[0].BatteryNum <= balancedList.Count ? balancedList[i] : false));
                                                }
                                            }
                                            else
                                            {
                                                // When the list is empty, as on the first accepted
                                                // frame, rows are built from number and voltage
                                                // alone, since there are no flags to carry over.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }
                                        });
                                        // Max, Min and IndexOf run over the whole voltage array,
                                        // not only the first BatteryNum entries. IndexOf returns
                                        // the first match, and 1 is added to make it one-based.
                                        // For {3301, 3310, 3298}, the max is 3310 at index 2, the
                                        // min is 3298 at index 3, and the difference is 12.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                    }
                                    // Temperature rows are rebuilt the same way, on the UI thread
                                    // and only when TemperatureNum is positive.
                                    if (analog.packs[0].TemperatureNum > 0)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Saved temperature alarms are matched by position.
                                            // Unlike the cell case, a row keeps its old alarm
                                            // whenever its index is below the old count, so a list
                                            // that grew keeps the flags it had on its first rows.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                            {
                                                var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                foreach (var s in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                                {
                                                    alarms.Add(s.Alarm);
                                                }

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                {
                                                    // The last two readings are labelled MOS and
                                                    // environment, and the earlier ones are numbered
                                                    // from 1. With TemperatureNum 6, indexes 0 to 3
                                                    // become header plus 1 to 4, index 4 becomes MOS and
                                                    // index 5 becomes environment. With TemperatureNum
                                                    // 1, the only reading is labelled environment.
                                                    if (i < (analog.packs[0].TemperatureNum - 2))
                                                    {
                                                        // Raw temperatures are in tenths of a kelvin with
                                                        // 2730 as zero. A raw 2980 gives (2980 - 2730) × 0.1
                                                        // = 25.0, rounded to one decimal.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.normal));
                                                    }
                                                    else if (i == (analog.packs[0].TemperatureNum - 2))
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.normal));
                                                    }
                                                    else if (i == (analog.packs[0].TemperatureNum - 1))
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.normal));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                {
                                                    if (i < (analog.packs[0].TemperatureNum - 2))
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == (analog.packs[0].TemperatureNum - 2))
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == (analog.packs[0].TemperatureNum - 1))
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                }
                                            }
                                        });
                                    }
                                    // The selected pack's record becomes the current one.
                                    // RestoreStatus is called only on this success path of the
                                    // 0x42 branch.
                                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // Reached when the decoder produced no pack. The frame is
                                    // logged as a length error when logging is on and is counted
                                    // in errIndex.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    break;
                                }

                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                        }
                    }
                    break;
                case 0x44://报警和开关状态数据
                    if (_rpack.Bytes != null)
                    {
                        // The whole decode sits inside try, so an exception from the decoder or
                        // from indexing is counted as a failed frame in errIndex instead of
                        // leaving the method.
                        try
                        {
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, adr: _rpack.adr, _rpack.InfoLen);
                            if (alarm != null)
                            {
                                if (alarm.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                    // BalancedStatus2Array combines the two equalisation state
                                    // values into a list indexed by cell. It is read below only
                                    // when per-cell alarms are applied.
                                    var BalancedList = BalancedStatus2Array(alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2);
                                    // Per-cell alarm and balance flags are written straight into
                                    // the existing rows, and only when the row count equals the
                                    // alarm count. If 0x42 has not built the rows yet, or reported
                                    // a different cell count, they stay unchanged. BalancedList
                                    // must then have at least that many entries.
                                    if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = BalancedList[i];
                                        }
                                    }
                                    // Temperature alarms follow the same rule: they are applied
                                    // only when the row count equals the alarm count.
                                    if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Single bits drive the pack state flags, and full charge
                                    // comes from bit 0x80 of ProtectStates2. With
                                    // InstructionsStates 0x06, masks 0x02 and 0x04 are set, so the
                                    // charge and discharge MOS states are on. The heater (0x80),
                                    // AC input (0x20) and limit (0x01) flags are off.
                                    BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // Charging and discharging come from the current stored by the
                                    // last accepted 0x42 reply, not from this frame. A stored
                                    // current of exactly 0 clears both flags.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The LED alarm and limit enables are inverted, so a set bit
                                    // means disabled. With ControlStates 0x21, the LED alarm is
                                    // disabled (0x20 set), the limit is enabled (0x10 clear) and
                                    // the beep alarm is enabled (0x01 set).
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);
                                    // Fault, protection and warning texts are stored per pack at
                                    // SelectPack - 1. They are then copied into the Current
                                    // properties, so after this reply those match the selected
                                    // pack.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus makes this a one-time step. The first
                                    // successful 0x44 reply after the flag is set writes the
                                    // inverted 0x08 bit of ControlStates into the "0x99_0809"
                                    // system setting. It then clears the flag, so later replies
                                    // leave that setting alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    // RestoreStatus is called here only when packs[0] was decoded,
                                    // matching the 0x42 branch.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    break;
                                }
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                // Any exception from the decode lands here, and the logged message
                                // includes the exception text when logging is on.
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0xC1://软件版本信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only the first 20 bytes are decoded, so the payload must be at least 20
                        // bytes long or GetString throws. NULs and spaces are then removed.
                        var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "")?.Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                case 0xC2://固件信息读取结果
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to get the byte count. For example, InfoLen 80 gives
                        // 40 bytes: 20 for the board information and 20 for the pack name.
                        int receivedLen = _rpack.InfoLen / 2;
                        byte[] bmsBytes = new byte[20];
                        bool IsHasBmsInfo = false;
                        // Board information is the first 20 bytes, and the pack name is whatever
                        // follows, up to receivedLen. InfoLen 80 gives receivedLen 40 and
                        // packNameLen 20. InfoLen 30 gives receivedLen 15 and a negative
                        // packNameLen, which Math.Max keeps from becoming a negative array size.
                        int packNameLen = receivedLen - 20;
                        byte[] packNameBytes = new byte[Math.Max(packNameLen, 0)];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // Each step decodes the whole payload as ASCII and takes the single
                        // character at position i, so Bytes must hold at least receivedLen bytes
                        // or Substring throws. Indexes 0 to 19 go to board information, and later
                        // ones go to the pack name.
                        for (int i = 0; i < receivedLen; i++)
                        {
                            if (i <= 19)
                            {
                                var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo = bmsInfo + str;
                            }
                            else
                            {
                                // IsHasBmsInfo becomes true once any byte past the first 20 is
                                // read, so PACKInfo is replaced only when receivedLen exceeds 20.
                                // With InfoLen 40, receivedLen is 20: the old pack name stays and
                                // only BMSInfo changes.
                                IsHasBmsInfo = true;
                                if (i - 20 < packNameLen)
                                {
                                    var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo = packInfo + str;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (IsHasBmsInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends the history read: IsReadBoardRecords is cleared
                        // and no row is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            var single = new SinglePackData();
                            single.PackNo = 1;
                            int index = 0;
                            string dateTime = string.Empty;
                            // The record begins with six bytes: the year as an offset from 2000,
                            // then month, day, hour, minute and second. They are written without
                            // zero padding, so a minute byte of 7 prints as "7", unlike the 0xB1
                            // branch, which pads it to "07".
                            dateTime += (bytes[index++] + 2000).ToString();
                            dateTime += "-";
                            dateTime += bytes[index++].ToString();
                            dateTime += "-";
                            dateTime += bytes[index++].ToString();
                            dateTime += " ";
                            dateTime += bytes[index++].ToString();
                            dateTime += ":";
                            dateTime += bytes[index++].ToString();
                            dateTime += ":";
                            dateTime += bytes[index++].ToString();
                            single.DataTime = dateTime;
                            // Rows are numbered from 1 in arrival order, using the count of rows
                            // already in BoardData.
                            single.Index = BmsInstance.BoardData.Count() + 1;

                            // A count byte precedes the cell voltages, and each voltage is a
                            // big-endian 16-bit value: bytes 0x0C, 0xE4 give 3300. The temperature
                            // block after it has the same shape.
                            int TotalCellQuantity = bytes[index++];
                            for (int i = 0; i < TotalCellQuantity; i++)
                            {
                                single.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
                            }

                            int TotalTEMQuantity = bytes[index++];
                            for (int i = 0; i < TotalTEMQuantity; i++)
                            {
                                // Temperatures use tenths of a kelvin with 2730 as zero: 2980
                                // gives (2980 - 2730) / 10 = 25.0.
                                var rawTemperature = (ushort)((bytes[index++] << 8) + bytes[index++]);
                                var temp = (rawTemperature - 2730) / 10.0;
                                single.Temperatures.Add(temp);
                            }
                            // Current is signed: bytes 0xFF, 0x06 form 65286, which the short cast
                            // turns into -250, giving -2.5 after division by 100. Total voltage is
                            // divided by 1000. Both capacities are multiplied by 10, so a raw 1000
                            // becomes 10000.
                            single.Current = ((short)((bytes[index++] << 8) + bytes[index++])) / 100.0;
                            single.TotalVoltage = ((ushort)((bytes[index++] << 8) + bytes[index++])) / 1000.0;
                            single.RemainingCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                            single.FullCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                            // SOC is remaining capacity over full capacity times 100, rounded to a
                            // whole number and then clamped to 0 to 100. A computed 104 is stored
                            // as 100.
                            var soc = Math.Round((single.RemainingCapacity / single.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            single.SOC = soc;


                            // Five status bytes follow in fixed order: two protection bytes, two
                            // warning bytes and one error byte.
                            byte protectState1 = bytes[index++];
                            byte protectState2 = bytes[index++];
                            byte warnState1 = bytes[index++];
                            byte warnState2 = bytes[index++];
                            byte errorState = bytes[index++];
                            // The instruction byte stays 0 when the record ends right after the
                            // error byte, so GetProtectStr then gets no instruction bits.
                            byte instructionsState = 0; // 自定义初始值
                            // 当数组长度大于 index 后还有剩余字节时，读取指令状态字节
                            if (bytes.Count() >= index + 1)
                            {
                                instructionsState = bytes[index++];
                            }
                            // Extremes need at least one cell. With a cell count of 0, Max throws,
                            // and the catch below ends the history read.
                            single.SingleMaxVoltage = single.SingleBMSVoltages.Max();
                            single.SingleMinVoltage = single.SingleBMSVoltages.Min();
                            single.SingleVoltageDiff = (single.SingleMaxVoltage - single.SingleMinVoltage);
                            single.ErrMsg = GetFaultStr(errorState);
                            var protectMsg = GetProtectStr(protectState1, protectState2, instructionsState);
                            single.ProtectMsg = protectMsg;
                            var warnningMsg = GetAlarmStr(warnState1, warnState2);
                            single.WarnningMsg = warnningMsg;
                            // The column layout message is tagged "GenBoardColumn" and carries the
                            // cell and temperature counts. It is sent whenever
                            // isGenedSaveRecordsCloumn is false, and this method does not set that
                            // flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(single.SingleBMSVoltages.Count(), single.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is appended on the UI thread because BoardData is bound
                            // there. "ScrollLast1" is sent after it so the view can follow the
                            // newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(single);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception ex)
                        {
                            // Any decode failure, such as a record shorter than its counts say,
                            // ends the history read.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload for this command also ends the history read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        string dateTime = string.Empty;
                        // The device clock reply uses six bytes in the same order as history
                        // records. Every field after the year is padded to two digits, so a byte
                        // of 7 becomes "07".
                        dateTime += (bytes[0] + 2000).ToString();
                        dateTime += "-";
                        dateTime += bytes[1].ToString("D2");
                        dateTime += "-";
                        dateTime += bytes[2].ToString("D2");
                        dateTime += " ";
                        dateTime += bytes[3].ToString("D2");
                        dateTime += ":";
                        dateTime += bytes[4].ToString("D2");
                        dateTime += ":";
                        dateTime += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = dateTime;
                        // The success flag is raised on a thread-pool task and lowered after one
                        // second, so this method returns without waiting.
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
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgements from 0xD0 onward share this shape. A nonzero num
                        // clears the executing flag and shows the error flag for two seconds, and
                        // the progress text is set either way. Step numbers do not follow command
                        // order: 0xD4 reports 4/16 and 0xD6 reports 3/16.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Read replies report their step the same way, and they decode the payload
                        // even when num is nonzero.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/16)";
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // This voltage form layout is shared by 0xD3, 0xD5 and 0xD7 for
                            // FormCfg1 entries 1 to 3. It is an enable byte, then warning,
                            // protection and recovery values as big-endian 16-bit numbers, then a
                            // delay byte. Bytes 0x0E, 0x10 give 3600, shown as "3.600" after
                            // division by 1000. A delay byte of 20 is stored as "2000". The
                            // payload needs at least 8 bytes.
                            BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                            var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var warningval = (Math.Round((double)warning / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[0].SetWarnningValue(warningval);
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var protectval = (Math.Round((double)protect / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[0].SetProtectValue(protectval);
                            var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var recoveryval = (Math.Round((double)recovery / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(recoveryval);
                            var delay = bytes[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/16)";
                    }
                    break;
                case 0xD3:
                    {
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/16)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as the 0xD1 reply, written to FormCfg1[1].
                            BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                            var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var warningval = (Math.Round((double)warning / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[1].SetWarnningValue(warningval);
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var protectval = (Math.Round((double)protect / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[1].SetProtectValue(protectval);
                            var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var recoveryval = (Math.Round((double)recovery / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(recoveryval);
                            var delay = bytes[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }

                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/16)";

                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as the 0xD1 reply, written to FormCfg1[2].
                            BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                            var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var warningval = (Math.Round((double)warning / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[2].SetWarnningValue(warningval);
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var protectval = (Math.Round((double)protect / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[2].SetProtectValue(protectval);
                            var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var recoveryval = (Math.Round((double)recovery / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(recoveryval);
                            var delay = bytes[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/16)";
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as the 0xD1 reply, written to FormCfg1[3].
                            BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                            var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var warningval = (Math.Round((double)warning / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[3].SetWarnningValue(warningval);
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var protectval = (Math.Round((double)protect / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[3].SetProtectValue(protectval);
                            var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            var recoveryval = (Math.Round((double)recovery / 1000, 3)).ToString("F3");
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(recoveryval);
                            var delay = bytes[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/16)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // An enable byte, two 16-bit values and a byte multiplied by 100 fill
                        // BmsCfgs[0]. The 16-bit values pass through short and back to ushort,
                        // which leaves the bits unchanged: 0xFF, 0x38 give -200 as short and 65336
                        // again as ushort.
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var result = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue((ushort)result);
                        var result1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue((ushort)result1);
                        var result2 = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((ushort)(result2 * 100));
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/16)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This layout matches 0xD9 but goes to BmsCfgs[2], and each 16-bit value
                        // is read as signed and stored as its absolute value: 0xFF, 0x38 give -200
                        // and then 200. Math.Abs throws OverflowException for 0x80, 0x00, which is
                        // short.MinValue.
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        var result = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(result));
                        var result1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(result1));
                        var result2 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(result2 * 100);
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/16)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Temperature form layout: an enable byte, then six big-endian thresholds.
                        // The first three go to FormCfg2[0], and the next three go to FormCfg2[2],
                        // which also takes the same enable. Each value is divided by 10, rounded
                        // to two decimals and reduced by 273, so 3180 gives 318.0 - 273 = "45.00".
                        // The payload needs at least 13 bytes.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((double)warning / 10, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((double)protect / 10, 2)) - 273).ToString("F2"));
                        var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((double)recovery / 10, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var warning2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round((double)warning2 / 10, 2)) - 273).ToString("F2"));
                        var protect2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round((double)protect2 / 10, 2)) - 273).ToString("F2"));
                        var recovery2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round((double)recovery2 / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/16)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout as the 0xDD reply, filling FormCfg2[1] and then FormCfg2[3],
                        // which shares the enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((double)warning / 10, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((double)protect / 10, 2)) - 273).ToString("F2"));
                        var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((double)recovery / 10, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var warning2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round((double)warning2 / 10, 2)) - 273).ToString("F2"));
                        var protect2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round((double)protect2 / 10, 2)) - 273).ToString("F2"));
                        var recovery2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round((double)recovery2 / 10, 2)) - 273).ToString("F2"));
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/16)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // One signed 16-bit value, stored as its absolute value, and one byte
                        // multiplied by 25 fill BmsCfgs[2] entries 3 and 4. A byte of 8 becomes
                        // 200.
                        var result = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(result));
                        var result2 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(result2 * 25);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/16)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Only the first byte is read, and it is multiplied by 25 into
                        // BmsCfgs[2].Configs[5], so 4 becomes 100.
                        var result2 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(result2 * 25);
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Two unsigned 16-bit values fill BmsCfgs[3] entries 2 and 3. The first is
                        // divided by 1000, so 3450 becomes 3.45, and the second is stored raw.
                        var result3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)(result3 / 1000.0));
                        var result4 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(result4);
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/16)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Three unsigned 16-bit values fill BmsCfgs[3] entries 0, 1 and 4; the
                        // first is divided by 1000 and the others are stored raw. Together with
                        // 0xA0, this reply fills BmsCfgs[3] entries 0 to 4.
                        var result = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Convert.ToDouble(result / 1000.0));
                        var result2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(result2);
                        var result3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[4].SetValue(result3);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/16)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Two unsigned 16-bit values and one byte fill BmsCfgs[1]. Only the first
                        // value is scaled, divided by 1000, and the byte is stored unscaled.
                        var result = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(Convert.ToDouble(result / 1000.0));
                        var result2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(result2);
                        var result3 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(result3);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/16)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A shorter temperature layout with one threshold set: an enable byte plus
                        // three values for FormCfg2[4], seven bytes in all. It uses the same
                        // conversion as 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((double)warning / 10, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((double)protect / 10, 2)) - 273).ToString("F2"));
                        var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((double)recovery / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // From 0xE6 on, the executing flag is cleared first and regardless of num,
                        // not only on error as in the earlier branches.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(15/16)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(15/16)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xDD, but the first threshold set fills FormCfg2[6]. The
                        // second set fills FormCfg2[5], which copies the enable of FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        var warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((double)warning / 10, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((double)protect / 10, 2)) - 273).ToString("F2"));
                        var recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((double)recovery / 10, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var warning2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round((double)warning2 / 10, 2)) - 273).ToString("F2"));
                        var protect2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round((double)protect2 / 10, 2)) - 273).ToString("F2"));
                        var recovery2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round((double)recovery2 / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE8:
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
                        // This acknowledgement ends the write sequence, so the progress text is
                        // cleared instead of showing a step.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE9:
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

                        // The last read reply carries fifteen big-endian 16-bit values, 30 bytes
                        // in all, mostly warning recovery thresholds for forms filled by earlier
                        // replies. They do not come in form order: FormCfg1 takes entries 0, 2, 1
                        // and 3 from the first four values.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        var result = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Voltage values are divided by 1000 and rounded to three decimals. Only
                        // FormCfg1[1] is formatted with "F3", so 3600 shows as "3.600" there and
                        // as "3.6" in the other three.
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue((Math.Round(Convert.ToDouble(result) / 1000.0, 3)).ToString());
                        var result2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue((Math.Round(Convert.ToDouble(result2) / 1000.0, 3)).ToString());
                        var result3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue((Math.Round(Convert.ToDouble(result3) / 1000.0, 3)).ToString("F3"));
                        var result4 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue((Math.Round(Convert.ToDouble(result4) / 1000.0, 3)).ToString());

                        var result5 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // result5 goes raw into BmsCfgs[0].Configs[3]. result6 is read as signed
                        // and stored as its absolute value, as in 0xDB.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(result5);
                        var result6 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(Math.Abs(result6));

                        var result7 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Temperature recovery values use the same conversion as 0xDD but without
                        // fixed decimals: 3130 gives 313.0 - 273, shown as "40". FormCfg2 takes
                        // them in the order 4, 0, 2, 1, 3, 5, 6.
                        BmsInstance.FormCfg2[4].SetWarnningRecoveryValue(((Math.Round((double)result7 / 10, 2)) - 273).ToString());
                        var result8 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue(((Math.Round((double)result8 / 10, 2)) - 273).ToString());
                        var result9 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue(((Math.Round((double)result9 / 10, 2)) - 273).ToString());
                        var result10 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue(((Math.Round((double)result10 / 10, 2)) - 273).ToString());
                        var result11 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue(((Math.Round((double)result11 / 10, 2)) - 273).ToString());
                        var result12 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningRecoveryValue(((Math.Round((double)result12 / 10, 2)) - 273).ToString());
                        var result13 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningRecoveryValue(((Math.Round((double)result13 / 10, 2)) - 273).ToString());
                        var result14 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // The last two values go raw into BmsCfgs[4] entries 0 and 1.
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(result14);
                        var result15 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(result15);
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Three unsigned 16-bit values are multiplied by 10 into SystemCfgs[5], so
                        // a raw 500 becomes 5000. Here SetValue is assigned as a property, not
                        // called. This branch flashes success without checking num.
                        var result = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = result * 10;
                        var result2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = result2 * 10;
                        var result3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = result3 * 10;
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
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A single unsigned 16-bit value is stored unscaled in
                        // SystemCfgs[3].Configs[0], followed by the success flag.
                        var result = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = result;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are expected: a CAN protocol code, an RS485 protocol
                        // code and the mode.
                        if (bytes.Length == 3)
                        {
                            var canProtocolCode = bytes[index++];
                            var rs485Code = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                            // Each code becomes the position of the matching entry in its code
                            // list, so a code equal to the third entry's Code sets CanProtocol to
                            // 2. With several matches the last one wins. With no match, the
                            // setting keeps its earlier value.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canProtocolCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == (byte)rs485Code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            // Any payload length other than three marks all three protocol
                            // settings as -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xFF://恢复出厂设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0, more than 25 bytes and a first byte of 0xE5
                        // produces feedback. Any other reply to this command shows neither flag.
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            if (bytes.Length > 25)
                            {
                                if (bytes[0] == 0xE5)
                                {
                                    var txt = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // The first 25 bytes are compared with the fixed 25-byte
                                    // table. An exact match flashes success for one second, and
                                    // any difference flashes the error flag for two seconds.
                                    var txt_compare = bytes.Take(25);
                                    if (txt.SequenceEqual<byte>(txt_compare))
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
                    }
                    break;
                default:
                    // Any other command with a payload is treated as a plain acknowledgement. A
                    // nonzero num shows the error flag for two seconds, zero shows success for one
                    // second, and RestoreStatus is called in both cases. A null payload gives no
                    // feedback.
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
