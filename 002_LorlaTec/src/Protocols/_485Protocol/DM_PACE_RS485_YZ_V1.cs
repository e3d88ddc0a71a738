/*
 * Decodes one reply frame from a battery management board on the RS485 link and writes the results
 * into shared state: the `BmsInstance` model, `TaskManager` bookkeeping and the UI banner flags.
 * `AnalyseData` branches on the frame's command byte. Each branch reads the payload left to right
 * with a running index, and every 16-bit field is big-endian, high byte first. Most accepted
 * frames clear the `TaskManager` communication and timeout counters for the selected pack and set
 * `Analysed`; rejected 0x42 and 0x44 frames increment `errIndex` instead. Changes to UI-bound
 * collections are queued to the dispatcher, and success or error banners are pulsed from
 * background tasks that set a flag, sleep and clear it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class DM_PACE_RS485_YZ_V1 : RS485Protocal
    {
        /// <summary>
        /// Entry point for a parsed reply. `_rpack.cmd` picks the branch and `_rpack.Bytes` is the
        /// payload. In many branches a nonzero `_rpack.num` means the board reported an error.
        /// `adr`, `InfoLen` and `PACKCOMMAND` are used only by the 0x42, 0x44 and 0xC2 decoders.
        /// Most branches check only that `Bytes` is not null and then index fixed offsets, so the
        /// caller must deliver a payload at least as long as each branch reads. Outside the 0x44
        /// and 0xA1 `try` blocks, a shorter payload throws `IndexOutOfRangeException` out of this
        /// method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case ends with `break`. An early `break` inside a case also leaves the whole
            // switch, which skips the counter reset that normally closes a successful branch.
            switch (_rpack.cmd)
            {
                // Reply whose payload is an ASCII protocol string. It needs at least 20 bytes and
                // does not touch the `TaskManager` counters.
                case 0x00:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {

                            // `RestoreStatus` runs before the string is stored, and only for
                            // payloads that pass the length check.
                            GlobalMaster.RestoreStatus();
                            // Unlike 0xC1, this decodes the whole payload rather than the first 20
                            // bytes. NULs and spaces are removed everywhere, not just at the ends.
                            // For example, the bytes "V1.2" followed by sixteen NULs give "V1.2".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                // Pack-count reply: the first payload byte is the number of packs that
                // `BmsInstance` should be set up for.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // An empty payload throws here. A count of 0 is ignored, so `Analysed`
                            // and the counters are left as they were.
                            if (_rpack.Bytes[0] > 0)
                            {
                                // `InitPACKS` runs before the counters are cleared, so the
                                // `TaskManager` bookkeeping is reset only after the pack
                                // structures exist.
                                BmsInstance.InitPACKS(_rpack.Bytes[0]);
                                // The `TaskManager` arrays are indexed by the serial view model's
                                // `SelectPack`, while `MonitoringData` below uses
                                // `BmsInstance.SelectPack - 1`. The two sources are read
                                // independently here.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                        }
                    }
                    // Leaves the switch for 0x90 whether or not the count was accepted.
                    break;
                // Analog data reply with cell voltages, temperatures, current, SOC/SOH, cycles and
                // capacities. It passes through a plausibility check, then fills the
                // `MonitoringData` entry for `BmsInstance.SelectPack` (1-based).
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true when the request's first command byte
                            // was 0xFF. Only `packs[0]` is read from the result.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack falls to the `else` branch further down, which
                            // logs a length error and counts it in `errIndex`.
                            if (analog != null && analog.packs[0] != null)
                            {
                                // Sums the individual cell voltages so they can be compared with
                                // the pack's own total reading.
                                var totalvoltage = 0d;
                                foreach (var singlevoltage in analog.packs[0].SingleBatteryVoltages)
                                {
                                    totalvoltage += singlevoltage;
                                }
                                // Rejects the frame when the cell sum differs from the reported
                                // total by more than 20 percent. Example: a total of 52000 accepts
                                // sums from 41600 to 62400, so a sum of 51980 passes and 30000 is
                                // dropped. A zero total with nonzero cells is always rejected.
                                if (totalvoltage < analog.packs[0].PackAllVoltage * 0.8 ||
                                    totalvoltage > analog.packs[0].PackAllVoltage * 1.2)
                                {
                                    // Logging happens only when the system config's `Log` switch
                                    // is on. The rejection and the error count happen either way.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    // Counts the rejected frame. The communication and timeout
                                    // counters are deliberately not cleared, so this reply does
                                    // not count as a good answer.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // Exits the switch, so none of the `MonitoringData` fields
                                    // below is touched for a rejected frame.
                                    break;
                                }

                                // `SelectPack - 1` turns the 1-based pack number into a list
                                // index; a `SelectPack` of 0 would index -1 and throw. Total
                                // voltage is scaled down by 1000 and current by 100. SOH, SOC,
                                // cycles and capacities are copied as delivered.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // The per-cell list and the max/min statistics are refreshed only
                                // when the frame reports at least one cell. Otherwise the previous
                                // values stay.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // `CheckBeginInvokeOnUI` runs the delegate at once on the UI
                                    // thread, or queues it otherwise. When queued, it may run
                                    // after the statistics lines below and after this method
                                    // returns. `BmsInstance.SelectPack` is read when the delegate
                                    // runs, while `analog` is the captured frame.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their alarm and balancing flags
                                    // (set by the 0x44 branch) are saved first so that rebuilding
                                    // the list does not lose them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Snapshot of the old per-cell alarm and balance flags,
                                        // taken in list order before the list is cleared.
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var balanceds = new ObservableCollection<bool>();
                                        foreach (var voltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(voltage.Alarm);
                                            balanceds.Add(voltage.IsBalanced);
                                        }

                                        // The list is cleared and refilled rather than updated in
                                        // place, so bound views see one `Reset` notification
                                        // followed by one `Add` per cell.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the old list had at
                                            // least as many cells as the new frame; otherwise
                                            // every cell restarts with alarm 0 and not balanced.
                                            // Example: 16 old cells and 16 new keep their flags; 8
                                            // old and 16 new reset all 16. Cell numbers are `i +
                                            // 1`, so the first cell is 1, and
                                            // `SingleBatteryVoltages` must hold at least
                                            // `BatteryNum` values.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                            (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0), analog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false));
                                        }

                                    }
                                    else
                                    {
                                        // First fill of an empty cell list, using the
                                        // `SingleBatteryVoltage` constructor overload without
                                        // alarm or balance arguments.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }


                                });
                                    // Max and min come straight from the frame's array on the
                                    // calling thread, independent of the queued list rebuild.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    // `Array.IndexOf` returns the first position whose element
                                    // equals the stored maximum, and `+ 1` makes it 1-based.
                                    // Example: {3301, 3320, 3320} gives index 2 for the max. If no
                                    // element compares equal, -1 turns into 0.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // Spread between the highest and lowest cell, in the same raw
                                    // units as the cell voltages.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // Temperature entries are rebuilt only when the frame reports at
                                // least one sensor.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Saves the existing per-sensor alarm flags so the 0x44
                                    // results survive the rebuild, as for the cells.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(temperature.Alarm);
                                        }

                                        // The last two sensor readings are labelled specially:
                                        // index `TemperatureNum - 2` gets the
                                        // `MOSTemperatureHeader` label and index `TemperatureNum -
                                        // 1` the `ENVTemperatureHeader` label. All earlier ones
                                        // get the `TemperatureHeader` label plus a 1-based number.
                                        // Example with 6 sensors: indexes 0 to 3 become numbers 1
                                        // to 4, index 4 is MOS and index 5 is ENV.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (analog.packs[0].TemperatureNum - 2))
                                            {
                                                // The raw reading has 2730 subtracted and is scaled
                                                // by 0.1, rounded to one decimal; for example, 2981
                                                // becomes 25.1. The alarm is carried over per index
                                                // whenever the old list reached that index, unlike
                                                // the all-or-nothing rule for cells.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")
                                                + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));

                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 2))
                                            {
                                                // The MOS reading uses the same conversion and
                                                // carries over the alarm at the same index.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 1))
                                            {
                                                // Last sensor, labelled with the ENV resource string
                                                // and converted the same way.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill of an empty temperature list, using the same
                                        // labels and conversion but no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (analog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")
                                                + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }

                                });
                                }

                                // Publishes the selected pack's entry as the current view. This
                                // happens right after the UI work is queued, so the collections
                                // may not be rebuilt yet.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // A frame that passed the checks counts as a good answer: the
                                // failure and timeout counts for the selected pack go back to zero
                                // and `Analysed` is set.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // Reached when the decoder produced no first pack. The frame is
                                // logged, when enabled, and counted in `errIndex`.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }

                        }
                    }
                    break;
                // Alarm and status reply: per-cell and per-sensor alarms, balancing flags,
                // protection/instruction/control bit fields and fault text. Everything runs inside
                // a `try`, so any decoding or indexing exception is logged and counted instead of
                // escaping.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Decodes the payload with the pack address and `InfoLen`. Only
                                // `packs[0]` is used.
                                PACKAlarms PackAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (null == PackAlarms || null == PackAlarms.packs[0])
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // Exits the switch from inside the `try`, skipping all updates
                                    // and the counter reset.
                                    break;
                                }
                                BmsInstance.VAlarm = PackAlarms.packs[0].PACKAllVoltage;
                                // `BalancedStatus2Array` turns the two equalisation state values
                                // into one `bool` per cell. The loop below indexes it by cell
                                // position, so a shorter array throws into the catch.
                                bool[] isbalanceds = BalancedStatus2Array(PackAlarms.packs[0].EqualisationStates1, PackAlarms.packs[0].EqualisationStates2);

                                // Alarms are applied only when the cell list already has exactly
                                // as many entries as the alarm array. A 0x44 frame that arrives
                                // before any 0x42 frame, or after a cell-count change, leaves the
                                // cells untouched.
                                if (PackAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == PackAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < PackAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = PackAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isbalanceds[i];
                                    }
                                }
                                // Same exact-count rule for temperatures. The list built by 0x42
                                // includes the MOS and ENV entries, so the alarm array must
                                // include them too.
                                if (PackAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == PackAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < PackAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = PackAlarms.packs[0].TemperatureAlarms[i];

                                    }
                                }
                                // Bit 0x80 of `ProtectStates2` marks the pack as fully charged.
                                BmsInstance.PackStates.FullyCharge = (PackAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // `InstructionsStates` bits: 0x01 is limit, 0x02 is charge MOS,
                                // 0x04 is discharge MOS, 0x20 is `ACin` and 0x80 is heater.
                                // Example: 0x06 sets both MOS states on and the other three off.
                                BmsInstance.PackStates.UpdateChargeMOSState((PackAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((PackAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((PackAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (PackAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (PackAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last 0x42 frame, not from this frame. A current of
                                // exactly 0 clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // The LED-alarm flag (bit 0x20) and the limit flag (bit 0x10) are
                                // inverted, so a set bit means disabled. The beep flag (bit 0x01)
                                // is not inverted. Example: `ControlStates` 0x21 gives LED alarm
                                // off, limit on and beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((PackAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((PackAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((PackAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                // The fault, protection and warning bytes become text per pack.
                                // The four-argument protection call also passes the instruction
                                // byte and the second error byte.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(PackAlarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(PackAlarms.packs[0].ProtectStates1, PackAlarms.packs[0].ProtectStates2, PackAlarms.packs[0].InstructionsStates, PackAlarms.packs[0].ErrStates2);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(PackAlarms.packs[0].AlarmStates1, PackAlarms.packs[0].AlarmStates2);
                                // Mirrors the selected pack's three status strings into the
                                // `Current` properties.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // `DefaultStatus` acts as a one-shot flag: only the first
                                // successful 0x44 after it is set copies the inverted
                                // `ControlStates` bit 0x08 into system config "0x99_0809". Later
                                // frames leave that setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((PackAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // Good-answer bookkeeping for the alarm frame, as in 0x42.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the alarm branch, including mismatched array
                                // lengths, is logged when enabled and counted in `errIndex`. The
                                // communication counters stay as they were.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                // Software version reply. It needs at least 20 bytes, and only the first 20 are
                // used.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // NULs and spaces are stripped from the whole 20-byte field. Example:
                            // "V2.05" followed by padding becomes "V2.05", and internal spaces
                            // vanish too.
                            string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = version;
                        }
                        break;
                    }
                // BMS and pack information reply. It needs at least 40 bytes. The text length is
                // half of `InfoLen`; characters 0 to 19 are BMS info and any characters from 20 on
                // are pack info.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Example: `InfoLen` 80 gives 40 characters, 20 for BMS info and 20
                            // for pack info. `InfoLen` 40 gives 20 characters and no pack info.
                            // `InfoLen / 2` must not exceed the payload length, or `Substring`
                            // throws.
                            var textLength = _rpack.InfoLen / 2;
                            bool hasPackInfo = false;
                            var packInfoLength = textLength - 20;

                            string bmsInfo = string.Empty;
                            string packInfo = string.Empty;
                            for (int i = 0; i < textLength; i++)
                            {
                                // The first 20 positions, 0 through 19, form the BMS field.
                                if (i <= 19)
                                {
                                    // Takes character `i` of the ASCII decoding of the whole
                                    // payload, so byte `i` maps to character `i`. Bytes above 0x7F
                                    // decode as '?'.
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += character;
                                }
                                else
                                {
                                    // Any position past 19 marks that pack info exists, even if it
                                    // later strips down to an empty string.
                                    hasPackInfo = true;
                                    if (i - 20 < packInfoLength)
                                    {
                                        var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += character;
                                    }
                                }
                            }

                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            // `PACKInfo` is replaced only when the frame carried characters past
                            // position 19; a short frame leaves the old pack info in place.
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                        break;
                    }
                // History record reply. Each frame with data adds one record to `BoardData`. An
                // empty or null payload, or any decoding error, ends record reading by clearing
                // `IsReadBoardRecords`.
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The counters are cleared before the payload is checked, so even the
                            // empty end-of-records frame counts as a good answer.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // A zero-length payload means there are no more records.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                // Record layout, read in order: six date/time bytes; a cell count
                                // then 2 bytes per cell; a sensor count then 2 bytes per sensor;
                                // signed current; total voltage; remaining and full capacity (2
                                // bytes each); then protect1, protect2, fault, alarm1 and alarm2
                                // bytes, plus an optional protect3 byte.
                                SinglePackData data = new SinglePackData();
                                data.PackNo = BmsInstance.SelectPack;
                                int i = 0;
                                string datetime = string.Empty;
                                // The year byte is added to 2000 as an `int` and appended as text.
                                // The other fields are not zero-padded, so a month byte of 3
                                // appears as "3" here, whereas the 0xB1 branch writes "03".
                                datetime += _rpack.Bytes[i++] + 2000;
                                datetime += "-";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += "-";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += " ";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += ":";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += ":";
                                datetime += _rpack.Bytes[i++].ToString();
                                data.DataTime = datetime;
                                // The 1-based record number is the list count when the frame is
                                // parsed plus one. The record itself is added later on the UI
                                // thread.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                {
                                    // Cell count byte, followed by that many big-endian 16-bit
                                    // voltages.
                                    int len = _rpack.Bytes[i++];
                                    for (int j = 0; j < len; j++)
                                    {
                                        // C# evaluates the operands left to right, so the first
                                        // `i++` reads the high byte. Example: 0x0C then 0xE4 gives
                                        // 12 × 256 + 228 = 3300.
                                        data.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]));
                                    }
                                }
                                {
                                    // Sensor count byte, followed by that many 16-bit temperature
                                    // values.
                                    int len = _rpack.Bytes[i++];
                                    for (int j = 0; j < len; j++)
                                    {
                                        // Subtracts 2730 and divides by 10. Example: 0x0B 0xA4 is
                                        // 2980, which becomes 25.0; a raw value under 2730 gives a
                                        // negative result.
                                        double temperature = ((UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) - 2730) / 10.0;
                                        data.Temperatures.Add(temperature);
                                    }
                                }

                                // The `Int16` cast makes the current signed before dividing by
                                // 100. Example: 0xFF 0x38 is -200, which becomes -2.00.
                                data.Current = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 100.0;
                                // Total voltage is unsigned and divided by 1000. Example: 0xCC
                                // 0x6C is 52332, which becomes 52.332.
                                data.TotalVoltage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 1000.0;
                                // Both capacities are multiplied by 10, so a raw value of 500 is
                                // stored as 5000.
                                data.RemainingCapacity = ((UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) * 10.0;
                                data.FullCapacity = ((UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) * 10.0;
                                // SOC is derived, not read: remaining divided by full, times 100,
                                // rounded and then clamped to 0 to 100. Example: 5000 of 10000
                                // gives 50. A full capacity of 0 gives Infinity, which clamps to
                                // 100, or NaN when remaining is also 0; NaN passes both checks
                                // unchanged.
                                var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                data.SOC = soc;
                                byte protect1 = _rpack.Bytes[i++];
                                byte protect2 = _rpack.Bytes[i++];
                                byte fault = _rpack.Bytes[i++];
                                byte alarm1 = _rpack.Bytes[i++];
                                byte alarm2 = _rpack.Bytes[i++];
                                byte protect3 = 0;
                                // The sixth status byte is read only if one more byte remains;
                                // shorter records leave `protect3` at 0.
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    protect3 = _rpack.Bytes[i++];
                                }
                                // A record with zero cells makes `Max` throw. The catch below
                                // turns that into the end of record reading.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(fault);
                                // The three-argument protection call, unlike the four-argument one
                                // in the 0x44 branch.
                                data.ProtectMsg = GetProtectStr(protect1, protect2, protect3);
                                data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                                // This only sends the column-generation message with the cell and
                                // sensor counts of the current record; nothing here sets
                                // `isGenedSaveRecordsCloumn`.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added and the "ScrollLast1" message sent on the UI
                                // thread, in that order, so any listener sees the new row already
                                // present.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception during decoding, such as a truncated record, ends
                                // record reading. Nothing partial is added, because the add
                                // happens at the end of the `try`.
                                BmsInstance.IsReadBoardRecords = false;
                            }

                        }
                        else
                        {
                            // A null payload also ends record reading.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    break;
                // Board clock reply. It needs at least 6 bytes: year offset from 2000, month, day,
                // hour, minute and second, each formatted as two digits, for example a month byte
                // of 3 becomes "03".
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            string bmstime = string.Empty;
                            bmstime += _rpack.Bytes[0] + 2000;
                            bmstime += "-";
                            bmstime += _rpack.Bytes[1].ToString("D2");
                            bmstime += "-";
                            bmstime += _rpack.Bytes[2].ToString("D2");
                            bmstime += " ";
                            bmstime += _rpack.Bytes[3].ToString("D2");
                            bmstime += ":";
                            bmstime += _rpack.Bytes[4].ToString("D2");
                            bmstime += ":";
                            bmstime += _rpack.Bytes[5].ToString("D2");
                            BmsInstance.BMSTime = bmstime;
                            // Success banner: shown for about one second by a thread-pool task
                            // that sleeps in between. If two pulses start within a second they
                            // overlap, and the first one to wake clears the flag.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Acknowledgement of a configuration write. The 0xD0 to 0xE7 and
                // 0xA0/0xA8/0xAE/0xAF/0xB5/0xB6 pairs together form a 15-step sequence shown in
                // `ReadStatu` as "(n/15)". This write counts as step 1.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // A nonzero `num` from the board means the step failed: the executing
                            // indicator is cleared and an error banner shows for about two
                            // seconds. The progress label below is still advanced.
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
                            // The step number comes from this string, not from the command byte.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    }
                // Read-back for step 1. It needs 10 bytes: an enable byte, three 16-bit values
                // (warning, protection and recovery thresholds) and a delay byte.
                case 0xD1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            // Any nonzero byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            // Each threshold is divided by 1000 and shown with three decimals.
                            // Example: 0x0E 0x74 is 3700, which becomes "3.700".
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[i++];
                            // The delay byte is multiplied by 100 before display; a byte of 10
                            // gives "1000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                // Write acknowledgement for step 2, with the same error handling as step 1.
                case 0xD2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 2, using the same 10-byte layout and scaling as 0xD1 but
                // writing to the second `FormCfg1` entry.
                case 0xD3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[i++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                // Write acknowledgement labelled step 4. Commands 0xD4/0xD5 are step 4 and
                // 0xD6/0xD7 are step 3, so the label order does not follow the command order.
                case 0xD4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 4, with the 0xD1 layout, into the third `FormCfg1` entry.
                case 0xD5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[i++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                // Write acknowledgement labelled step 3.
                case 0xD6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 3, with the 0xD1 layout, into the fourth `FormCfg1` entry.
                case 0xD7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[i++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }

                        break;
                    }
                // Write acknowledgement for step 5.
                case 0xD8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 5. It needs 6 bytes: an enable byte, two unsigned 16-bit
                // values stored unscaled and a delay byte times 100, all into the first `BmsCfgs`
                // group.
                case 0xD9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp);
                            byte delay = _rpack.Bytes[i++];
                            // Example: a delay byte of 5 is stored as 500.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue((delay * 100));
                        }
                        break;
                    }
                // Write acknowledgement for step 6.
                case 0xDA:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 6. It has the same 6-byte shape as 0xD9, but the two values
                // are signed and stored as magnitudes in the third `BmsCfgs` group.
                case 0xDB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[i++] != 0;
                            // The `Int16` cast makes 0xFF 0x38 equal to -200, and `Math.Abs` then
                            // stores 200. The raw value 0x8000 makes `Math.Abs` throw
                            // `OverflowException`, which nothing in this branch catches.
                            Int16 temp = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                            temp = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp));
                            byte delay = _rpack.Bytes[i++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue((delay * 100));
                        }
                        break;
                    }
                // Write acknowledgement for step 9.
                case 0xDC:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 9. It needs 13 bytes: one enable byte shared by two
                // temperature threshold groups of three 16-bit values each, the first for
                // `FormCfg2[0]` and the second for `FormCfg2[2]`.
                case 0xDD:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            // Divides by 10, rounds to two decimals and subtracts 273, giving
                            // two-decimal text. Example: 0x0C 0x9F is 3231, which becomes 323.1 −
                            // 273 = "50.10".
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                            // The second group has no enable byte of its own and copies the first
                            // group's flag.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Write acknowledgement for step 10.
                case 0xDE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 10, with the 0xDD layout, into `FormCfg2[1]` and
                // `FormCfg2[3]`, which share one enable byte.
                case 0xDF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Write acknowledgement for step 7.
                case 0xE2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 7. It needs 3 bytes and has no enable byte: a signed 16-bit
                // value stored as its magnitude, then a delay byte.
                case 0xE3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;

                            Int16 protection = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                            byte delay = _rpack.Bytes[i++];
                            // This delay is scaled by 25, not 100. Example: a byte of 8 is stored
                            // as 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue((delay * 25));
                        }
                        break;
                    }
                // Write acknowledgement for step 11.
                case 0xE4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 11. Only the first byte is used, multiplied by 25, so 4
                // becomes 100.
                case 0xE5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;

                            byte shortCircuitDelay = _rpack.Bytes[i];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue((shortCircuitDelay * 25));
                        }
                        break;
                    }
                // Write acknowledgement for step 13.
                case 0xA8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 13. It needs 4 bytes: the first value is divided by 1000 as a
                // `double` (3650 becomes 3.65), and the second is stored unscaled.
                case 0xA0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp);
                        }
                        break;
                    }
                // Write acknowledgement for step 12.
                case 0xB5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 12, with the 0xA0 layout, into the first two entries of the
                // fourth `BmsCfgs` group.
                case 0xB6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(temp / 1000.0);
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp);
                        }
                        break;
                    }
                // Write acknowledgement for step 8.
                case 0xAE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 8. It needs 5 bytes: a value divided by 1000, an unscaled
                // value and a single unscaled byte.
                case 0xAF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(temp / 1000.0);
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp);
                            byte lowSocWarning = _rpack.Bytes[i++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                        }
                        break;
                    }
                // Write acknowledgement for step 14.
                case 0xE0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Read-back for step 14. It needs 7 bytes: an enable byte and one temperature
                // threshold group, converted as in 0xDD.
                case 0xE1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Last write acknowledgement. It clears the executing indicator whatever `num` is,
                // then empties the progress label instead of showing "15/15".
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                    }
                // Last read-back. It clears the executing indicator and the label, then reads 13
                // bytes in the 0xDD layout: the first group goes to `FormCfg2[6]` and the second
                // to `FormCfg2[5]`, sharing one enable byte.
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            int i = 0;
                            BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[i++] != 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Reply carrying three unsigned 16-bit values. It needs 6 bytes, and each value is
                // multiplied by 10 and assigned to the `SetValue` property of `SystemCfgs[5]`.
                // `num` is not checked here, so the success banner always follows.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            int i = 0;
                            UInt16 temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            // Example: a raw value of 1000 is stored as 10000.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp * 10;

                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp * 10;

                            temp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp * 10;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Reply with one unsigned 16-bit value. It needs 2 bytes and is stored unscaled,
                // then the success banner follows.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            int i = 0;
                            UInt16 startUpCurrent = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Protocol selection reply: exactly 3 bytes give the CAN protocol, RS485 protocol
                // and mode codes in that order.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            int i = 0;
                            if (_rpack.Bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[i++];
                                BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[i++];
                                BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[i++];
                            }
                            else
                            {
                                // Any other length sets all three to -1 rather than leaving old
                                // values, so a malformed reply is visible as an unknown state.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                // Reply to a command sent under code 0xFF. `RestoreStatus` runs first, and the
                // `TaskManager` counters are not reset in this branch.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                // A banner is shown only when `num` is 0, the payload is longer
                                // than 25 bytes and it starts with 0xE5. Any other 0xFF reply
                                // shows nothing.
                                if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                                {
                                    byte[] resetReplyPrefix = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    var replyPrefix = _rpack.Bytes.Take(25);
                                    // The first 25 payload bytes are compared element by element
                                    // with the fixed 25-byte table above. An exact match gives the
                                    // success banner; any difference gives the error banner.
                                    if (replyPrefix.SequenceEqual(resetReplyPrefix))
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
                    }
                // Any other command is treated as a plain acknowledgement: a nonzero `num`
                // restores status and shows the error banner without touching the counters, while
                // zero counts as a good answer with a success banner.
                default:
                    {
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
                                // Leaves the switch before the counter reset, so a failed
                                // acknowledgement still counts against the pack's communication
                                // and timeout tallies.
                                break;
                            }
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
            }
        }
    }
}
