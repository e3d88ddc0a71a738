/*
 * Decodes each reply frame received over the RS232 link and pushes its contents into the shared
 * BmsInstance model, the GlobalMaster status and the TaskManager counters that the user interface
 * binds to. AnalyseData switches on the command byte. Live readings (0x42) and alarm flags (0x44)
 * fill the monitoring data of the selected pack. The D0 to E7, A0, A8, AE, AF, B5 and B6 replies
 * step through a 15-stage parameter read or write and fill FormCfg1, FormCfg2 and BmsCfgs. Changes
 * to bound collections are posted to the UI thread through MvvmLight's DispatcherHelper, and short
 * success, error or unsupported banners are shown by background tasks that set a flag, sleep and
 * clear it. The 0x42 reply has to come before 0x44, because alarm and balance flags are applied
 * only when the cell and temperature lists already have matching lengths.
 */
namespace LorlaTec.Protocols._232Protocol
{
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using Model.Monitoring;
    using Model.Setting;
    using LorlaTec.Abstract;
    using LorlaTec.Common;
    using LorlaTec.Interface;
    using LorlaTec.Model;
    using LorlaTec.Service;
    using LorlaTec.ViewModel.Monitoring;
    using Panuon.UI.Silver;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class OT055_GX_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one parsed reply. _rpack.cmd picks the case, and _rpack.Bytes carries the
        /// payload; almost every case does nothing when Bytes is null. In most cases _rpack.num
        /// acts as a result code: zero is taken as success and any other value flashes the error
        /// banner. Apart from the 0x68 case, nothing is thrown to the caller, because bad frames
        /// are either caught and logged or only counted in TaskManager.errIndex.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Most cases call GlobalMaster.RestoreStatus once a usable payload is present. The
            // 0x64, 0x66, 0x67, 0x68 and 0x80 cases do not call it. Instead they zero
            // TaskManager.communication for the pack chosen in SerialConnectViewModel and set
            // TaskManager.Analysed.
            switch (_rpack.cmd)
            {
                // The 0x63 reply is judged only by _rpack.num and never reads Bytes, so it is
                // handled even when the payload is null.
                case 0x63:  //设备重启
                    // A num of exactly 9 is the only value that counts as failure here and raises
                    // an error notice. Every other value, zero included, shows the one-second
                    // success flag.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates a UI element, so it is queued onto the dispatcher
                        // thread instead of running on the thread that is receiving serial data.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the flash pattern used throughout: a thread-pool task sets a
                        // bound flag, blocks for 1000 ms (success) or 2000 ms (error or
                        // unsupported), then clears it. Two flashes started within one window
                        // share the same flag, so the first task to wake clears it for both.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The protocol-version reply is accepted only when at least 20 bytes are present.
                // A shorter payload is ignored completely, and RestoreStatus is not called.
                case 0x00://协议版本号
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, not just the first 20 bytes.
                        // Every NUL and every space is then stripped, so padding inside the text
                        // is removed as well as padding at the end.
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");

                    }
                    break;
                // The first payload byte gives the number of packs that InitPACKS prepares. The
                // payload must therefore hold at least one byte, because an empty array throws at
                // Bytes[0].
                case 0x90:  //电池只数
                    if (_rpack.Bytes != null)
                    {
                        // InitPACKS runs before RestoreStatus, so the pack structures exist before
                        // the status is restored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // The live analog reply. It fills the MonitoringData entry of the selected pack
                // with totals, capacities, cell voltages and temperatures, after checking that the
                // cell voltages add up to roughly the reported pack voltage.
                case 0x42:  //打开连接
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the address and InfoLen from the
                        // frame. Only packs[0] is read here, even though the frame carries an
                        // address.
                        var pack = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                        // A null packs[0] means the decoder produced no pack. That case falls
                        // through to the else branch, which logs a length error and bumps
                        // errIndex.
                        if (pack != null && pack.packs[0]!=null)
                        {
                            double cellvotltagesum = 0;
                            // CurrentAdr is updated before the plausibility check, so a frame that
                            // is then rejected still changes the current address.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in pack.packs[0].SingleBatteryVoltages)
                            {
                                cellvotltagesum += item;
                            }
                            // Rejects the frame when the sum of the cell voltages is outside 80 to
                            // 120 percent of the reported pack voltage. Example: PackAllVoltage
                            // 52000 accepts sums from 41600 to 62400, so a cell sum of 40000 is
                            // dropped.
                            if (cellvotltagesum < pack.packs[0].PackAllVoltage * 0.8 || cellvotltagesum > pack.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // errIndex counts discarded frames; the 0x42 and 0x44 cases both
                                // increment it.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // This break leaves the whole switch, so none of the monitoring
                                // fields are touched for a rejected frame.
                                break;
                            }
                            // MonitoringData is indexed by SelectPack - 1, so SelectPack is
                            // one-based and must be at least 1. Voltages are divided by 1000 for
                            // display: a raw 52000 becomes 52.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[0].PackAllVoltage / 1000.0;
                            // Currents are divided by 100, so a raw 1500 becomes 15.00. The sign
                            // of SelectCurrent is later used by the 0x44 case to tell charging
                            // from discharging.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scales as the pack
                            // totals above: divided by 1000 and by 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pack.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pack.packs[0].AllRemainingCapacity;
                            // When BatteryNum is 0, the cell list and the max/min statistics keep
                            // their previous values.
                            if (pack.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection bound to the view, so
                                // it is cleared and refilled on the UI thread. This work runs
                                // later than the statements that follow it on this thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {

                                    // When a list already exists, the alarm and balance flags most
                                    // recently applied by 0x44 are copied out first, so that
                                    // rebuilding the list with fresh voltages does not lose them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> items = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            items.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                        {
                                            // The saved flags are reused only when the old list
                                            // was at least as long as the new cell count. Example:
                                            // 16 saved entries and 16 cells keeps every flag; 8
                                            // saved entries and 16 cells resets all 16 to Normal
                                            // and not balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i], pack.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.Normal, pack.packs[0].BatteryNum <= items.Count ? items[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // For the first fill, each cell is created with only its
                                        // one-based number and its voltage, so the
                                        // SingleBatteryVoltage constructor's defaults apply.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min are taken over the whole SingleBatteryVoltages
                                // array, not just the first BatteryNum entries. They are computed
                                // on the receiving thread, independently of the UI rebuild queued
                                // above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Min();
                                // The stored maximum is looked up again in the array, and 1 is
                                // added to give a one-based cell number. IndexOf returns the first
                                // match, so with voltages {3300, 3350, 3350} MaxSingleIndex is 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference is computed from the two values just stored.
                                // Example: max 3350 and min 3300 give 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures follow the same rebuild pattern as the cells, on the UI
                            // thread, keeping any alarm flags already present.
                            if (pack.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only the alarm is carried over for temperatures. Unlike the
                                    // cell list, each index is reused whenever it exists in the
                                    // old list.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are always treated as the MOS
                                            // and environment readings, and the earlier ones are
                                            // numbered from 1. With TemperatureNum 6 you get four
                                            // numbered headers, then MOS, then ENV; with
                                            // TemperatureNum 1 only the ENV entry is created.
                                            if (i < pack.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value is converted with (raw - 2730) × 0.1
                                                // and rounded to one decimal: 2980 becomes 25.0, and
                                                // 2630 becomes -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For the first fill, entries are built with the same
                                        // names and conversion as above, using the TemperatureInfo
                                        // constructor without an alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the entry of the selected pack
                            // once all scalar fields are set. The list contents may still be
                            // waiting on the dispatcher at this moment.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when packs[0] is null. The message says the length was
                            // wrong, and the frame is counted as an error without any monitoring
                            // field being touched.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // The alarm and status reply. It sets per-cell and per-sensor alarm flags, balance
                // flags, switch and MOS states, and the fault, protection and warning texts for
                // the selected pack.
                case 0x44:  //打开报警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The try block around the decoder turns any decoding or indexing
                            // exception in this case into a logged, counted discard.
                            var pack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            // This break inside the try leaves the switch; the catch is not
                            // involved.
                            if (pack == null||pack.packs[0]==null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // VAlarm takes the pack-voltage alarm value as decoded, with no
                            // scaling.
                            BmsInstance.VAlarm = pack.packs[0].PACKAllVoltage;

                            // The two equalisation bytes are expanded into one boolean per cell by
                            // BalancedStatus2Array. That array is indexed with the same i as
                            // SingleBatteryAlarms below.
                            bool[] balancedstatus = BalancedStatus2Array(new byte[] { pack.packs[0].EqualisationStates1, pack.packs[0].EqualisationStates2 });
                            // Alarm and balance flags are written only when the cell list built by
                            // 0x42 has exactly as many entries as the alarm array. Otherwise the
                            // cell flags are left untouched for this frame.
                            if (pack.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < pack.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedstatus[i];
                                }
                            }
                            // Temperature alarms use the same equal-length rule against the
                            // Temperatures list built by 0x42.
                            if (pack.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < pack.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Single bits are read out of the status bytes: bit 7 of
                            // ProtectStates2 sets FullyCharge, and bits 0 and 1 of ProtectStates3
                            // set the Bluetooth and Wi-Fi status.
                            BmsInstance.PackStates.FullyCharge = (pack.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (pack.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (pack.packs[0].ProtectStates3 & 0x02) == 0x02;

                            // In InstructionsStates, bit 1 is the charge MOS, bit 2 the discharge
                            // MOS, bit 7 the heater, bit 5 ACin and bit 0 Limit. Example: 0x26
                            // sets charge MOS, discharge MOS and ACin, and clears heater and
                            // Limit.
                            BmsInstance.PackStates.UpdateChargeMOSState((pack.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pack.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((pack.packs[0].InstructionsStates & 0x080) == 0x080);
                            BmsInstance.PackStates.ACin = (pack.packs[0].InstructionsStates & 0x020) == 0x020;
                            BmsInstance.PackStates.Limit = (pack.packs[0].InstructionsStates & 0x01) == 0x01;

                            // In ControlStates, bit 6 drives the system lock and bit 0 the beeper.
                            // Bits 5 and 4 are read inverted below, so a set bit turns the LED
                            // alarm and limit off.
                            BmsInstance.PackStates.UpdateSystemLockEnable((pack.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge are taken from the sign of the SelectCurrent
                            // stored by the last 0x42 reply, not from this frame. A current of
                            // exactly 0 clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm is enabled when bit 5 is clear. Example: ControlStates
                            // 0x20 gives LED alarm off, and 0x00 gives it on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pack.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((pack.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.packs[0].ControlStates & 0x01) == 0x01);

                            // The texts are stored per pack at SelectPack - 1. The fault text
                            // combines ErrStates, ErrStates2 and entries 13 and 14 of AlarmStates,
                            // so AlarmStates must hold at least 15 entries; a shorter array throws
                            // and lands in the catch.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.packs[0].ErrStates, pack.packs[0].ErrStates2, pack.packs[0].AlarmStates[13], pack.packs[0].AlarmStates[14]);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.packs[0].ProtectStates1, pack.packs[0].ProtectStates2);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.packs[0].AlarmStates1, pack.packs[0].AlarmStates2);

                            // The Current* properties mirror the texts of the selected pack, so
                            // the view shows the state of the pack that just reported.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus is a one-shot flag. Only the first successful 0x44
                            // after it is set copies the inverted bit 3 of ControlStates into
                            // system config "0x99_0809", and clearing it stops later frames from
                            // writing that config.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            // Any exception in this case, including an index beyond a decoded
                            // array, is logged when logging is enabled and counted in errIndex.
                            // RestoreStatus is skipped for such a frame.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                // The main software version is read from a fixed 20-byte field, so the payload
                // must hold at least 20 bytes. NULs and spaces are stripped before it is stored.
                case 0xC1: //主软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string ver = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver;

                    }
                    break;
                // The payload is split from the end: the last 10 bytes are the hardware version
                // and everything before them is the software version.
                case 0xc6:  //PACE和从机BMU
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int hardwareVersionlength = 10;
                        // Example: a 30-byte payload gives a software length of 20 (bytes 0 to 19)
                        // and hardware bytes 20 to 29. A payload shorter than 10 bytes gives a
                        // negative length, and the decode throws.
                        int softwareVersionlength = _rpack.Bytes.Length - hardwareVersionlength;
                        string softwareversion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionlength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softwareversion;
                        string hardwareversion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionlength, hardwareVersionlength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareversion;
                    }
                    break;
                // The first 20 characters go to BMSInfo. Anything after them goes to PACKInfo, and
                // PACKInfo is only updated when the payload reaches past character 20.
                case 0xC2:  //BMU和BMS
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Half of InfoLen is used as the number of payload characters to read.
                        // Example: InfoLen 80 gives 40 characters, 0 to 19 for BMSInfo and 20 to
                        // 39 for PACKInfo.
                        int infolen = _rpack.InfoLen / 2;
                        byte[] bms = new byte[20];
                        bool hasInfo = false;
                        int pmsLen = infolen - 20;
                        byte[] pms = new byte[Math.Max(pmsLen, 0)];
                        string softwareversion = string.Empty;
                        string hardwareversion = string.Empty;
                        // The loop walks one character at a time and sends each index to one of
                        // the two strings. For i of 20 or more, i - 20 is always below pmsLen, so
                        // every later character is kept.
                        for (int i = 0; i < infolen; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on every pass and one character is
                                // taken from it, so Bytes must hold at least infolen bytes or
                                // Substring throws.
                                string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                softwareversion += str;
                            }
                            else
                            {
                                hasInfo = true;
                                if (i - 20 < pmsLen)
                                {
                                    string info = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    hardwareversion += info;
                                }
                            }
                        }
                        softwareversion = softwareversion.Replace("\0", "").Replace(" ", "");
                        // hasInfo is set only when the loop reached index 20. Without that,
                        // PACKInfo keeps its previous value while BMSInfo is still overwritten.
                        if (hasInfo == true)
                        {
                            hardwareversion = hardwareversion.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = hardwareversion;
                        }
                        BmsInstance.BMSInfo = softwareversion;
                    }
                    break;
                // One record from the board recorder per frame. Each successful frame adds a row
                // to BoardData. An empty payload, a null payload or a decoding exception clears
                // IsReadBoardRecords, which ends the reading.
                case 0xA1:// 电池板记录仪
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A zero-length payload marks the end of the records, and the method
                        // returns at once.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            var bytes = _rpack.Bytes;
                            var data = new SinglePackData();
                            // Every record is tagged as pack 1, whatever address the frame
                            // carries.
                            data.PackNo = 1;

                            int p = 0;

                            //前6字节，年月日时分秒
                            string str = string.Empty;
                            // Six bytes form the timestamp: year offset by 2000, then month, day,
                            // hour, minute and second. Unlike the 0xB1 reply, these are not
                            // zero-padded, so a minute byte of 5 prints as "5".
                            str += (bytes[p++] + 2000).ToString();
                            str += "-";
                            str += bytes[p++].ToString();
                            str += "-";
                            str += bytes[p++].ToString();
                            str += " ";
                            str += bytes[p++].ToString();
                            str += ":";
                            str += bytes[p++].ToString();
                            str += ":";
                            str += (bytes[p++]).ToString();
                            data.DataTime = str;

                            // The row number is taken from the count of BoardData before the
                            // queued UI add. Two frames parsed before the dispatcher runs could
                            // therefore get the same number.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            // A count byte gives the number of cell voltages, and each voltage is
                            // a big-endian 16-bit value. Example: count 2 followed by 0C E4 0C DA
                            // gives 3300 and 3290.
                            int num = bytes[p++];   //从机单体电压数量
                            for (int i = 0; i < num; i++)
                            {
                                data.SingleBMSVoltages.Add((UInt16)((bytes[p++] << 8) + (bytes[p++])));
                            }

                            num = bytes[p++];   //从机温度数量
                            for (int i = 0; i < num; i++)
                            {
                                // Temperatures are big-endian and converted with (raw - 2730) /
                                // 10: 0B A4 (2980) gives 25.0. After them come a signed current
                                // divided by 100 (FF 38 gives -2.00), a voltage divided by 1000,
                                // and the remaining and full capacities each multiplied by 10.
                                var temperature = ((((UInt16)((bytes[p++] << 8) + (bytes[p++]))) - 2730) / 10.0); //-273℃）
                                data.Temperatures.Add(temperature);
                            }

                            //pack电流，放大100倍
                            data.Current = ((Int16)((bytes[p++] << 8) + bytes[p++])) / 100.0;

                            //pack总电压，放大1000倍
                            data.TotalVoltage = ((UInt16)((bytes[p++] << 8) + bytes[p++])) / 1000.0;

                            //pack剩余容量，使用时需要乘以10毫安时
                            data.RemainingCapacity = ((UInt16)((bytes[p++] << 8) + bytes[p++])) * 10;

                            //pack满充容量，处理过程与pack剩余容量相同
                            data.FullCapacity = ((UInt16)((bytes[p++] << 8) + bytes[p++])) * 10;

                            // SOC is remaining over full capacity times 100, rounded to a whole
                            // number and clamped to the range 0 to 100.
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;

                            // Nine single bytes close the record. They are read strictly in this
                            // order, and a frame that ends early throws into the catch, which
                            // stops the reading.
                            var err = bytes[p++];
                            var programA = bytes[p++];
                            var programB = bytes[p++];
                            var programC = bytes[p++];
                            var XorCheck = bytes[p++];
                            var startbyte = bytes[p++];
                            var commandbyte = bytes[p++];
                            var endbyte = bytes[p++];
                            var fanbyte = bytes[p++];

                            // Max and Min throw when the record had no cell voltages. That
                            // exception also lands in the catch and ends the reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The trailing bytes are passed to the same text builders that the
                            // 0x44 case uses, in the argument positions shown here. The last byte
                            // alone gives the record reason through GetStatusStr.
                            data.ErrMsg = GetFaultStr(programB, commandbyte, commandbyte, endbyte);
                            data.ProtectMsg = GetProtectStr(err, programA);
                            data.WarnningMsg = GetAlarmStr(programC, XorCheck);
                            data.RecordReason = GetStatusStr(fanbyte, 0);

                            // While isGenedSaveRecordsCloumn is false, each record sends
                            // "GenBoardColumn" with its cell and temperature counts, so the grid
                            // can build columns that match the record's width.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is added and "ScrollLast1" is sent together on the UI
                            // thread, so the scroll request follows the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding error ends the reading instead of being logged or
                            // counted, unlike the 0x42 and 0x44 cases.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        // A null payload ends the reading the same way an empty one does.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // The device clock is read from six bytes, and every field except the year is
                // zero-padded to two digits. Example: 5, 7, 9, 8, 3, 0 gives month "05", day "07",
                // time "09:08:03"… with seconds "00".
                case 0xB1:// 获取BMU时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var bytes = _rpack.Bytes;
                        string key = string.Empty;
                        // The year byte is stored as an offset and 2000 is added to it; the day
                        // and time bytes are used as they arrive.
                        key += (bytes[0] + 2000).ToString();
                        key += "-";
                        key += (bytes[1]).ToString("D2");
                        key += "-";
                        key += (bytes[2]).ToString("D2");
                        key += " ";
                        key += (bytes[3]).ToString("D2");
                        key += ":";
                        key += (bytes[4]).ToString("D2");
                        key += ":";
                        key += (bytes[5]).ToString("D2");

                        BmsInstance.BMSTime = key;
                        // The success flash is shown after BMSTime is set, whatever the value of
                        // num.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // This and the other write acknowledgements (D2, D4, D6, D8, DA, DC, DE, E2, E4,
                // A8, B5, AE, E0) only show an error flash for a nonzero num and advance the
                // "Writing (n/15)" progress text. Step numbers follow the sequence, not the
                // command values; D6 is step 3 and D4 is step 4.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero result also clears ShowExecuting inside the flash task. Even
                        // so, the progress text below still advances, so the sequence continues
                        // after a failed step.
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
                        // ReadStatu shows the localized "Writing" text with the step number
                        // appended. Example: step 1 reads as the resource string followed by
                        // "(1/15)".
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // This and the other read replies (D3, D5, D7, D9, DB, DD, DF, E3, E5, A0, B6, AF,
                // E1, E7) parse the payload even when num is nonzero. A failed read therefore
                // still writes whatever bytes are present into the configuration.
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;
                        // Layout for D1, D3, D5 and D7: an enable byte, three big-endian 16-bit
                        // thresholds (warning, protection, recovery), a delay byte, then a 16-bit
                        // value and a byte for BmsCfgs[4]. Any nonzero enable byte counts as
                        // enabled.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[pos++] == 0x00 ? false : true; //使能位
                        // Thresholds are divided by 1000 and shown with three decimals: 0D 48
                        // (3400) becomes "3.400".
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[pos++];
                        // The delay byte is multiplied by 100, so a byte of 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((value4 * 100).ToString());

                        double value;
                        // The two bytes are combined by GlobalMaster.ByteArray2Int and scaled by
                        // 0.001. The byte that follows is multiplied by 100. They go into
                        // Configs[0] and [1]; the D3, D5 and D7 replies use pairs 2–3, 4–5 and
                        // 6–7.
                        value = GlobalMaster.ByteArray2Int(new byte[]{ bytes[pos++], bytes[pos++] }) * 0.001;
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(value);
                        value = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 2.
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
                // Read reply for step 2. It has the same layout as D1 but fills FormCfg1[1] and
                // BmsCfgs[4].Configs[2] and [3].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;
                        // FormCfg1 entries 0 to 3 are filled by D1, D3, D5 and D7 in turn.
                        BmsInstance.FormCfg1[1].IsEnable = bytes[pos++] == 0x00 ? false : true;//使能位
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[pos++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((value4 * 100).ToString());

                        double value;
                        value = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.001;
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue(value);
                        value = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[4].Configs[3].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 4. In the progress sequence it comes after D6,
                // which is step 3.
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
                // Read reply for step 4. It fills FormCfg1[2] and BmsCfgs[4].Configs[4] and [5].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[pos++] == 0x00 ? false : true;//使能位
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[pos++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((value4 * 100).ToString());

                        double value;
                        value = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.001;
                        BmsInstance.BmsCfgs[4].Configs[4].SetValue(value);
                        value = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[4].Configs[5].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 3.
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
                // Read reply for step 3. It fills FormCfg1[3] and BmsCfgs[4].Configs[6] and [7].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[pos++] == 0x00 ? false : true;//使能位
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value1 / 1000.0, 3).ToString("F3"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                        byte value4 = bytes[pos++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((value4 * 100).ToString());

                        double value;
                        value = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.001;
                        BmsInstance.BmsCfgs[4].Configs[6].SetValue(value);
                        value = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[4].Configs[7].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8:  //主机限流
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
                // Read reply for step 5. Its values are not scaled like FormCfg1: the two 16-bit
                // values go into BmsCfgs[0] unchanged.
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        // Layout: an enable byte, two unsigned big-endian 16-bit values, a delay
                        // byte times 100, then a 16-bit value and a byte times 100 for
                        // BmsCfgs[4].Configs[8] and [9].
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[pos++] == 0x00 ? false : true;//使能位
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value1);
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
                        byte value3 = bytes[pos++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value3 * 100);

                        Int32 value;
                        // The ByteArray2Int result is cast to UInt16 before storing, so only its
                        // low 16 bits are kept.
                        value = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] });
                        BmsInstance.BmsCfgs[4].Configs[8].SetValue((UInt16)value);
                        value = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[4].Configs[9].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 6.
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
                // Read reply for step 6. It fills BmsCfgs[2] and BmsCfgs[4].Configs[10] and [11],
                // with the 16-bit fields read as signed values.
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = bytes[pos++] == 0x00 ? false : true;//使能位
                        // Signed values are stored as magnitudes: FF 9C is -100 as Int16 and is
                        // stored as 100. Math.Abs on -32768 (80 00) throws an OverflowException,
                        // which this case does not catch.
                        var value1 = (Int16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value1));
                        var value2 = (Int16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value2));
                        byte value3 = bytes[pos++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value3 * 100);

                        Int32 value;
                        value = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] });
                        // The combined value is first cut to Int16 and then made positive,
                        // matching the two fields above.
                        BmsInstance.BmsCfgs[4].Configs[10].SetValue(Math.Abs((Int16)value));
                        value = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[4].Configs[11].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 9.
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
                // Read reply for step 9. It fills the temperature rows FormCfg2[0] and [2], then
                // six entries of BmsCfgs[5]; the payload needs 21 bytes in all.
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        BmsInstance.FormCfg2[0].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        // Temperatures are stored in tenths of a kelvin: raw / 10 rounded to two
                        // places, minus 273, shown with two decimals. 0C 9E (3230) becomes
                        // "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies the enable flag of
                        // FormCfg2[0]. The next three thresholds still come from the payload.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //单体高温目前没有开放此项功能，设置为与放电温度一致
                        var value4 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                        var value5 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        var value6 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));

                        double cellvalue;
                        // BmsCfgs[5] entries 0 to 5 are filled in this order: a byte times 100, a
                        // byte times 100, two temperatures, and two more bytes times 100.
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[5].Configs[0].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[5].Configs[1].SetValue(cellvalue);
                        // Temperature entries use value × 0.1 - 273 without rounding, so 3230
                        // gives 50.0 here, as in the thresholds above.
                        cellvalue = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.1 - 273;
                        BmsInstance.BmsCfgs[5].Configs[2].SetValue(cellvalue);
                        cellvalue = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.1 - 273;
                        BmsInstance.BmsCfgs[5].Configs[3].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[5].Configs[4].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[5].Configs[5].SetValue(cellvalue);
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:  //充电温度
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
                // Read reply for step 10. It has the same layout as DD but fills FormCfg2[1] and
                // [3] and BmsCfgs[6].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        BmsInstance.FormCfg2[1].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[3] copies the enable flag of FormCfg2[1], in the same way
                        // FormCfg2[2] follows FormCfg2[0].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //单体高温目前没有开放此项功能，设置为与放电温度一致
                        var value4 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                        var value5 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        var value6 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));

                        double cellvalue;
                        cellvalue = bytes[pos++] * 100;
                        // BmsCfgs[6] entries 0 to 5 are filled in the same order and with the same
                        // scaling as BmsCfgs[5] in the DD reply.
                        BmsInstance.BmsCfgs[6].Configs[0].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[6].Configs[1].SetValue(cellvalue);
                        cellvalue = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.1 - 273;
                        BmsInstance.BmsCfgs[6].Configs[2].SetValue(cellvalue);
                        cellvalue = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.1 - 273;
                        BmsInstance.BmsCfgs[6].Configs[3].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[6].Configs[4].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[6].Configs[5].SetValue(cellvalue);
                    }
                    break;
                // Write acknowledgement for step 7.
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
                // Read reply for step 7. A signed 16-bit value and a byte go into
                // BmsCfgs[2].Configs[3] and [4].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        Int16 value16;
                        // The value is read as signed and stored as its magnitude, as in the DB
                        // reply.
                        value16 = (Int16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value16));
                        byte value3 = bytes[pos++];
                        // This byte is scaled by 25, not 100: a byte of 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value3 * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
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
                // Read reply for step 11. It carries a single byte, times 25, for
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        // Only the first byte is read, and pos is not advanced; any extra bytes
                        // are ignored.
                        byte value3 = bytes[pos];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(value3 * 25);
                    }
                    break;
                // Write acknowledgement for step 13.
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
                // Read reply for step 13. Two big-endian 16-bit values go into
                // BmsCfgs[3].Configs[2] and [3].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        UInt16 value16;
                        // The first value is divided by 1000 (3400 becomes 3.4) and the second is
                        // stored unscaled.
                        value16 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((value16 / 1000.0));
                        value16 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value16);
                    }
                    break;
                // Write acknowledgement for step 12.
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
                // Read reply for step 12. It has the same layout as A0 but fills
                // BmsCfgs[3].Configs[0] and [1].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        UInt16 value16;
                        value16 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((value16 / 1000.0));
                        value16 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value16);
                    }
                    break;
                // Write acknowledgement for step 8.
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
                // Read reply for step 8. Two 16-bit values and a byte go into
                // BmsCfgs[1].Configs[0] to [2].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        UInt16 value16;
                        value16 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((value16 / 1000.0));
                        value16 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value16);
                        // The trailing byte is stored as it arrives, without the ×100 scaling that
                        // other single bytes get.
                        var value32 = bytes[pos++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value32);
                    }
                    break;
                // Write acknowledgement for step 14.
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
                // Read reply for step 14. It fills FormCfg2[4] with an enable byte and three
                // temperatures, then BmsCfgs[5].Configs[6] to [8].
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
                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        BmsInstance.FormCfg2[4].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

                        double cellvalue;
                        // Here BmsCfgs[5] continues from entry 6: a byte times 100, a temperature
                        // as value × 0.1 - 273, and a byte times 100.
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[5].Configs[6].SetValue(cellvalue);
                        cellvalue = GlobalMaster.ByteArray2Int(new byte[] { bytes[pos++], bytes[pos++] }) * 0.1 - 273;
                        BmsInstance.BmsCfgs[5].Configs[7].SetValue(cellvalue);
                        cellvalue = bytes[pos++] * 100;
                        BmsInstance.BmsCfgs[5].Configs[8].SetValue(cellvalue);
                    }
                    break;
                // The final write acknowledgement. It closes the sequence by clearing
                // ShowExecuting and emptying the progress text, whatever num is.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is cleared here on the calling thread before num is
                        // checked, so the banner ends on success as well as on failure.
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
                        // An empty ReadStatu marks that no sequence is running.
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                // The final read reply. Like E6 it ends the sequence, then fills FormCfg2[6] and
                // [5].
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is already cleared at this point, so the error task below
                        // only needs to toggle ShowErr.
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
                        int pos = 0;

                        BmsInstance.FormCfg2[6].IsEnable = bytes[pos++] == 0x00 ? false : true;
                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                        var value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        var value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[5] copies the enable flag of FormCfg2[6]. Its three thresholds
                        // are still taken from the payload.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //放电停止温度没有开放此项功能，设置为与放电温度一致
                        var value4 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                        var value5 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        var value6 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three big-endian 16-bit values, each multiplied by 10, are assigned to the
                // SetValue property of SystemCfgs[5] entries 0 to 2. Example: 00 64 (100) becomes
                // 1000.
                case 0xA6:  // 打开系统配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value1 * 10;
                        UInt16 value2 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                        UInt16 value3 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single big-endian 16-bit value is stored unscaled in SystemCfgs[3].Configs[0],
                // followed by the success flash.
                case 0xED:  // 下载系统配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var bytes = _rpack.Bytes;
                        int pos = 0;

                        var value1 = (UInt16)((bytes[pos++] << 8) + (bytes[pos++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The communication-port reply must be exactly 3 bytes: CAN protocol, RS485
                // protocol and mode, in that order.
                case 0xEB:  // 打开通讯口设置列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var bytes = _rpack.Bytes;
                        int pos = 0;
                        // Any other length sets all three to -1, which stands for no valid
                        // setting, instead of leaving the old values.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[pos++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[pos++];
                            BmsInstance.ProtocolSetting.Mode = bytes[pos++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // The protocol-list reply holds a count byte and that many serial bytes for CAN,
                // then the same for RS485. Example: 02 01 05 01 03 gives CAN serials 1 and 5 and
                // RS485 serial 3.
                case 0x60:  //获取协议列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] data = _rpack.Bytes;
                        int p = 0;

                        // The counts are stored as sent, and the new items are appended to
                        // whatever the lists already hold.
                        var CANPROTOCOLNUMBER = data[p++];
                        BmsInstance.CANProtocolNumber = CANPROTOCOLNUMBER;
                        for (int i = 0; i < CANPROTOCOLNUMBER; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[p++]));
                        }

                        // The RS485 count is read at whatever position the CAN loop reached, so a
                        // wrong CAN count moves every later field.
                        var RS485PROTOCOLNUMBER = data[p++];
                        BmsInstance.RS485ProtocolNumber = RS485PROTOCOLNUMBER;
                        for (int i = 0; i < RS485PROTOCOLNUMBER; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[p++]));
                        }
                    }
                    break;
                // Protocol names for one list. Each entry is a serial byte followed by a
                // zero-terminated name, and the name is written onto the ProtocolItem that has a
                // matching serial.
                case 0x61:  //获取协议列表名称
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] data = _rpack.Bytes;
                        int p = 0;
                        string protocolName = string.Empty;
                        byte ProtocolNumber = data[p++];
                        // PACKCOMMAND holds bytes from the frame. Byte 0 being zero means the
                        // names are plain ASCII, byte 1 equal to 1 selects the RS485 list (any
                        // other value the CAN list), and byte 2 must equal the count in the
                        // payload.
                        bool asciiFlag = _rpack.PACKCOMMAND[0] == 0;
                        // When the payload count differs from PACKCOMMAND[2], the whole frame is
                        // ignored and no names are changed.
                        if (ProtocolNumber == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < ProtocolNumber; i++)
                            {
                                byte protocolNumber = data[p++];
                                string s = "";
                                if (asciiFlag)
                                {
                                    // In ASCII mode the name is read one byte at a time up to a
                                    // NUL or the end of the payload. The NUL is consumed, so p
                                    // then points at the next entry's serial byte.
                                    while (p < data.Length)
                                    {
                                        string str = System.Text.Encoding.ASCII.GetString(data, p++, 1);
                                        if (str == "\0")
                                        {
                                            break;
                                        }
                                        s += str;
                                    }
                                }
                                else
                                {
                                    List<byte> @byte = new List<byte>();
                                    while (p < data.Length)
                                    {
                                        byte b = data[p++];
                                        if (b == 0x00)
                                        {
                                            break;
                                        }
                                        @byte.Add(b);
                                    }

                                    // The hex text of the name bytes chooses the decoder. If the
                                    // first byte is E0 to EF, the text starts with "E" and UTF-8
                                    // is used; otherwise GB2312. Example: E4 B8 AD gives "E4B8AD",
                                    // so UTF-8 is used. An empty name decodes to an empty string.
                                    string s1 = BitConverter.ToString(@byte.ToArray()).Replace("-", "");
                                    if (s1.StartsWith("E"))
                                    {
                                        s = System.Text.Encoding.UTF8.GetString(@byte.ToArray());
                                    }
                                    else
                                    {
                                        s = System.Text.Encoding.GetEncoding("GB2312").GetString(@byte.ToArray());
                                    }
                                }

                                // A serial not found in the selected list is skipped silently, but
                                // its name bytes have still been consumed.
                                ProtocolItem item = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = s;
                                }
                            }
                        }
                    }
                    break;
                // The current port setting arrives as two protocol serials, CAN then RS485. Each
                // is turned into the position of the matching item in its list, which the UI uses
                // as the selection.
                case 0x62: //设置和获取通讯口设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] data = _rpack.Bytes;
                        int p = 0;

                        // Only a 2-byte payload is interpreted; any other length sets both
                        // protocols to -1.
                        if (data.Length == 2)
                        {
                            var CanProtocol = data[p++];
                            // Example: a CAN list with serials 1, 5, 7 and a received serial of 5
                            // gives CanProtocol 1. When no item matches, CanProtocol keeps its
                            // previous value.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CanProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var Rs485Protocol = data[p++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == Rs485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths, because this reply carries no mode
                            // byte; the 0xEB reply sets mode from its third byte.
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
                // The host work-state reply. After a status byte of 1, it carries the network
                // state, a MAC address and several length-prefixed text fields, all stored as
                // strings in SystemCfgs[8].
                case 0x64:  //获取主机工作状态
                    if (_rpack.Bytes != null)
                    {
                        // The communication counter is indexed by SelectPack of
                        // SerialConnectViewModel, not by BmsInstance.SelectPack, and Analysed
                        // marks the pending request as answered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            int p = 0;
                            // The first byte reads 1 for supported and 0 for unsupported; any
                            // other value shows the error flash.
                            if (data[p++] == 0x01)
                            {
                                switch (data[p++])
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
                                // Six bytes after the state byte are shown as uppercase hex
                                // without separators. Example: 00 1A 2B 3C 4D 5E becomes
                                // "001A2B3C4D5E".
                                var macaddress = new byte[6];
                                System.Array.Copy(_rpack.Bytes, p, macaddress, 0, 6);
                                string str = BitConverter.ToString(macaddress).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = str;
                                p += 6;
                                // The name, the password, the pack ID and the online number each
                                // consist of a length byte followed by that many ASCII bytes. p
                                // moves past each field so the next length byte is read in the
                                // right place.
                                var wifiNameLength = data[p++];
                                string name = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, p, wifiNameLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = name;
                                p += wifiNameLength;
                                var wifiPasswordLength = data[p++];
                                string pwd = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, p, wifiPasswordLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = pwd;
                                p += wifiPasswordLength;
                                var wifiStrength = data[p++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = wifiStrength.ToString();
                                // The signal strength sits between the password and the pack ID as
                                // one byte shown in decimal, with no length prefix.
                                var packID = data[p++];
                                string packNo = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, p, packID).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = packNo;
                                p += packID;
                                var onlineNumber = data[p++];
                                string number = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, p, onlineNumber).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = number;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (data[0] == 0x00)
                            {
                                // A status byte of 0 shows the unsupported flag for two seconds
                                // instead of the error flag.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                // The UID reply: after a status byte of 1 comes a length byte and that many ASCII
                // bytes, stored in SystemCfgs[9].Configs[0].
                case 0x66:  //UID号
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            int p = 0;
                            if (data[p++] == 0x01)
                            {
                                // Example: 01 03 'A' 'B' 'C' stores "ABC". Spaces and NULs are
                                // removed from the text before it is stored.
                                var packID = data[p++];
                                string packNo = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, p, packID).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = packNo;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (data[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                // The Bluetooth/Wi-Fi name reply has a fixed layout. Byte 5 is the status (0 for
                // success, 1 for unsupported), and bytes 3 and 4 form a big-endian code that says
                // which query is being answered.
                case 0x67:  //蓝牙WIFI设备名称
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            // Bytes up to index 5 must be present, and the 0x0F04 and 0x0F05 codes
                            // also read byte 8.
                            if (data[5] == 0x00)
                            {
                                // Example: bytes 3 and 4 of 0F 04 give 0x0F04. Any code not listed
                                // below shows the error flash.
                                switch ((data[3] << 8) + data[4])
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // A positive byte 8 is shown as a number with " dbm*(-1)"
                                        // appended: 65 becomes "65 dbm*(-1)". A zero sets an error
                                        // text in SystemCfgs[10] and flashes the error. 0x0F05
                                        // does the same for SystemCfgs[11].
                                        if (data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0x0F05:
                                        if (data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (data[5] == 0x01)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                // The pass-through reply. Bytes 2 and 3 select a parameter tab, byte 4 is the
                // result and bytes 5 and 6 give the info length. The data starts at byte 7 and is
                // written into DMParameter.
                case 0x68:  //背光打开
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // IsPassThrough is set and the timeout counter of the selected pack is
                            // zeroed, besides the usual communication reset.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] values = _rpack.Bytes;
                            // Zero in the result byte means success; for the 0x0581 tab the
                            // nonzero values 1 to 5 are turned into a text shown in the failure
                            // notice.
                            byte result = values[4];
                            string info = "";
                            // Both 16-bit fields are big-endian. Example: 00 14 gives an
                            // infoLength of 20, and a tabIndex of 05 02 selects 0x0502.
                            int infoLength = (values[5] << 8) | values[6];
                            int tabIndex = (values[2] << 8) | values[3];
                            switch (tabIndex)
                            {
                                // In the 0x0500 tab, bytes 7 to 12 and 14 to 18 are single status
                                // flags. Each flag compares against 1 to pick one of two localized
                                // texts; byte 8 is shown as a number and byte 13 is not read.
                                case 0x0500:
                                    BmsInstance.DMParameter.GpsSignal = values[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = values[8].ToString();
                                    BmsInstance.DMParameter.SimCard = values[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = values[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = values[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = values[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = values[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = values[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = values[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = values[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = values[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // The address and port are fixed-width fields of 40 bytes at
                                    // offset 7 and 6 bytes at offset 47. They are joined with ":"
                                    // as they arrive, padding included, and no length check is
                                    // made.
                                    string ip = System.Text.Encoding.ASCII.GetString(values, 7, 40) ?? "";
                                    string port = System.Text.Encoding.ASCII.GetString(values, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                    break;
                                case 0x0503:
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (values[7] << 8) | values[8];
                                    break;
                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = (values[7] << 8) | values[8];
                                    break;
                                case 0x0506:
                                    BmsInstance.DMParameter.ReadICCID = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    break;
                                case 0x050B:
                                    BmsInstance.DMParameter.ReadLoggingTime = values[7];
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    break;
                                case 0x050F:
                                    string ip1 = System.Text.Encoding.ASCII.GetString(values, 7, 40) ?? "";
                                    string port1 = System.Text.Encoding.ASCII.GetString(values, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = ip1 + ":" + port1;
                                    break;
                                case 0x0511:
                                    // Each reporting frequency is a 32-bit big-endian value.
                                    // Example: 00 00 01 2C gives 300.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (values[7] << 24) + (values[8] << 16) + (values[9] << 8) + values[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (values[11] << 24) + (values[12] << 16) + (values[13] << 8) + values[14];
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    break;
                                case 0x0581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = System.Text.Encoding.ASCII.GetString(values, 7, infoLength) ?? "";
                                    // info is set only on this tab; other tabs that fail show the
                                    // failure notice without any extra text.
                                    switch (result)
                                    {
                                        case 0:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 1:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 2:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 3:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 4:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 5:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;
                            }
                            // One success or failure notice is queued on the UI thread for every
                            // pass-through reply, after the tab fields have been written.
                            if (result == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Error);
                                });
                            }

                            // ShowExecuting is cleared on the calling thread, whatever the result.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // The catch rethrows at once, so any exception in this case reaches the
                        // caller of AnalyseData with its original stack trace.
                        throw;
                    }
                    break;
                // The MCU status reply: a clock-type byte, an abnormal-state byte and a big-endian
                // 16-bit operating time. Each is turned into a display string.
                case 0x80:  //时间设置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            int p = 0;
                            // A zero byte selects the first text ("external", then "normal"); any
                            // other value selects the second.
                            BmsInstance.MCUFreqClockType = data[p++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = data[p++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            // The operating time is shown in decimal with no unit: 01 F4 becomes
                            // "500".
                            ushort tmp = (ushort)((data[p++] << 8) + (data[p++]));
                            BmsInstance.InternalMCUOperatingTime = tmp.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Only a zero num with a payload longer than 25 bytes that starts with 0xE5 gives
                // any feedback; every other payload produces no flash.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            // Both the length check and the first-byte check must pass before the
                            // 25-byte comparison, so shorter payloads never reach Take(25).
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                byte[] reAdd = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes must match the fixed table exactly to count
                                // as success; any difference shows the error flash.
                                if (bytes.Take(25).SequenceEqual(reAdd))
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
                // Any command not listed above is treated as a plain acknowledgement. A nonzero
                // num flashes the error for two seconds and zero flashes success for one.
                // RestoreStatus runs either way.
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
