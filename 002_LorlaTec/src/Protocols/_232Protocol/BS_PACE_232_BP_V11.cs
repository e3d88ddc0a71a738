/*
 * Decodes reply frames from a battery management unit on a serial link and writes the decoded
 * values into the shared BmsInstance state that the monitoring and settings screens read.
 * AnalyseData switches on the frame's command byte: 0x42 and 0x44 feed live data for the selected
 * pack, 0xA1 appends one stored record, and a set of paired write/read commands drives a
 * fifteen-step parameter transfer whose progress shows in ReadStatu. The 0x44 handler copies
 * alarms only into cell and temperature lists whose lengths match its arrays, so it depends on
 * 0x42 having built those lists first. Lists are rebuilt through the UI dispatcher, while short
 * success and error flags are raised on background tasks. Rejected monitoring frames are logged
 * when logging is on and counted in TaskManager.errIndex.
 */
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V11 : RS232Protocal
    {
        /// <summary>
        /// Multi-byte fields are read big-endian: the first byte shifted left by 8 plus the second,
        /// so 0x0C 0xE4 is 3300. Most cases read the payload by position without a length check, so
        /// a short payload throws out of this method unless the case has its own catch (only 0x44
        /// and 0xA1 do). Most successful paths call GlobalMaster.RestoreStatus. An early return
        /// bypasses the break and ends the whole call, and nothing after the switch runs.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;

            switch (cmd)
            {
                case 0x00:
                    // Identity text needs at least 20 bytes. A shorter payload changes nothing and
                    // does not call RestoreStatus. The whole payload is decoded as ASCII, and
                    // every NUL and every space is removed, including spaces inside the text.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte goes to InitPACKS. The lines after it clear the
                        // communication and timeout counters for the selected pack and set
                        // Analysed to true on TaskManager.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // TaskManager arrays are indexed by SerialConnectViewModel.SelectPack as
                        // it stands. The monitoring arrays further down use BmsInstance.SelectPack
                        // minus 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The flag passed to PACKAnalog is true when the first PACKCOMMAND byte is
                        // 0xFF. Only packs[0] is used afterwards. A null result or a null first
                        // pack goes to the data-length error branch at the end of this case.
                        PACKAnalog packAnalog = PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen, false, false, true);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // The cells' values are summed so the frame can be checked against the
                            // reported pack total before anything is stored.
                            var sum = 0.0;
                            // CurrentAdr is set before the total check, so it changes even for a
                            // frame that is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // Frames whose cell sum is outside 80 to 120 percent of PackAllVoltage
                            // are rejected. Example: PackAllVoltage 52000 accepts sums from 41600
                            // to 62400. A sum of 40000 is logged when logging is on, counted in
                            // errIndex, and the return leaves AnalyseData without touching
                            // MonitoringData or calling RestoreStatus.
                            if (sum < packAnalog.packs[0].PackAllVoltage * 0.8 || sum > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // Scaling for display: PackAllVoltage 52000 is stored as 52.0. On the
                            // next line, PackCurrent 1250 becomes 12.5 and a negative raw current
                            // stays negative. SOH, SOC, cycle count, capacities and time estimates
                            // that follow are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = packAnalog.packs[0].TotalCHGCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = packAnalog.packs[0].TotalDSGCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].EstimatedChgTime = packAnalog.packs[0].EstimatedCHGTime;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].EstimatedDsgTime = packAnalog.packs[0].EstimatedDSGTime;

                            // The cell list and cell extremes are updated only when the frame
                            // reports at least one cell. With a zero count, the previous cell data
                            // stays as it was.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // The rebuild goes through DispatcherHelper, which runs it at once
                                // when already on the UI thread and otherwise queues it there. The
                                // extremes computed after this block are written directly and do
                                // not wait for a queued rebuild.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // are copied by position before the list is cleared. This
                                    // keeps the state last set by the 0x44 handler across the
                                    // rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var cells = new ObservableCollection<AlarmEnum>();
                                        var balanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            cells.Add(item.Alarm);
                                            balanceds.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old alarm and balance state is carried over only
                                            // when the old list had at least BatteryNum entries.
                                            // Otherwise every new cell starts with alarm 0 and
                                            // unbalanced. Example: 16 old cells and BatteryNum 16
                                            // keep all states, but 15 old cells and BatteryNum 16
                                            // reset all 16. Cells are numbered from 1, and
                                            // SingleBatteryVoltages needs at least BatteryNum
                                            // entries.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                   (AlarmEnum)(packAnalog.packs[0].BatteryNum <= cells.Count ? cells[i] : 0), packAnalog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, when the list is empty: cells are numbered
                                        // from 1 and only their voltages are given.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                    packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min scan the whole SingleBatteryVoltages array, not just
                                // the first BatteryNum entries. IndexOf finds the first match, so
                                // on a tie the lowest-numbered cell is reported, and +1 makes it
                                // 1-based like the cell numbers. Example: 3300, 3350, 3350 give a
                                // maximum of 3350 at cell 2, a minimum of 3300 at cell 1, and a
                                // difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages,
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages,
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                                    - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }

                            // Temperatures use the same capture-and-rebuild pattern, but the last
                            // two slots get fixed labels. With TemperatureNum 6, slots 0 to 3 are
                            // the numbered header 1 to 4, slot 4 uses MOSTemperatureHeader and
                            // slot 5 uses ENVTemperatureHeader. With TemperatureNum 2 there are no
                            // numbered slots, and with 1 the only slot uses ENVTemperatureHeader.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell path, an old alarm is reused for each
                                        // position the old list had. A longer new list keeps the
                                        // old alarms for its leading entries and alarm 0 for the
                                        // rest.
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // Each raw reading becomes (raw - 2730) * 0.1, rounded
                                            // to one decimal. Example: 2980 gives 25.0 and 2630
                                            // gives -10.0.
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill, when the list is empty: same labels and
                                        // conversion, no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry after
                            // its scalar fields are set. The list rebuilds queued above may still
                            // be pending on the UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog returns null or has no first pack. The frame
                            // is dropped without RestoreStatus and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The frame is parsed inside the try. An exception from a malformed
                            // frame goes to the catch below and is counted the same way as a
                            // missing first pack.
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms == null || packAlarms.packs[0] == null)
                            {
                                //解析错误
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are turned into per-cell balance
                                // flags. The loop below indexes them by cell position, so they
                                // must cover every cell.
                                var balanceds = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                // Cell alarms are copied only when the list built by 0x42 has
                                // exactly as many entries as the alarm array. A 0x44 reply before
                                // any 0x42, or after the cell count changes, leaves cell alarms
                                // and balance flags untouched until the counts agree.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }

                                // Temperature alarms follow the same rule: they are copied only
                                // when the counts are equal.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // ProtectStates2 bit 0x80 sets FullyCharge. InstructionsStates
                                // bits 0x02, 0x04, 0x80, 0x20 and 0x01 drive charge MOS, discharge
                                // MOS, heater, ACin and Limit. Example: InstructionsStates 0x26
                                // sets both MOS states and ACin, and clears heater and Limit.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                // The charge and discharge current flags come from the sign of
                                // SelectCurrent stored by the last 0x42 frame, not from this
                                // frame. Zero current clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // ControlStates bits 0x20 and 0x10 are inverted: a set bit
                                // disables the LED alarm or the limit. Bit 0x01 is not inverted,
                                // so a set bit enables the beep alarm. Example: ControlStates 0x11
                                // gives LED alarm enabled, limit disabled and beep enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                                // The fault, protection and warning strings are stored per pack at
                                // SelectPack minus 1 and then mirrored into the Current
                                // properties. Here GetProtectStr gets InstructionsStates as its
                                // third byte, while the 0xA1 record passes its optional extra byte
                                // in that position.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot step: while DefaultStatus is true, the next good 0x44
                                // copies the inverted ControlStates bit 0x08 into system config
                                // 0x99_0809 and then clears DefaultStatus. Later frames therefore
                                // do not overwrite that setting.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from parsing or from the updates above is logged with
                            // its full text when logging is on. It is counted in errIndex and not
                            // rethrown, and RestoreStatus is skipped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex?.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        // The software version is taken from the first 20 bytes as ASCII, with
                        // NULs and spaces removed. GetString with a count of 20 throws on a
                        // payload shorter than that, after RestoreStatus has already run.
                        GlobalMaster.RestoreStatus();
                        var soft = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = soft;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is treated as the payload byte count. Example: InfoLen
                        // 80 gives 40 bytes, where bytes 0 to 19 are the BMS name and bytes 20 to
                        // 39 the pack name.
                        int infoLen = _rpack.InfoLen / 2;
                        // packInfo only provides a length bound for the pack name, and its bytes
                        // are never filled. Example: infoLen 40 gives a bound of 20, and infoLen
                        // 15 gives 0.
                        Array packInfo = new byte[Math.Max(infoLen - 20, 0)];
                        var name = string.Empty;
                        var packName = string.Empty;
                        var hasPackName = false;
                        // Each character is taken by decoding the whole buffer as ASCII and
                        // cutting one character out with Substring. The payload must therefore
                        // hold at least infoLen bytes, or Substring throws.
                        for (int i = 0; i < infoLen; i++)
                        {
                            if (i <= 19)
                            {
                              string character=  Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                name +=  character;
                            }
                            else
                            {
                                // hasPackName is set only when infoLen is above 20. With 20 or
                                // fewer, PACKInfo keeps its previous value while BMSInfo is still
                                // replaced.
                                hasPackName = true;
                                if (i - 20 < packInfo.Length)
                                {
                                    packName +=Encoding.ASCII.GetString(_rpack.Bytes).Substring(i,1);
                                }
                            }
                        }
                        // NULs and spaces are stripped from both names, so padding inside the text
                        // is removed as well.
                        name = name.Replace("\0", "").Replace(" ", "");
                        if (hasPackName)
                        {
                            packName = packName.Replace("\0", "").Replace(" ", "");

                            BmsInstance.PACKInfo = packName;
                        }
                        BmsInstance.BMSInfo = name;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends record reading: IsReadBoardRecords is cleared and
                        // the method returns. A null payload does the same in the else branch
                        // below.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Every record is stored with PackNo 1, whatever the selected pack is.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            var index = 0;
                            var time = string.Empty;
                            // The timestamp is six single bytes: year offset from 2000, month,
                            // day, hour, minute and second. They are joined without zero padding,
                            // so month 3 shows as 3 rather than 03, unlike the padded 0xB1 clock.
                            time += (_rpack.Bytes[index++] + 2000);
                            time += "-";
                            time += _rpack.Bytes[index++];
                            time += "-";
                            time += _rpack.Bytes[index++];
                            time += " ";
                            time += _rpack.Bytes[index++];
                            time += ":";
                            time += _rpack.Bytes[index++];
                            time += ":";
                            time += _rpack.Bytes[index++];
                            data.DataTime = time;
                            // The row number is 1 plus the count already in BoardData when the
                            // record is parsed. The add itself happens later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Cell section: a count byte, then that many big-endian 2-byte values
                            // stored raw. Example: count 2 followed by 0x0C 0xE4 0x0C 0xF0 gives
                            // 3300 and 3312.
                            var cellCount = _rpack.Bytes[index++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                data.SingleBMSVoltages.Add((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                            }
                            // Temperature section: a count byte, then 2-byte values converted with
                            // (raw - 2730) / 10.0. Example: 0x0B 0xA4 (2980) gives 25.0.
                            var temperatureCount = _rpack.Bytes[index++];
                            for (int i = 0; i < temperatureCount; i++)
                            {
                                var temperature = ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++] - 2730) / 10.0;
                                data.Temperatures.Add(temperature);
                            }
                            // The current is cast to short, so it is signed: 0xFF 0x38 is -200 and
                            // becomes -2.0. The total voltage is divided by 1000, so 0xCB 0x20
                            // (52000) gives 52.0, and both capacities are multiplied by 10.
                            data.Current = ((short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) / 100.0;
                            data.TotalVoltage = ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 1000.0;
                            data.RemainingCapacity = ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                            data.FullCapacity = ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                            // SOC is the rounded percentage of remaining over full capacity,
                            // clamped to the range 0 to 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow in a fixed order. A sixth byte is read only
                            // if at least one byte remains, and otherwise stays 0 when passed to
                            // GetProtectStr.
                            var protectStates1 = _rpack.Bytes[index++];
                            var protectStates2 = _rpack.Bytes[index++];
                            var failureStates = _rpack.Bytes[index++];
                            var alarmStates1 = _rpack.Bytes[index++];
                            var alarmStates2 = _rpack.Bytes[index++];
                            byte breakerState = 0;
                            if (_rpack.Bytes.Count() >= index + 1)
                            {
                                breakerState = _rpack.Bytes[index++];
                            }
                            // The record's cell extremes and their spread are worked out from the
                            // raw cell values read above.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(failureStates);
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, breakerState);
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                            // While isGenedSaveRecordsCloumn is false, a GenBoardColumn message
                            // carries this record's cell and temperature counts. The flag is not
                            // changed in this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is appended on the UI thread, followed by a ScrollLast1
                            // message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Device clock: the same six-byte layout as the 0xA1 timestamp, but every
                        // part after the year is zero-padded to two digits. Example: hour 9 and
                        // minute 5 show as 09:05.
                        var index = 0;
                        var systemTime = string.Empty;
                        systemTime += (_rpack.Bytes[index++] + 2000);
                        systemTime += "-";
                        systemTime += _rpack.Bytes[index++].ToString("D2");
                        systemTime += "-";
                        systemTime += _rpack.Bytes[index++].ToString("D2");
                        systemTime += " ";
                        systemTime += _rpack.Bytes[index++].ToString("D2");
                        systemTime += ":";
                        systemTime += _rpack.Bytes[index++].ToString("D2");
                        systemTime += ":";
                        systemTime += _rpack.Bytes[index++].ToString("D2");

                        BmsInstance.BMSTime = systemTime;
                        // ShowSuccess is raised for one second on a background task. The sleep
                        // happens there, not on the thread calling AnalyseData.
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
                        // Write acknowledgement for step 1 of 15. A non-zero num clears
                        // ShowExecuting and shows ShowErr for two seconds on a background task.
                        // ReadStatu still moves to Writing (1/15) in either case.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Read reply for step 1. An error in num is flagged as for the write, but
                        // the payload below is still parsed.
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
                        // Layout: an enable byte (non-zero means enabled), then warning, protect
                        // and recovery as big-endian 16-bit values divided by 1000 and shown with
                        // three decimals, then a delay byte multiplied by 100. Example: 0x0E 0x10
                        // (3600) gives 3.600, and delay 30 gives 3000. Values go to FormCfg1[0].
                        int offset = 0;

                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protect / 1000.0, 3).ToString("F3")));
                        var recovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 2, with the same error handling as 0xD0.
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
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        // Read reply for step 2: the same layout as 0xD1, stored in FormCfg1[1].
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
                        int offset = 0;

                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protect / 1000.0, 3).ToString("F3")));
                        var recovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 4. Command order and step numbers differ
                        // here: 0xD4 reports step 4 and 0xD6 reports step 3.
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
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        // Read reply for step 4: the same layout as 0xD1, stored in FormCfg1[2].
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
                        int offset = 0;

                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protect / 1000.0, 3).ToString("F3")));
                        var recovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 3.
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
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        // Read reply for step 3: the same layout as 0xD1, stored in FormCfg1[3].
                        // This command is 0xD7, yet it fills the last FormCfg1 slot used here.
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
                        int offset = 0;

                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));
                        var protect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protect / 1000.0, 3).ToString("F3")));
                        var recovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 5.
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
                        // Layout for BmsCfgs[0]: an enable byte, two unsigned 16-bit values stored
                        // raw in Configs[0] and Configs[1], then a delay byte multiplied by 100 in
                        // Configs[2]. Example: delay 20 gives 2000.
                        int offset = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        var protect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((delay * 100));
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 6.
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
                        // Layout for BmsCfgs[2]: an enable byte, then two signed 16-bit values
                        // stored as magnitudes, then a delay byte multiplied by 100. Example: 0xFF
                        // 0x9C is -100, and Configs[0] gets 100.
                        int offset = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((short)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        var protect = ((short)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue((delay * 100));
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 9.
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
                        // One enable byte covers two configs. FormCfg2[0] takes the first three
                        // values, and FormCfg2[2] copies the enable flag and takes the next three.
                        // Each value is divided by 10, rounded to two decimals, reduced by 273 and
                        // shown with two decimals. Example: 0x0C 0x9E (3230) gives 50.00.
                        int offset = 0;

                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var chargeWarning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        var chargeProtect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        var chargeRecovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var dischargeWarning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        var dischargeProtect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        var dischargeRecovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 10.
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
                        // The same layout as 0xDD, stored into FormCfg2[1] and FormCfg2[3], which
                        // share one enable byte.
                        int offset = 0;

                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var chargeWarning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        var chargeProtect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        var chargeRecovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var dischargeWarning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        var dischargeProtect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        var dischargeRecovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 7.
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
                        // No enable byte here. A signed 16-bit value is stored as its magnitude in
                        // BmsCfgs[2].Configs[3], then a delay byte multiplied by 25 (not 100) goes
                        // to Configs[4]. Example: delay 8 gives 200.
                        int offset = 0;
                        var protect2 = ((short)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));


                        var delay2 = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((delay2 * 25));
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 11.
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
                        // A single delay byte multiplied by 25 fills BmsCfgs[2].Configs[5],
                        // completing the configs that 0xDB and 0xE3 started. Example: 12 gives
                        // 300.
                        int offset = 0;
                        var shortCircuitDelay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((shortCircuitDelay * 25));
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 13.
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
                        // Read reply for step 13, filling BmsCfgs[3].Configs[2] and Configs[3]: a
                        // 16-bit value divided by 1000, then a 16-bit value stored raw. Example:
                        // 0x0B 0xB8 (3000) gives 3.0.
                        int offset = 0;
                        var sleepVoltage = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        var sleepDelay = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 12.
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
                        // Read reply for step 12, filling BmsCfgs[3].Configs[0] and Configs[1]
                        // (the other two are filled by 0xA0): a 16-bit value divided by 1000, then
                        // a 16-bit value stored raw.
                        int offset = 0;
                        var balanceVoltage = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                        var balanceVoltageDiff = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 8.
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
                        // Read reply for step 8, filling BmsCfgs[1]: a 16-bit value divided by
                        // 1000 in Configs[0], a raw 16-bit value in Configs[1], and a single raw
                        // byte in Configs[2].
                        int offset = 0;

                        var cutOffVoltage = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        var cutOffCurrent = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        var lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement for step 14.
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

                        // Read reply for step 14: an enable byte and three temperature values for
                        // FormCfg2[4], using the same divide-by-10-minus-273 conversion as 0xDD.
                        int offset = 0;

                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var warning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        var protect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        var recovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final write acknowledgement. ShowExecuting is cleared whatever num is,
                        // and ReadStatu is emptied instead of showing a step.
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
                        // Final read reply. ShowExecuting and ReadStatu are cleared as in 0xE6,
                        // and the payload below is still parsed.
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

                        int offset = 0;

                        // One enable byte covers two configs: the first three values go to
                        // FormCfg2[6] and the next three to FormCfg2[5]. The conversion is the
                        // same as 0xDD.
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0x00;
                        var highWarning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        var highProtect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        var highRecovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var lowWarning = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        var lowProtect = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        var lowRecovery = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:  //读取系统配置界面二
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Three unsigned 16-bit values, each multiplied by 10, are assigned to the
                        // SetValue property of the SystemCfgs[5] configs. Here SetValue is a
                        // property assignment, unlike the SetValue calls on BmsCfgs. Example: 0x27
                        // 0x10 (10000) becomes 100000. Success is shown without checking num.
                        int offset = 0;
                        var remainingCapacity = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        var fullCapacity = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        var designCapacity = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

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
                        // A single unsigned 16-bit value is stored raw in
                        // SystemCfgs[3].Configs[0], and success is shown without checking num.
                        int offset = 0;
                        var startUpCurrent = ((ushort)(_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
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
                        int offset = 0;

                        // Only a payload of exactly three bytes is decoded, as CAN code, RS485
                        // code and mode. Any other length sets all three settings to -1.
                        if (_rpack.Bytes.Length == 3)
                        {
                            //读取协议
                            var canCode = _rpack.Bytes[offset++];
                            var rs485Code = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                            // The CAN setting stores the list index whose Code matches. With no
                            // match the previous value stays, and with duplicate codes the last
                            // match wins. The RS485 loop below follows the same rule.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485Code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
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
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0 is examined. A non-zero num changes nothing
                        // after RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            // The payload must be longer than 25 bytes and start with 0xE5. Its
                            // first 25 bytes are then compared with the fixed sequence below: a
                            // match shows success for one second, and anything else shows the
                            // error flag for two seconds.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                byte[] success = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if(_rpack.Bytes.Take(25).SequenceEqual(success))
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
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other command gets a generic response: a non-zero num shows the
                        // error flag for two seconds, and zero shows success for one second.
                        // RestoreStatus is called on both paths.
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
