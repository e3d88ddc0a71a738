/*
 * Decodes reply frames from a battery management unit on an RS-485 link into the shared
 * BmsInstance state that the UI shows. The class derives from BS_PACE_485_BP_V12. Its constructor
 * sets protocol identifiers and adds the instance to BmsInstance.Protocols, and InitMonitoringData
 * turns on two extra UI flags after the base setup. AnalyseData switches on the reply command
 * byte. The analog (0x42) and alarm (0x44) replies fill MonitoringData for the selected pack.
 * Version replies fill strings, board-record replies append rows, and paired write/read parameter
 * replies report an "n/15" progress step while loading values into FormCfg1, FormCfg2, BmsCfgs and
 * SystemCfgs. Most branches call GlobalMaster.RestoreStatus, and rejected monitoring frames
 * increment TaskManager.errIndex.
 */
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// Protocol variant whose reply codes are the private RS485Command enum at the bottom of the
    /// class; anything not overridden here behaves as in V12.
    /// </summary>
    public class BS_PACE_485_BP_V13 : BS_PACE_485_BP_V12
    {
        public BS_PACE_485_BP_V13(BMS bms) : base(bms)
        {
            // These assignments run after the base constructor, so they replace any values V12
            // gave these properties.
            ProtocolSerial = 25;
            ProtocolVersion = 19;
            CustomSerial = 0;
            // The Contains check skips the add when the list already holds an equal entry, so this
            // constructor never adds a duplicate registration.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        /// <summary>
        /// Calls the base initialization first, so the two flags set afterwards take precedence
        /// over anything the base assigns to them.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            // Turns on the idle-sleep control; its state is later refreshed from AlarmStates[10]
            // bit 0x01 in the 0x44 reply.
            BmsInstance.PackStates.ShowEnableIdleSleep = true;
            BmsInstance.ShowInternalVersion = true;
        }

        /// <summary>
        /// Builds the polling request for command 0xC6. GenCommand frames an empty payload with the
        /// address and command code. The code is also stored in Cmd, and the pack is flagged as
        /// polling. The reply to this request is decoded by the
        /// PaceProductCommunicationProtocolSoftwareVersion case of AnalyseData.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack info = new SendPack();
            var cmd = (byte)RS485Command.PaceProductCommunicationProtocolSoftwareVersion;
            var command = GenCommand(new byte[] { }, adr, cmd);
            info.Command = command;
            info.Cmd = cmd;
            info.IsPolling = true;
            return info;
        }

        /// <summary>
        /// Routes one received frame by its command byte. _rpack.Bytes is the decoded payload, and
        /// in nearly every case a null payload makes the branch do nothing. _rpack.num is treated
        /// as a result code: a nonzero value shows an error pulse, and zero counts as success.
        /// Codes that are not listed fall to the default branch.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                case (byte)RS485Command.PACKInfo:
                    // The payload is only accepted when it has at least 20 bytes. It is decoded as
                    // ASCII, and every NUL and space is removed. For example, the bytes of "AB 12"
                    // followed by two NULs become "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        var ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = ver;
                    }
                    break;
                case (byte)RS485Command.PackNumber:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // The first payload byte is the pack count. InitPACKS is given this count
                        // before the status is restored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case (byte)RS485Command.AnalogInformation:
                    if (_rpack.Bytes != null)
                    {
                        // The second argument tells NowPackAnalog whether the request addressed
                        // every pack (first PACKCOMMAND byte 0xFF). A null result, or a null first
                        // pack, goes to the else branch below, which logs and counts the frame as
                        // an error.
                        var packs = NowPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (packs != null && packs.packs[0] != null)
                        {
                            var _totalVoltage = 0.0;
                            // CurrentAdr is set before the plausibility check, so a frame rejected
                            // just below still updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the raw cell voltages, so the sum can be compared with the
                            // reported pack voltage in the same raw units.
                            foreach (var _v in packs.packs[0].SingleBatteryVoltages)
                            {
                                _totalVoltage += _v;
                            }

                            // Plausibility check: the cell sum must lie within 80 % to 120 % of
                            // the reported pack voltage, and both bounds are excluded. With
                            // PackAllVoltage 52000 the accepted window is 41600 to 62400, so a sum
                            // of 52100 passes and a sum of 40000 drops the frame.
                            if (_totalVoltage < packs.packs[0].PackAllVoltage * 0.8 || _totalVoltage > packs.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // Returning here skips RestoreStatus and leaves MonitoringData
                                // exactly as it was, so a bad frame never updates the display
                                // partially.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // SelectPack is 1-based, so its slot is SelectPack - 1. Raw values are
                            // scaled by dividing: a pack voltage of 52000 gives 52.0, and a
                            // current of 1250 / 100 gives 12.5. SOH, SOC, cycles and capacities
                            // are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packs.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packs.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packs.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packs.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packs.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packs.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packs.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scaling as the pack
                            // values above (/1000 and /100).
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packs.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packs.packs[0].IndependentCurrent / 100d;
                            // Cell rows and cell statistics are only refreshed when the frame
                            // reports at least one cell. With zero cells the existing rows and
                            // statistics stay unchanged.
                            if (packs.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection bound to the UI, so
                                // it is rebuilt on the dispatcher. The rebuild may run after this
                                // method returns, while the max/min lines below run at once on the
                                // calling thread.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When rows already exist, the alarm and balance flags are
                                    // copied out first. Those flags are written by the separate
                                    // 0x44 reply, and without the copy they would blink back to
                                    // defaults on every 0x42 refresh.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var _alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                        var _balanceds = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage s in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _alarms.Add(s.Alarm);
                                            _balanceds.Add(s.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < packs.packs[0].BatteryNum; i++)
                                        {
                                            // Rows are numbered from 1. The saved alarms are
                                            // reused only when the new cell count is no larger
                                            // than the old row count, and otherwise every alarm
                                            // becomes Null; the balance flags follow the same rule
                                            // and fall back to false. For example, 16 old rows and
                                            // 16 cells keep their flags, but 15 old rows and 16
                                            // cells reset all of them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i], packs.packs[0].BatteryNum <= _alarms.Count ? _alarms[i] : PACKData.AlarmEnum.Null, packs.packs[0].BatteryNum > _balanceds.Count ? false : _balanceds[i]));
                                        }
                                    }
                                    else
                                    {
                                        // First fill: no rows exist yet, so every row takes the
                                        // constructor's default alarm and balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < packs.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Statistics come straight from the decoded array. Array.IndexOf
                                // returns the first match, and 1 is added to make it 1-based. For
                                // example, with [3301, 3310, 3298] the max is 3310 at cell 2, the
                                // min is 3298 at cell 3, and the difference is 12.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packs.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packs.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt the same way on the dispatcher, but only
                            // when at least one sensor is reported.
                            if (packs.packs[0].TemperatureNum > 0)
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Saves the current temperature alarms (set by the 0x44 reply)
                                    // so the rebuilt rows can carry them over.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var _alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo t in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _alarms.Add(t.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < packs.packs[0].TemperatureNum; i++)
                                        {
                                            // Naming rule: the last two sensors are labelled MOS
                                            // and environment, and the ones before them are
                                            // numbered. With TemperatureNum 6, indices 0 to 3
                                            // become TemperatureHeader1 to TemperatureHeader4,
                                            // index 4 becomes MOS and index 5 becomes ENV. The
                                            // value is (raw - 2730) * 0.1 rounded to one decimal,
                                            // so a raw 2980 gives 25.0.
                                            if (i < packs.packs[0].TemperatureNum - 2)
                                            {
                                                // Unlike the cell rows, alarms carry over per index:
                                                // an index beyond the saved list gets Null and
                                                // earlier indices keep theirs. Growing from 4 to 6
                                                // sensors therefore keeps the first four alarms.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i >= _alarms.Count() ? PACKData.AlarmEnum.Null : _alarms[i]));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i >= _alarms.Count() ? PACKData.AlarmEnum.Null : _alarms[i]));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i >= _alarms.Count() ? PACKData.AlarmEnum.Null : _alarms[i]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill of the temperature rows, with the same naming
                                        // and scaling but with default alarms.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < packs.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packs.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // The current view is pointed at the same slot object. The dispatcher
                            // rebuilds queued above may still be pending when this runs.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when NowPackAnalog gives no usable first pack. The frame is
                            // dropped and counted in errIndex, and nothing in MonitoringData
                            // changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;

                case (byte)RS485Command.AlarmInformation:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The PACKAlarms constructor parses the payload. Any exception from
                            // it, or from the indexing below, is caught at the bottom and counted
                            // as an error, although assignments made before the throw stay
                            // applied.
                            var packs = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packs != null && packs.packs[0] != null)
                            {
                                BmsInstance.VAlarm = packs.packs[0].PACKAllVoltage;
                                // Combines the two equalisation status values into one flag per
                                // cell. The flags are indexed in step with SingleBatteryAlarms.
                                var balances = BalancedStatus2Array(packs.packs[0].EqualisationStates1, packs.packs[0].EqualisationStates2);
                                // Alarm and balance flags are applied only when the row count
                                // equals the alarm count exactly, which means a 0x42 reply must
                                // already have built matching rows. On a mismatch the flags are
                                // skipped without an error.
                                if (packs.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packs.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (var i = 0; i < packs.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packs.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                    }
                                }

                                // The same exact-count rule holds for temperatures, so both
                                // replies must agree on the sensor count.
                                if (packs.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packs.packs[0].TemperatureAlarms.Length)
                                {
                                    for (var i = 0; i < packs.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packs.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Each flag is a single-bit test. For example, InstructionsStates
                                // 0x86 gives charge MOS on (0x02), discharge MOS on (0x04), heater
                                // on (0x80), ACin off (0x20 clear) and Limit off (0x01 clear).
                                BmsInstance.PackStates.FullyCharge = (packs.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((packs.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packs.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packs.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packs.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packs.packs[0].InstructionsStates & 0x01) == 0x01;
                                // In ControlStates, bits 0x40 and 0x01 enable their feature when
                                // set, while bits 0x20 (LED alarm) and 0x10 (limit) are inverted
                                // below: a set bit means disabled. For example, 0x21 gives LED
                                // alarm disabled, limit enabled and beep enabled.
                                BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((packs.packs[0].ControlStates & 0x40) == 0x40);
                                // Reads bit 0x01 of AlarmStates element 10. If AlarmStates has
                                // fewer than 11 entries, the resulting exception is caught below
                                // and counted as an error.
                                BmsInstance.PackStates.UpdateCommEnableIdleSleep((packs.packs[0].AlarmStates[10] & 0x01) == 0x01);
                                // Direction flags come from the sign of SelectCurrent, which the
                                // last 0x42 reply set. A current of exactly zero leaves both flags
                                // false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packs.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packs.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packs.packs[0].ControlStates & 0x01) == 0x01);
                                // The text builders store per-pack fault, protection and warning
                                // strings, and the selected pack's strings are then mirrored into
                                // the Current* properties that the view reads.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packs.packs[0].ErrStates, packs.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packs.packs[0].ProtectStates1, packs.packs[0].ProtectStates2, packs.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packs.packs[0].AlarmStates1, packs.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot sync: while DefaultStatus is true, the next good alarm
                                // reply copies the inverted bit 0x08 of ControlStates into the
                                // "0x99_0809" setting. Clearing the flag means later replies leave
                                // that setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packs.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception e)
                        {
                            // Reached on any exception in this branch, such as a short payload or
                            // an out-of-range index. The frame is counted as an error, and the
                            // exception text is logged only when logging is enabled.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，"+e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                case (byte)RS485Command.PaceProductProtocolSoftWareVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The first 20 payload bytes are decoded as ASCII and stripped of NULs and
                        // spaces to form the software version string.
                        var version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;

                case (byte)RS485Command.PaceProductProtocolHardwareVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is taken as the payload byte count. The first 20
                        // characters become BMSInfo, and any characters after them become
                        // PACKInfo. With InfoLen 80 this gives 40 bytes, split 20 and 20. With 20
                        // bytes or fewer, hasPackInfo stays false and PACKInfo keeps its old
                        // value.
                        int _length = _rpack.InfoLen / 2;
                        Boolean hasPackInfo = false;
                        int packInfoLength = _length - 20;
                        var packInfoBytes = new Byte[Math.Max(packInfoLength, 0)];
                        string bms_EquipmentName_String = string.Empty;
                        string packInfo = string.Empty;
                        for (var i = 0; i < _length; i++)
                        {
                            if (i <= 19)
                            {
                                // Decodes the payload as ASCII and takes the single character at
                                // position i.
                                string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bms_EquipmentName_String += str;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if ((i - 20) < packInfoLength)
                                {
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += str;
                                }
                            }
                        }

                        bms_EquipmentName_String = bms_EquipmentName_String.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bms_EquipmentName_String;
                    }
                    break;

                case (byte)RS485Command.PaceProductCommunicationProtocolSoftwareVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version, and everything before them
                        // is the PACE software version. A 30-byte payload therefore splits into 20
                        // and 10 bytes, and both parts are stripped of NULs and spaces.
                        var softwareVersionLength = _rpack.Bytes.Length - 10;
                        var version = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = version;
                        var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionLength, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;

                case (byte)RS485Command.RealTimeDataStorage:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records, so record reading
                        // stops. A null payload stops it too, in the else branch at the bottom.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                var resdata = _rpack.Bytes;
                                var model = new SinglePackData
                                {
                                    PackNo = BmsInstance.SelectPack
                                };
                                var i = 0;
                                var timeStr = string.Empty;
                                // The timestamp takes six bytes: a year offset added to 2000, then
                                // month, day, hour, minute and second. These fields are not
                                // zero-padded, so a month byte of 3 prints as "3", while the 0xB1
                                // reply below pads it to "03".
                                int year = resdata[i++] + 2000;
                                timeStr += year.ToString();
                                timeStr += "-";
                                timeStr += resdata[i++].ToString();
                                timeStr += "-";
                                timeStr += resdata[i++].ToString();
                                timeStr += " ";
                                timeStr += resdata[i++].ToString();
                                timeStr += ":";
                                timeStr += resdata[i++].ToString();
                                timeStr += ":";
                                timeStr += resdata[i++].ToString();
                                model.DataTime = timeStr;

                                // The row index is 1-based and follows on from the number of
                                // records already collected.
                                model.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte is followed by that many big-endian 16-bit cell
                                // values. C# evaluates operands left to right, so the high byte is
                                // read first; for example, 0x0C, 0xE4 gives 3300.
                                int SingleBMSVoltageCount = resdata[i++];
                                for (int h = 0; h < SingleBMSVoltageCount; h++)
                                {
                                    model.SingleBMSVoltages.Add((resdata[i++] << 8) + resdata[i++]);
                                }

                                int TemperaturesCount = resdata[i++];
                                for (int h = 0; h < TemperaturesCount; h++)
                                {
                                    // Each temperature is a big-endian value converted as (raw -
                                    // 2730) / 10. For example, 0x0B, 0xBA is 3002, which gives
                                    // 27.2.
                                    var temperature = ((resdata[i++] << 8) + resdata[i++] - 2730) / 10d;
                                    model.Temperatures.Add(temperature);
                                }

                                // The cast to short makes the current signed: 0xFF, 0x38 reads as
                                // -200 and becomes -2.0. Total voltage is divided by 1000, and
                                // both capacities are multiplied by 10.
                                model.Current = (short)((resdata[i++] << 8) + resdata[i++]) / 100d;
                                model.TotalVoltage = ((resdata[i++] << 8) + resdata[i++]) / 1000d;
                                model.RemainingCapacity = ((resdata[i++] << 8) + resdata[i++]) * 10;
                                model.FullCapacity = ((resdata[i++] << 8) + resdata[i++]) * 10;

                                // SOC is the remaining-to-full ratio times 100, rounded to a whole
                                // number and then clamped to the range 0 to 100.
                                var soc = Math.Round((model.RemainingCapacity / model.FullCapacity) * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }

                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                model.SOC = soc;

                                // The five status bytes are handed by position into the fault,
                                // protection and alarm text builders below. The sixth byte is
                                // present only in longer records and otherwise stays 0.
                                byte protectState1 = resdata[i++];
                                byte protectState2 = resdata[i++];
                                byte faultState = resdata[i++];
                                byte alarmState1 = resdata[i++];
                                byte alarmState2 = resdata[i++];
                                // The instruction byte defaults to 0 and is read only when at
                                // least one byte remains after the five status bytes.
                                byte instructionState = 0;
                                if (resdata.Count() >= i + 1)
                                {
                                    instructionState = resdata[i++];
                                }

                                // Max and Min throw when the record has no cells. The catch below
                                // then ends record reading.
                                model.SingleMaxVoltage = model.SingleBMSVoltages.Max();
                                model.SingleMinVoltage = model.SingleBMSVoltages.Min();
                                model.SingleVoltageDiff = model.SingleMaxVoltage - model.SingleMinVoltage;
                                // The record carries only one fault byte, so the second fault
                                // input is passed as 0.
                                model.ErrMsg = GetFaultStr(faultState, 0);
                                model.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                                model.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                                // Until the record columns have been generated, this sends the
                                // cell and temperature counts under the "GenBoardColumn" token so
                                // the grid can build matching columns.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(model.SingleBMSVoltages.Count(), model.Temperatures.Count()), "GenBoardColumn");
                                }
                                // Rows are added on the UI thread because BoardData is shown by
                                // the view. The "ScrollLast1" message is sent after each add.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(model);
                                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // A short or malformed record throws while its bytes are being
                                // indexed, and reading stops instead of retrying.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                case (byte)RS485Command.Read:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var resbytes = _rpack.Bytes;
                        var sTime = string.Empty;
                        // The device clock uses the same six-byte layout as the stored records,
                        // but here each field after the year is padded to two digits.
                        var year = resbytes[0] + 2000;
                        sTime += year.ToString();
                        sTime += "-";
                        sTime += resbytes[1].ToString("D2");
                        sTime += "-";
                        sTime += resbytes[2].ToString("D2");
                        sTime += " ";
                        sTime += resbytes[3].ToString("D2");
                        sTime += ":";
                        sTime += resbytes[4].ToString("D2");
                        sTime += ":";
                        sTime += resbytes[5].ToString("D2");
                        BmsInstance.BMSTime = sTime;
                        // Shows the success indicator for about one second on a background task,
                        // so the receive path is not blocked while it waits.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadCell_OverVoltage:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgement, step 1: a nonzero num clears ShowExecuting and
                        // shows the error indicator for two seconds. With either result the
                        // progress text moves to "Writing (1/15)", and the next step is not
                        // blocked here.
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

                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(1/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation:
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
                        // Read reply, step 1. The layout is an enable byte, then big-endian
                        // unsigned warning, protection and recovery values divided by 1000 and
                        // shown to three decimals, then a delay byte times 100. For example, 0x0E,
                        // 0x10 is 3600, shown as "3.600", and a delay byte of 10 gives "1000".
                        // Parsing goes on even when num reports an error.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(1/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[0].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warning / 1000d, 3)).ToString("F3"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protection / 1000d, 3)).ToString("F3"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery / 1000d, 3)).ToString("F3"));
                        byte delay = resdata[i++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadCell_UnderVoltage:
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

                        // Write acknowledgement, step 2. It follows the same error and progress
                        // rule as step 1.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(2/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_Cell_UnderVoltage:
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

                        // Read reply, step 2. It uses the step-1 layout and scaling and fills
                        // FormCfg1[1].
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(2/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warning / 1000d, 3)).ToString("F3"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protection / 1000d, 3)).ToString("F3"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery / 1000d, 3)).ToString("F3"));
                        byte delay = resdata[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadChargingCurrent:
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

                        // Write acknowledgement for code 0xD4. It is labelled step 4, even though
                        // 0xD6 below is labelled step 3, so the step numbers do not follow the
                        // order of the command codes.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(4/15)");
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadSOCProtectValue:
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

                        // Read reply labelled step 4. It uses the step-1 layout and fills
                        // FormCfg1[2].
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(4/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warning / 1000d, 3)).ToString("F3"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protection / 1000d, 3)).ToString("F3"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery / 1000d, 3)).ToString("F3"));
                        byte delay = resdata[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadAmbientTemperatureValue:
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

                        // Write acknowledgement labelled step 3.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(3/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirm_AmbientTemperatureValue:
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

                        // Read reply labelled step 3. It uses the step-1 layout and fills
                        // FormCfg1[3].
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(3/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / 1000d, 3)).ToString("F3"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protection / 1000d, 3)).ToString("F3"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / 1000d, 3)).ToString("F3"));
                        byte delay = resdata[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadPackVoltage_OverVoltage:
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

                        // Write acknowledgement, step 5.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(5/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_PackVoltage_OverVoltage:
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

                        // Read reply, step 5. The layout is an enable byte, warning and protection
                        // as unsigned big-endian values passed through unscaled, then a delay byte
                        // times 100. The 6-byte layout has no recovery field.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(5/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = resdata[i++] != 0;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                        byte delay = resdata[i++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadPackVoltage_UnderVoltage:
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

                        // Write acknowledgement, step 6.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(6/15)");
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadComfirmation_PackVoltage_UnderVoltage:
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

                        // Read reply, step 6. The two values are read as signed shorts and stored
                        // as magnitudes, so 0xFF, 0x38 (-200) is stored as 200. The delay byte is
                        // multiplied by 100.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(6/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = resdata[i++] != 0;
                        var warning = (short)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        var protection = (short)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                        byte delay = resdata[i++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_StandbyLEDDelyTimeYn:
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

                        // Write acknowledgement, step 9.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(9/15)");
                    }
                    break;

                case (byte)RS485Command.ReadStandbyLEDDelyTimeYn:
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

                        // Read reply, step 9. It has 13 bytes: an enable byte and six big-endian
                        // values, each converted as raw / 10 - 273 and shown to two decimals. For
                        // example, 2980 gives 298.0 - 273 = "25.00". The first triple fills
                        // FormCfg2[0], and the second fills FormCfg2[2].
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(9/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[0].IsEnable = resdata[i++] != 0;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(warning / 10d, 2)) - 273d).ToString("F2"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protection / 10d, 2)) - 273d).ToString("F2"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recovery / 10d, 2)) - 273d).ToString("F2"));
                        // The second group has no enable byte of its own, so it copies the enable
                        // state of the first.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var secondWarning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(secondWarning / 10d, 2)) - 273d).ToString("F2"));
                        var secondProtection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(secondProtection / 10d, 2)) - 273d).ToString("F2"));
                        var secondRecovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(secondRecovery / 10d, 2)) - 273d).ToString("F2"));
                    }
                    break;

                case (byte)RS485Command.ReadStandbyLEDDelyTimeChargingNot:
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
                        // Write acknowledgement, step 10.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(10/15)");
                    }
                    break;

                case (byte)RS485Command.ReadStandbyLEDDelyTimeChargingNotComfirmation:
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
                        // Read reply, step 10. It uses the step-9 layout, with the first triple
                        // going to FormCfg2[1] and the second to FormCfg2[3], which shares the
                        // same enable state.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(10/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(warning / 10d, 2)) - 273d).ToString("F2"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protection / 10d, 2)) - 273d).ToString("F2"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recovery / 10d, 2)) - 273d).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var secondWarning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(secondWarning / 10d, 2)) - 273d).ToString("F2"));
                        var secondProtection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(secondProtection / 10d, 2)) - 273d).ToString("F2"));
                        var secondRecovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(secondRecovery / 10d, 2)) - 273d).ToString("F2"));
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadDischargeOvercurrent:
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

                        // Write acknowledgement, step 7.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(7/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_DischargeOvercurrent:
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

                        // Read reply, step 7. There is no enable byte: a signed protection value
                        // is stored as its magnitude in BmsCfgs[2].Configs[3], and the delay byte
                        // is multiplied by 25, so 8 gives 200.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(7/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        var protection = (short)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                        byte delay = resdata[i++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadDischargeCurrent:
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

                        // Write acknowledgement, step 11.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(11/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_OutputTime:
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

                        // Read reply, step 11. The payload is a single byte, multiplied by 25 into
                        // BmsCfgs[2].Configs[5], and i is not advanced because nothing follows it.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(11/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        var shortCircuitDelay = resdata[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadChargeCurrent:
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
                        // Write acknowledgement, step 13.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(13/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_ChargeCurrent:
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
                        // Read reply, step 13. It holds two unsigned big-endian values: the first
                        // divided by 1000 into BmsCfgs[3].Configs[2], and the second unscaled into
                        // Configs[3].
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(13/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        var sleepVoltage = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000d);
                        var sleepDelay = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadDischargeOvercurrentAndShortCircuitCurrent:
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
                        // Write acknowledgement, step 12.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(12/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_DischargeOvercurrentAndShortCircuitCurrent:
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
                        // Read reply, step 12. Its layout matches step 13 and fills
                        // BmsCfgs[3].Configs[0] (/1000) and Configs[1] (unscaled).
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(12/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        var balanceStartVoltage = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000d);
                        var balanceVoltageDiff = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadChargeOvercurrent:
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
                        // Write acknowledgement, step 8.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(8/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_ChargeOvercurrent:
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
                        // Read reply, step 8. It fills BmsCfgs[1]: the first value divided by
                        // 1000, the second unscaled, and the delay byte stored as it is, without
                        // the ×100 or ×25 used in other steps.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(8/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        var cutOffVoltage = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000d);
                        var cutOffCurrent = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte delay = resdata[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);
                    }
                    break;

                case (byte)RS485Command.ConfigurationParameters_ReadMOSAndEnvironmentOvertemperatureProtection:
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
                        // Write acknowledgement, step 14.
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Writing"), "(14/15)");
                    }
                    break;

                case (byte)RS485Command.ReadComfirmation_MOSAndEnvironmentOvertemperatureProtection:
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
                        // Read reply, step 14. It uses the step-9 temperature conversion for a
                        // single triple, which fills FormCfg2[4].
                        BmsInstance.ReadStatu = string.Concat(ResourceManager.Current.GetStringResourceByKey("Reading"), "(14/15)");
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[4].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(warning / 10d, 2)) - 273d).ToString("F2"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protection / 10d, 2)) - 273d).ToString("F2"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recovery / 10d, 2)) - 273d).ToString("F2"));
                    }
                    break;

                case (byte)RS485Command.ReadMosEnvtemperatureHyst_Success:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final write acknowledgement: ShowExecuting is cleared whatever num
                        // reports, and the progress text is emptied, which ends the write sequence
                        // without a 15/15 label.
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

                case (byte)RS485Command.ConfigurationParameters_ReadMOSAndEnvironmentTemperatureRecoveryValue:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read reply. It also clears ShowExecuting and the progress text
                        // before parsing, which ends the read sequence.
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
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        // The pairs are swapped here: the first triple fills FormCfg2[6], and the
                        // second fills FormCfg2[5], which copies the enable state of [6].
                        BmsInstance.FormCfg2[6].IsEnable = (resdata[i++] != 0) ? true : false;
                        var warning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(warning / 10d, 2)) - 273d).ToString("F2"));
                        var protection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(protection / 10d, 2)) - 273d).ToString("F2"));
                        var recovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recovery / 10d, 2)) - 273d).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var secondWarning = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(secondWarning / 10d, 2)) - 273d).ToString("F2"));
                        var secondProtection = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(secondProtection / 10d, 2)) - 273d).ToString("F2"));
                        var secondRecovery = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(secondRecovery / 10d, 2)) - 273d).ToString("F2"));
                    }
                    break;

                case (byte)RS485Command.CurrentLimitEnrollmentID:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        // Three unsigned big-endian capacities, each multiplied by 10 into
                        // SystemCfgs[5]; for example, 0x01, 0xF4 (500) becomes 5000. Unlike the
                        // parameter steps, this reply always shows success and never checks num.
                        var remainingCapacity = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        var fullCapacity = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        var designCapacity = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case (byte)RS485Command.TemporaryCommunicationID:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var resdata = _rpack.Bytes;
                        int i = 0;
                        // The single unsigned big-endian value is stored without scaling in
                        // SystemCfgs[3].Configs[0].
                        var k3 = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = k3;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case (byte)RS485Command.ShelfNetworkSetting:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var resdata = _rpack.Bytes;
                        int i = 0;
                        // The fixed 30-byte layout is 4 address bytes in dotted decimal, 6 bytes
                        // as colon-separated uppercase hex, 4 gateway bytes, 4 mask bytes, 4 DNS
                        // bytes, a 2-byte port, 4 host address bytes and a 2-byte host port. A
                        // shorter payload throws, and this branch does not catch the exception.
                        var ip = resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ip;

                        var mac = resdata[i++].ToString("X2") + ":" + resdata[i++].ToString("X2") + ":" + resdata[i++].ToString("X2") + ":" + resdata[i++].ToString("X2") + ":" + resdata[i++].ToString("X2") + ":" + resdata[i++].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;

                        var gateway = resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = gateway;

                        var mask = resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = mask;

                        var dns = resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = dns;

                        // The port is read big-endian, so 0x1F, 0x90 gives 8080.
                        var socketport = (ushort)((resdata[i++] << 8) + resdata[i++]);
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = socketport.ToString();

                        var host_Ip = resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString() + '.' + resdata[i++].ToString();
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = host_Ip;

                        // Combining with | gives the same result as the + used elsewhere, because
                        // the low byte never reaches the shifted bits.
                        var host_Port = resdata[i++] << 8 | resdata[i++];
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = host_Port.ToString();

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case ((byte)RS485Command.OtherFunctions):
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The message window reports success when num is 0. The payload is only
                        // examined on success, and its first byte selects the sub-function.
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0 ? true : false);
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var resbytes = _rpack.Bytes;
                            switch (resbytes[0])
                            {
                                case 0xE5:
                                    // Sub-code 0xE5 holds a threshold byte followed by two state
                                    // bytes. A state byte of exactly 1 reads as "Enable", and any
                                    // other value reads as "Disable".
                                    GyroscopeAntiTheftThreshold = resbytes[1];
                                    GyroscopeAntiTheftEnableState = resbytes[2] == 1 ? "Enable" : "Disable";
                                    GyroscopeAntiTheftProtectedState = resbytes[3] == 1 ? "Enable" : "Disable";
                                    break;

                                case 0xE8:
                                    ChargeEnabledStatus = resbytes[1] == 1 ? "Enable" : "Disable";
                                    break;

                                case 0xEF:
                                    // Sub-code 0xEF differs from 0xE5 in one way: its threshold is
                                    // a big-endian 16-bit value, so 0x01, 0x2C gives 300.
                                    CommunicationAntiTheftThreshold = (resbytes[1] << 8) + resbytes[2];
                                    CommunicationAntiTheftEnableState = resbytes[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = resbytes[4] == 1 ? "Enable" : "Disable";
                                    break;

                                default:
                                    // Any other sub-code is stored only when the payload is
                                    // exactly 6 bytes long, in which case the bytes are passed to
                                    // GlobalMaster.Jiami and the result is kept in RandomChar.
                                    if (resbytes.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(resbytes).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                    break;

                default:
                    #region 其他处理
                    // Fallback for unlisted codes: with a payload, a nonzero num shows the error
                    // indicator for two seconds and zero shows success for one second. A null
                    // payload leaves the status unrestored.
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

        /// <summary>
        /// Reply command codes: the codes BS_PACE_485_BP_V10 handles the same replies under, in the same order;
        /// 0xC6 is the code CommunicationLink sends for the PACE software version.
        /// </summary>
        private enum RS485Command : byte
        {
            /// <summary>
            /// Decoded as an ASCII string into OldProtocol when the payload holds at least 20
            /// bytes.
            /// </summary>
            PACKInfo = 0x00,
            AnalogInformation = 0x42,
            AlarmInformation = 0x44,
            PackNumber = 0x90,
            /// <summary>
            /// Despite its name, this is handled as the step-13 read reply, which fills
            /// BmsCfgs[3].Configs[2] and Configs[3].
            /// </summary>
            ReadComfirmation_ChargeCurrent = 0xA0,
            /// <summary>
            /// Each reply adds one stored record row. An empty or null payload ends record reading.
            /// </summary>
            RealTimeDataStorage = 0xA1,
            /// <summary>
            /// Its reply carries three capacities that are loaded into SystemCfgs[5].
            /// </summary>
            CurrentLimitEnrollmentID = 0xA6,
            ConfigurationParameters_ReadChargeCurrent = 0xA8,
            ConfigurationParameters_ReadChargeOvercurrent = 0xAE,
            ReadComfirmation_ChargeOvercurrent = 0xAF,
            /// <summary>
            /// Its reply carries the device clock, which is formatted into BMSTime.
            /// </summary>
            Read = 0xB1,
            ConfigurationParameters_ReadDischargeOvercurrentAndShortCircuitCurrent = 0xB5,
            ReadComfirmation_DischargeOvercurrentAndShortCircuitCurrent = 0xB6,
            PaceProductProtocolSoftWareVersion = 0xC1,
            PaceProductProtocolHardwareVersion = 0xC2,
            /// <summary>
            /// The same value is used as the request code in GetPaceSoftwareVersionInformation, so
            /// request and reply share the code.
            /// </summary>
            PaceProductCommunicationProtocolSoftwareVersion = 0xC6,
            ConfigurationParameters_ReadCell_OverVoltage = 0xD0,
            ReadComfirmation = 0xD1,
            ConfigurationParameters_ReadCell_UnderVoltage = 0xD2,
            ReadComfirmation_Cell_UnderVoltage = 0xD3,
            ConfigurationParameters_ReadChargingCurrent = 0xD4,
            ConfigurationParameters_ReadSOCProtectValue = 0xD5,
            ConfigurationParameters_ReadAmbientTemperatureValue = 0xD6,
            ReadComfirm_AmbientTemperatureValue = 0xD7,
            ConfigurationParameters_ReadPackVoltage_OverVoltage = 0xD8,
            ReadComfirmation_PackVoltage_OverVoltage = 0xD9,
            ConfigurationParameters_ReadPackVoltage_UnderVoltage = 0xDA,
            ConfigurationParameters_ReadComfirmation_PackVoltage_UnderVoltage = 0xDB,
            ConfigurationParameters_StandbyLEDDelyTimeYn = 0xDC,
            ReadStandbyLEDDelyTimeYn = 0xDD,
            ReadStandbyLEDDelyTimeChargingNot = 0xDE,
            ReadStandbyLEDDelyTimeChargingNotComfirmation = 0xDF,
            ConfigurationParameters_ReadMOSAndEnvironmentOvertemperatureProtection = 0xE0,
            ReadComfirmation_MOSAndEnvironmentOvertemperatureProtection = 0xE1,
            ConfigurationParameters_ReadDischargeOvercurrent = 0xE2,
            ReadComfirmation_DischargeOvercurrent = 0xE3,
            ConfigurationParameters_ReadDischargeCurrent = 0xE4,
            /// <summary>
            /// Shares the value 0xE5 with a sub-code of OtherFunctions. That sub-code is read from
            /// the first payload byte, so the two never collide.
            /// </summary>
            ReadComfirmation_OutputTime = 0xE5,
            ReadMosEnvtemperatureHyst_Success = 0xE6,
            ConfigurationParameters_ReadMOSAndEnvironmentTemperatureRecoveryValue = 0xE7,
            TemporaryCommunicationID = 0xED,
            ShelfNetworkSetting = 0xF3,
            /// <summary>
            /// Replies under this code are dispatched again on their first payload byte.
            /// </summary>
            OtherFunctions = 0xFF,
        }
    }
}
