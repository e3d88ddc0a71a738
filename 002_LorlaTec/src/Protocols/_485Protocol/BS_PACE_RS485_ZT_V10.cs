/*
 * Decodes reply packets from a battery pack over RS485 and writes the results into the shared
 * BmsInstance state that the monitoring, alarm, parameter and history views read. AnalyseData
 * branches on the reply's command byte. Most branches first call GlobalMaster.RestoreStatus, then
 * read big-endian 16-bit fields with a running index and scale them into display units. Changes to
 * bound collections are queued onto the UI thread through DispatcherHelper, while plain properties
 * are set directly. Parameter read and write replies report a step count out of 15 in ReadStatu; a
 * nonzero status code in num raises a short error flag on a background task.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// RS485 protocol handler that extends RS485Protocal with one extra settings page and its own
    /// reply decoding. It works through inherited members such as BmsInstance, DefaultStatus,
    /// KeyPage, BalancedStatus2Array and the GetFaultStr, GetProtectStr and GetAlarmStr helpers.
    /// </summary>
    public class BS_PACE_RS485_ZT_V10 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：应答带回的地址（SystemCfgs[8]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base list is taken unchanged. The address page is added at the end, so it always
            // comes after every page the base supplies.
            var packs = base.GenSystemSettingPack();
            // The same string is passed as both key and title. The false argument goes to KeyPage
            // as it stands.
            packs.Add(KeyPage("SysConfig_ADRSetting", false, "SysConfig_ADRSetting"));
            return packs;
        }

        /// <summary>
        /// Applies one received reply to shared state. The telemetry branches (0x90, 0x42, 0x44)
        /// also reset the TaskManager timeout bookkeeping for the selected pack, or count a failure
        /// in errIndex. The other branches mostly fill parameter forms or flash success and error
        /// indicators. Nothing is returned; every result is a side effect on BmsInstance,
        /// TaskManager, config objects or messenger subscribers.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case only acts when the payload is non-null. A null payload skips the case
            // silently, except in 0xA1, where it also stops board-record reading.
            switch (_rpack.cmd)
            {
                // Text reply needing at least 20 bytes. Unlike 0xC1, the whole payload is decoded,
                // not just the first 20 bytes. NUL padding and every space are removed before
                // storing, so "V1.0 \0\0" becomes "V1.0".
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        //软件版本
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = version;
                    }
                    break;
                // Pack-count reply. Byte 0 is the number of packs passed to InitPACKS.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // A byte can't be negative, so this is a zero check. A count of zero
                            // leaves the whole method with return rather than break, so no
                            // counters are reset for that reply.
                            if (_rpack.Bytes[0] <= 0)
                                return;
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The TaskManager arrays are indexed by
                            // SerialConnectViewModel.SelectPack directly. The MonitoringData
                            // branches below use BmsInstance.SelectPack minus one, treating that
                            // value as 1-based. Clearing communication and TimeOutTimes and
                            // setting Analysed marks the poll as answered.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        break;
                    }
                // Analog data reply. PACKAnalog is given the payload, whether PACKCOMMAND[0] is
                // 0xFF, the address and InfoLen. Only its first pack entry, packs[0], is used.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // Sanity check before any state changes. The sum of the cell voltages
                            // must lie within 80% to 120% of the reported pack total. For example,
                            // with PackAllVoltage 52000 the sum must be between 41600 and 62400; a
                            // sum of 40000 is logged and counted in errIndex, and the case breaks
                            // out with the old values intact.
                            var totalV = 0.0;
                            foreach (var item in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                totalV += item;
                            }
                            if (totalV < packAnalog.packs[0].PackAllVoltage * 0.8 || totalV > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            // Raw values are scaled here: pack voltage divided by 1000 and current
                            // divided by 100. So 52310 becomes 52.31, and -1250 becomes -12.5,
                            // where the sign gives the direction that 0x44 later turns into charge
                            // or discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            // The cell list is rebuilt inside a dispatcher callback, so the
                            // ObservableCollection is only changed on the UI thread. The
                            // statistics below run at once on the calling thread and don't wait
                            // for that callback.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags are not sent in 0x42; they come from
                                    // 0x44. They are copied out of the current list before it is
                                    // cleared so the rebuild does not wipe them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var Balanceds = new ObservableCollection<bool>();
                                        foreach (var bInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            Alarms.Add(bInfo.Alarm);
                                            Balanceds.Add(bInfo.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are carried over only when the new cell
                                            // count is no larger than the old list. With 16 old
                                            // cells and 16 new ones every flag is kept. With 8 old
                                            // and 16 new, every cell gets Noraml and false until
                                            // the next 0x44 fills them in.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], packAnalog.packs[0].BatteryNum <= Alarms.Count ? Alarms[i] : PACKData.AlarmEnum.Noraml, packAnalog.packs[0].BatteryNum <= Balanceds.Count ? Balanceds[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // First fill: cells are numbered from 1 and created
                                            // without alarm or balance data.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Statistics use the raw voltage array, not the rebuilt list.
                                // Indices are 1-based and take the first matching cell. For
                                // voltages [3301, 3350, 3290]: max is 3350 at index 2, min is 3290
                                // at index 3, and the difference is 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are also rebuilt on the UI thread. Every entry is
                            // converted as (raw - 2730) * 0.1 and rounded to one decimal, so a raw
                            // 2980 shows as 25.0.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, an old temperature alarm is kept per
                                    // index whenever that index existed before, even if the sensor
                                    // count changed.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var tInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            Alarms.Add(tInfo.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are labelled by position: index
                                            // N-2 is the MOS reading and index N-1 is the
                                            // environment reading, and the earlier ones are
                                            // numbered from 1. With TemperatureNum 6 the labels
                                            // are header 1 to 4, then MOS, then ENV. With
                                            // TemperatureNum 1 only the ENV entry is created.
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < Alarms.Count() ? Alarms[i] : PACKData.AlarmEnum.Noraml));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < Alarms.Count() ? Alarms[i] : PACKData.AlarmEnum.Noraml));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < Alarms.Count() ? Alarms[i] : PACKData.AlarmEnum.Noraml));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill uses the same positional labelling, without
                                        // alarm data.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // The current view is pointed at the selected pack's entry. In this
                            // case RestoreStatus runs only at the end of the success path, not
                            // before parsing.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                            break;
                        }
                        // Reached when the parser produced no first pack. The reply is logged if
                        // logging is enabled and counted in errIndex.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                    break;
                // Alarm and status reply. Everything runs inside try, so any parsing or indexing
                // exception becomes a logged, counted failure rather than escaping AnalyseData.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            // With no first pack the reply is dropped and errIndex goes up. The
                            // timeout counters at the end are then not reset.
                            if (packAlarms == null || packAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // Pack-voltage alarm is stored as decoded, independent of the selected
                            // pack index.
                            BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded by BalancedStatus2Array into
                            // one flag per cell; the loop below indexes it by cell position.
                            var blns = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                            // Cell alarms are applied only when the list built by 0x42 has exactly
                            // as many cells as the alarm array. Before the first 0x42, or while
                            // counts differ, alarms are skipped and the old flags stay.
                            if ((packAlarms.packs[0].SingleBatteryAlarms != null) && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                    // blns must have at least as many entries as there are cell
                                    // alarms; otherwise the exception is handled by the catch
                                    // below and counted in errIndex.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = blns[i];
                                }
                            }

                            // Temperature alarms follow the same rule: the lengths must match the
                            // list from 0x42, or they are skipped.
                            if ((packAlarms.packs[0].TemperatureAlarms != null) && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Bit mapping from the status bytes: ProtectStates2 bit 7 means fully
                            // charged. In InstructionsStates, bit 1 is the charge MOS, bit 2 the
                            // discharge MOS, bit 7 the heater, bit 5 ACin and bit 0 Limit. For
                            // example InstructionsStates 0x26 gives charge MOS on, discharge MOS
                            // on, ACin on, heater off and Limit off.
                            BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // Direction comes from the current stored by the last 0x42, not from
                            // this reply. Zero current leaves both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // The LED alarm and limit bits in ControlStates are inverted (a set
                            // bit means disabled), but the beep bit is not. ControlStates 0x21
                            // gives LED alarm disabled, limit enabled and beep enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                            // Status texts are stored per pack, then copied into the Current
                            // properties that show the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // One-shot read of ControlStates bit 3, stored inverted into the
                            // "0x99_0809" system config. DefaultStatus is cleared right after, so
                            // later 0x44 replies leave that config alone until something sets the
                            // flag again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // Only a fully parsed alarm reply marks the poll as answered and
                            // clears the timeout counters for the selected pack.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the block above is logged with its details and
                            // counted; shared state already written before the exception stays
                            // written.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;


                case 0xC1:       // 箱体硬件版本
                    // Needs at least 20 bytes and decodes only the first 20, so trailing bytes are
                    // ignored. NULs and spaces are stripped. The result is stored in
                    // SoftWareVersion.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        //硬件版本
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                case 0xC2:    //箱体序列号
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                    {
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is taken as the character count. The first 20 characters
                        // go to BMSInfo and the rest to PACKInfo. With InfoLen 80, infolen is 40:
                        // characters 0 to 19 form the code and 20 to 39 form the pack text.
                        int infolen = _rpack.InfoLen / 2;
                        byte[] packCode = new byte[20];
                        bool isPackInfo = false;
                        int packLen = infolen - 20;
                        byte[] pack = new byte[packLen];
                        string packCodestr = string.Empty;
                        string packstr = string.Empty;
                        for (int i = 0; i < infolen; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding maps each byte to one character, so position i in
                                // the decoded string is byte i of the payload. The full payload is
                                // decoded again on every iteration.
                                string tmpstr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packCodestr += tmpstr;
                            }
                            else
                            {
                                isPackInfo = true;
                                if ((i - 20) < packLen)
                                {
                                    string tmpstr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstr += tmpstr;
                                }
                            }
                        }
                        // Padding NULs and all spaces are removed from the code.
                        packCodestr = packCodestr.Replace("\0", "").Replace(" ", "");

                        // PACKInfo changes only when infolen exceeds 20; otherwise it keeps its
                        // previous value while BMSInfo is always replaced.
                        if (isPackInfo)
                        {
                            packstr = packstr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packstr;
                        }
                        BmsInstance.BMSInfo = packCodestr;
                    }
                    break;
                case 0xA1:
                    // Board history record reply. Each reply adds one record to BoardData.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload stops record reading without adding anything.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Record layout read with a running index: 6 time bytes, a cell count
                            // then that many big-endian 16-bit voltages, a sensor count then that
                            // many 16-bit temperatures, then current, total voltage, remaining and
                            // full capacity, five status bytes and an optional instruction byte.
                            var bytes = _rpack.Bytes;
                            SinglePackData singlePack = new SinglePackData();
                            singlePack.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            // The year byte is offset by 2000. The other fields are printed
                            // without zero padding, so a month byte of 5 appears as "5" and not
                            // "05", unlike the 0xB1 time.
                            singlePack.DataTime = string.Empty + (bytes[index++] + 2000) + "-" + bytes[index++] + "-" + bytes[index++] + "" + " " + bytes[index++] + ":" + bytes[index++] + ":" + bytes[index++];
                            // Index is the 1-based position the record will take, counted from the
                            // records already in BoardData.
                            singlePack.Index = BmsInstance.BoardData.Count() + 1;
                            {
                                int num = bytes[index++];
                                for (int i = 0; i < num; i++)
                                {
                                    // Big-endian 16-bit value: bytes 0x0C, 0xE4 give 3300.
                                    singlePack.SingleBMSVoltages.Add((UInt16)((bytes[index++] << 8) + bytes[index++]));
                                }
                            }
                            {
                                int num = bytes[index++];
                                for (int i = 0; i < num; i++)
                                {
                                    // Temperatures are offset by 2730 and divided by 10: bytes
                                    // 0x0B, 0xA4 give 2980, which becomes 25.0.
                                    double tempe = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                                    tempe = (tempe - 2730) / 10.0;
                                    singlePack.Temperatures.Add(tempe);
                                }
                            }
                            // The Int16 cast makes the current signed: bytes 0xFB, 0x1E read as
                            // 64286 unsigned, become -1250, then -12.5 after dividing by 100.
                            singlePack.Current = (Int16)((bytes[index++] << 8) + bytes[index++]) / 100.0;
                            singlePack.TotalVoltage = (UInt16)((bytes[index++] << 8) + bytes[index++]) / 1000.0;
                            // Capacities are multiplied by 10, so a raw 1000 becomes 10000.
                            singlePack.RemainingCapacity = (UInt16)((bytes[index++] << 8) + bytes[index++]) * 10.0;
                            singlePack.FullCapacity = (UInt16)((bytes[index++] << 8) + bytes[index++]) * 10.0;

                            // SOC is derived, not read, and is clamped to 0 to 100. Remaining 5000
                            // and full 10000 give 50. With full capacity 0, a positive remaining
                            // gives infinity and clamps to 100, while 0/0 gives NaN, which passes
                            // both checks unchanged.
                            double soc = Math.Round((singlePack.RemainingCapacity / singlePack.FullCapacity * 100), 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            singlePack.SOC = soc;
                            var protect1 = bytes[index++];
                            var protect2 = bytes[index++];
                            var error = bytes[index++];
                            var warn1 = bytes[index++];
                            var warn2 = bytes[index++];
                            byte instruction = 0x00;
                            // The instruction byte is optional: it is read only if the payload has
                            // at least one more byte, otherwise 0x00 goes to GetProtectStr.
                            if (bytes.Count() >= index + 1)
                            {
                                instruction = bytes[index++];
                            }
                            // Max and Min throw on an empty voltage list, so a record with zero
                            // cells goes to the catch and stops reading.
                            singlePack.SingleMaxVoltage = singlePack.SingleBMSVoltages.Max();
                            singlePack.SingleMinVoltage = singlePack.SingleBMSVoltages.Min();
                            singlePack.SingleVoltageDiff = singlePack.SingleMaxVoltage - singlePack.SingleMinVoltage;

                            singlePack.ErrMsg = GetFaultStr(error);
                            singlePack.ProtectMsg = GetProtectStr(protect1, protect2, instruction);
                            singlePack.WarnningMsg = GetAlarmStr(warn1, warn2);

                            // Until the column flag is set, every record sends its cell and sensor
                            // counts so subscribers of "GenBoardColumn" can build grid columns.
                            // The flag is not changed here.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                var tempCnt = singlePack.Temperatures.Count;
                                var cellCnt = singlePack.SingleBMSVoltages.Count;
                                var deTemp = new DynamicBMSTEM(cellCnt, tempCnt);
                                Messenger.Default.Send(deTemp, "GenBoardColumn");
                            }
                            // The record is added on the UI thread, then "ScrollLast1" is sent
                            // after the add, so subscribers see the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(singlePack);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    });
                        }
                        catch (Exception)
                        {
                            // A payload shorter than its own counts causes an out-of-range read
                            // here, which stops record reading instead of adding a partial record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also stops record reading.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;

                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Time reply: year byte plus 2000, every other field padded to two digits
                        // with D2, so bytes 7 and 3 appear as "07" and "03".
                        var bytes = _rpack.Bytes;
                        string str = string.Empty;
                        str += (bytes[0] + 2000);
                        str += "-" + bytes[1].ToString("D2");
                        str += "-" + bytes[2].ToString("D2");
                        str += "" + " " + bytes[3].ToString("D2");
                        str += ":" + bytes[4].ToString("D2");
                        str += ":" + bytes[5].ToString("D2");
                        BmsInstance.BMSTime = str;
                        // The success flag is raised for one second on a background task; each
                        // flash like this has its own task, so two close replies can overlap their
                        // on and off writes.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xD0:  //写参数
                    // Write acknowledgement, step 1 of 15. A nonzero num clears ShowExecuting and
                    // shows the error flag for two seconds. ReadStatu is set to the step text
                    // whether or not num signals an error.
                    if ((_rpack).Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:     //读参数
                    // Read reply, step 1 of 15, for the first FormCfg1 entry. The same error
                    // handling as the write acknowledgement runs before parsing.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        // Layout: enable byte (any nonzero value means enabled), then warning,
                        // protect and recovery values as 16-bit numbers divided by 1000 with three
                        // decimals, then a delay byte times 100.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // For example bytes 0x0E, 0x10 give 3600, shown as "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)tempValue1 / 1000, 3).ToString("F3"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)tempValue2 / 1000, 3).ToString("F3"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)tempValue3 / 1000, 3).ToString("F3"));
                        var tempValue4 = bytes[index++];
                        // A delay byte of 20 is stored as "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tempValue4 * 100).ToString());
                    }
                    break;
                case 0xD2:  //单体过压
                    // Write acknowledgement shown as step 2 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3:
                    // Read reply, step 2 of 15, same layout as 0xD1 but filling FormCfg1[1].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)tempValue1 / 1000, 3).ToString("F3"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)tempValue2 / 1000, 3).ToString("F3"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)tempValue3 / 1000, 3).ToString("F3"));
                        var tempValue4 = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((tempValue4 * 100).ToString());
                    }
                    break;
                case 0xD4:  //总体欠压
                    // Write acknowledgement shown as step 4 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5:
                    // Read reply shown as step 4 of 15; same layout as 0xD1, filling FormCfg1[2].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0x00;

                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)tempValue1 / 1000, 3).ToString("F3"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)tempValue2 / 1000, 3).ToString("F3"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)tempValue3 / 1000, 3).ToString("F3"));
                        var tempValue4 = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tempValue4 * 100).ToString());
                    }
                    break;
                case 0xD6:
                    // Write acknowledgement shown as step 3 of 15, although its command code comes
                    // after 0xD4.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7:
                    // Read reply shown as step 3 of 15, same layout, filling FormCfg1[3].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)tempValue1 / 1000, 3).ToString("F3"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)tempValue2 / 1000, 3).ToString("F3"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)tempValue3 / 1000, 3).ToString("F3"));
                        var tempValue4 = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tempValue4 * 100).ToString());
                    }
                    break;
                case 0xD8:
                    // Write acknowledgement shown as step 5 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9:
                    // Read reply, step 5 of 15, for BmsCfgs[0]. The two 16-bit values are passed
                    // unscaled; only the delay byte is multiplied by 100.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tempValue1);
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(tempValue2);
                        var tempValue3 = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(tempValue3 * 100);
                    }
                    break;
                case 0xDA:  //充电过流
                    // Write acknowledgement shown as step 6 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB:
                    // Read reply, step 6 of 15, for BmsCfgs[2]. The two thresholds are read as
                    // signed 16-bit values and stored as their magnitude.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0x00;
                        // For example bytes 0xFF, 0x38 read as -200 and are stored as 200.
                        Int16 tempValue1 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tempValue1));
                        Int16 tempValue2 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tempValue2));
                        var tempValue3 = bytes[index++];
                        // The delay byte is multiplied by 100 here too.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tempValue3 * 100);
                    }
                    break;

                case 0xDC:
                    // Write acknowledgement shown as step 9 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD:
                    // Read reply, step 9 of 15, carrying two temperature threshold sets. The first
                    // three values go to FormCfg2[0]; the next three go to FormCfg2[2].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Temperatures are divided by 10, rounded to two decimals and offset by
                        // 273: a raw 2980 becomes 298.0 - 273 = "25.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)tempValue1 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)tempValue2 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)tempValue3 / 10, 2) - 273.0).ToString("F2"));

                        //Temp2设置
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        // The second set has no enable byte of its own; FormCfg2[2] takes
                        // FormCfg2[0]'s enable flag, and reading continues right after the first
                        // three values.
                        UInt16 tempValue4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)tempValue4 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)tempValue5 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)tempValue6 / 10, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    // Write acknowledgement shown as step 10 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    // Read reply, step 10 of 15, same two-set temperature layout as 0xDD, filling
                    // FormCfg2[1] and then FormCfg2[3].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)tempValue1 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)tempValue2 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)tempValue3 / 10, 2) - 273.0).ToString("F2"));

                        //Temp2设置
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 tempValue4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)tempValue4 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)tempValue5 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)tempValue6 / 10, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    // Write acknowledgement shown as step 7 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3:
                    // Read reply, step 7 of 15, with no enable byte: a signed 16-bit value stored
                    // as its magnitude, then a byte multiplied by 25, both into BmsCfgs[2].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        Int16 tempValue1 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tempValue1));
                        var tempValue2 = bytes[index++];
                        // A byte of 4 is stored as 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tempValue2 * 25);
                    }
                    break;
                case 0xE4:
                    // Write acknowledgement shown as step 11 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    // Read reply, step 11 of 15, with a single byte at offset 0 multiplied by 25
                    // into BmsCfgs[2].Configs[5]; the index is not advanced because nothing else
                    // is read.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var tempValue2 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tempValue2 * 25);
                    }
                    break;

                case 0xA8:
                    // Write acknowledgement shown as step 13 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    // Read reply, step 13 of 15, with two 16-bit values for BmsCfgs[3]: the first
                    // is divided by 1000, the second is stored raw.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(tempValue3 / 1000.0);//UI电池包续航时长（小时）

                        UInt16 tempValue4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tempValue4);//UI电池包准空电容量百分比(%)

                    }
                    break;
                case 0xB5:
                    // Write acknowledgement shown as step 12 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    // Read reply, step 12 of 15, with two 16-bit values for BmsCfgs[3].Configs[0]
                    // and [1], scaled the same way as 0xA0.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(tempValue2 / 1000.0));//UI电池包静态续航
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tempValue3);//UI电池包循环次数
                    }
                    break;

                case 0xAE:  //充电过流
                    // Write acknowledgement shown as step 8 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    // Read reply, step 8 of 15, for BmsCfgs[1]. The first value is divided by
                    // 1000; the second value and the trailing byte are stored raw, without the
                    // ×100 used for delay bytes elsewhere.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(tempValue1 / 1000.0));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tempValue2);
                        var tempValue3 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tempValue3);
                    }
                    break;

                case 0xE0:
                    // Write acknowledgement shown as step 14 of 15.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1:
                    // Read reply, step 14 of 15, with one enable byte and three temperature
                    // thresholds for FormCfg2[4], using the /10 - 273 conversion.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)tempValue1 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)tempValue2 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)tempValue3 / 10, 2) - 273.0).ToString("F2"));

                    }
                    break;

                case 0xE6:
                    //写参数返回包
                    if (_rpack.Bytes != null)
                    {
                        // Final write acknowledgement. ShowExecuting is cleared whatever num
                        // holds, and ReadStatu is emptied so the step text disappears.
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7:
                    //读参数返回包
                    if (_rpack.Bytes != null)
                    {
                        // Final read reply: same clearing as 0xE6, then a two-set temperature
                        // block.
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if ((_rpack).num != 0)
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = string.Empty;

                        var bytes = _rpack.Bytes;
                        int index = 0;

                        // Order is reversed compared with 0xDD and 0xDF: the first set fills
                        // FormCfg2[6] and the second fills FormCfg2[5], which copies [6]'s enable
                        // flag.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0x00;
                        UInt16 tempValue1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)tempValue1 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)tempValue2 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)tempValue3 / 10, 2) - 273.0).ToString("F2"));

                        //Temp2设置
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 tempValue4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)tempValue4 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)tempValue5 / 10, 2) - 273.0).ToString("F2"));
                        UInt16 tempValue6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)tempValue6 / 10, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xA6:   //读电量管理参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Three 16-bit values, each multiplied by 10, go into SystemCfgs[5]; a raw
                        // 100 becomes 1000. A success flash follows.
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value * 10;
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:   //读电池包类型
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A single 16-bit value goes into SystemCfgs[3] unscaled, followed by a
                        // success flash.
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:   //读电池协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are required. Any other length sets all three
                        // protocol fields to -1 instead of reading partial data.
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
                case 0x71:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Address reply: byte 0 is the address.
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var tmp1 = bytes[index++];
                        // When BmsInstance.Adr is 0xFF, the returned address is written into the
                        // connection view's SelectAdr on the UI thread. Otherwise it goes into the
                        // address settings page in SystemCfgs[8].
                        if (BmsInstance.Adr == 0xFF)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectAdr = tmp1.ToString();
                            });
                        }
                        else
                        {
                            BmsInstance.SystemCfgs[8].Configs[0].SetValue = tmp1;
                            // The success flash is shown only when reading SetValue back after the
                            // assignment gives the same value.
                            if (BmsInstance.SystemCfgs[8].Configs[0].SetValue == tmp1)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero status with more than 25 bytes whose first byte is 229 is
                        // checked. The first 25 bytes are compared with table C: a match flashes
                        // success and anything else flashes the error. A nonzero num shows
                        // nothing.
                        if ((_rpack).num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 229)
                            {
                                byte[] C = { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                // Take plus SequenceEqual compare byte by byte, so all 25 bytes
                                // must match in order.
                                if (bytes.Take(25).SequenceEqual(C))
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

                default:
                    // Any other command code: a nonzero num shows the error flag for two seconds,
                    // zero shows success for one second. RestoreStatus runs in both branches, and
                    // ShowExecuting and ReadStatu are left as they are.
                    if (_rpack.Bytes != null)
                    {
                        if ((_rpack).num != 0)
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
