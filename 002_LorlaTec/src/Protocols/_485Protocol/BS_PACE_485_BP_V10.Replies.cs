/*
 * Decodes reply frames from a battery pack device on an RS485 link and folds them into shared
 * BmsInstance state. AnalyseData switches on the reply's command byte. Each case reads its payload
 * with a running cursor, mostly as big-endian 16-bit words, scales the raw numbers, and writes
 * them to monitoring data, pack status flags or configuration rows. Most accepted replies call
 * GlobalMaster.RestoreStatus; rejected monitoring replies instead optionally log and bump
 * TaskManager.errIndex. UI-bound collections are rebuilt through the dispatcher, success and error
 * indicators are raised briefly on thread-pool tasks, and alarm replies (0x44) map onto the cell
 * and temperature lists that an earlier analog reply (0x42) must have built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using static LorlaTec.Model.ResourceManager;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_BP_V10 : RS485Protocal
    {
        /// <summary>
        /// Consumes one parsed reply. cmd selects the case and Bytes holds the payload. num carries
        /// the device's result code, and the setting cases treat any non-zero value as failure. adr
        /// is the responding address and InfoLen the declared info length. Nothing is returned:
        /// every outcome is a side effect on BmsInstance, GlobalMaster, TaskManager or this
        /// object's own properties.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Every case first tests Bytes for null. A null payload reaches break with no state
            // change and no RestoreStatus. The one exception is 0xA1, which also clears
            // IsReadBoardRecords in that case.
            switch (_rpack.cmd)
            {
                #region 查询配置

                // Reply to the protocol query. Shorter or null payloads are ignored entirely,
                // without calling RestoreStatus.
                case 0x00://协议

                    // The 20-byte minimum applies only to this case; the 0xC1 case below decodes a
                    // fixed 20 bytes without this check.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();

                        // The whole payload is decoded as ASCII, and both NUL padding and spaces
                        // are stripped. For example, the bytes of "AB 1" followed by two zero
                        // bytes become "AB1".
                        string responseStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")
                            .Replace(" ", "");

                        BmsInstance.OldProtocol = responseStr;
                    }

                    break;

                // Group-count reply. Only the first byte is used, as the argument to InitPACKS. An
                // empty payload is ignored and leaves the current allocation alone.
                case 0x90://查询组数

                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // InitPACKS runs before RestoreStatus, so the new allocation is in place
                        // by the time the status is restored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        GlobalMaster.RestoreStatus();

                    }
                    break;
                #endregion

                #region 监控
                // Analog reply. It fills the selected pack's MonitoringData entry, but only after
                // a plausibility check on the cell sum.
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {
                        // NowPackAnalog parses the payload. Its second argument is true when the
                        // first PACKCOMMAND byte is 0xFF. Only packs[0] is consumed below, however
                        // many packs the reply holds.
                        PACKAnalog packinfo = NowPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        // A null result or an empty first pack falls to the else branch, which
                        // treats it as a length error.
                        if (packinfo != null && packinfo.packs[0] != null)
                        {
                            // Running sum of the raw per-cell values. It is used only for the
                            // plausibility check, stays in raw units, and is compared with the raw
                            // PackAllVoltage rather than the scaled one.
                            double TotalValue = 0.0f;
                            // CurrentAdr is updated before the check, so even a frame that is
                            // rejected below leaves its address here.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            
                            foreach (var item in packinfo.packs[0].SingleBatteryVoltages)
                            {
                                TotalValue += item;
                            }

                            // Rejects the frame when the cell sum falls outside 80% to 120% of the
                            // reported pack total. Example: PackAllVoltage 53000 gives a window of
                            // 42400 to 63600. Sixteen cells of 3300 sum to 52800 and pass; a frame
                            // whose cells sum to 30000 is dropped.
                            if (TotalValue < (double)packinfo.packs[0].PackAllVoltage * 0.8 || TotalValue > (double)packinfo.packs[0].PackAllVoltage * 1.2)
                            {
                                if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // The rejection counts against TaskManager.errIndex and returns
                                // from the whole method. No monitoring field,
                                // CurrentMonitoringData or RestoreStatus is touched for this
                                // frame.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // SelectPack is 1-based, hence the -1 on every MonitoringData index.
                            // The selected pack receives the data whatever adr says. Total voltage
                            // is divided by 1000, so raw 52800 becomes 52.8.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packinfo.packs[0].PackAllVoltage/1000.0;
                            // Current is divided by 100, so raw 1050 becomes 10.5. The sign of
                            // this stored value later drives the charge and discharge flags in the
                            // 0x44 case.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packinfo.packs[0].PackCurrent / 100.0;//电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packinfo.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packinfo.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packinfo.packs[0].Cycles;
                            // Remaining and full capacity are stored as delivered by the parser,
                            // without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packinfo.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packinfo.packs[0].PackFullyCapacity;
                            // Independent voltage and current use the same scales as the pack
                            // values: thousandths and hundredths.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)packinfo.packs[0].IndependentVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)packinfo.packs[0].IndependentCurrent / 100;
                            // Cell fields update only when the frame reports at least one cell.
                            // Otherwise the previous list and the previous extremes are kept.
                            if (packinfo.packs[0].BatteryNum > 0)
                            {
                                // CheckBeginInvokeOnUI runs the rebuild directly when already on
                                // the UI thread and otherwise queues it. The Max/Min lines after
                                // this block may therefore run before the list is rebuilt. The
                                // lambda captures packinfo, so a queued rebuild still sees this
                                // frame's values.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, its per-cell alarm and balance
                                    // states are snapshotted before clearing, so they survive the
                                    // rebuild. Those states are written by the 0x44 case.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> states = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> equalisation = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            states.Add(item.Alarm);
                                            equalisation.Add(item.IsBalanced);
                                        }

                                        // The list is cleared and refilled rather than updated in
                                        // place, so its length always follows the newest
                                        // BatteryNum.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        // Cells are numbered from 1. Snapshot states are reused
                                        // only if the old list had at least as many entries as the
                                        // new cell count; otherwise every cell restarts at alarm 0
                                        // and not balanced. Example: 16 old entries and 16 new
                                        // cells keep their states, while 15 old entries and 16 new
                                        // cells reset all 16.
                                        for (int i = 0; i < packinfo.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, packinfo.packs[0].SingleBatteryVoltages[i],
                                                     packinfo.packs[0].BatteryNum <= states.Count ? states[i] : 0,
                                                     packinfo.packs[0].BatteryNum <= equalisation.Count ? equalisation[i] : false,
                                                     false));
                                        }

                                    }
                                    else
                                    {
                                        // First frame for this pack: the list is built with the
                                        // constructor's default alarm and balance values.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packinfo.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, packinfo.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Extremes are taken over the whole SingleBatteryVoltages array,
                                // not just the first BatteryNum entries. They are written on the
                                // calling thread, outside the dispatcher.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packinfo.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packinfo.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so ties pick the lowest
                                // cell; the +1 matches the 1-based cell numbers. Example: [3300,
                                // 3350, 3290, 3350] gives max 3350 at cell 2, min 3290 at cell 3,
                                // and a difference of 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packinfo.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packinfo.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperature entries are rebuilt on the UI thread in the same way as
                            // the cell list, and only when the frame reports at least one sensor.
                            if (packinfo.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only alarm states are carried over for temperature entries,
                                    // matched by position.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> states = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            states.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < packinfo.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are labelled MOS and ENV; the
                                            // rest are numbered from 1. Example: TemperatureNum 6
                                            // gives sensors 1 to 4, then MOS at index 4 and ENV at
                                            // index 5. With TemperatureNum 1, only the ENV branch
                                            // matches, because i = 0 equals TemperatureNum - 1.
                                            if (i < packinfo.packs[0].TemperatureNum - 2)
                                            {
                                                // Each raw reading becomes (raw - 2730) * 0.1,
                                                // rounded to one decimal: 2980 gives 25.0 and 2630
                                                // gives -10.0. The alarm state is kept per entry
                                                // whenever the old list reached index i, unlike the
                                                // all-or-nothing rule for cells.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((double)packinfo.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), i < states.Count() ? states[i] : 0));
                                            }
                                            else if (i == packinfo.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)packinfo.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), i < states.Count() ? states[i] : 0));
                                            }
                                            else if (i == packinfo.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)packinfo.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), i < states.Count() ? states[i] : 0));
                                            }

                                        }
                                    }
                                    else
                                    {

                                        // No previous entries exist, so the same labelling and
                                        // conversion are used with the default alarm state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < packinfo.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packinfo.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((double)packinfo.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (i == packinfo.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)packinfo.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (i == packinfo.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)packinfo.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // Publishes the selected pack's record as the current one. The queued
                            // list rebuilds may still be pending on the UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // RestoreStatus is reached only for a frame that passed both the null
                            // check and the voltage plausibility check.
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // Parse failure path: optionally log, then count the error. Neither
                            // MonitoringData nor RestoreStatus is touched.
                            if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;

                // Alarm reply. It decodes per-cell and per-sensor alarms, balance flags, status
                // bits and the fault, protection and warning texts for the selected pack.
                case 0x44://告警
                    if (_rpack.Bytes != null)
                    {
                        // The whole decode runs inside the try block. Any exception from the
                        // PACKAlarms parse or from the state updates is optionally logged and
                        // counted in errIndex instead of propagating.
                        try
                        {

                        // PACKAlarms parses the payload for address adr with InfoLen. Only
                        // packs[0] is used below.
                        PACKAlarms pack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (pack == null || pack.packs[0] == null)
                        {
                            if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;


                        }
                        else
                        {
                            // VAlarm takes the pack-voltage alarm value directly from the parsed
                            // pack.
                            BmsInstance.VAlarm = pack.packs[0].PACKAllVoltage;


                            //均衡状态
                            bool[] bBalance = BalancedStatus2Array(new byte[] { pack.packs[0].EqualisationStates1, pack.packs[0].EqualisationStates2 });
                            // BalancedStatus2Array expands the two balance bytes into per-cell
                            // flags, which are read by cell index below. Alarms and flags are
                            // applied only when the list built by the 0x42 case has exactly as
                            // many entries as the alarm array. A mismatch, such as a 0x44 handled
                            // before the first 0x42 rebuild has run, leaves the list untouched.
                            if (pack.packs[0].SingleBatteryAlarms != null)
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < pack.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.packs[0].SingleBatteryAlarms[i];
                                        //均衡状态
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bBalance[i];
                                    }
                                }
                            }

                            if (pack.packs[0].TemperatureAlarms != null)
                            {
                                // Same count guard for temperature alarms. The MOS and ENV entries
                                // sit at the end of the list, so alarms map onto them by position.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < pack.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.packs[0].TemperatureAlarms[i];
                                    }
                                }
                            }

                            // Status bits: ProtectStates2 bit 7 marks full charge. In
                            // InstructionsStates, bit 1 is the charge MOS, bit 2 the discharge
                            // MOS, bit 7 the heater, bit 5 AC input and bit 0 the limit flag.
                            // Example: InstructionsStates 0x26 sets charge MOS, discharge MOS and
                            // ACin, and clears heater and Limit.
                            BmsInstance.PackStates.FullyCharge = (pack.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((pack.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pack.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((pack.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (pack.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (pack.packs[0].InstructionsStates & 0x01) == 0x01;
                            // ControlStates bit 6 feeds the passive current-limit flag directly,
                            // without inversion.
                            BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((pack.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last accepted 0x42 frame, not from this payload. A
                            // current of exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // ControlStates bits 5 and 4 are inverted: a set bit disables the LED
                            // alarm or the limit. Bit 0 enables the beeper. Example: ControlStates
                            // 0x21 gives LED alarm off, limit on and beeper on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((pack.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((pack.packs[0].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.packs[0].ControlStates & 0x01) == 0x01);


                            // Fault, protection and warning texts are stored per pack, again at
                            // SelectPack - 1, and then mirrored into the Current properties. The
                            // protection text takes InstructionsStates as its third input here;
                            // the 0xA1 record passes its BMS error byte in that slot.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.packs[0].ErrStates, pack.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.packs[0].ProtectStates1, pack.packs[0].ProtectStates2, pack.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.packs[0].AlarmStates1, pack.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus makes this a one-shot. Only the first alarm reply
                            // after the flag is set seeds system config "0x99_0809", from
                            // ControlStates bit 3 inverted. Later replies leave that setting
                            // alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pack.packs[0].ControlStates & 0x08) != 0x08;
                                DefaultStatus = false;
                            }

                            // RestoreStatus runs only when the parse produced a usable pack and
                            // every update above completed without throwing.
                            GlobalMaster.RestoreStatus();

                        }

                        }
                        catch (Exception e)
                        {
                            // Exceptions share the rejection path: optional log with the exception
                            // text, then errIndex++. RestoreStatus is not called.
                            if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #endregion

                #region System Configuration
                // Version reply. GetString checks the requested 20-byte range against the array
                // length, so the payload needs at least 20 bytes. Unlike 0x00, RestoreStatus runs
                // here before decoding.
                case 0xC1://协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        string responseStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.SoftWareVersion = responseStr;
                    }
                    break;

                // Machine-code reply. It splits the characters into a BMS code and an optional
                // pack code.
                case 0xC2://机器码
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Half of InfoLen is taken as the character count. The first 20 characters
                        // form the BMS code, and characters from index 20 on form the pack code.
                        // Example: InfoLen 80 gives len 40, so characters 0 to 19 go to BMSInfo
                        // and 20 to 39 to PACKInfo. InfoLen 40 gives len 20, and PACKInfo keeps
                        // its previous value.
                        int len = _rpack.InfoLen / 2;
                        byte[] bytes1 = new byte[20];
                        bool isLoadBMSInfo = false;
                        int length2 = len - 20;
                        byte[] bytes2 = new byte[Math.Max(length2, 0)];
                        string bmsstr = string.Empty;
                        string packstr = string.Empty;
                        // Each character is cut from an ASCII decode of the whole payload, so the
                        // payload must hold at least len bytes for Substring to succeed.
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsstr += str;
                            }
                            else
                            {
                                isLoadBMSInfo = true;
                                if (i - 20 < length2)
                                {
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstr += str;
                                }
                            }

                        }
                        // NUL padding and spaces are removed from the BMS code, as in the 0x00 and
                        // 0xC1 cases.
                        bmsstr = bmsstr.Replace("\0", "")
                        .Replace(" ", "");
                        // isLoadBMSInfo becomes true only when len exceeds 20, that is, when pack
                        // characters were present.
                        if (isLoadBMSInfo)
                        {
                            //pack机器码
                            packstr = packstr.Replace("\0", "")
                            .Replace(" ", "");
                            BmsInstance.PACKInfo = packstr;
                        }

                        //bms机器码
                        BmsInstance.BMSInfo = bmsstr;
                    }
                    break;

                #endregion

                #region 板卡记录
                // Board record reply. Each non-empty payload is one stored record, decoded and
                // appended to BoardData for the selected pack.
                case 0xA1://板卡遥测采集数据记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the record stream. IsReadBoardRecords
                        // is cleared and nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        // The record is read with a running cursor. A payload cut short throws
                        // IndexOutOfRangeException, which the catch turns into the end of reading.
                        try
                        {
                            byte[] response = _rpack.Bytes;
                            SinglePackData singlePackData = new SinglePackData();

                            // Records are tagged with the currently selected pack, not with adr.
                            singlePackData.PackNo = BmsInstance.SelectPack;

                            int cnt = 0;

                            #region 记录时间
                            string time = string.Empty;

                            // Six timestamp bytes: the year as an offset from 2000, then month,
                            // day, hour, minute and second. They are printed without zero padding,
                            // unlike the padded 0xB1 time.
                            time += (response[cnt++] + 2000).ToString();
                            time += "-";
                            time += response[cnt++].ToString();
                            time += "-";
                            time += response[cnt++].ToString();

                            time += " ";

                            time += response[cnt++].ToString();
                            time += ":";
                            time += response[cnt++].ToString();
                            time += ":";

                            time += response[cnt++].ToString();

                            singlePackData.DataTime = time;
                            #endregion

                            #region 索引
                            // Index is the 1-based position the record will take, computed from
                            // the count before the queued add runs.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                            #endregion

                            #region 单体电压
                            // A count byte precedes the cell words. (hi << 8) + lo relies on C#
                            // evaluating operands left to right, so the first cnt++ reads the high
                            // byte. Bytes 0x0C, 0xE4 give 3300.
                            int singlebatterNum = response[cnt++];
                            for (int i = 0; i < singlebatterNum; i++)
                            {
                                singlePackData.SingleBMSVoltages.Add((double)((response[cnt++] << 8) + response[cnt++]));
                            }
                            #endregion

                            #region 温度
                            // A temperature count byte follows, then words converted as (raw -
                            // 2730) / 10. Bytes 0x0B, 0xA4 (2980) give 25.0.
                            int tempNum = response[cnt++];
                            for (int i = 0; i < tempNum; i++)
                            {

                                double temp = (double)((response[cnt++] << 8) + response[cnt++] - 2730) / 10.0;
                                singlePackData.Temperatures.Add(temp);
                            }
                            #endregion

                            #region 电流
                            // The short cast makes the current signed. Bytes 0xFF, 0x38 are 65336,
                            // which becomes -200 and then -2.0; bytes 0x04, 0x1A (1050) give 10.5.
                            singlePackData.Current = (short)((response[cnt++] << 8) + response[cnt++]) / 100.0;
                            #endregion

                            #region 总压
                            // Unsigned total voltage in thousandths: bytes 0xCE, 0x40 (52800) give
                            // 52.8.
                            singlePackData.TotalVoltage = (ushort)((response[cnt++] << 8) + response[cnt++]) / 1000.0;
                            #endregion

                            #region 剩余容量
                            // Capacity words are multiplied by 10, so raw 1000 becomes 10000.
                            singlePackData.RemainingCapacity = (ushort)((response[cnt++] << 8) + response[cnt++]) * 10;
                            #endregion

                            #region 总容量
                            singlePackData.FullCapacity = (ushort)((response[cnt++] << 8) + response[cnt++]) * 10;
                            #endregion

                            #region Soc
                            // SOC is derived from the two capacities rather than read from the
                            // payload, then rounded to a whole percent and clamped into the range
                            // 0 to 100.
                            double soc = Math.Round((singlePackData.RemainingCapacity / singlePackData.FullCapacity) * 100.0, 0);
                            if (soc > 100.0)
                            {
                                soc = 100.0;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0.0;
                            }
                            singlePackData.SOC = soc;
                            #endregion

                            byte packPro1 = 0;
                            byte packPro2 = 0;
                            byte packErr1 = 0;
                            byte packWarn1 = 0;
                            byte packWarn2 = 0;

                            #region 包保护
                            // Five status bytes follow in fixed order: two protection bytes, one
                            // fault byte and two warning bytes.
                            packPro1 = response[cnt++];
                            packPro2 = response[cnt++];
                            #endregion

                            #region 包故障
                            packErr1 = response[cnt++];
                            #endregion

                            #region 包告警
                            packWarn1 = response[cnt++];
                            packWarn2 = response[cnt++];
                            #endregion


                            byte BmsErr = 0;

                            #region BMS故障
                            // The BMS error byte is optional. It is read only if at least one byte
                            // remains after the warnings; otherwise it stays 0.
                            if (response.Count() >= cnt + 1)
                            {
                                BmsErr = response[cnt++];
                            }
                            #endregion

                            #region 记录数据

                            // Max and Min over an empty cell list throw InvalidOperationException,
                            // which also ends reading through the catch.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            // The fault text uses only the single pack fault byte, with 0 supplied
                            // for the second fault input.
                            singlePackData.ErrMsg = GetFaultStr(packErr1, 0);
                            singlePackData.ProtectMsg = GetProtectStr(packPro1, packPro2, BmsErr);
                            singlePackData.WarnningMsg = GetAlarmStr(packWarn1, packWarn2);

                            #endregion

                            // Column generation is requested with this record's cell and
                            // temperature counts whenever the flag is false. This handler never
                            // sets the flag, so the message repeats until something else does.
                            if(!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }
                            //添加记录
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The add and the ScrollLast1 message run on the UI thread in that
                                // order, so a listener scrolling to the end sees the new record.
                                BmsInstance.BoardData.Add(singlePackData);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });


                        }
                        catch (Exception e)
                        {
                            // Any exception while parsing ends the read session, and the partial
                            // record is discarded.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the read session.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion

                #region 系统之间
                // System time reply. It formats six bytes into a timestamp string.
                case 0xB1://系统时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] response = _rpack.Bytes;
                        string time = string.Empty;
                        // Fields are year offset from 2000, then month, day, hour, minute and
                        // second. All but the year are padded to two digits with "D2", so a month
                        // byte of 3 prints as "03".
                        time += (response[0] + 2000).ToString();
                        time += "-";
                        time += response[1].ToString("D2");
                        time += "-";
                        time += response[2].ToString("D2");

                        time += " ";

                        time += response[3].ToString("D2");
                        time += ":";
                        time += response[4].ToString("D2");
                        time += ":";

                        time += response[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // ShowSuccess is raised for about one second on a thread-pool task. The
                        // Sleep blocks that pool thread, not the caller.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 保护设置
                // Protection-setting replies come in pairs: the even command acknowledges a write
                // and the odd one carries read-back values. Each reports progress through
                // ReadStatu as a step out of 15. A non-zero num hides the executing indicator and
                // flashes the error indicator for about two seconds.
                case 0xD0://一级欠压保护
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
                        // Step numbers follow the sequence, not the command order. D0/D1 is step
                        // 1, D2/D3 step 2, D6/D7 step 3, D4/D5 step 4, D8/D9 step 5 and DA/DB step
                        // 6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;

                case 0xD1://一级欠压保护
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
                        // The read-back is parsed even when num is non-zero. Its layout is an
                        // enable byte, three big-endian words for warning, protect and recovery,
                        // then one delay byte.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] response = _rpack.Bytes;


                        int cnt = 0;
                        BmsInstance.FormCfg1[0].IsEnable = response[cnt++] != 0;
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        // Words are divided by 1000 and printed with three decimals: bytes 0x0A,
                        // 0x8C (2700) give "2.700".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        byte value3 = response[cnt++];
                        // The delay byte is multiplied by 100, so 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((value3 * 100).ToString());
                    }
                    break;

                // Write acknowledgement for the pair whose read-back lands in FormCfg1[1],
                // progress step 2.
                case 0xD2://一级过压保护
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

                case 0xD3://一级过压保护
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
                        // Read-back for step 2, with the same layout as D1, landing in
                        // FormCfg1[1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] response = _rpack.Bytes;


                        int cnt = 0;
                        BmsInstance.FormCfg1[1].IsEnable = response[cnt++] != 0;
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        byte value3 = response[cnt++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((value3 * 100).ToString());
                    }
                    break;

                // Write acknowledgement for the pair whose read-back fills FormCfg1[2]. It reports
                // step 4 although its command sits before D6.
                case 0xD4://二级欠压保护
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

                case 0xD5://二级欠压保护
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // Same layout as D1, landing in FormCfg1[2] as step 4.
                        BmsInstance.FormCfg1[2].IsEnable = response[cnt++] != 0;
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        byte value3 = response[cnt++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((value3 * 100).ToString());
                    }
                    break;

                // Write acknowledgement reported as step 3, so D6 precedes D4 in the progress
                // count.
                case 0xD6://二级过压保护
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

                case 0xD7://二级过压保护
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
                        byte[] response = _rpack.Bytes;


                        int cnt = 0;
                        // Same layout as D1, landing in FormCfg1[3] as step 3.
                        BmsInstance.FormCfg1[3].IsEnable = response[cnt++] != 0;
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        byte value3 = response[cnt++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((value3 * 100).ToString());
                    }
                    break;

                // Write acknowledgement for step 5, paired with the D9 read-back into BmsCfgs[0].
                case 0xD8://过压保护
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

                case 0xD9://过压保护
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // Same enable-plus-words layout, but the words are stored raw into
                        // BmsCfgs[0]. Only the delay byte is scaled, by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = response[cnt++] != 0;
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value1);
                        byte value2 = response[cnt++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value2 * 100);
                    }
                    break;

                // Write acknowledgement for step 6, paired with the DB read-back into BmsCfgs[2].
                case 0xDA://过压保护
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

                case 0xDB://过压保护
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = response[cnt++] != 0;
                        // Words are read as signed 16-bit and stored as magnitudes: bytes 0xFF,
                        // 0x9C are -100 and become 100.
                        short value = (short)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                        short value1 = (short)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value1));
                        byte value2 = response[cnt++];
                        // As in D9, the delay byte is scaled by 100 before storing.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value2 * 100);
                    }
                    break;

                // Write acknowledgement for step 9, paired with DD.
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
                        byte[] response = _rpack.Bytes;


                        int cnt = 0;
                        // One enable byte covers two rows: FormCfg2[0] takes the first three
                        // words, and FormCfg2[2] copies its enable flag and takes the next three.
                        // Each word becomes raw/10, rounded to two decimals, minus 273, printed as
                        // F2; raw 3230 gives "50.00".
                        BmsInstance.FormCfg2[0].IsEnable = response[cnt++] != 0;
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(((double)value1 / 10), 2) - 273).ToString("F2"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(((double)value2 / 10), 2) - 273).ToString("F2"));
                        ushort value3 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(((double)value3 / 10), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort value4 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(((double)value4 / 10), 2) - 273).ToString("F2"));
                        ushort value5 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(((double)value5 / 10), 2) - 273).ToString("F2"));
                        ushort value6 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(((double)value6 / 10), 2) - 273).ToString("F2"));
                    }
                    break;

                // Write acknowledgement for step 10, paired with DF.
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // Same shared-enable layout as DD, filling FormCfg2[1] and then
                        // FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = response[cnt++] != 0;
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(((double)value1 / 10), 2) - 273).ToString("F2"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(((double)value2 / 10), 2) - 273).ToString("F2"));
                        ushort value3 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(((double)value3 / 10), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort value4 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(((double)value4 / 10), 2) - 273).ToString("F2"));
                        ushort value5 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(((double)value5 / 10), 2) - 273).ToString("F2"));
                        ushort value6 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(((double)value6 / 10), 2) - 273).ToString("F2"));
                    }
                    break;

                // Write acknowledgement for step 7, paired with E3.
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // There is no enable byte here. A signed word is stored as its magnitude
                        // in BmsCfgs[2].Configs[3], then a byte scaled by 25 goes to Configs[4],
                        // so 4 becomes 100.
                        short value = (short)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                        byte value1 = response[cnt++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value1 * 25);
                    }
                    break;

                // Write acknowledgement for step 11, paired with E5.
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // A single byte scaled by 25 goes into Configs[5], so 6 becomes 150. The
                        // cursor is not advanced because nothing follows.
                        byte value = response[cnt];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
                    }
                    break;

                // Write acknowledgement for step 13, paired with the A0 read-back.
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // BmsCfgs[3]: the first word is in thousandths as a double (1500 gives
                        // 1.5), and the second word is stored raw.
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)value / 1000);
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value1);
                    }
                    break;

                // Write acknowledgement for step 12, paired with B6.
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // Same two-word layout as A0, filling Configs[0] and Configs[1] of
                        // BmsCfgs[3].
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)value / 1000);
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value1);
                    }
                    break;

                // Write acknowledgement for step 8, paired with the AF read-back.
                case 0xAE://切换充放切换控制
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

                case 0xAF://切换充放切换控制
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
                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // BmsCfgs[1]: a word in thousandths, a raw word, then a raw byte. Unlike
                        // in D9 and DB, that byte is not scaled.
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)value / 1000);
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value1);
                        byte value2 = response[cnt++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value2);
                    }
                    break;

                // Write acknowledgement for step 14, paired with E1.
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
                        byte[] response = _rpack.Bytes;



                        int cnt = 0;
                        // A single row: the enable byte and three words, with the same temperature
                        // conversion as DD, go to FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = response[cnt++] != 0;
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(((double)value / 10), 2) - 273).ToString("F2"));
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(((double)value1 / 10), 2) - 273).ToString("F2"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(((double)value2 / 10), 2) - 273).ToString("F2"));
                    }
                    break;

                // Final write acknowledgement. ShowExecuting is cleared on the calling thread
                // whatever num says, and ReadStatu is emptied to end the progress text.
                case 0xE6:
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
                    }
                    break;

                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] response = _rpack.Bytes;
                        // As with E6, the executing indicator is cleared before the error check,
                        // ending the sequence on this read-back.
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
                        int cnt = 0;
                        // The enable byte and the first three words go to FormCfg2[6]. FormCfg2[5]
                        // shares the enable flag and takes the next three, in the reverse row
                        // order of DD and DF.
                        BmsInstance.FormCfg2[6].IsEnable = response[cnt++] != 0;
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(((double)value1 / 10), 2) - 273).ToString("F2"));
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(((double)value2 / 10), 2) - 273).ToString("F2"));
                        ushort value3 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(((double)value3 / 10), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort value4 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(((double)value4 / 10), 2) - 273).ToString("F2"));
                        ushort value5 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(((double)value5 / 10), 2) - 273).ToString("F2"));
                        ushort value6 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(((double)value6 / 10), 2) - 273).ToString("F2"));
                    }
                    break;

                case 0xA6://模组热管理系统
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // Three words multiplied by 10 go into SystemCfgs[5] through the SetValue
                        // property, followed by a one-second success flash. num is not checked
                        // here.
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                        ushort value1 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value1 * 10;
                        ushort value2 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value2 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xED://模组SOC校准
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        // A single raw word goes into SystemCfgs[3], then a one-second success
                        // flash.
                        ushort value = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xF3://配置读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] response = _rpack.Bytes;

                        int cnt = 0;
                        string value = response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = value;
                        // Six bytes are printed as uppercase two-digit hex joined by colons, so
                        // 0x0A becomes "0A".
                        string value1 = response[cnt++].ToString("X2") + ":" + response[cnt++].ToString("X2") + ":" + response[cnt++].ToString("X2") + ":" + response[cnt++].ToString("X2") + ":" + response[cnt++].ToString("X2") + ":" + response[cnt++].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = value1;
                        string value2 = response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = value2;
                        string value3 = response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = value3;
                        string value4 = response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value4;
                        // A big-endian word is stored as decimal text, so bytes 0x01, 0xF4 give
                        // "500".
                        ushort value5 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = value5.ToString();

                        // The last dotted group and the final word go to SystemCfgs[9] rather than
                        // SystemCfgs[8].
                        string value6 = response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString() + "." + response[cnt++].ToString();
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = value6;
                        ushort value7 = (ushort)((response[cnt++] << 8) + response[cnt++]);
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = value7.ToString();


                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Handled only when num is 0 and the payload is non-empty. The first byte then
                // selects the sub-reply.
                case 0xFF://陀螺仪主动防盗
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            byte[] response = _rpack.Bytes;
                            switch (response[0])
                            {
                                case 0xE5:
                                    // The threshold is one byte. Each state byte equal to 1 reads
                                    // as "Enable"; any other value reads as "Disable".
                                    GyroscopeAntiTheftThreshold = response[1];
                                    GyroscopeAntiTheftEnableState = response[2] == 1 ? "Enable" : "Disable";
                                    GyroscopeAntiTheftProtectedState = response[3] == 1 ? "Enable" : "Disable";
                                    break;
                                case 0xEF:
                                    // Here the threshold is a big-endian word (bytes 0x01, 0x2C
                                    // give 300), so the state bytes shift to indexes 3 and 4.
                                    CommunicationAntiTheftThreshold = (response[1] << 8) + response[2];
                                    CommunicationAntiTheftEnableState = response[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = response[4] == 1 ? "Enable" : "Disable";
                                    break;

                                default:
                                    // Any other leading byte is passed to GlobalMaster.Jiami only
                                    // when the payload is exactly six bytes long, and the result
                                    // is stored in RandomChar.
                                    if (response.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(response).ToArray();
                                    }
                                    break;
                            }

                        }
                    }
                    break;
                #endregion

                #region 异常处理

                // Any other command with a payload is treated as a plain acknowledgement.
                // RestoreStatus runs, followed by a two-second error flash for a non-zero num or a
                // one-second success flash otherwise. A null payload is ignored.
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
                #endregion

            }
        }

    }
}
