/*
 * Decodes reply packets from a battery management system on the serial link and writes the results
 * into shared state: BmsInstance, GlobalMaster settings and TaskManager counters. AnalyseData
 * switches on the command code. Live readings (0x42) and protection flags (0x44) update the
 * selected pack's monitoring entry. Version and info commands fill text fields, and the D0–E7, A0,
 * A8, AE, AF, B5 and B6 pairs acknowledge writes or load configuration values in a numbered
 * fifteen-step sequence. Most branches call GlobalMaster.RestoreStatus and report the outcome
 * through ShowSuccess, ShowErr or ShowUnSup flags that a background task raises briefly and then
 * clears. Cell alarms from 0x44 only land once 0x42 has built a cell list of matching length, and
 * names from 0x61 only attach to protocol serials that 0x60 has already listed.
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V34 : RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply. _rpack.cmd picks the branch and _rpack.Bytes is the payload;
        /// when Bytes is null, nearly every branch returns without touching state. _rpack.num is
        /// compared with 0 in most write and read branches, where a non-zero value takes the error
        /// path, and with 9 in 0x63. Branches that index MonitoringData, MalfunctionState and
        /// similar arrays use BmsInstance.SelectPack - 1, so SelectPack is 1-based there: pack 1
        /// maps to slot 0.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Codes without a case fall through to the default branch at the end, which reads no
            // payload and only reports success or failure from num.
            switch (_rpack.cmd)
            {
                // A num of 9 shows a notice on the UI thread instead of the success flash. Both
                // paths call RestoreStatus first, and this branch reads no payload.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice.Show is UI work, so it is posted through the dispatcher. A
                            // null resource lookup from GlobalMaster falls back to an empty
                            // message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => 
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0") ?? "", ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Info);
                            });
                            // Returning here skips the success flash, so the user sees only the
                            // notice for a num of 9.
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        // The success flash runs on a pool thread: the flag is raised, held for
                        // one second with Thread.Sleep, then cleared, so AnalyseData itself
                        // returns at once. The same pattern is used for every ShowSuccess, ShowErr
                        // and ShowUnSup flash below, with two seconds for errors.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00:
                    {
                        // Payloads shorter than 20 bytes are dropped before RestoreStatus, so a
                        // short reply leaves both OldProtocol and the status untouched.
                        if (_rpack.Bytes == null || _rpack.Bytes.Length < 20) return;
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII and every NUL and space is
                        // removed, so a field holding text followed by zero padding yields just
                        // the text. Spaces inside the text are removed too.
                        var protocolVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = protocolVersion;
                    }
                    break;
                case 0x90:
                    {
                        // This branch sets up the pack list and marks the link alive, but it does
                        // not call RestoreStatus.
                        if (_rpack.Bytes == null) return;
                        // Only the first payload byte is used; it is handed to InitPACKS.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Resets the communication counter and the timeout count kept in
                        // TaskManager for the pack chosen in SerialConnectViewModel, and marks the
                        // reply as analysed. This index is SerialConnectViewModel.SelectPack as it
                        // stands, not the SelectPack - 1 used by the monitoring branches.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                //处理信息
                case 0x42:
                    {
                        if (_rpack.Bytes == null) return;
                        // PACKAnalog decodes the payload using the reply address and InfoLen. Only
                        // packs[0] is used afterwards, and a null first pack is treated as a
                        // length error.
                        var _packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (_packAnalog == null || _packAnalog.packs[0] == null)
                        {
                            // The log line is written only when logging is enabled in SysConfig.
                            // The errIndex counter is incremented either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            // errIndex counts rejected 0x42 and 0x44 replies. The rejected reply
                            // returns without RestoreStatus and changes no monitoring values.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        // Cell voltages are summed in raw units so that they compare directly with
                        // PackAllVoltage before any scaling.
                        double voltageSum = 0;
                        // CurrentAdr is set before the voltage check below, so it holds the last
                        // 0x42 address even when that reply is then discarded.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (var item in _packAnalog.packs[0].SingleBatteryVoltages)
                        {
                            voltageSum += item;
                        }
                        // Sanity check: the sum of the cell voltages must lie within 80% to 120%
                        // of the reported pack voltage. Example: PackAllVoltage 52000 accepts sums
                        // from 41600 to 62400. A sum of 40000 is logged when logging is on,
                        // counted in errIndex, and the whole reply is dropped.
                        if (voltageSum < _packAnalog.packs[0].PackAllVoltage * 0.8 || voltageSum > _packAnalog.packs[0].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        // Raw values are scaled as they are stored: voltages by 1/1000 and
                        // currents by 1/100. Example: PackAllVoltage 52000 becomes 52.0 and
                        // PackCurrent 1500 becomes 15.0. SOH, SOC, cycles and capacities are
                        // copied unscaled.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _packAnalog.packs[0].PackAllVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _packAnalog.packs[0].PackCurrent / 100.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _packAnalog.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _packAnalog.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _packAnalog.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _packAnalog.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _packAnalog.packs[0].PackFullyCapacity;
                        // The independent voltage and current use the same 1/1000 and 1/100 scales
                        // as the pack totals above.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _packAnalog.packs[0].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _packAnalog.packs[0].IndependentCurrent / 100.0;
                        // The all-pack capacities are copied as they arrive, with no scaling.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = _packAnalog.packs[0].AllFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = _packAnalog.packs[0].AllRemainingCapacity;
                        // The cell list and its extremes are refreshed only when the reply reports
                        // cells. With BatteryNum 0, the previous list, maximum, minimum and
                        // difference stay as they were.
                        if (_packAnalog.packs[0].BatteryNum > 0)
                        {
                            // The cell list rebuild is posted to the UI dispatcher, which changes
                            // the collection there. The max and min lines after this block read
                            // the decoded array rather than the rebuilt list, so they do not
                            // depend on when the posted work runs.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When a list already exists, its alarm and balance flags are
                                // saved by position before it is cleared. Those flags are set by
                                // 0x44, and without this step every 0x42 reading would reset them.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    var _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> EQStatus = new ObservableCollection<bool>();
                                    ObservableCollection<bool> AEQStatus = new ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        _alarms.Add(item.Alarm);
                                        EQStatus.Add(item.IsBalanced);
                                        AEQStatus.Add(item.IsActiveBalanced);
                                    }
                                    // The list is cleared and refilled rather than updated in
                                    // place, so the number of entries always follows the latest
                                    // BatteryNum.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                    for (int _i = 0; _i < _packAnalog.packs[0].BatteryNum; _i++)
                                    {
                                        // Saved flags are reused only when the old list had at
                                        // least as many entries as the new cell count; otherwise
                                        // every cell starts with alarm 0 and not balanced.
                                        // Example: 16 old entries and 16 new cells keep their
                                        // flags, but 15 old entries and 16 new cells reset all 16.
                                        // Cells are numbered from 1, and the active-balance
                                        // argument is passed as false.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(_i + 1, _packAnalog.packs[0].SingleBatteryVoltages[_i], (PACKData.AlarmEnum)(_packAnalog.packs[0].BatteryNum <= _alarms.Count ? (int)_alarms[_i] : 0), _packAnalog.packs[0].BatteryNum <= EQStatus.Count ? EQStatus[_i] : false, false));
                                    }
                                }
                                else
                                {
                                    // On the first reading for this pack, cells are created with
                                    // only their 1-based number and raw voltage.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int _i = 0; _i < _packAnalog.packs[0].BatteryNum; _i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(_i + 1, _packAnalog.packs[0].SingleBatteryVoltages[_i]));
                                    }
                                }
                            });
                            // The maximum and minimum come from the decoded array. IndexOf returns
                            // the first match, so a tie reports the lowest cell, and +1 makes the
                            // index 1-based. Example: [3300, 3350, 3300] gives max 3350 at cell 2,
                            // min 3300 at cell 1, and a difference of 50 in raw units.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _packAnalog.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _packAnalog.packs[0].SingleBatteryVoltages.Min();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        // Temperatures follow the cell pattern: they are rebuilt on the UI
                        // dispatcher, and alarms are carried over by position when a list already
                        // exists.
                        if (_packAnalog.packs[0].TemperatureNum > 0)
                        {

                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Only alarms are saved for temperatures, because they have no
                                // balance flags.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        _alarms.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                    for (int _i = 0; _i < _packAnalog.packs[0].TemperatureNum; _i++)
                                    {
                                        // The last two sensors are treated specially. All but the
                                        // final two get numbered labels, the second-to-last is the
                                        // MOS sensor and the last is the environment sensor.
                                        // Example: TemperatureNum 6 gives four entries labelled
                                        // TemperatureHeader text plus 1 to 4, then MOS, then ENV.
                                        // With TemperatureNum 1, only the ENV entry is produced.
                                        if (_i < (_packAnalog.packs[0].TemperatureNum - 2))
                                        {
                                            // Each raw value becomes (raw - 2730) × 0.1, rounded
                                            // to one decimal: raw 2980 gives 25.0 and raw 2630
                                            // gives -10.0. The old alarm is reused when the
                                            // previous list had an entry at this index; otherwise
                                            // AlarmEnum.正常 is used.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (_i + 1).ToString(), Math.Round((_packAnalog.packs[0].Temperatures[_i] - 2730) * 0.1, 1), _i < _alarms.Count() ? _alarms[_i] : PACKData.AlarmEnum.正常));
                                        }
                                        else if (_i == _packAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            // The MOS entry uses the same conversion and alarm
                                            // carry-over, but takes a fixed localised label with
                                            // no number.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[_i] - 2730) * 0.1, 1), _i < _alarms.Count() ? _alarms[_i] : PACKData.AlarmEnum.正常));
                                        }
                                        else if (_i == _packAnalog.packs[0].TemperatureNum - 1)
                                        {
                                            // The environment entry is always the final one, so
                                            // its alarm position matches the last entry of the
                                            // previous list only when the sensor count is
                                            // unchanged.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[_i] - 2730) * 0.1, 1), _i < _alarms.Count() ? _alarms[_i] : PACKData.AlarmEnum.正常));
                                        }
                                    }
                                }
                                else
                                {
                                    // First reading for this pack: the same labels and conversion
                                    // are used, with no alarms.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int _i = 0; _i < _packAnalog.packs[0].TemperatureNum; _i++)
                                    {
                                        if (_i < (_packAnalog.packs[0].TemperatureNum - 2))
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (_i + 1).ToString(), Math.Round((_packAnalog.packs[0].Temperatures[_i] - 2730) * 0.1, 1)));
                                        }
                                        else if (_i == _packAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[_i] - 2730) * 0.1, 1)));
                                        }
                                        else if (_i == _packAnalog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[_i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }
                        // CurrentMonitoringData is pointed at the selected pack's entry, which the
                        // setters above have already updated in place.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        // RestoreStatus is reached only on the accepted path of 0x42; both
                        // rejection paths return before it.
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                //处理保护
                case 0x44:
                    // 0x44 decodes inside try/catch. Any exception while parsing or applying flags
                    // is logged and counted in errIndex instead of leaving AnalyseData.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // PACKAlarms decodes the payload with the reply address and InfoLen;
                            // only packs[0] is used.
                            var _packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_packAlarms == null || _packAlarms.packs[0] == null)
                            {
                                // A null first pack is rejected the same way as a failed 0x42:
                                // logged if enabled, counted, and returned without RestoreStatus.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // VAlarm takes the pack-voltage alarm value from the decoded record as
                            // it arrives.
                            BmsInstance.VAlarm = _packAlarms.packs[0].PACKAllVoltage;
                            // Each pair of equalisation state bytes is expanded into per-cell
                            // flags by BalancedStatus2Array. The loop below reads those flags with
                            // the same index as the cell alarms.
                            var balanceFlags = BalancedStatus2Array(new byte[2] { _packAlarms.packs[0].EqualisationStates1, _packAlarms.packs[0].EqualisationStates2 });
                            var activeBalanceFlags = BalancedStatus2Array(new byte[2] { _packAlarms.packs[0].ActiveEqualisationStates1, _packAlarms.packs[0].ActiveEqualisationStates2 });
                            // Cell alarms are applied only when the alarm array has exactly as
                            // many entries as the cell list built by 0x42. A 0x44 reply that
                            // arrives before the first 0x42, while the list is still empty,
                            // therefore changes no cell.
                            if (_packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _packAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < _packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    // Alarm, passive balance and active balance are written
                                    // together per cell. The 0x42 rebuild later reads Alarm and
                                    // IsBalanced back to keep them across readings.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _packAlarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = activeBalanceFlags[i];
                                }
                            }
                            // Temperature alarms follow the same exact-count rule, matched against
                            // the list built by 0x42. That list includes the MOS and environment
                            // entries at its end.
                            if (_packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _packAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < _packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _packAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Single status bits are read with masks: bit 0x80 of ProtectStates2
                            // sets FullyCharge, and bits 0x01 and 0x02 of ProtectStates3 set the
                            // BT and WIFI flags. Example: ProtectStates3 0x03 sets both.
                            BmsInstance.PackStates.FullyCharge = (_packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (_packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (_packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin, 0x01 Limit. Example: 0x06 turns both MOS states
                            // on and the rest off.
                            BmsInstance.PackStates.UpdateChargeMOSState((_packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((_packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (_packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (_packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // ControlStates bits: 0x40 system lock and 0x01 beep alarm are used
                            // directly. The 0x20 and 0x10 bits are inverted, so a set bit disables
                            // the LED alarm or the limit. Example: ControlStates 0x30 disables
                            // both the LED alarm and the limit.
                            BmsInstance.PackStates.UpdateSystemLockEnable((_packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge current flags come from the sign of
                            // SelectCurrent stored by the last 0x42 reply, not from this packet. A
                            // current of exactly 0 clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((_packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                            // The fault, protection and warning texts are stored per pack at
                            // SelectPack - 1. GetProtectStr here receives the two protect bytes,
                            // InstructionsStates and ProtectStates3, in that order.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_packAlarms.packs[0].ErrStates, _packAlarms.packs[0].ErrStates2, _packAlarms.packs[0].ErrStates3);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_packAlarms.packs[0].ProtectStates1, _packAlarms.packs[0].ProtectStates2, _packAlarms.packs[0].InstructionsStates, _packAlarms.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_packAlarms.packs[0].AlarmStates1, _packAlarms.packs[0].AlarmStates2);
                            // The per-pack texts are mirrored into the Current* properties, which
                            // hold the selected pack's state.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus works as a one-shot switch. The first successful 0x44
                            // after it is set copies the inverted 0x08 bit of ControlStates into
                            // the 0x99_0809 system config, then clears the flag, so later replies
                            // leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (System.Exception err)
                        {
                            // When logging is on, the exception text is appended to the log line;
                            // the error counter is incremented either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析44命令失败,丢弃，" + err);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // Only the first 20 bytes are decoded as the software version, with NULs
                        // and spaces removed.
                        var softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                case 0xC6:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // Payloads under 10 bytes are ignored, after RestoreStatus has already
                        // run.
                        if (_rpack.Bytes.Length < 10) return;
                        // The last 10 bytes hold the hardware version and everything before them
                        // holds the software version. Example: 30 bytes give bytes 0 to 19 as
                        // software and 20 to 29 as hardware; exactly 10 bytes give an empty
                        // software text.
                        int len = _rpack.Bytes.Length - 10;
                        var _paceSoftWare = (Encoding.ASCII.GetString(_rpack.Bytes, 0, len) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = _paceSoftWare;
                        var _hard = (Encoding.ASCII.GetString(_rpack.Bytes, len, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = _hard;
                    }
                    break;
                case 0xC2:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // The text length is half of InfoLen, capped at the payload length.
                        // Example: InfoLen 80 with a 40-byte payload gives 40 characters; InfoLen
                        // 30 gives 15.
                        int _size = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        bool hasPackInfo = false;
                        // packInfoLength counts the characters after the first 20. It is negative
                        // when _size is 20 or less, but in that case the else branch is never
                        // reached.
                        int packInfoLength = _size - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // The first 20 characters go to bmsInfo and any later ones go to packInfo.
                        // Each iteration decodes the payload as ASCII again and takes the single
                        // character at i.
                        for (int i = 0; i < _size; i++)
                        {
                            if (i <= 19)
                            {
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }
                            }
                        }
                        // NULs and every space are removed from both texts before storing.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is updated only when more than 20 characters were available. A
                        // short reply keeps the previous pack text, while BMSInfo is replaced on
                        // every reply that gets this far.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                case 0xA1:
                    {
                        // A null or empty payload ends board-record reading by clearing
                        // IsReadBoardRecords. The null case does this without calling
                        // RestoreStatus.
                        if (_rpack.Bytes == null)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Each reply becomes one history record for pack 1. It is appended to
                            // BoardData with a 1-based running Index taken from the current count.
                            SinglePackData records = new SinglePackData();
                            records.PackNo = 1;
                            int index = 0;
                            string _time = string.Empty;
                            // Timestamp: six bytes give the year offset from 2000, then month,
                            // day, hour, minute and second, written without zero padding. A minute
                            // byte of 5 prints as 5 here, where the 0xB1 branch prints 05.
                            _time += (_rpack.Bytes[index++] + 2000).ToString();
                            _time += "-";
                            _time += _rpack.Bytes[index++].ToString();
                            _time += "-";
                            _time += _rpack.Bytes[index++].ToString();
                            _time += " ";
                            _time += _rpack.Bytes[index++].ToString();
                            _time += ":";
                            _time += _rpack.Bytes[index++].ToString();
                            _time += ":";
                            _time += _rpack.Bytes[index++].ToString();
                            records.DataTime = _time;
                            records.Index = BmsInstance.BoardData.Count() + 1;

                            // Variable part: a cell count, then two big-endian bytes per cell,
                            // then a temperature count and two bytes per sensor. Example: count 2
                            // followed by 0C E4 0C F8 gives cells 3300 and 3320.
                            int cellCount = _rpack.Bytes[index++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                records.SingleBMSVoltages.Add((ushort)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                            }
                            int countTemperature = _rpack.Bytes[index++];
                            for (int i = 0; i < countTemperature; i++)
                            {
                                // Record temperatures use (raw - 2730) / 10, so raw 2980 gives
                                // 25.0, the same scale as the live readings.
                                var temperature = ((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) - 2730) / 10.0;
                                records.Temperatures.Add(temperature);
                            }
                            // Current is read as a signed 16-bit value, so discharge comes out
                            // negative: FF 9C is -100 and becomes -1.0.
                            records.Current = ((short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) / 100.0;
                            // Total voltage is in thousandths: D0 20 is 53280 and becomes 53.28.
                            // Both capacities that follow are multiplied by 10, so 01 F4 (500)
                            // becomes 5000.
                            records.TotalVoltage = ((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) / 1000.0;
                            records.RemainingCapacity = ((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) * 10;
                            records.FullCapacity = ((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) * 10;
                            // SOC is taken from remaining over full capacity as a percentage,
                            // rounded to a whole number and clamped to the range 0 to 100.
                            var soc = Math.Round((records.RemainingCapacity / records.FullCapacity) * 100, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            records.SOC = soc;
                            // Five fixed status bytes follow: two protect bytes, one fault byte
                            // and two alarm bytes, read without further checks.
                            byte protect1 = _rpack.Bytes[index++];
                            byte protect2 = _rpack.Bytes[index++];
                            byte fault1 = _rpack.Bytes[index++];
                            byte alarm1 = _rpack.Bytes[index++];
                            byte alarm2 = _rpack.Bytes[index++];
                            // The tail is optional. protect3, fault2, fault3 and the two status
                            // bytes are read only while bytes remain, and default to 0 otherwise.
                            // The two bytes between protect3 and fault2 are stepped over without
                            // being read.
                            byte protect3 = 0;
                            if (_rpack.Bytes.Count() >= index + 1) protect3 = _rpack.Bytes[index++];
                            index++;
                            index++;
                            byte fault2 = 0;
                            if (_rpack.Bytes.Count() >= index + 1) fault2 = _rpack.Bytes[index++];
                            byte fault3 = 0;
                            if (_rpack.Bytes.Count() >= index + 1) fault3 = _rpack.Bytes[index++];

                            byte status1 = 0;
                            if (_rpack.Bytes.Count() >= index + 1) status1 = _rpack.Bytes[index++];
                            byte status2 = 0;
                            if (_rpack.Bytes.Count() >= index + 1) status2 = _rpack.Bytes[index++];

                            // The maximum, minimum and their difference are computed over this
                            // record's own cell list.
                            records.SingleMaxVoltage = records.SingleBMSVoltages.Max();
                            records.SingleMinVoltage = records.SingleBMSVoltages.Min();
                            records.SingleVoltageDiff = records.SingleMaxVoltage - records.SingleMinVoltage;
                            records.ErrMsg = GetFaultStr(fault1, fault2, fault3);
                            // GetProtectStr is called with the three protect bytes and null as its
                            // fourth argument, whereas the live 0x44 path passes the protect
                            // bytes, InstructionsStates and ProtectStates3.
                            records.ProtectMsg = GetProtectStr(protect1, protect2, protect3, null);
                            records.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            // The record reason text is built from the two optional status bytes,
                            // so a record without them gets the text for two zero bytes.
                            records.RecordReason = GetStatusStr(status1, status2);
                            // While the board-record columns have not been generated, each record
                            // sends a GenBoardColumn message carrying its cell and temperature
                            // counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(records.SingleBMSVoltages.Count(), records.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI dispatcher, followed by a ScrollLast1
                            // message, so BoardData changes only on the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(records);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception while reading the record, such as indexing past a
                            // payload shorter than its counts claim, stops board-record reading
                            // and adds no partial record.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                    }
                    break;
                case 0xB1:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var _date = string.Empty;
                        // Device time: the year offset from 2000, then month, day, hour, minute
                        // and second, each padded to two digits with D2. For example, an hour byte
                        // of 9 prints as 09.
                        _date += _rpack.Bytes[0] + 2000;
                        _date += "-";
                        _date += _rpack.Bytes[1].ToString("D2");
                        _date += "-";
                        _date += _rpack.Bytes[2].ToString("D2");
                        _date += " ";
                        _date += _rpack.Bytes[3].ToString("D2");
                        _date += ":";
                        _date += _rpack.Bytes[4].ToString("D2");
                        _date += ":";
                        _date += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = _date;
                        // The success flash confirms the time read. The string is stored even
                        // though no range check is made on the bytes.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgement for step 1 of the 15-step configuration sequence.
                        // A non-zero num clears ShowExecuting and flashes ShowErr for two seconds,
                        // and the progress text is updated either way. The other Writing branches
                        // below follow the same pattern.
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
                        // ReadStatu shows the localised Writing text with the step number, for
                        // example Writing(1/15).
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                case 0xD1:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // The read steps update ReadStatu with the Reading text and then parse the
                        // payload, and parsing goes ahead even when num is non-zero.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        int index = 0;
                        // Layout: an enable byte, then three big-endian 16-bit thresholds
                        // (warning, protect, recovery) in thousandths, then a delay byte. Example:
                        // 0F A0 becomes 4.000.
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 OverVoltageAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((OverVoltageAlarm / 1000.0), 3).ToString("F3"));
                        UInt16 OverVoltageProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((OverVoltageProtect / 1000.0), 3).ToString("F3"));
                        UInt16 OverVoltageProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((OverVoltageProtectRecovery / 1000.0), 3).ToString("F3"));
                        byte OverVoltageProtectDelay = _rpack.Bytes[index++];
                        // The delay byte is multiplied by 100 and passed as text, so a byte of 5
                        // becomes 500.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((OverVoltageProtectDelay * 100).ToString());
                    }
                    break;
                case 0xD2:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // Step numbers by command pair: 1 D0/D1, 2 D2/D3, 3 D6/D7, 4 D4/D5, 5
                        // D8/D9, 6 DA/DB, 7 E2/E3, 8 AE/AF, 9 DC/DD, 10 DE/DF, 11 E4/E5, 12 B5/B6,
                        // 13 A8/A0, 14 E0/E1. E6/E7 end the sequence.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                case 0xD3:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        int index = 0;
                        // Same layout and scaling as 0xD1, stored in FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 UnderVoltageAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((UnderVoltageAlarm / 1000.0), 3).ToString("F3"));
                        UInt16 UnderVoltageProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((UnderVoltageProtect / 1000.0), 3).ToString("F3"));
                        UInt16 UnderVoltageProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((UnderVoltageProtectRecovery / 1000.0), 3).ToString("F3"));
                        byte UnderVoltageProtectDelay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((UnderVoltageProtectDelay * 100).ToString());
                    }
                    break;
                case 0xD4:
                    {
                        if (_rpack.Bytes == null) return;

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
                        // This write reports step 4, while 0xD6 reports step 3. The progress text
                        // follows these numbers, not the order of the command codes.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                case 0xD5:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        int index = 0;
                        // Same layout and scaling as 0xD1, stored in FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 UnderCytlPowerVoltageAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((UnderCytlPowerVoltageAlarm / 1000.0), 3).ToString("F3"));
                        UInt16 UnderCytlPowerVoltageProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((UnderCytlPowerVoltageProtect / 1000.0), 3).ToString("F3"));
                        UInt16 UnderCytlPowerVoltageProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((UnderCytlPowerVoltageProtectRecovery / 1000.0), 3).ToString("F3"));
                        byte UnderCytlPowerVoltageProtectDelay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((UnderCytlPowerVoltageProtectDelay * 100).ToString());
                    }
                    break;
                case 0xD6:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // Write acknowledgement for step 3; its read reply is 0xD7.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                case 0xD7:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        int index = 0;
                        // Same layout and scaling as 0xD1, stored in FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 UnderCellVoltageAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((UnderCellVoltageAlarm / 1000.0), 3).ToString("F3"));
                        UInt16 UnderCellVoltageProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((UnderCellVoltageProtect / 1000.0), 3).ToString("F3"));
                        UInt16 UnderCellVoltageProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((UnderCellVoltageProtectRecovery / 1000.0), 3).ToString("F3"));
                        byte UnderCellVoltageProtectDelay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((UnderCellVoltageProtectDelay * 100).ToString());
                    }
                    break;
                case 0xD8:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                case 0xD9:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        int index = 0;
                        // Layout: an enable byte, then two big-endian 16-bit values passed
                        // unscaled to Configs[0] and Configs[1], then a time byte multiplied by
                        // 100 into Configs[2] (3 becomes 300).
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 systemMaxVoltage = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(systemMaxVoltage);
                        UInt16 AlarmVerySmallSOCValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(AlarmVerySmallSOCValue);
                        byte AlarmVerySmallSOCAlertTime = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(AlarmVerySmallSOCAlertTime * 100);
                    }
                    break;
                case 0xDA:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                case 0xDB:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[index++] != 0;
                        // The two currents are read as signed 16-bit values and stored as
                        // magnitudes, so FF 9C (-100) and 00 64 (100) both store 100.
                        Int16 systemMaxChargeCurrent = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(systemMaxChargeCurrent));
                        Int16 systemMaxDisChargeCurrent = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(systemMaxDisChargeCurrent));
                        byte VerySmallSOCDisChargeCurrentConfigTime = _rpack.Bytes[index++];
                        // As in 0xD9, the final time byte is multiplied by 100.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(VerySmallSOCDisChargeCurrentConfigTime * 100);
                    }
                    break;
                case 0xDC:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // Write acknowledgement for step 9, the first of the temperature threshold
                        // steps.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                case 0xDD:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[index++] != 0;
                        // Temperature thresholds: raw / 10, rounded to two places, minus 273,
                        // shown with two decimals. Example: 0C 9E (3230) gives 323.0 - 273 =
                        // 50.00.
                        UInt16 OverTempCell1Alarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((OverTempCell1Alarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempCell1Protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((OverTempCell1Protect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempCell1ProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((OverTempCell1ProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                        // One enable byte governs two forms: FormCfg2[2] copies the flag of
                        // FormCfg2[0], and its three thresholds follow in the same payload with
                        // the same scaling.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 OverTempEnvMinAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((OverTempEnvMinAlarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempEnvMinProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((OverTempEnvMinProtect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempEnvMinProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((OverTempEnvMinProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                case 0xDF:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        int index = 0;
                        // Same layout as 0xDD: the first three thresholds go to FormCfg2[1].
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 OverTempCell2Alarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((OverTempCell2Alarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempCell2Protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((OverTempCell2Protect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempCell2ProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((OverTempCell2ProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                        // FormCfg2[3] shares the enable byte of FormCfg2[1] and takes the second
                        // group of three thresholds.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 OverTempBMSAndActuatorAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((OverTempBMSAndActuatorAlarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempBMSAndActuatorProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((OverTempBMSAndActuatorProtect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempBMSAndActuatorProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((OverTempBMSAndActuatorProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                case 0xE3:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        int index = 0;
                        // No enable byte here. A signed 16-bit threshold is stored as its
                        // magnitude in BmsCfgs[2].Configs[3].
                        Int16 ChargingCurrentLimitReductionThreshold = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ChargingCurrentLimitReductionThreshold));
                        byte ThePeakShavingControlCoefficient = _rpack.Bytes[index++];
                        // The coefficient byte is multiplied by 25, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(ThePeakShavingControlCoefficient * 25);
                    }
                    break;
                case 0xE4:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                case 0xE5:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        int index = 0;
                        // A single byte multiplied by 25 goes to BmsCfgs[2].Configs[5]; 2 becomes
                        // 50. Any further payload bytes are ignored.
                        byte ParallelEquilibriumConfigTime = _rpack.Bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(ParallelEquilibriumConfigTime * 25);
                    }
                    break;
                case 0xA8:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                case 0xA0:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        int index = 0;
                        // Two big-endian values, with no enable byte. The first is in thousandths
                        // (0C E4 gives 3.3) and goes to BmsCfgs[3].Configs[2]; the second is
                        // stored unscaled in Configs[3].
                        UInt16 MaximumControlnominalVoltage = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(MaximumControlnominalVoltage / 1000.0);
                        UInt16 MaximumControlCurrent = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(MaximumControlCurrent);
                    }
                    break;
                case 0xB5:
                    {
                        if (_rpack.Bytes == null) return;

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
                        // Write acknowledgement for step 12; its read reply is 0xB6.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                case 0xB6:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        int index = 0;
                        // Same layout as 0xA0, filling BmsCfgs[3].Configs[0] in thousandths and
                        // Configs[1] unscaled.
                        UInt16 MaximumVoltageOfInternalResistance = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(MaximumVoltageOfInternalResistance / 1000.0);
                        UInt16 ChargingChannelImpedanceLimitValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(ChargingChannelImpedanceLimitValue);
                    }
                    break;
                case 0xAE:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // Write acknowledgement for step 8; its read reply is 0xAF.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                case 0xAF:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        int index = 0;
                        // Voltage in thousandths and current unscaled go to BmsCfgs[1]. The time
                        // byte that follows is stored as it is, without the ×100 used for the
                        // delay bytes in the D-series.
                        UInt16 InternalResistanceControlvoltage = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(InternalResistanceControlvoltage / 1000.0);
                        UInt16 InternalResistanceControlCurrent = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(InternalResistanceControlCurrent);
                        byte CellInternalResistanceControlTime = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(CellInternalResistanceControlTime);
                    }
                    break;
                case 0xE0:
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                case 0xE1:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // Step 14 read, after which only the E6/E7 pair remains.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        int index = 0;
                        // Same temperature layout and scaling as 0xDD, but for FormCfg2[4] alone,
                        // with no paired form.
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 OverTempEnvMaxAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((OverTempEnvMaxAlarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempEnvMaxProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((OverTempEnvMaxProtect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 OverTempEnvMaxProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((OverTempEnvMaxProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // The closing write step clears ShowExecuting at once rather than only on
                        // error. An error still flashes when num is non-zero.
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
                        // Emptying ReadStatu removes the step counter from view and marks the
                        // sequence as finished.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7:
                    {
                        if (_rpack.Bytes == null) return;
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
                        // The final read clears the progress text before parsing, and clears
                        // ShowExecuting as the closing write does.
                        BmsInstance.ReadStatu = string.Empty;
                        int index = 0;
                        // FormCfg2[6] comes first in this payload and FormCfg2[5] second. Both
                        // share one enable byte, and both use the same temperature scaling as
                        // 0xDD.
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[index++] != 0;
                        UInt16 UnderTempEnvMaxAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((UnderTempEnvMaxAlarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 UnderTempEnvMaxProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((UnderTempEnvMaxProtect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 UnderTempEnvMaxProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((UnderTempEnvMaxProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 UnderTempEnvMinAlarm = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((UnderTempEnvMinAlarm / 10.0), 2) - 273).ToString("F2"));
                        UInt16 UnderTempEnvMinProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((UnderTempEnvMinProtect / 10.0), 2) - 273).ToString("F2"));
                        UInt16 UnderTempEnvMinProtectRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((UnderTempEnvMinProtectRecovery / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        // Three big-endian values, each multiplied by 10 before storing: 00 32
                        // (50) becomes 500. They are assigned to SetValue without the num check
                        // used by the sequence replies.
                        UInt16 EnergyStorageStartupPower = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = EnergyStorageStartupPower * 10;
                        UInt16 EnergyStorageStopPower = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = EnergyStorageStopPower * 10;
                        UInt16 PowerLimitValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = PowerLimitValue * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        // _emsSendData is cleared once the values are stored and the success flash
                        // has started.
                        _emsSendData = false;
                    }
                    break;
                case 0xED:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        //System current limiting protection
                        UInt16 SystemProtectionCurrent = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        // The big-endian value is stored without scaling, so 01 F4 stores 500.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = SystemProtectionCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        // Exactly three bytes set the CAN protocol, RS485 protocol and mode
                        // directly. Any other length sets all three to -1.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xF2:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        // Twelve bytes: the start time, then the end time, each given as year
                        // offset from 2000, month, day, hour, minute and second.
                        var rentalYearStart = data[index++] + 2000;
                        var rentalMonthStart = data[index++];
                        var rentalDayStart = data[index++];
                        var rentalHourStart = data[index++];
                        var rentalMinStart = data[index++];
                        var rentalSecondStart = data[index++];
                        var rentalYearEnd = data[index++] + 2000;
                        var rentalMonthEnd = data[index++];
                        var rentalDayEnd = data[index++];
                        var rentalHourEnd = data[index++];
                        var rentalMinEnd = data[index++];
                        var rentalSecondEnd = data[index];
                        // Both strings are written as day/month/year hour:minute:second with no
                        // zero padding, for example a day byte of 7 prints as 7.
                        BmsInstance.RentalDateStart = $"{rentalDayStart}/{rentalMonthStart}/{rentalYearStart} {rentalHourStart}:{rentalMinStart}:{rentalSecondStart}";
                        BmsInstance.RentalDateEnd = $"{rentalDayEnd}/{rentalMonthEnd}/{rentalYearEnd} {rentalHourEnd}:{rentalMinEnd}:{rentalSecondEnd}";
                        // IsCheckRental makes the expiry check one-shot. When the end is three
                        // days away or less, or already past, a ten-second warning notice appears,
                        // and the flag is cleared whether or not the notice was shown.
                        if (BmsInstance.IsCheckRental)
                        {
                            if (Convert.ToDateTime(BmsInstance.RentalDateEnd) - DateTime.Now <= TimeSpan.FromDays(3))
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, MessageBoxIcon.Warning);
                            }
                            BmsInstance.IsCheckRental = false;
                        }
                    }
                    break;
                case 0x60:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // The count byte must be present before it is read.
                        if (!FieldFits(_rpack.Bytes, index, 1)) return;
                        var canProtocolCount = _rpack.Bytes[index++];
                        // Counts one byte more than the CAN list needs. That extra byte is the
                        // RS485 count read right after the loop, so both reads below are covered
                        // by this one check. Example: canProtocolCount 3 needs bytes 1..4, and byte 4 holds
                        // rs485ProtocolCount.
                        if (!FieldFits(_rpack.Bytes, index, canProtocolCount + 1)) return;
                        // The reported counts are stored, and the serials are appended to the
                        // existing CAN and RS485 lists.
                        BmsInstance.CANProtocolNumber = canProtocolCount;
                        for (int i = 0; i < canProtocolCount; i++)
                        {
                            // Each CAN serial becomes a ProtocolItem with no name yet; 0x61 fills
                            // in the names later.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                        }
                        var rs485ProtocolCount = _rpack.Bytes[index++];
                        // The RS485 list is checked separately because its count is known only
                        // after the CAN list has been read. If it does not fit, the CAN entries
                        // already added stay.
                        if (!FieldFits(_rpack.Bytes, index, rs485ProtocolCount)) return;
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                        for (int i = 0; i < rs485ProtocolCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                        }
                    }
                    break;
                case 0x61:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        if (_rpack.Bytes.Length == 0) return;
                        // Layout: a name count, then for each entry a protocol serial byte
                        // followed by a NUL-terminated name.
                        var nameCount = _rpack.Bytes[index++];
                        // PACKCOMMAND[0] chooses the decoding. A value of 0 means
                        // character-by-character ASCII; any other value collects raw bytes and
                        // then picks an encoding.
                        var bodyType = _rpack.PACKCOMMAND[0] == 0;

                        // The reply is used only when its count matches PACKCOMMAND[2]. A
                        // PACKCOMMAND[1] of 1 selects the RS485 list, and any other value selects
                        // the CAN list.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            var collection = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount; i++)
                            {
                                // Stops early when the payload runs out, so a name with no
                                // trailing NUL ends at the end of the payload.
                                if (index >= _rpack.Bytes.Length) break;
                                byte protocolNumber = _rpack.Bytes[index++];
                                string protocolName = "";
                                if (bodyType)
                                {
                                    // ASCII names are built one character at a time and stop at
                                    // the first NUL, which is consumed and not kept.
                                    while (index < _rpack.Bytes.Length)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes, index++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += character;
                                    }
                                }
                                else
                                {
                                    // Raw name bytes are collected up to the first zero byte,
                                    // which is consumed, so the next entry's serial starts right
                                    // after it.
                                    List<byte> nameBytes = new List<byte>();
                                    while (index < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[index++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }

                                        nameBytes.Add(nameByte);

                                    }
                                    // The high hex digit of the first byte decides the encoding. A
                                    // first byte from E0 to EF, whose hex text starts with E, is
                                    // decoded as UTF-8; anything else, including an empty name, is
                                    // decoded as GB2312. Example: a name starting with E4 goes to
                                    // UTF-8, and one starting with 41 goes to GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names attach only to serials already in the chosen list from
                                // 0x60. Entries with unknown serials are read past and dropped,
                                // and when serials repeat, the first match gets the name.
                                var protocolItem = collection.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // Two bytes hold the CAN and RS485 protocol serials, which are turned into
                        // positions in the lists from 0x60. Example: CANProtocolList serials [3,
                        // 7, 9] and a CAN byte of 7 give CanProtocol 1. A serial that is not in
                        // its list leaves that setting unchanged.
                        if (_rpack.Bytes.Length == 2)
                        {
                            var canProtocol = _rpack.Bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Protocol = _rpack.Bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches; a length other than 2 also sets
                            // both protocols to -1.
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
                case 0x64:
                    {
                        if (_rpack.Bytes == null) return;
                        // The wireless-module replies (0x64, 0x66, 0x67), along with 0x80 and
                        // 0x6B, reset the pack's communication counter and mark the reply as
                        // analysed instead of calling RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero num flashes the error and stops before any payload is read.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var index = 0;
                        // A first payload byte of 1 means module data follows, and 0 means
                        // unsupported. Any other value, or an empty payload, ends in the error
                        // flash at the bottom.
                        if (_rpack.Bytes.Length > 0 && _rpack.Bytes[index++] == 1)
                        {
                            // Eight bytes are required after the flag: the status byte, six MAC
                            // bytes and the SSID length byte.
                            if (!FieldFits(_rpack.Bytes, index, 8)) return;
                            var connectionStatus = _rpack.Bytes[index++];
                            // Status codes 0 to 4 map to localised texts; any other value shows
                            // Unknown.
                            switch (connectionStatus)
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
                            var macData = new byte[6];
                            // The six MAC bytes are shown as hex without separators, so 0A 1B 2C
                            // 3D 4E 5F gives 0A1B2C3D4E5F.
                            Array.Copy(_rpack.Bytes, index, macData, 0, 6);
                            var macAddressStr = BitConverter.ToString(macData).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddressStr;
                            index += 6;
                            //SSID Name
                            var ssidLength = _rpack.Bytes[index++];
                            // Each length check also covers the fixed bytes that follow the text,
                            // so the next length byte needs no separate check. SSID length + 1
                            // covers the Bluetooth length byte, Bluetooth length + 2 covers the
                            // RSSI and the state length byte, and state length + 1 covers the
                            // version length byte. Example: SSID length 4 needs 5 bytes starting
                            // at index 9.
                            if (!FieldFits(_rpack.Bytes, index, ssidLength + 1)) return;
                            var ssid = (Encoding.ASCII.GetString(_rpack.Bytes, index, ssidLength) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid;
                            index += ssidLength;
                            //bt Name
                            var bluetoothNameLength = _rpack.Bytes[index++];
                            if (!FieldFits(_rpack.Bytes, index, bluetoothNameLength + 2)) return;
                            var bluetoothName = (Encoding.ASCII.GetString(_rpack.Bytes, index, bluetoothNameLength) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = bluetoothName;
                            index += bluetoothNameLength;
                            // The RSSI is shown as the raw unsigned byte value.
                            var rssi = _rpack.Bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
                            var stateLength = _rpack.Bytes[index++];
                            if (!FieldFits(_rpack.Bytes, index, stateLength + 1)) return;
                            var stateText = (Encoding.ASCII.GetString(_rpack.Bytes, index, stateLength) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = stateText;
                            index += stateLength;
                            var versionLength = _rpack.Bytes[index++];
                            // If any check fails, the method returns with no success or error
                            // flash, and the fields already written keep their new values.
                            if (!FieldFits(_rpack.Bytes, index, versionLength)) return;
                            // The version text has every space removed, while the SSID, Bluetooth
                            // name and state text are only trimmed at the ends.
                            var version = (Encoding.ASCII.GetString(_rpack.Bytes, index, versionLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = version;
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            // Returning here skips the error flash at the end of the branch.
                            return;
                        } else if (_rpack.Bytes.Length > 0 && _rpack.Bytes[0] == 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // An unsupported reply shows ShowUnSup for two seconds instead of
                                // the error flag.
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            return;
                        }
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                case 0x66:
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var index = 0;
                        // Same flag convention as 0x64: a first byte of 1 is followed by a
                        // length-prefixed Bluetooth name.
                        if (_rpack.Bytes.Length > 0 && _rpack.Bytes[index++] == 1)
                        {
                            // The length byte and then the name bytes are each checked before they
                            // are read.
                            if (!FieldFits(_rpack.Bytes, index, 1)) return;
                            var bluetoothNameLength = _rpack.Bytes[index++];
                            if (!FieldFits(_rpack.Bytes, index, bluetoothNameLength)) return;
                            // NULs and every space are removed from the name before it is stored
                            // in SystemCfgs[9].
                            var bluetoothName = (Encoding.ASCII.GetString(_rpack.Bytes, index, bluetoothNameLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = bluetoothName;
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            return;
                        } else if (_rpack.Bytes.Length > 0 && _rpack.Bytes[0] == 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            return;
                        }
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                case 0x67:
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        // Fixed positions are used: byte 5 is the result (0 success, 1
                        // unsupported, any other value error), bytes 3 and 4 form a big-endian
                        // code, and byte 8 is a signal value.
                        if (_rpack.Bytes[5] == 0)
                        {
                            // Codes 0xF03, 0xF04 and 0xF05 are handled; bytes 3 and 4 of 0F 04
                            // give 0xF04. Any other code flashes the error.
                            switch ((_rpack.Bytes[3] << 8) + _rpack.Bytes[4])
                            {
                                case 0xF03:
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0xF04:
                                    // A byte 8 above 0 is shown as that number followed by
                                    // dbm*(-1), so 65 becomes 65 dbm*(-1). A value of 0 shows the
                                    // BlueToothName text plus HasErr and flashes the error.
                                    if (_rpack.Bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{_rpack.Bytes[8]} dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    } else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName")+ ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0xF05:
                                    // Same as 0xF04, but stored in SystemCfgs[11], with the SSID
                                    // label used on failure.
                                    if (_rpack.Bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{_rpack.Bytes[8]} dbm*(-1)";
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
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                default:
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        } else if (_rpack.Bytes[5] == 1)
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
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0x80:
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var index = 0;
                        // A zero in byte 0 selects the external clock text, otherwise internal. A
                        // zero in byte 1 selects normal, otherwise abnormal.
                        BmsInstance.MCUFreqClockType = _rpack.Bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        // Bytes 2 and 3 form a big-endian operating time shown as a plain integer,
                        // so 01 2C gives 300.
                        ushort operatingTime = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x6B:
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        // Any non-zero first byte turns the SystemCfgs[13] switch on; only a zero
                        // turns it off.
                        if (_rpack.Bytes[0] == 0)
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
                        }
                        else
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
                        }
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xFF:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // Only a successful reply longer than 25 bytes whose first byte is 0xE5 is
                        // examined. Any other 0xFF reply is accepted silently after RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xe5)
                            {
                                var okData = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf,0x3a };
                                // The first 25 bytes are compared with the fixed table, and any
                                // extra bytes are ignored. A match flashes success; a mismatch
                                // flashes the error.
                                var isMatch = _rpack.Bytes.Take(25).SequenceEqual(okData);
                                if (isMatch)
                                {
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    return;
                                }
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                default:
                    {
                        // Commands not listed above get a generic outcome: a non-zero num flashes
                        // the error, otherwise success. No payload is read.
                        if (_rpack.Bytes == null) return;
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        // RestoreStatus runs on both outcomes; the error path calls it before
                        // returning.
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks that length bytes starting at index lie inside data. Comparing length with
        /// data.Length - index, rather than index + length, avoids int overflow on large values.
        /// Example: with 10 bytes, index 4 fits length 6 but not 7, and index 10 fits only length
        /// 0. A negative index or length is rejected, and data is expected to be non-null because
        /// its Length is read.
        /// </summary>
        private static bool FieldFits(byte[] data, int index, int length)
        {
            return index >= 0 && length >= 0 && index <= data.Length && length <= data.Length - index;
        }
    }
}
