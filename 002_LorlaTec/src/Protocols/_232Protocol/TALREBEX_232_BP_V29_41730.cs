/*
 * Decodes reply frames from a battery management board received over the serial link and writes
 * the decoded values into the shared BmsInstance state that the monitoring and settings screens
 * read. AnalyseData switches on the reply's command byte. The live-data replies 0x42 and 0x44
 * rebuild per-pack cell and temperature readings and status flags. Identity replies fill version
 * and serial strings, the 0xD0–0xE7 family and related pairs step a fifteen-label parameter
 * write/read sequence whose progress shows in ReadStatu, and the 0x6x replies fill protocol lists
 * and network status. Multi-byte values are read big-endian as (high << 8) + low with a running
 * index, and ReadLengthPrefixedAscii reads count-prefixed text. UI-bound collections are changed
 * through the dispatcher, while the success, error and unsupported indicators are pulsed from
 * background tasks that set a flag, sleep and clear it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;
using System.Text;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using System.Threading;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29_41730:RS232Protocal
    {
        /// <summary>
        /// 解析收到的数据
        /// </summary>
        /// <param name="_rpack">收到的数据</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case handles one reply command byte. _rpack.Bytes is the payload and _rpack.num
            // is tested as a status, with most cases treating any nonzero value as failure. Nearly
            // every case does nothing at all when Bytes is null. Cases that end with return
            // instead of break leave the method at the same point, because nothing follows the
            // switch.
            switch (_rpack.cmd)
            {
                // Only a num of exactly 0x09 is reported as failure here. Every other value,
                // including other nonzero ones, is treated as success, unlike most later cases
                // where any nonzero num means failure.
                case 0x63:
                    #region M63 业务切换申请
                    {
                        if (_rpack.num == 0x09)
                        {
                            GlobalMaster.RestoreStatus();
                            // CheckBeginInvokeOnUI runs the call directly when already on the UI
                            // thread and queues it to the dispatcher otherwise, so the notice is
                            // always created on the UI thread whichever thread delivered the
                            // reply. Title and body come from two different resource lookups.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                            ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // Success is pulsed rather than set: a pool task raises ShowSuccess,
                            // blocks its own thread for one second and clears it, so the handler
                            // itself returns at once. The same pattern recurs throughout, with
                            // two-second pulses for the error and unsupported indicators.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        break;
                    }
                    #endregion
                // Payloads shorter than 20 bytes are ignored completely, without calling
                // RestoreStatus or touching OldProtocol.
                case 0x00:
                    #region M00
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // removed, not only trailing padding; for example the bytes of "AB C"
                            // followed by two NULs become "ABC".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                    #endregion
                case 0x90:
                    #region M90
                    {
                        // Unlike most cases this one does not call RestoreStatus. It initialises
                        // the pack list from the first payload byte and then clears the retry
                        // bookkeeping for the selected pack.
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            //重置通讯次数
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Setting Analysed together with the zeroed communication counter
                            // tells the task manager that the pending exchange for this pack got
                            // an answer.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // The counters are indexed by the serial view model's SelectPack,
                            // whereas the monitoring data below is indexed by
                            // BmsInstance.SelectPack - 1; the two must refer to the same pack for
                            // the bookkeeping to match the screen.
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        break;
                    }
                    #endregion
                case 0x42:
                    #region M42
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only packs[0] of the parsed analog block is used, so every 0x42
                            // reply is stored into the pack currently selected in BmsInstance;
                            // _rpack.adr is only recorded in CurrentAdr.
                            PACKAnalog packConversion = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packConversion != null && packConversion.packs[0] != null)
                            {
                                double totalCellVoltage = 0;
                                // CurrentAdr is written before the voltage check, so it changes
                                // even for a frame that is then discarded.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // Cell readings are summed in the same raw units as PackAllVoltage
                                // so the two can be compared before anything else is stored.
                                foreach (var cell in packConversion.packs[0].SingleBatteryVoltages)
                                {
                                    totalCellVoltage += cell;
                                }
                                //检验总电压
                                if (totalCellVoltage < packConversion.packs[0].PackAllVoltage * 0.8 || totalCellVoltage > packConversion.packs[0].PackAllVoltage * 1.2)
                                {
                                    // Logging of discarded frames depends on the Log switch in the
                                    // system configuration; the errIndex count below is kept
                                    // whether or not logging is on.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts discarded frames for the task manager; it is
                                    // raised on both rejection paths of this case and on every
                                    // failure of 0x44.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    return;
                                }
                                // SelectPack is 1-based, hence the - 1 on every index. Voltage is
                                // raw / 1000 and current raw / 100, so 52800 becomes 52.8 and 1250
                                // becomes 12.5. The sign of SelectCurrent stored here is what 0x44
                                // later uses for the charge and discharge direction.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packConversion.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packConversion.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and the capacities are copied as received,
                                // without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packConversion.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packConversion.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packConversion.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packConversion.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packConversion.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same /1000 and /100
                                // scaling as the pack values above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packConversion.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packConversion.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packConversion.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packConversion.packs[0].AllRemainingCapacity;

                                // The cell list, extremes and voltage difference are refreshed
                                // only when the frame reports at least one cell; with zero cells
                                // the old list and statistics stay as they were.
                                if (packConversion.packs[0].BatteryNum > 0)
                                {
                                    // The cell collection is bound to the UI, so it is rebuilt on
                                    // the dispatcher. When called off the UI thread the lambda
                                    // runs later, after the Max/Min statistics below have already
                                    // been written from the calling thread.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // Alarm and balance flags come from 0x44 replies, not
                                            // from this frame, so they are copied out by position
                                            // before the list is cleared and then re-applied to
                                            // the new cells.
                                            ObservableCollection<PACKData.AlarmEnum> tempAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> tempBalanced = new ObservableCollection<bool>();
                                            foreach (var temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                tempAlarm.Add(temp.Alarm);
                                                tempBalanced.Add(temp.IsBalanced);
                                            }
                                            // 修复电压可能只会显示一组数据的问题-2023/06/05
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Flags carry over only when the new cell count is no
                                            // larger than the old list; otherwise every cell
                                            // starts with alarm 0 and not balanced. Example: 16
                                            // old cells and 16 new keeps all flags, 16 old and 17
                                            // new resets all 17. Cells are numbered from 1.
                                            for (int i = 0; i < packConversion.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1,
                                                                                                                                          packConversion.packs[0].SingleBatteryVoltages[i],
                                                                                                                                          packConversion.packs[0].BatteryNum <= tempAlarm.Count ? tempAlarm[i] : 0,
                                                                                                                                          packConversion.packs[0].BatteryNum <= tempBalanced.Count ? tempBalanced[i] : false));
                                            }

                                        }
                                        else
                                        {
                                            // With no previous cells there is nothing to carry
                                            // over, so each cell is created with only its number
                                            // and voltage.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packConversion.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1,
                                                                                                                                          packConversion.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Extremes come from the raw array, not the UI list. IndexOf
                                    // returns the first match, so on ties the lowest cell number
                                    // wins. Example: voltages [3300, 3350, 3350] give max 3350 at
                                    // cell 2, min 3300 at cell 1 and a difference of 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packConversion.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packConversion.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packConversion.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packConversion.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature sensors follow the same rebuild pattern, on the
                                // dispatcher and only when the frame reports at least one sensor.
                                if (packConversion.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Unlike the cell list, temperature alarms carry over
                                            // per position whenever that position existed before,
                                            // so growing from four to six sensors keeps the first
                                            // four alarms and gives the two new entries 0.
                                            ObservableCollection<PACKData.AlarmEnum> tempAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                tempAlarm.Add(temp.Alarm);
                                            }
                                            // 可能会导致产生两个温感数据 2023-07-05
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two sensors are labelled MOS and
                                            // environment, the others get a numbered header.
                                            // Example: six sensors give header1 to header4, then
                                            // MOS and ENV; a single sensor fails the first two
                                            // tests and is labelled ENV only. Values convert as
                                            // (raw - 2730) * 0.1 rounded to one decimal, so 2981
                                            // becomes 25.1 and 2630 becomes -10.0.
                                            for (int i = 0; i < packConversion.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packConversion.packs[0].TemperatureNum - 2)
                                                {
                                                    // The header number is i + 1, so numbered sensors
                                                    // start at 1 while the MOS and ENV entries carry no
                                                    // number.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packConversion.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                                 i < tempAlarm.Count() ? tempAlarm[i] : 0));
                                                }
                                                else if (i == packConversion.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packConversion.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                                 i < tempAlarm.Count() ? tempAlarm[i] : 0));
                                                }
                                                else if (i == packConversion.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packConversion.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                                                                 i < tempAlarm.Count() ? tempAlarm[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without previous sensors the entries are created
                                            // with no alarm argument, using the same labels and
                                            // conversion as above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packConversion.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packConversion.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packConversion.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packConversion.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packConversion.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packConversion.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packConversion.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // The selected pack's entry is published as CurrentMonitoringData
                                // only after all scalar fields are written; the dispatcher work
                                // queued above may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            } 
                            else
                            {
                                // Reached when PACKAnalog yields no first pack; handled like the
                                // voltage check, with an optional log line and an errIndex
                                // increment.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                        }
                        break;
                    }

                    #endregion
                // Alarm and status reply for the selected pack. It fills the per-cell and
                // per-sensor flags that the 0x42 rebuild carries over, and the pack state bits.
                case 0x44:
                    #region M44
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Any exception thrown by PACKAlarms or by the assignments below
                                // lands in the catch, which logs and counts it the same way as a
                                // null result.
                                PACKAlarms packConversion = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (packConversion == null || packConversion.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // This break leaves the switch, not just the try block, so
                                    // nothing below runs and RestoreStatus is not called for a
                                    // null result.
                                    break;
                                }
                                //2020-11-27：BMS给的指令中总电压可能有误差这里更新VA
                                BmsInstance.VAlarm = packConversion.packs[0].PACKAllVoltage;
                                // The two balance-state bytes are expanded into a flag array by
                                // BalancedStatus2Array; cell i below reads balanceStatus[i].
                                bool[] balanceStatus = BalancedStatus2Array(new byte[] { packConversion.packs[0].EqualisationStates1, packConversion.packs[0].EqualisationStates2 });
                                #region 接受数据赋值到参数

                                // Alarms are applied only when the cell list built by the last
                                // 0x42 reply has exactly as many entries as this reply reports. A
                                // 0x44 arriving before any 0x42, or after a change in cell count,
                                // leaves the per-cell flags untouched.
                                if (packConversion.packs[0].SingleBatteryAlarms != null
                                    && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packConversion.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packConversion.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packConversion.packs[0].SingleBatteryAlarms[i];
                                        // Balance flags are written in the same loop, so they too
                                        // change only when the counts match.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceStatus[i];
                                    }
                                }
                                // The same count match guards temperature alarms; alarm i is
                                // applied to list entry i as built by 0x42, with the MOS and ENV
                                // sensors at the end.
                                if (packConversion.packs[0].TemperatureAlarms != null
                                    && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packConversion.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packConversion.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packConversion.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Status bits: ProtectStates2 0x80 marks fully charged,
                                // ProtectStates3 0x01 and 0x02 give the Bluetooth and WiFi states,
                                // InstructionsStates 0x02, 0x04 and 0x80 feed the charge MOS,
                                // discharge MOS and heater states, 0x20 AC input and 0x01 Limit.
                                // Example: InstructionsStates 0x26 sets charge MOS, discharge MOS
                                // and ACin and clears heater and Limit.
                                BmsInstance.PackStates.FullyCharge = (packConversion.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (packConversion.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (packConversion.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((packConversion.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packConversion.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packConversion.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packConversion.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packConversion.packs[0].InstructionsStates & 0x01) == 0x01;
                                // ControlStates 0x40 is the system lock. The LED alarm and limit
                                // enables are inverted, so a set 0x20 or 0x10 bit means disabled;
                                // the beep alarm reads 0x01 directly.
                                BmsInstance.PackStates.UpdateSystemLockEnable((packConversion.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction come from the sign of
                                // SelectCurrent stored by the last accepted 0x42 reply, not from
                                // this frame; a current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packConversion.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packConversion.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packConversion.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are stored per pack at
                                // SelectPack - 1 and then mirrored into the Current properties
                                // used for the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packConversion.packs[0].ErrStates, packConversion.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packConversion.packs[0].ProtectStates1, packConversion.packs[0].ProtectStates2, packConversion.packs[0].InstructionsStates,
                                                                                                        packConversion.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packConversion.packs[0].AlarmStates1, packConversion.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus works as a one-shot: the first 0x44 handled while
                                // it is true copies the inverted ControlStates 0x08 bit into
                                // system config "0x99_0809" and clears the flag, so later replies
                                // do not overwrite that setting.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packConversion.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                #endregion
                                GlobalMaster.RestoreStatus();
                            }
                            catch (Exception ex)
                            {
                                // The exception is swallowed after the optional log, so one bad
                                // frame does not stop analysis of later ones.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }

                    #endregion
                case 0xC1:
                    #region MC1
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only the first 30 payload bytes form the software version; a shorter
                            // payload uses all its bytes. NULs and spaces are removed anywhere in
                            // the text.
                            string temp = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(30, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = temp;
                        }
                        break;
                    }
                    #endregion
                case 0xc6:
                    #region MC6
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. Example: 30 bytes split into 20 and 10; a
                            // payload of 10 bytes or fewer gives an empty software string and puts
                            // all bytes into the hardware version.
                            int idex = Math.Max(_rpack.Bytes.Length - 10, 0);
                            string temp1 = Encoding.ASCII.GetString(_rpack.Bytes, 0, idex).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = temp1;
                            string temp2 = Encoding.ASCII.GetString(_rpack.Bytes, idex, _rpack.Bytes.Length - idex).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = temp2;
                        }
                        break;
                    }
                    #endregion
                case 0xc2:
                    #region MC2
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // size is half of InfoLen, capped by the payload length. The first 20
                            // characters form BMSInfo and any characters after them PACKInfo.
                            // Example: size 40 gives two 20-character fields; size 15 gives a
                            // 15-character BMSInfo and leaves PACKInfo as it was.
                            int size = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                            bool salenumber = false;
                            int bmssnsize = Math.Max(size - 20, 0);
                            byte[] bmssn = new byte[bmssnsize];
                            string bmssnnumber = string.Empty;
                            string salenumbers = string.Empty;
                            for (int i = 0; i < size; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each character is taken by position from the ASCII decoding
                                    // of the whole payload; ASCII maps one byte to one character,
                                    // so positions line up with byte offsets.
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmssnnumber += temp;
                                }
                                else
                                {
                                    salenumber = true;
                                    if (i - 20 < bmssnsize)
                                    {
                                        string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        salenumbers += temp;
                                    }
                                }
                            }
                            bmssnnumber = bmssnnumber.Replace("\0", "").Replace(" ", "");
                            // salenumber is set only once the loop passes position 19, so PACKInfo
                            // is written only when size exceeds 20.
                            if (salenumber == true)
                            {
                                salenumbers = salenumbers.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = salenumbers;
                            }
                            BmsInstance.BMSInfo = bmssnnumber;
                        }
                        break;
                    }
                    #endregion
                case 0xa1:
                    #region MA1
                    {
                        // 主副机功能去掉以后通讯指令修改
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the stored records, so record
                            // reading stops by clearing IsReadBoardRecords.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                // Layout of one record: six clock bytes, a cell count and that
                                // many 16-bit voltages, a sensor count and that many 16-bit
                                // temperatures, then current, total voltage, remaining and full
                                // capacity as 16-bit values, five status bytes and an optional
                                // sixth. idx walks this layout, so changing any field's size
                                // shifts every later read.
                                byte[] recvBytes = _rpack.Bytes;
                                SinglePackData aSinglePack = new SinglePackData();
                                aSinglePack.PackNo = 1;
                                int idx = 0;
                                string timeStr = string.Empty;
                                // The year byte is offset by 2000 and the other fields are written
                                // without zero padding, so a month byte of 3 shows as "3" here but
                                // as "03" in the 0xB1 clock reply.
                                timeStr += (recvBytes[idx++] + 2000).ToString();
                                timeStr += "-";
                                timeStr += recvBytes[idx++].ToString();
                                timeStr += "-";
                                timeStr += recvBytes[idx++].ToString();
                                timeStr += " ";
                                timeStr += recvBytes[idx++].ToString();
                                timeStr += ":";
                                timeStr += recvBytes[idx++].ToString();
                                timeStr += ":";
                                timeStr += recvBytes[idx++].ToString();
                                aSinglePack.DataTime = timeStr;
                                // Records are numbered from 1 using the BoardData count at parse
                                // time.
                                aSinglePack.Index = BmsInstance.BoardData.Count() + 1;
                                // BMS带胶电压个数
                                int BMSVolNum = recvBytes[idx++];
                                for (int i = 0; i < BMSVolNum; i++)
                                {
                                    aSinglePack.SingleBMSVoltages.Add((UInt16)((recvBytes[idx++] << 8) + (recvBytes[idx++])));
                                }
                                // BMS温度传感器个数
                                int BMSTemNum = recvBytes[idx++];
                                for (int i = 0; i < BMSTemNum; i++)
                                {
                                    // Temperatures are unsigned 16-bit values converted as (raw -
                                    // 2730) / 10, so 2981 gives 25.1; unlike 0x42, no rounding is
                                    // applied.
                                    var temp = ((UInt16)((recvBytes[idx++] << 8) + (recvBytes[idx++])) - 2730) / 10.0;
                                    aSinglePack.Temperatures.Add(temp);
                                }
                                // Current is read as signed 16 bits before dividing by 100, so
                                // 0xFB 0x1E (-1250) gives -12.5. Total voltage is unsigned / 1000
                                // and the two capacities are unsigned × 10.
                                aSinglePack.Current = (Int16)((recvBytes[idx++] << 8) + (recvBytes[idx++])) / 100.0;
                                aSinglePack.TotalVoltage = (UInt16)((recvBytes[idx++] << 8) + (recvBytes[idx++])) / 1000.0;
                                aSinglePack.RemainingCapacity = (UInt16)((recvBytes[idx++] << 8) + (recvBytes[idx++])) * 10;
                                aSinglePack.FullCapacity = (UInt16)((recvBytes[idx++] << 8) + (recvBytes[idx++])) * 10;
                                // SOC is remaining capacity over full capacity as a percentage,
                                // rounded to a whole number and then clamped to 0..100.
                                double tempSOC = Math.Round((aSinglePack.RemainingCapacity / aSinglePack.FullCapacity) * 100, 0);
                                if (tempSOC > 100)
                                {
                                    tempSOC = 100;
                                }
                                if (tempSOC < 0)
                                {
                                    tempSOC = 0;
                                }
                                aSinglePack.SOC = tempSOC;
                                // Despite their local names these five bytes are status fields:
                                // the third feeds the fault text, the first and second together
                                // with the optional sixth the protection text, and the fourth and
                                // fifth the warning text.
                                byte adr = recvBytes[idx++];
                                byte fun = recvBytes[idx++];
                                byte bms = recvBytes[idx++];
                                byte can = recvBytes[idx++];
                                byte chk = recvBytes[idx++];
                                byte cmd = 0;
                                // The sixth status byte is optional; when the record ends after
                                // five, the protection text is built with 0 in its place.
                                if (recvBytes.Count() >= idx + 1)
                                {
                                    cmd = recvBytes[idx++];
                                }
                                // Max and Min throw when a record holds no voltages; that
                                // exception, like any read past the payload above, lands in the
                                // catch and stops record reading.
                                aSinglePack.SingleMaxVoltage = aSinglePack.SingleBMSVoltages.Max();
                                aSinglePack.SingleMinVoltage = aSinglePack.SingleBMSVoltages.Min();
                                aSinglePack.SingleVoltageDiff = aSinglePack.SingleMaxVoltage - aSinglePack.SingleMinVoltage;
                                // A record holds a single fault byte, so the second fault argument
                                // is 0.
                                aSinglePack.ErrMsg = GetFaultStr(bms, 0);
                                aSinglePack.ProtectMsg = GetProtectStr(adr, fun, cmd);
                                aSinglePack.WarnningMsg = GetAlarmStr(can, chk);
                                // While isGenedSaveRecordsCloumn is false, a "GenBoardColumn"
                                // message carries the voltage and temperature counts of this
                                // record; this case does not set the flag itself.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(aSinglePack.SingleBMSVoltages.Count(), aSinglePack.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is bound to the UI, so the record is added on the
                                // dispatcher, and the "ScrollLast1" message is sent only after the
                                // add has happened.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(aSinglePack);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any parse error ends record reading the same way an empty
                                // payload does, and the partial record is dropped.
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                        }
                        else
                        {
                            // A null payload also stops record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }
                    #endregion
                case 0xb1:
                    #region MB1
                    {
                        // 主副机功能去掉以后通讯指令修改
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The clock reply carries six bytes: year offset by 2000, then month,
                            // day, hour, minute and second, each padded to two digits, so a byte
                            // of 7 prints as "07".
                            byte[] time = _rpack.Bytes;
                            string timeStr = string.Empty;
                            timeStr += (time[0] + 2000).ToString();
                            timeStr += "-";
                            timeStr += time[1].ToString("D2");
                            timeStr += "-";
                            timeStr += time[2].ToString("D2");
                            timeStr += " ";
                            timeStr += time[3].ToString("D2");
                            timeStr += ":";
                            timeStr += time[4].ToString("D2");
                            timeStr += ":";
                            timeStr += time[5].ToString("D2");
                            BmsInstance.BMSTime = timeStr;
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgements carry no data. A nonzero num hides the executing
                // indicator and pulses an error; ReadStatu moves to the step label either way. The
                // pairs run in label order D0/D1, D2/D3, D6/D7, D4/D5, D8/D9, DA/DB, E2/E3, AE/AF,
                // DC/DD, DE/DF, E4/E5, B5/B6, A8/A0, E0/E1, and E6/E7 clear the label.
                case 0xD0:
                    #region MD0
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    }
                    #endregion
                // Read reply for FormCfg1[0]: one enable byte, then warning, protection and
                // recovery as big-endian 16-bit values divided by 1000 and shown with three
                // decimals, then a delay byte × 100. Example: 0x0E 0x10 is 3600 and shows as
                // "3.600"; a delay byte of 20 shows as "2000".
                case 0xD1:
                    #region MD1
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            // ReadStatu is updated before parsing, so the label advances even when
                            // num marks the reply as failed, and the payload is still parsed in
                            // that case.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg1[0].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));
                            byte temp4 = recvBytes[len++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((temp4 * 100).ToString());
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement for label 2, handled like 0xD0.
                case 0xD2:
                    #region MD2
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                        break;
                    }
                    #endregion
                // Same layout and scaling as 0xD1, stored into FormCfg1[1].
                case 0xD3:
                    #region MD3
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg1[1].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));
                            byte temp4 = recvBytes[len++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((temp4 * 100).ToString());
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 4; in the sequence it follows the 0xD6/0xD7
                // pair, which is labelled step 3.
                case 0xD4:
                    #region MD4
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                        break;
                    }
                    #endregion
                // Same layout and scaling as 0xD1, stored into FormCfg1[2].
                case 0xD5:
                    #region MD5
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg1[2].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));
                            byte temp4 = recvBytes[len++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((temp4 * 100).ToString());
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 3.
                case 0xD6:
                    #region MD6
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                        break;
                    }
                    #endregion
                // Same layout and scaling as 0xD1, stored into FormCfg1[3].
                case 0xD7:
                    #region MD7
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg1[3].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));
                            byte temp4 = recvBytes[len++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((temp4 * 100).ToString());
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 5.
                case 0xD8:
                    #region MD8
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                        break;
                    }
                    #endregion
                // BmsCfgs[0] takes the enable byte, two unsigned 16-bit values passed to SetValue
                // unscaled, and a byte × 100, so a byte of 5 gives 500.
                case 0xD9:
                    #region MD9
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.BmsCfgs[0]
                                .IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[0]
                                .Configs[0].SetValue(temp1);
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[0]
                                .Configs[1].SetValue(temp2);
                            byte temp3 = recvBytes[len++];
                            BmsInstance.BmsCfgs[0]
                                .Configs[2].SetValue(temp3 * 100);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 6.
                case 0xDA:
                    #region MDA
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                        break;
                    }
                    #endregion
                // BmsCfgs[2] values are read as signed 16 bits and stored as magnitudes, so 0xFF
                // 0x38 (-200) and 0x00 0xC8 (200) both store 200. Its Configs[3] to [5] are filled
                // later by 0xE3 and 0xE5.
                case 0xDB:
                    #region MDB
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.BmsCfgs[2]
                                .IsEnable = recvBytes[len++] != 0x00;
                            Int16 temp1 = (Int16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[2]
                                .Configs[0].SetValue(Math.Abs(temp1));
                            Int16 temp2 = (Int16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[2]
                                .Configs[1].SetValue(Math.Abs(temp2));
                            byte temp3 = recvBytes[len++];
                            BmsInstance.BmsCfgs[2]
                                .Configs[2].SetValue(temp3 * 100);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 9.
                case 0xDC:
                    #region MDC
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                        break;
                    }
                    #endregion
                // One reply fills two FormCfg2 entries: [0] and [2] share a single enable byte,
                // followed by six 16-bit values, warning, protection and recovery for each. Values
                // convert as raw / 10 - 273 with two decimals, which equals the (raw - 2730) * 0.1
                // of 0x42, so 2981 shows as "25.10".
                case 0xDD:
                    #region MDD
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg2[0].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273.0).ToString("F2"));

                            // FormCfg2[2] has no enable byte of its own and mirrors [0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            UInt16 temp4 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp4 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp5 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp5 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp6 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp6 / 10.0, 2) - 273.0).ToString("F2"));
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 10.
                case 0xDE:
                    #region MDE
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                        break;
                    }
                    #endregion
                // Same layout as 0xDD, filling FormCfg2[1] and [3], with [3] mirroring the enable
                // state of [1].
                case 0xDF:
                    #region MDF
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg2[1].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273.0).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            UInt16 temp4 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp4 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp5 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp5 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp6 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp6 / 10.0, 2) - 273.0).ToString("F2"));
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 7.
                case 0xE2:
                    #region ME2
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                        break;
                    }
                    #endregion
                // There is no enable byte here: a signed 16-bit magnitude goes to Configs[3] and a
                // byte × 25 to Configs[4], so a byte of 8 stores 200.
                case 0xE3:
                    #region ME3
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            Int16 temp1 = (Int16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[2]
                                .Configs[3].SetValue(Math.Abs(temp1));
                            byte temp2 = recvBytes[len++];
                            BmsInstance.BmsCfgs[2]
                                .Configs[4].SetValue(temp2 * 25);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 11.
                case 0xE4:
                    #region ME4
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                        break;
                    }
                    #endregion
                // A single byte × 25 fills Configs[5] of the same BmsCfgs[2] group.
                case 0xE5:
                    #region ME5
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            byte temp3 = recvBytes[len++];
                            BmsInstance.BmsCfgs[2]
                                .Configs[5].SetValue(temp3 * 25);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 13; its read partner is 0xA0.
                case 0xA8:
                    #region MA8
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                        break;
                    }
                    #endregion
                // BmsCfgs[3].Configs[2] gets the first value / 1000 and Configs[3] the second
                // unscaled, so 0x0C 0x80 (3200) stores 3.2.
                case 0xA0:
                    #region MA0
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[3]
                                .Configs[2].SetValue(temp3 / 1000.0);
                            UInt16 temp4 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[3]
                                .Configs[3].SetValue(temp4);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 12.
                case 0xB5:
                    #region MB5
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                        break;
                    }
                    #endregion
                // Same scaling as 0xA0 for Configs[0] and [1] of BmsCfgs[3].
                case 0xB6:
                    #region MB6
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[3]
                                .Configs[0].SetValue(temp1 / 1000.0);
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[3]
                                .Configs[1].SetValue(temp2);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 8.
                case 0xAE:
                    #region MAE
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                        break;
                    }
                    #endregion
                // BmsCfgs[1] gets a value / 1000, an unscaled value and a raw byte; unlike 0xD9
                // the byte is not multiplied by 100.
                case 0xAF:
                    #region MAF
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[1]
                                .Configs[0].SetValue(temp1 / 1000.0);
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.BmsCfgs[1]
                                .Configs[1].SetValue(temp2);
                            byte temp3 = recvBytes[len++];
                            BmsInstance.BmsCfgs[1]
                                .Configs[2].SetValue(temp3);
                        }
                        break;
                    }
                    #endregion
                // Write acknowledgement labelled step 14.
                case 0xE0:
                    #region ME0
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                        break;
                    }
                    #endregion
                // FormCfg2[4] alone, with the enable byte and the same temperature scaling as
                // 0xDD.
                case 0xE1:
                    #region ME1
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg2[4].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273.0).ToString("F2"));
                        }
                        break;
                    }
                    #endregion
                // Final write of the sequence: the executing indicator is cleared here whatever
                // num says, and ReadStatu is emptied, which removes the progress label.
                case 0xE6:
                    #region ME6
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = "";
                        }
                        break;
                    }
                    #endregion
                // Final read: FormCfg2[6] and [5] are filled like 0xDD, with [5] mirroring the
                // enable state of [6]. The executing indicator is cleared before the num check, so
                // the error task does not touch it.
                case 0xE7:
                    #region ME7
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = "";
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.FormCfg2[6].IsEnable = recvBytes[len++] != 0x00;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273.0).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            UInt16 temp4 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp4 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp5 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp5 / 10.0, 2) - 273.0).ToString("F2"));
                            UInt16 temp6 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp6 / 10.0, 2) - 273.0).ToString("F2"));
                        }
                        break;
                    }
                    #endregion
                // Three unsigned 16-bit values × 10 go to SystemCfgs[5], so 0x01 0xF4 (500)
                // becomes 5000. SetValue here is assigned as a property, unlike the SetValue
                // method used on BmsCfgs. num is not checked, so success is pulsed every time.
                case 0xA6:
                    #region MA6
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp1 * 10;
                            UInt16 temp2 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp2 * 10;
                            UInt16 temp3 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp3 * 10;
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        break;
                    }
                    #endregion
                // One unsigned 16-bit value goes unscaled into SystemCfgs[3].Configs[0], followed
                // by a success pulse regardless of num.
                case 0xED:
                    #region MED
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp1;
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        break;
                    }
                    #endregion
                case 0xEB:
                    #region MEB
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            // Exactly three bytes fill the CAN protocol, RS485 protocol and mode
                            // as raw byte values; any other length stores -1 in all three.
                            if (recvBytes.Length == 0x03)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = recvBytes[len++];
                                BmsInstance.ProtocolSetting.RS485Protocol = recvBytes[len++];
                                BmsInstance.ProtocolSetting.Mode = recvBytes[len++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                    #endregion
                // A count of CAN protocol numbers followed by those numbers, then the same for
                // RS485. Reads stop at the payload end, so a short payload adds fewer items than
                // the stored count. Items are appended to whatever the two lists already hold.
                case 0x60:
                    #region M60
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            // CAN个数
                            byte CANNum = len < recvBytes.Length ? recvBytes[len++] : (byte)0;
                            BmsInstance.CANProtocolNumber = CANNum;
                            for (int i = 0; i < CANNum && len < recvBytes.Length; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(recvBytes[len++]));
                            }
                            // RS485个数
                            byte RSNum = len < recvBytes.Length ? recvBytes[len++] : (byte)0;
                            BmsInstance.RS485ProtocolNumber = RSNum;
                            for (int i = 0; i < RSNum && len < recvBytes.Length; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(recvBytes[len++]));
                            }
                        }

                        break;
                    }
                    #endregion
                case 0x61:
                    #region M61
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Names for the protocols listed by 0x60. The request bytes in
                            // PACKCOMMAND decide how the reply is read: [2] is the expected count,
                            // [1] == 0x01 selects the RS485 list and anything else the CAN list,
                            // [0] == 0x00 selects plain ASCII names. A reply whose leading count
                            // differs from [2] is ignored.
                            var cfgnum = _rpack.PACKCOMMAND[2];
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            var recvnum = recvBytes.Length > 0 ? recvBytes[len++] : (byte)0;
                            var iscn = _rpack.PACKCOMMAND[0]==0x00 ? true : false;
                            if (recvnum == cfgnum)
                            {
                                var protolist = _rpack.PACKCOMMAND[1]==0x01? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList; 
                                // Each entry is a protocol number followed by a NUL-terminated
                                // name; a name that runs to the end of the payload ends without a
                                // NUL.
                                for (int i = 0; i < recvnum && len < recvBytes.Length; i++)
                                {
                                    byte ProtocolNumber = recvBytes[len++];
                                    string proName = "";
                                    if (iscn)
                                    {
                                        while (len < recvBytes.Length)
                                        {
                                            // In ASCII mode bytes are decoded one at a time, so
                                            // any byte above 0x7F becomes '?'.
                                            var data = Encoding.ASCII.GetString(recvBytes, len++, 1);
                                            if (data == "\0")
                                            {
                                                break;
                                            }
                                            proName += data;
                                        }
                                    }else{
                                        List<byte> bytes = new List<byte>();
                                        while (len < recvBytes.Length)
                                        {
                                            byte currentByte = recvBytes[len++];
                                            // 检测到00就停止解析
                                            if (currentByte == 0x00)
                                            {
                                                break;
                                            }
                                            bytes.Add(currentByte);
                                        }
                                        // Otherwise the encoding is chosen from the first byte: a
                                        // hex form starting with "E" means a first byte in
                                        // 0xE0–0xEF, a UTF-8 three-byte lead, so the name is read
                                        // as UTF-8; anything else is read as GB2312. An empty name
                                        // gives an empty hex string and decodes to an empty name.
                                        if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            proName = Encoding.UTF8.GetString(bytes.ToArray()); // 使用UTF-8编码解码字节数组
                                        }
                                        else
                                        {
                                            proName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray()); // 使用GB2312编码解码字节数组
                                        }
                                    }
                                    // Names are matched by ProtocolSerial; protocol numbers not
                                    // present in the chosen list are skipped.
                                    var pro = protolist.FirstOrDefault(n => n.ProtocolSerial == ProtocolNumber);
                                    if (pro != null)  {pro.ProtocolName = proName;}
                                }
                            }
                            
                        }
                        break;
                    }
                    #endregion
                case 0x62:
                    #region M62
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recvBytes = _rpack.Bytes;
                            int len = 0;
                            // Exactly two bytes, the CAN then the RS485 protocol number. Each is
                            // translated to its position in the lists from 0x60, so CAN serial 7
                            // held at list position 2 stores 2. A number missing from its list
                            // leaves that setting unchanged. Mode -2 marks this result, whereas
                            // 0xEB stores raw bytes and -1.
                            if (recvBytes.Length == 0x02)
                            {
                                var canpro = recvBytes[len++];
                                for (var i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canpro)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                var rspro= recvBytes[len++];
                                for (var i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rspro)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                BmsInstance.ProtocolSetting.Mode= -2;
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                        break;
                    }
                    #endregion
                case 0x64:
                    #region M64
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Like 0x90 this clears the selected pack's communication counter and
                            // sets Analysed, but it does not call RestoreStatus. A nonzero num
                            // only pulses an error.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                byte[] recvBytes = _rpack.Bytes;
                                int len = 0;
                                // When the first byte is 0x01, a full status record follows.
                                // Otherwise the next branch tests the same byte.
                                if (len < recvBytes.Length && recvBytes[len++] == 0x01)
                                {
                                    // The status byte maps 0 to 4 onto localized texts; a missing
                                    // byte defaults to 0xFF, and any value outside 0 to 4 shows
                                    // "Unknown".
                                    byte wifiStatus = len < recvBytes.Length ? recvBytes[len++] : (byte)0xFF;
                                    switch (wifiStatus)
                                    {
                                        case 0x00:
                                            {
                                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                                break;
                                            }
                                        case 0x01:
                                            {
                                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                                break;
                                            }
                                        case 0x02:
                                            {
                                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                                break;
                                            }
                                        case 0x03:
                                            {
                                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                                break;
                                            }
                                        case 0x04:
                                            {
                                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                                break;
                                            }
                                        default:
                                            {
                                                BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                                break;
                                            }
                                    }
                                    // 获取MAC地址
                                    byte[] MAC = new byte[6];
                                    // Up to six bytes are copied into a zero-filled array, so a
                                    // short payload pads the address with zeros; it is shown as
                                    // hex without separators, e.g. 0x0A 0x1B ... becomes
                                    // "0A1B...".
                                    int macLen = Math.Min(6, recvBytes.Length - len);
                                    Array.Copy(_rpack.Bytes, len, MAC, 0, macLen);
                                    len += macLen;
                                    // 换成可读的形式
                                    string hexString = BitConverter.ToString(MAC).Replace("-", "");
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = hexString;
                                    // 获取设备链接名字
                                    // 转换为ASCII
                                    string DeviceNameChar = ReadLengthPrefixedAscii(recvBytes, ref len).Replace("\0", "").Trim();
                                    // The text fields are length-prefixed and each read moves len
                                    // past its field, so the payload order must be device name,
                                    // server name, error byte, domain, SSID. Names and domain are
                                    // trimmed at both ends; the SSID instead loses every space.
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = DeviceNameChar;
                                    // 链接服务器的平台名字
                                    string ServerNameChar = ReadLengthPrefixedAscii(recvBytes, ref len).Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ServerNameChar;
                                    // 云平台错误代码
                                    byte ServerErrorCode = len < recvBytes.Length ? recvBytes[len++] : (byte)0;
                                    // The error code is shown as a decimal number; a missing byte
                                    // shows "0".
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = ServerErrorCode.ToString();
                                    // 域名
                                    string DomainNameChar = ReadLengthPrefixedAscii(recvBytes, ref len).Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = DomainNameChar;
                                    // 路由SSID编码
                                    string SSIDChar = ReadLengthPrefixedAscii(recvBytes, ref len).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = SSIDChar;

                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else if (recvBytes.Length > 0 && recvBytes[0] == 0x00)
                                {
                                    // Index 0 is tested directly because len was already advanced
                                    // by the 0x01 test. A leading 0x00 pulses the unsupported
                                    // indicator; any other leading byte, or an empty payload,
                                    // pulses an error.
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                        break;
                    }
                    #endregion
                case 0x66:
                    #region M66
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                byte[] recvBytes = _rpack.Bytes;
                                int len = 0;
                                // Same flow as 0x64 with a single length-prefixed field, stored in
                                // SystemCfgs[9] with every NUL and space removed.
                                if (len < recvBytes.Length && recvBytes[len++] == 0x01)
                                {
                                    // 平台条码
                                    string PlantFormCodeChar = ReadLengthPrefixedAscii(recvBytes, ref len).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = PlantFormCodeChar;

                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else if (recvBytes.Length > 0 && recvBytes[0] == 0x00)
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                        break;
                    }
                    #endregion
                case 0x67:
                    #region M67
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                byte[] recvBytes = _rpack.Bytes;
                                // Fixed offsets: byte 5 is the result, 0 for success and 1 for
                                // unsupported, anything else an error; bytes 3 and 4 form a
                                // big-endian status word; byte 8 is a value shown with a
                                // "dbm*(-1)" suffix.
                                if (recvBytes[5] == 0x00)
                                {
                                    // 服务器状态
                                    int ServerStatus = (recvBytes[3] << 8) + recvBytes[4];
                                    // 0x0F03 is a plain success. 0x0F04 and 0x0F05 write byte 8
                                    // into SystemCfgs[10] or [11], so 65 becomes "65 dbm*(-1)",
                                    // while 0 stores an error text and pulses an error. Any other
                                    // status word pulses an error.
                                    switch (ServerStatus)
                                    {
                                        case 0x0F03:
                                            {
                                                Task.Factory.StartNew(new Action(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                }));
                                                break;
                                            }
                                        case 0x0F04:
                                            {
                                                if (recvBytes[8] > 0x00)
                                                {
                                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = recvBytes[8].ToString() + " dbm*(-1)";
                                                    Task.Factory.StartNew(new Action(() =>
                                                    {
                                                        BmsInstance.ShowSuccess = true;
                                                        Thread.Sleep(1000);
                                                        BmsInstance.ShowSuccess = false;
                                                    }));
                                                }
                                                else
                                                {
                                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                    Task.Factory.StartNew(new Action(() =>
                                                    {
                                                        BmsInstance.ShowErr = true;
                                                        Thread.Sleep(2000);
                                                        BmsInstance.ShowErr = false;
                                                    }));
                                                }
                                                break;
                                            }
                                        case 0x0F05:
                                            {
                                                if (recvBytes[8] > 0x00)
                                                {
                                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = recvBytes[8].ToString() + " dbm*(-1)";
                                                    Task.Factory.StartNew(new Action(() =>
                                                    {
                                                        BmsInstance.ShowSuccess = true;
                                                        Thread.Sleep(1000);
                                                        BmsInstance.ShowSuccess = false;
                                                    }));
                                                }
                                                else
                                                {
                                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                    Task.Factory.StartNew(new Action(() =>
                                                    {
                                                        BmsInstance.ShowErr = true;
                                                        Thread.Sleep(2000);
                                                        BmsInstance.ShowErr = false;
                                                    }));
                                                }
                                                break;
                                            }
                                        default:
                                            {
                                                Task.Factory.StartNew(new Action(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                }));
                                                break;
                                            }
                                    }
                                }
                                else if (recvBytes[5] == 0x01)
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                        break;
                    }
                    #endregion
                case 0x80:
                    #region M80
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                byte[] recvBytes = _rpack.Bytes;
                                int len = 0;

                                // A first byte of 0 means external clock and anything else
                                // internal; a second byte of 0 means normal and anything else
                                // abnormal. The operating time follows as an unsigned 16-bit value
                                // shown as a plain number.
                                BmsInstance.MCUFreqClockType = (recvBytes[len++] == 0x00) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                                BmsInstance.AbnormalStatusOfMCU = (recvBytes[len++] == 0x00) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                                UInt16 temp1 = (UInt16)((recvBytes[len++] << 8) + (recvBytes[len++]));
                                BmsInstance.InternalMCUOperatingTime = temp1.ToString();
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                        }
                        break;
                    }
                    #endregion
                case 0xFF:
                    #region MFF
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Feedback is given only for a successful reply longer than 25 bytes
                            // whose first byte is 229: success when the first 25 bytes equal the
                            // fixed mark, error otherwise. Exactly 25 bytes, another first byte or
                            // a nonzero num give no indicator at all.
                            if (_rpack.num == 0)
                            {
                                byte[] data = _rpack.Bytes;
                                //data中是否包含以下固定数组
                                if (data.Length > 25 && data[0] == 229)
                                {
                                    byte[] mark = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                    if (data.Take(25).SequenceEqual(mark))
                                    {
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                    }
                                }
                            }
                        }
                        break;
                    }
                    #endregion
                default:
                    #region Default
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any command without its own case: a nonzero num pulses the error
                            // indicator for two seconds, zero pulses success for one second, and a
                            // null payload does nothing.
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                        }
                        break;
                    }
                    #endregion
            }
        }

        /// <summary>
        /// 读取带长度前缀的ASCII字段，长度超出剩余数据时按剩余数据读取
        /// </summary>
        private static string ReadLengthPrefixedAscii(byte[] bytes, ref int index)
        {
            // One count byte is read at index, then that many ASCII characters, and index ends up
            // past both. Example: [5, 0x41, 0x42] read from 0 gives count 5, clamped to 2, so "AB"
            // is returned and index becomes 3. At the end of the array the count is 0 and "" is
            // returned without moving index.
            int count = index < bytes.Length ? bytes[index++] : 0;
            // The clamp keeps the count within the bytes left after the count byte, so a field
            // declared longer than the payload returns only the remaining bytes instead of reading
            // past the array.
            count = Math.Max(0, Math.Min(count, bytes.Length - index));
            string text = Encoding.ASCII.GetString(bytes, index, count);
            // index moves by the clamped count, so the caller's next read starts directly after
            // this text.
            index += count;
            return text;
        }
    }
}
