/*
 * Decodes reply frames from a battery management unit on the RS232 link and writes their contents
 * into the shared BmsInstance model, the TaskManager polling counters and short-lived UI flags.
 * AnalyseData switches on the frame's command byte. Live-data replies (0x42 measurements, 0x44
 * alarm and state bits) fill the selected pack's MonitoringData slot, and identification replies
 * fill version and info strings. The paired 0xD0–0xE7, 0xA0/0xA8, 0xAE/0xAF and 0xB5/0xB6 replies
 * drive a stepped parameter read or write shown as "n/15" progress, and 0x60–0x62 and 0xEB fill
 * the protocol lists and selection. Most handled replies reset the TaskManager counters for the
 * selected pack, which tells the poller its request was answered; UI-bound collections change
 * through the dispatcher, while flags are raised on a thread-pool task that sleeps and clears
 * them.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Interface;
using Panuon.UI.Silver;
using LorlaTec.Model.Monitoring;
using System.Windows.Media.Media3D;
using System.Windows;
using LorlaTec.Service;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V22 : RS232Protocal
    {
        /// <summary>
        /// Expects _rpack already framed: cmd selects the case, num carries the reply status (the
        /// parameter cases and default treat non-zero as failure), Bytes is the payload, and adr
        /// and InfoLen go to the parsers. Apart from 0x63, which reads only num, and 0xA1, which
        /// ends the board-record read, a null payload makes a case do nothing.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Two different SelectPack values are used below. SerialConnectViewModel.SelectPack
            // indexes the TaskManager arrays as it stands, while BmsInstance.SelectPack is taken
            // minus one to index MonitoringData and the per-pack state arrays, so pack 1 lands in
            // slot 0 there.
            switch (_rpack.cmd)
            {
                // Reply to a configuration upgrade. Both outcomes call GlobalMaster.RestoreStatus
                // first; a num of 9 is shown as a fault notice, and any other num raises the
                // success flag for one second. The TaskManager counters are not touched here.
                case 0x63:
                    //配置升级
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show builds UI, so it is posted to the dispatcher instead of
                        // running on whatever thread delivered the frame.
                        DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        }));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised and cleared on a thread-pool task so that the
                        // one-second Sleep does not hold up frame analysis; the same pattern with
                        // 2000 ms is used for ShowErr throughout this method.
                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                // Taken only when the payload has at least 20 bytes. The whole payload, not just
                // the first 20 bytes, is decoded as ASCII and every NUL and space character is
                // removed before it is stored.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // The pack count arrives in the first payload byte and is handed to InitPACKS
                // before the poll counters are cleared. Unlike most replies, TimeOutTimes is left
                // as it was here.
                case 0x90:
                    //获取pack数量
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Zeroing communication for the pack and setting Analysed marks the
                        // outstanding request as answered; the same pair, usually with
                        // TimeOutTimes zeroed too, recurs in nearly every case below.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                // Live measurements of one pack. PACKAnalog parses the payload with adr and
                // InfoLen and only packs[0] is used. A frame is accepted only if its cell voltages
                // sum to within 80% to 120% of the reported pack voltage; otherwise it is logged
                // when logging is on, counted in errIndex, and the poll counters stay as they
                // were.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        var packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // Example: a PackAllVoltage of 52000 gives an accepted window of 41600
                            // to 62400, so sixteen cells of 3250 (sum 52000) pass, while a frame
                            // whose cell values all came back as 0 (sum 0) is dropped.
                            double cellVoltageSum = 0;
                            // CurrentAdr is recorded as soon as the frame parses, so it changes
                            // even when the voltage check below then rejects the frame.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var cellVoltage in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                cellVoltageSum += cellVoltage;
                            }
                            if (cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + packAnalog.packs[0].PackAllVoltage.ToString() + "单体电压:" + cellVoltageSum.ToString() + ",丢弃");
                                // errIndex counts rejected 0x42 and 0x44 frames; it is only
                                // incremented in this method.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                            else
                            {
                                // Raw fields are scaled on the way in: voltages are divided by
                                // 1000 and currents by 100, so a PackAllVoltage of 52000 becomes
                                // 52.0 and a PackCurrent of 1500 becomes 15.0.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and both capacities are copied without
                                // scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                                // Cell rows and the min/max figures are only refreshed when the
                                // frame reports at least one cell; with a count of 0 the previous
                                // rows and values stay on screen.
                                if (packAnalog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is a UI-bound ObservableCollection, so
                                    // clearing and refilling it is posted to the dispatcher rather
                                    // than done on the calling thread.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // When rows already exist, their Alarm and IsBalanced
                                        // values are copied out first, so a 0x42 refresh does not
                                        // wipe what the last 0x44 reply set.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                            foreach (var singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                oldAlarms.Add(singleBattery.Alarm);
                                                oldBalanced.Add(singleBattery.IsBalanced);
                                            }
                                            // The list is cleared and rebuilt rather than updated
                                            // in place, so its length always follows the newest
                                            // BatteryNum.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // Old values are reused by position only if the new
                                                // cell count does not exceed the old one. With 16
                                                // old rows and 15 new cells, rows 1 to 15 keep their
                                                // flags; with 15 old rows and 16 new cells every row
                                                // restarts at alarm 0 and not balanced. Rows are
                                                // numbered from 1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), packAnalog.packs[0].SingleBatteryVoltages[i], (packAnalog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[i] : 0, (packAnalog.packs[0].BatteryNum <= oldBalanced.Count) ? oldBalanced[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill: every row takes the SingleBatteryVoltage
                                            // defaults for alarm and balance until a 0x44 reply
                                            // arrives.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), packAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    }));
                                    // Max, min and their positions come straight from the parsed
                                    // array and are set outside the dispatcher call, so they can
                                    // change before the rows above are rebuilt.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so on a tie the
                                    // lowest cell wins, and +1 turns it into a 1-based cell
                                    // number. For {3300, 3350, 3350} the maximum 3350 is cell 2,
                                    // the minimum 3300 is cell 1, and the difference is 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature rows follow the same rebuild-and-keep-alarms
                                // approach, but an old alarm is reused whenever its index exists
                                // in the old list, whatever the new count.
                                if (packAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldAlarms.Add(temperature.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two probes get named labels and the ones
                                            // before them numbered labels. With TemperatureNum 1
                                            // the single probe is labelled with the
                                            // ENVTemperatureHeader resource, with 2 it is MOS then
                                            // ENV, and numbered rows appear only from 3 probes up.
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // With TemperatureNum 6, indexes 0 to 3 become
                                                // TemperatureHeader 1 to 4, index 4 the MOS label
                                                // and index 5 the ENV label. Raw values convert as
                                                // (raw − 2730) × 0.1 rounded to one place, so 2980
                                                // shows as 25.0.
                                                if (i < (packAnalog.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < oldAlarms.Count()) ? oldAlarms[i] : 0)));
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < oldAlarms.Count()) ? oldAlarms[i] : 0)));
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < oldAlarms.Count()) ? oldAlarms[i] : 0)));
                                            }
                                        }
                                        else
                                        {
                                            // First fill: temperature rows take the
                                            // TemperatureInfo default alarm.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < (packAnalog.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }));
                                }
                                // CurrentMonitoringData is pointed at the slot just written, and
                                // the three TaskManager resets only happen on this accepted path.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack; the frame is logged
                            // when logging is on and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Alarm, protection, balancing and control bits for the selected pack. All work
                // sits in try/catch, so any exception while parsing or applying is logged when
                // logging is on and counted in errIndex. On success it calls
                // GlobalMaster.RestoreStatus instead of resetting the TaskManager counters.
                case 0x44:
                    //告警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                // VAlarm takes the pack-voltage alarm value as parsed, with no
                                // scaling.
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into one flag per cell, indexed in the same order as the cell
                                // alarms below.
                                bool[] balanceArrays = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms are applied only when the row count built by
                                // 0x42 equals the alarm count. A mismatch, including no rows yet,
                                // skips the whole loop, so the list is never partly updated.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceArrays[i];
                                    }
                                }
                                // Temperature alarms follow the same exact-count rule against the
                                // rows built by 0x42.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Each state flag is one bit of a status byte. For example,
                                // InstructionsStates 0x26 turns on charge MOS (0x02), discharge
                                // MOS (0x04) and ACin (0x20), while Limit (0x01) and the heater
                                // (0x80) stay off.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ErrStates2 & 0x40) == 0x40);
                                // Charge and discharge direction come from the sign of
                                // SelectCurrent stored by the last accepted 0x42 frame, not from
                                // this frame; a current of exactly 0 clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // LED alarm and limit enable are inverted: a set 0x20 or 0x10 bit
                                // in ControlStates means disabled, while the beep bit 0x01 is read
                                // as it stands.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning text is built into the per-pack
                                // slot first and then copied into the Current* properties that
                                // show the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus makes this a one-shot: only the first 0x44 reply
                                // after the flag is set writes the inverted ControlStates 0x08 bit
                                // into the system config entry, and later replies leave that entry
                                // unchanged.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Software version as ASCII in at most the first 20 payload bytes, with NUL and
                // space characters removed; a shorter payload is decoded in full.
                case 0xc1:
                    //softwareversion
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                // Two fields in one payload: the last 10 bytes are the hardware version and
                // everything before them the software version, so a 30-byte payload splits into
                // bytes 0–19 and 20–29.
                case 0xc6:
                    //软件版本，硬件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int index = _rpack.Bytes.Length - 10;
                        // With fewer than 10 bytes, break leaves the switch after the counters are
                        // reset and neither version changes.
                        if (index < 0) break;
                        var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, index).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softwareVersion;
                        var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                // BMS information sits in the first 20 bytes and pack information after them. The
                // length read is half of InfoLen, capped at the payload length; InfoLen 64 with a
                // 40-byte payload reads 32 bytes, 20 for BMSInfo and 12 for PACKInfo.
                case 0xc2:
                    //软硬件信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int payloadLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] bms = new byte[20];
                        bool hasPackInfo = false;
                        // Everything past the first 20 bytes is pack info. With 20 or fewer bytes,
                        // packInfoLength is 0.
                        int packInfoLength = Math.Max(payloadLength - 20, 0);
                        byte[] pack = new byte[packInfoLength];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int j = 0; j < payloadLength; j++)
                        {
                            if (j <= 19)
                            {
                                // ASCII decoding gives exactly one character per byte, so
                                // character j of the decoded payload belongs to byte j; the whole
                                // array is decoded again on each pass.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (j - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
                                    packInfo += character;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is only replaced when more than 20 bytes were read, whereas
                        // BMSInfo is replaced every time, possibly with an empty string.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // One stored history record per reply. All multi-byte values are big-endian: six
                // time bytes, a cell count with two bytes per cell, a probe count with two bytes
                // per probe, then current, total voltage, remaining and full capacity at two bytes
                // each, five status bytes and an optional instruction byte.
                case 0xa1:
                    //历史记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload marks the end of the stored records and stops the read.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                // Any read past the payload end, or Max/Min on an empty cell list,
                                // throws. The catch then stops the record read and returns, so a
                                // truncated record is dropped rather than half-added.
                                var data = new SinglePackData()
                                {
                                    PackNo = 1,
                                };
                                int offset = 0;
                                string dataTime = "";
                                // The year byte is offset by 2000 and the other fields are written
                                // without zero padding, so a month byte of 3 appears as 3, whereas
                                // 0xB1 below pads it to 03.
                                dataTime += (_rpack.Bytes[offset++] + 2000);
                                dataTime += "-";
                                dataTime += (_rpack.Bytes[offset++]);
                                dataTime += "-";
                                dataTime += (_rpack.Bytes[offset++]);
                                dataTime += " ";
                                dataTime += (_rpack.Bytes[offset++]);
                                dataTime += ":";
                                dataTime += (_rpack.Bytes[offset++]);
                                dataTime += ":";
                                dataTime += (_rpack.Bytes[offset++]);
                                data.DataTime = dataTime;
                                // Index numbers records from 1, using the BoardData count at the
                                // moment this record is parsed.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                int cellCount, temperatureCount;
                                {
                                    cellCount = _rpack.Bytes[offset++];
                                    for (int k = 0; k < cellCount; k++)
                                    {
                                        // Cell voltages stay in raw units; bytes 0x0C 0xE4 give
                                        // 3300.
                                        data.SingleBMSVoltages.Add(((_rpack.Bytes[offset++] << 8) + (_rpack.Bytes[offset++])));
                                    }
                                }
                                {
                                    temperatureCount = _rpack.Bytes[offset++];
                                    for (int k = 0; k < temperatureCount; k++)
                                    {
                                        // Converted as (raw − 2730) / 10.0, so bytes 0x0B 0xA4
                                        // (2980) give 25.0.
                                        double temperature = (((_rpack.Bytes[offset++] << 8) + (_rpack.Bytes[offset++])) - 2730) / 10.0;
                                        data.Temperatures.Add(temperature);
                                    }
                                }

                                // The short cast makes current signed: bytes 0xFE 0x0C are 65036,
                                // read as −500 and stored as −5.00. Total voltage is unsigned and
                                // divided by 1000.
                                data.Current = ((short)((_rpack.Bytes[offset++] << 8) + (_rpack.Bytes[offset++])) / 100.00);
                                data.TotalVoltage = ((ushort)((_rpack.Bytes[offset++] << 8) + (_rpack.Bytes[offset++])) / 1000.0);
                                // Both capacities are multiplied by 10, so a raw 10000 is stored
                                // as 100000.
                                data.RemainingCapacity = ((ushort)((_rpack.Bytes[offset++] << 8) + (_rpack.Bytes[offset++])) * 10);
                                data.FullCapacity = ((ushort)((_rpack.Bytes[offset++] << 8) + (_rpack.Bytes[offset++])) * 10);
                                // SOC is the rounded percentage of remaining over full capacity,
                                // clamped to the range 0 to 100.
                                double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100.0, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                data.SOC = soc;
                                byte protectState1 = _rpack.Bytes[offset++];
                                byte protectState2 = _rpack.Bytes[offset++];
                                byte faultState = _rpack.Bytes[offset++];
                                byte alarmState1 = _rpack.Bytes[offset++];
                                byte alarmState2 = _rpack.Bytes[offset++];
                                // The instruction byte is optional; when the payload ends before
                                // it, 0 is passed to GetProtectStr.
                                byte instructionState = 0;
                                if (_rpack.Bytes.Count() >= offset + 1)
                                {
                                    instructionState = _rpack.Bytes[offset++];
                                }
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // Records carry only one fault byte, so the second fault argument
                                // is 0.
                                data.ErrMsg = (GetFaultStr(faultState, 0));
                                data.ProtectMsg = (GetProtectStr(protectState1, protectState2, instructionState));
                                data.WarnningMsg = (GetAlarmStr(alarmState1, alarmState2));
                                // Until the record table's columns exist, a GenBoardColumn message
                                // sends this record's cell and probe counts so the view can build
                                // them.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is UI-bound, so the add and the ScrollLast1 message
                                // both run on the dispatcher, after this method may already have
                                // returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                }));
                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // The unit's clock as six bytes. The year is offset by 2000 and every other field
                // is padded to two digits, so a month byte of 3 shows as 03.
                case 0xb1:
                    //修改PACE时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Fewer than 6 bytes count as an answer but leave BMSTime and the success
                        // flag untouched.
                        if (_rpack.Bytes.Length < 6) break;
                        string dataTime = "";
                        dataTime += (_rpack.Bytes[0] + 2000);
                        dataTime += "-";
                        dataTime += (_rpack.Bytes[1].ToString("D2"));
                        dataTime += "-";
                        dataTime += (_rpack.Bytes[2].ToString("D2"));
                        dataTime += " ";
                        dataTime += (_rpack.Bytes[3].ToString("D2"));
                        dataTime += ":";
                        dataTime += (_rpack.Bytes[4].ToString("D2"));
                        dataTime += ":";
                        dataTime += (_rpack.Bytes[5].ToString("D2"));
                        BmsInstance.BMSTime = dataTime;
                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                // 0xD0 to 0xE7, 0xA0/0xA8, 0xAE/0xAF and 0xB5/0xB6 form a stepped parameter
                // transfer: each write acknowledgement sets ReadStatu to Writing (n/15) and its
                // paired read reply to Reading (n/15). Step numbers do not follow the command
                // codes; for example 0xD4/0xD5 are step 4 and 0xD6/0xD7 step 3.
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A non-zero num clears ShowExecuting and flashes the error flag for two
                        // seconds, but the status text below is still advanced, and in read
                        // replies the payload is still parsed.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Fills FormCfg1[0]: an enable byte, then big-endian warning, protect and recovery
                // values divided by 1000 and shown with three decimals, then a delay byte shown
                // ×100. The layout needs 1 + 2 + 2 + 2 + 1 = 8 bytes.
                case 0xd1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        int offset = 0;
                        // The length check comes after the counters and status text, so a short
                        // reply still counts as answered but leaves the form as it was.
                        if (_rpack.Bytes.Length < 8) break;
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Example: bytes 0x0E 0x10 are 3600, shown as 3.600.
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        // A delay byte of 5 is shown as 500.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Same 8-byte layout as 0xD1, written into FormCfg1[1].
                case 0xd3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 8) break;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Same 8-byte layout as 0xD1, written into FormCfg1[2]; its status text reads step
                // 4.
                case 0xd5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 8) break;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Same 8-byte layout as 0xD1, written into FormCfg1[3]; its status text reads step
                // 3.
                case 0xd7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 8) break;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / 1000.0, 3)).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Fills BmsCfgs[0] from 6 bytes: an enable byte, unsigned warning and protect
                // values passed to SetValue without scaling, and a delay byte ×100.
                case 0xd9:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 6) break;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xda:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Same layout as 0xD9 but into BmsCfgs[2], and the two values are read as signed
                // and stored by magnitude.
                case 0xdb:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 6) break;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        // Bytes 0xFF 0x38 are −200 as Int16, so 200 is stored.
                        Int16 warning = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        Int16 protect = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xdc:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // One enable byte and six big-endian values, 13 bytes in all: charge warning,
                // protect and recovery go to FormCfg2[0], and the discharge values to FormCfg2[2].
                case 0xdd:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 13) break;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 chargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Each value is divided by 10, rounded to two places and reduced by 273,
                        // so 3002 becomes 300.2 and shows as 27.20.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies the one just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 dischargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Mirrors 0xDD, writing into FormCfg2[1] and FormCfg2[3], with FormCfg2[3] taking
                // FormCfg2[1]'s enable state.
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 13) break;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 chargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 dischargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Needs 3 bytes: a signed value stored by magnitude in BmsCfgs[2].Configs[3], and
                // a delay byte.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 3) break;
                        Int16 protect = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[offset++];
                        // This delay is multiplied by 25 rather than 100, so a byte of 4 becomes
                        // 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // A single delay byte for BmsCfgs[2].Configs[5], also scaled ×25.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 1) break;
                        byte delay = _rpack.Bytes[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read for step 13: a voltage divided by 1000 into BmsCfgs[3].Configs[2] (3600
                // gives 3.6) and an unscaled 16-bit delay into Configs[3], 4 bytes in all.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 4) break;
                        UInt16 voltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.00);
                        UInt16 delay = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read for step 12: a voltage divided by 1000 into BmsCfgs[3].Configs[0] and an
                // unscaled voltage difference into Configs[1].
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 4) break;
                        UInt16 voltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000.00);
                        UInt16 voltageDifference = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(voltageDifference);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read for step 8, 5 bytes: a cut-off voltage divided by 1000, a cut-off current
                // unscaled, and a one-byte low warning value, all into BmsCfgs[1].
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 5) break;
                        UInt16 cutOffVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.00);
                        UInt16 cutOffCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read for step 14, 7 bytes: an enable byte and three temperature values converted
                // as in 0xDD, into FormCfg2[4].
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        int offset = 0;
                        if (_rpack.Bytes.Length < 7) break;
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Ends the write sequence: ShowExecuting is cleared whatever num is, and ReadStatu
                // is emptied instead of showing a step.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Ends the read sequence the same way, then parses a 13-byte payload laid out like
                // 0xDD.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // ShowExecuting is cleared before num is checked, so the error task here
                        // only toggles ShowErr.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        int offset = 0;
                        if (_rpack.Bytes.Length < 13) break;
                        // High-side values go to FormCfg2[6] and low-side values to FormCfg2[5],
                        // which copies FormCfg2[6]'s enable state.
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 highWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 highProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 highRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 lowWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 lowProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 lowRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three capacities, each multiplied by 10 (raw 10000 becomes 100000), assigned
                // through a SetValue property on SystemCfgs[5].Configs[0..2] rather than the
                // SetValue method used above. The success flag follows only when all 6 bytes
                // arrive.
                case 0xa6:
                    //系统限值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length < 6) break;
                        UInt16 remainingCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        UInt16 fullCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        UInt16 designCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                // A single unscaled 16-bit start-up current for SystemCfgs[3].Configs[0], followed
                // by the success flag; with fewer than 2 bytes neither happens.
                case 0xED:
                    //系统基本信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length < 2) break;
                        UInt16 startUpCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                // The payload must be exactly 3 bytes: CAN protocol, RS485 protocol and mode, one
                // byte each. Any other length sets all three to −1.
                case 0xEB:
                    //系统协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol numbers: a CAN count, that many CAN bytes, an RS485 count, then that
                // many RS485 bytes. Each check before a loop makes sure the bytes it reads exist;
                // a CAN count of 3 needs at least 5 bytes so the RS485 count can still be read.
                case 0x60:
                    //系统协议列表
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length < 1) break;
                        byte canCount = _rpack.Bytes[offset++];
                        if (_rpack.Bytes.Length < offset + canCount + 1) break;
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            // Entries are appended to the existing lists; nothing in this case
                            // clears them first.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        // If the CAN part passes but the RS485 part is short, the CAN number and
                        // list are already updated while the RS485 ones are not.
                        byte rs485Count = _rpack.Bytes[offset++];
                        if (_rpack.Bytes.Length < offset + rs485Count) break;
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                    }
                    break;
                // Fills names into the entries 0x60 added. Each entry is a protocol number byte
                // followed by a NUL-terminated name. This case calls GlobalMaster.RestoreStatus
                // instead of resetting the TaskManager counters.
                case 0x61:
                    //获取协议描述
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        if (_rpack.Bytes.Length < 1) break;
                        byte nameCount = _rpack.Bytes[offset++];
                        // PACKCOMMAND holds bytes of the request: [0] equal to 0 selects ASCII
                        // names, [1] equal to 1 selects the RS485 list (anything else the CAN
                        // list), and [2] is the expected name count.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        // A reply whose count byte differs from the requested count is ignored
                        // entirely.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount; i++)
                            {
                                // A payload shorter than promised ends the loop early; names
                                // already read stay applied.
                                if (offset >= _rpack.Bytes.Length) break;
                                byte protocolNumber = _rpack.Bytes[offset++];
                                string protocolName = "";
                                if (isAscii)
                                {
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        // Characters are appended until a NUL byte or the end of
                                        // the payload.
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        else
                                            protocolName += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[offset++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            nameBytes.Add(nameByte);
                                        }
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the first byte's
                                    // high nibble is E (0xE0–0xEF), otherwise as GB2312. An empty
                                    // name gives an empty hex string and so falls to GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are matched by ProtocolSerial; a number absent from the
                                // list is read past and its name dropped, and if a serial appears
                                // twice only the first entry is named.
                                ProtocolItem protocolItem = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                        }
                    }

                    break;
                // The current CAN and RS485 protocol numbers as two bytes. Each is turned into its
                // position in the list filled by 0x60, so a serial found at index 2 stores 2.
                case 0x62:
                    //获取当前协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        int offset = 0;
                        if (_rpack.Bytes.Length == 2)
                        {
                            var canSerial = _rpack.Bytes[offset++];
                            // A serial that is not in the list leaves the previous selection in
                            // place.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Serial = _rpack.Bytes[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode becomes −2 on both paths here, which sets these replies apart
                            // from 0xEB, where Mode comes from the payload or −1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any length other than 2 sets both protocol fields to −1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                // Acts only when num is 0 and the payload is longer than 25 bytes and starts with
                // 0xE5. The first 25 bytes are then compared with a fixed byte sequence: a match
                // raises the success flag for one second, anything else the error flag for two.
                // Other 0xFF replies only restore the global status.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                byte[] expectedPrefix = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (_rpack.Bytes.Take(25).SequenceEqual(expectedPrefix))
                                {
                                    Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                    }
                    break;
                // Any other command is treated as a bare acknowledgement: a non-zero num restores
                // the global status and flashes the error flag, while num 0 resets the poll
                // counters and flashes success.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
            }
        }
    }
}
