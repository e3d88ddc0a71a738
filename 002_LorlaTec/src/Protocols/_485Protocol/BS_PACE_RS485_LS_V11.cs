/*
 * Decodes reply packets from a battery management device and copies their values into the shared
 * BmsInstance model. AnalyseData dispatches on the reply's command byte. Some branches rebuild
 * live cell, temperature and alarm data. Others fill configuration forms during a fifteen-step
 * parameter write and read-back, and the rest acknowledge commands with a timed success or error
 * flag. Most accepted replies reset the per-pack communication and timeout counters in TaskManager
 * and set Analysed, while rejected live frames raise errIndex instead. Live values go into the
 * slot chosen by BmsInstance.SelectPack, not into one chosen by the reply's address.
 */
using log4net;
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
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// PACE_RS485 协议
    /// </summary>
    public partial class BS_PACE_RS485_LS_V11 : RS485Protocal
    {
        /// <summary>
        /// Interprets one received packet. _rpack.cmd selects the branch, _rpack.Bytes holds the
        /// payload, and every branch tests it for null before anything else. A nonzero _rpack.num
        /// is treated as a failed reply in the branches that check it. Multi-byte fields are
        /// big-endian: C# evaluates (b[pos++] &lt;&lt; 8) + b[pos++] left to right, so the first
        /// byte read becomes the high byte. For example, bytes 0x0E 0x42 give 0x0E42 = 3650.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Branches whose ReadStatu text says Writing only acknowledge and decode nothing.
            // Branches whose text says Reading with the same step number decode the payload into
            // form fields. The steps run in this order: D0/D1, D2/D3, D6/D7, D4/D5, D8/D9, DA/DB,
            // E2/E3, AE/AF, DC/DD, DE/DF, E4/E5, B5/B6, A8/A0, E0/E1, and finally E6/E7, which
            // clear the status text.
            switch (_rpack.cmd)
            {
                #region 组网
                // Networking reply. Only payloads of 20 bytes or more are used; shorter or null
                // payloads leave OldProtocol and the global status untouched.
                case 0x00:
                    {
                        // The length test guards the whole block, so a short payload does not even
                        // restore the global status.
                        if (_rpack.Bytes != null
                        && _rpack.Bytes.Length >= 20)
                        {
                            // The global status is restored before the text is stored. The same
                            // call also opens the 0xFF branch and the failure path of the default
                            // branch.
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII, and every NUL and space
                            // character is removed, including those inside the text, so "V1 2\0\0"
                            // becomes "V12". This branch does not reset any TaskManager counters.
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // Pack-count reply. An empty or null payload is ignored entirely, counters
                // included.
                case 0x90:
                    {
                        if (_rpack.Bytes != null
                        && _rpack.Bytes.Length != 0
                        )
                        {
                            // Only the first payload byte is used; any further bytes are ignored.
                            this.BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // This is the acknowledgement bookkeeping repeated by most branches.
                            // The communication and TimeOutTimes entries for the pack selected in
                            // SerialConnectViewModel return to zero, and Analysed is set to true.
                            // These arrays are indexed by SerialConnectViewModel.SelectPack
                            // directly, while the model lists below use BmsInstance.SelectPack -
                            // 1.
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                #endregion
                #region 实时值读取
                // Real-time analog values. PACKAnalog parses the payload and receives unchanged
                // the flag PACKCOMMAND[0] == 0xFF, the address and InfoLen. Only packs[0] is used
                // afterwards.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // If parsing yields no first pack, control goes to the length-error
                            // branch at the end of this case.
                            var packs = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (packs != null && packs.packs[0] != null)
                            {
                                // The sum of the per-cell voltages serves only as a plausibility
                                // check against the reported pack total.
                                double colVol = 0;
                                // CurrentAdr takes the reply's address, but every value below
                                // lands in the slot picked by BmsInstance.SelectPack, whatever
                                // that address is.
                                this.BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var vol in packs.packs[0].SingleBatteryVoltages)
                                {
                                    colVol += vol;
                                }
                                // The frame is rejected when the cell sum falls outside 80 % to
                                // 120 % of the pack total. With a total of 52000, sums from 41600
                                // to 62400 pass: 51980 is accepted and 30000 is dropped. A
                                // rejected frame changes nothing in MonitoringData.
                                if (colVol < packs.packs[0].PackAllVoltage * 0.8 || colVol > packs.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts discarded frames. The early return also
                                    // skips the counter reset at the end of this case, so
                                    // communication and TimeOutTimes keep their values.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                // The pack total is divided by 1000, so a raw 52000 becomes 52.0.
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].AllVoltage = (double)packs.packs[0].PackAllVoltage / 1000;
                                // The current is divided by 100 and keeps its sign, so 1523
                                // becomes 15.23. The 0x44 branch later reads this sign to set the
                                // charge and discharge states. SOH, SOC, cycles and both
                                // capacities below are copied without scaling.
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectCurrent = (packs.packs[0].PackCurrent) / (double)100;
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectSOH = packs.packs[0].SOH;
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectSOC = packs.packs[0].SOC;
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Cycles = packs.packs[0].Cycles;
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].RemainingCapacity = packs.packs[0].PackRemainingCapacity;
                                this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].FullCapacity = packs.packs[0].PackFullyCapacity;
                                // The cell list and the max/min statistics are refreshed only when
                                // BatteryNum is positive. Otherwise the cell list from the
                                // previous frame stays as it was.
                                if (packs.packs[0].BatteryNum > 0)
                                {
                                    // The collection is changed through the dispatcher.
                                    // CheckBeginInvokeOnUI runs the block at once on the UI thread
                                    // and queues it from any other thread, so the statistics
                                    // assigned after this call may be set before the list is
                                    // rebuilt.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When a list already exists, the alarm and balance flags
                                        // written by earlier 0x44 replies are saved first.
                                        // Rebuilding the list with new voltages would otherwise
                                        // lose them.
                                        if (BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> obTmp = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> isbalanced = new ObservableCollection<bool>();
                                            foreach (var item in this.BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                obTmp.Add(item.Alarm);
                                                isbalanced.Add(item.IsBalanced);
                                            }
                                            // The old entries are cleared, and one entry per
                                            // reported cell is added, numbered from 1. Saved flags
                                            // are reused by position only if BatteryNum does not
                                            // exceed the number saved. If the count grows, for
                                            // example from 16 saved to 20 reported, every entry,
                                            // old positions included, starts with alarm 0 and
                                            // balance false.
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // When the count shrinks, for example from 20 saved to
                                            // 16 reported, the first 16 saved flags are reused and
                                            // the rest are dropped.
                                            for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(
                                                    new SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i],
                                                    (PACKData.AlarmEnum)(packs.packs[0].BatteryNum <= obTmp.Count ? (int)obTmp[i] : 0),
                                                    packs.packs[0].BatteryNum <= isbalanced.Count ? isbalanced[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill of an empty list. Entries get only their
                                            // number and voltage, and alarm and balance stay at
                                            // the SingleBatteryVoltage defaults until a 0x44 reply
                                            // sets them.
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(
                                                    new SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i])
                                                );
                                            }
                                        }
                                    });
                                    // The statistics are computed from the parsed array on the
                                    // calling thread, not inside the dispatched block, so they do
                                    // not wait for the UI list.
                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                        = packs.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage
                                        = packs.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, plus one for 1-based
                                    // numbering. If cells 3 and 7 share the highest voltage,
                                    // MaxSingleIndex is 3 (zero-based 2 plus 1).
                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleIndex =
                                        Array.IndexOf(packs.packs[0].SingleBatteryVoltages,
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleIndex =
                                        Array.IndexOf(packs.packs[0].SingleBatteryVoltages,
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The spread is computed in the raw units of
                                    // SingleBatteryVoltages, for example 3412 - 3398 = 14.
                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].VoltageDifference =
                                        BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                        -
                                        BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures follow the same save, clear and rebuild pattern as
                                // the cells, on the UI thread, and only when TemperatureNum is
                                // positive.
                                if (packs.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Only alarms are saved for temperatures, since these
                                        // entries have no balance flag.
                                        if (BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Unlike the cell case, each position is checked on
                                            // its own: index i reuses its old alarm if i < saved
                                            // count, and otherwise gets 0. Growing from 6 to 8
                                            // sensors therefore keeps the alarms at indices 0 to
                                            // 5.
                                            ObservableCollection<PACKData.AlarmEnum> obTmp = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in this.BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                obTmp.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two readings are the MOS and environment
                                                // entries, and all earlier ones are numbered after
                                                // the TemperatureHeader text. With TemperatureNum 6,
                                                // indices 0 to 3 become header plus "1" to "4",
                                                // index 4 is MOS and index 5 is environment. With
                                                // TemperatureNum 1, the single reading is labelled
                                                // environment.
                                                if (i < packs.packs[0].TemperatureNum - 2)
                                                {
                                                    // Each raw value becomes (raw - 2730) * 0.1, rounded
                                                    // to one decimal, so 2980 gives 25.0 and 2650 gives
                                                    // -8.0.
                                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                         new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                         Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < obTmp.Count() ? (int)obTmp[i] : 0))
                                                    );
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 2)
                                                {
                                                    // This is the second-to-last reading; its label is
                                                    // the localized MOS header text with no number
                                                    // appended.
                                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures
                                                   .Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < obTmp.Count() ? (int)obTmp[i] : 0))
                                                   );
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 1)
                                                {
                                                    // The last reading is labelled with the environment
                                                    // header, again without a number.
                                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures
                                                   .Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < obTmp.Count() ? (int)obTmp[i] : 0))
                                                   );
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This first-fill variant uses the same labels and
                                            // conversion but no saved alarms, so each entry takes
                                            // the TemperatureInfo default alarm.
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packs.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures
                                                   .Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                   );
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures
                                                   .Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                   );
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData points at the slot just updated. List
                                // rebuilds queued on the dispatcher may still be pending at this
                                // moment.
                                this.BmsInstance.CurrentMonitoringData = this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1];
                                // Counters are reset only for a frame that passed the voltage
                                // check, because rejected frames return earlier.
                                BootStrapper.Resolve<TaskManager>()
                                   .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // This branch is reached when PACKAnalog produced no first pack.
                                // The frame is dropped, logged only when SysConfig.Log is on, and
                                // counted in errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                        }
                    }
                    break;
                #endregion
                #region 状态读取
                // Status and alarm reply. The try/catch turns any exception from parsing or the
                // updates below into a dropped frame counted in errIndex, so nothing propagates
                // out of AnalyseData.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // PACKAlarms receives the same flag, address and length arguments
                                // that PACKAnalog gets in the 0x42 branch.
                                var packs = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                                if (packs != null && packs.packs[0] != null)
                                {
                                    // VAlarm takes the pack-total voltage alarm as decoded,
                                    // without conversion.
                                    BmsInstance.VAlarm = packs.packs[0].PACKAllVoltage;
                                    // The two equalisation bytes, first then second, are turned
                                    // into per-cell flags by BalancedStatus2Array. The loop below
                                    // reads the result by cell position.
                                    bool[] isBalanced = this.BalancedStatus2Array(new byte[] { packs.packs[0].EqualisationStates1, packs.packs[0].EqualisationStates2 });
                                    // Per-cell alarms are applied only when their count equals the
                                    // size of the cell list built by a 0x44-independent 0x42
                                    // reply. Before the first 0x42 reply, or when the counts
                                    // differ, this step is skipped and the existing flags stay.
                                    if (packs.packs[0].SingleBatteryAlarms != null
                                        && BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Count == packs.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < packs.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packs.packs[0].SingleBatteryAlarms[i];
                                            // The same position i also selects the balance flag,
                                            // so alarms and balance are updated together per cell.
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanced[i];
                                        }
                                    }
                                    // The same count rule applies to temperature alarms. They are
                                    // matched by position against the list that ends with the MOS
                                    // and environment entries.
                                    if (packs.packs[0].TemperatureAlarms != null
                                        && BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Count == packs.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < packs.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packs.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Bit 0x80 of ProtectStates2 sets FullyCharge.
                                    BmsInstance.PackStates.FullyCharge = ((packs.packs[0].ProtectStates2 & 0x80) == 0x80);
                                    // InstructionsStates bits set the pack states: 0x02 charge
                                    // MOS, 0x04 discharge MOS, 0x80 heater, 0x20 ACin and 0x01
                                    // Limit. For example, 0x26 sets charge MOS, discharge MOS and
                                    // ACin, and clears heater and Limit.
                                    BmsInstance.PackStates.UpdateChargeMOSState(((packs.packs[0].InstructionsStates & 0x02) == 0x02));
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packs.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((packs.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (packs.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (packs.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // The charge and discharge direction comes from the current
                                    // stored by the last 0x42 reply, not from this frame. A
                                    // current of exactly zero clears both flags.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The LED alarm and limit enables are inverted: ControlStates
                                    // bit 0x20 set means LED alarm off, and bit 0x10 set means
                                    // limit off.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packs.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((packs.packs[0].ControlStates & 0x10) == 0x10));
                                    // The beep enable is not inverted: ControlStates bit 0x01 set
                                    // means enabled.
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packs.packs[0].ControlStates & 0x01) == 0x01);
                                    // Fault, protection and warning texts are built from the raw
                                    // bytes. Protection uses both protect bytes plus
                                    // InstructionsStates, and warning uses both alarm bytes. Each
                                    // text is stored in the per-pack arrays at SelectPack - 1.
                                    this.BmsInstance.MalfunctionState[this.BmsInstance.SelectPack - 1] = this.GetFaultStr(packs.packs[0].ErrStates);
                                    this.BmsInstance.ProtectionState[this.BmsInstance.SelectPack - 1] = this.GetProtectStr(packs.packs[0].ProtectStates1, packs.packs[0].ProtectStates2, packs.packs[0].InstructionsStates);
                                    this.BmsInstance.WarnningState[this.BmsInstance.SelectPack - 1] = this.GetAlarmStr(packs.packs[0].AlarmStates1, packs.packs[0].AlarmStates2);
                                    // The texts just stored are mirrored into the Current*
                                    // properties, as CurrentMonitoringData is in 0x42.
                                    this.BmsInstance.CurrentMalfunctionState = this.BmsInstance.MalfunctionState[this.BmsInstance.SelectPack - 1];
                                    this.BmsInstance.CurrentProtectionState = this.BmsInstance.ProtectionState[this.BmsInstance.SelectPack - 1];
                                    this.BmsInstance.CurrentWarnningState = this.BmsInstance.WarnningState[this.BmsInstance.SelectPack - 1];

                                    // This is a one-shot step. While DefaultStatus is true, the
                                    // next parsed 0x44 reply copies the inverted ControlStates bit
                                    // 0x08 into the setting with key "0x99_0809" and then clears
                                    // the flag, so later replies leave that setting alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packs.packs[0].ControlStates & 0x08) != 0x08;
                                        DefaultStatus = false;
                                    }

                                    // Bookkeeping runs only for a parsed frame. Both failure paths
                                    // below raise errIndex and return instead.
                                    BootStrapper.Resolve<TaskManager>()
                                        .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                                    BootStrapper.Resolve<TaskManager>()
                                          .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                }
                                else
                                {
                                    // PACKAlarms produced no first pack. The frame is logged when
                                    // logging is on and counted as an error.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception thrown in the try block ends up here. The frame is
                                // discarded, the exception text is logged when logging is on, and
                                // errIndex is raised.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                        }
                    }
                    break;
                #endregion
                #region 页面数据读取和写入
                // Version reply. Bookkeeping runs first, then the payload is decoded as text.
                case 0xC1:  //详细版本
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Only the first 20 bytes are decoded as ASCII, with NUL and space
                            // characters stripped. GetString with a count of 20 requires the
                            // payload to hold at least 20 bytes.
                            var resultVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)
                                          .Replace("\0", "").Replace(" ", "");
                            this.BmsInstance.SoftWareVersion = resultVersion;
                        }
                    }
                    break;
                // Factory-information reply. It is split by character position into a BMS part and
                // a pack part.
                case 0xC2:  //出厂信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // len is half of InfoLen. Characters 0 to 19 become BMSInfo and
                            // characters 20 to len-1 become PACKInfo. With InfoLen 80, len is 40,
                            // so characters 0 to 19 form BMSInfo and characters 20 to 39 form
                            // PACKInfo.
                            int len = _rpack.InfoLen / 2;
                            bool exit = false;
                            int reTotal = len - 20;
                            byte[] reBytes = new byte[Math.Max(reTotal, 0)];
                            var BMSInfo = string.Empty;
                            var PACKInfo = string.Empty;
                            // Each character is taken with Substring from the ASCII decoding of
                            // the whole payload. len must therefore not exceed the decoded length.
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    // The payload is decoded again on every pass, and one
                                    // character is taken at position i.
                                    var s1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    BMSInfo += s1;
                                }
                                else
                                {
                                    exit = true;
                                    if (i - 20 < reTotal)
                                    {
                                        var s2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        PACKInfo += s2;
                                    }
                                }
                            }
                            BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                            // exit becomes true only when len exceeds 20. For len of 20 or less,
                            // PACKInfo is not written and keeps its previous value.
                            if (exit)
                            {
                                PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", "");
                                this.BmsInstance.PACKInfo = PACKInfo;
                            }
                            // BMSInfo is always replaced, stripped of NUL and space characters
                            // like the pack part.
                            this.BmsInstance.BMSInfo = BMSInfo;
                        }
                    }
                    break;
                // Board-record reply. Each valid payload becomes one SinglePackData row in
                // BoardData. An empty payload, a null payload or any decoding exception sets
                // IsReadBoardRecords to false.
                case 0xA1:  //界面读取
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            try
                            {
                            // An empty payload ends record reading. The bookkeeping above has
                            // already run at this point.
                            if (_rpack.Bytes.Length == 0)
                            {
                                this.BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            var bytesTmp = _rpack.Bytes;
                            var data = new SinglePackData();
                            // The record is tagged with the currently selected pack, not with an
                            // address from the payload.
                            data.PackNo = this.BmsInstance.SelectPack;
                            int pos = 0;
                            string s = string.Empty;
                            // The timestamp comes from six bytes: the year byte plus 2000, then
                            // month, day, hour, minute and second as plain numbers. These are not
                            // zero-padded, so a minute byte of 5 prints as "5", whereas 0xB1
                            // prints "05".
                            s += (bytesTmp[pos++] + 2000).ToString();
                            s += "-";
                            s += (bytesTmp[pos++]).ToString();
                            s += "-";
                            s += (bytesTmp[pos++]).ToString();
                            s += " ";
                            s += (bytesTmp[pos++]).ToString();
                            s += ":";
                            s += (bytesTmp[pos++]).ToString();
                            s += ":";
                            s += (bytesTmp[pos++]).ToString();
                            data.DataTime = s;
                            // Index numbers rows from 1, using the BoardData count at decode time.
                            data.Index = this.BmsInstance.BoardData.Count() + 1;
                            {
                                // The variable-length part is a cell-count byte followed by that
                                // many two-byte voltages. Everything after it is located by pos,
                                // so the count must match the data that follows.
                                var SectionSum = bytesTmp[pos++];
                                for (int i = 0; i < SectionSum; i++)
                                {
                                    // Each voltage is stored raw as an unsigned 16-bit value
                                    // without scaling, e.g. 0x0D54 stays 3412.
                                    data.SingleBMSVoltages.Add((UInt16)((bytesTmp[pos++] << 8) + bytesTmp[pos++]));
                                }
                            }
                            {
                                // The temperature section follows: a count byte, then two bytes
                                // per reading.
                                var TSum = bytesTmp[pos++];
                                for (int i = 0; i < TSum; i++)
                                {
                                    // Each temperature is (raw - 2730) / 10, so 2980 gives 25.0
                                    // and 2700 gives -3.0.
                                    var temper = ((UInt16)((bytesTmp[pos++] << 8) + bytesTmp[pos++]) - 2730) / (double)10;
                                    data.Temperatures.Add(temper);
                                }
                            }
                            // The current is read as signed 16-bit and divided by 100: 0x05F3
                            // (1523) gives 15.23, and 0xFF38 (-200) gives -2.00.
                            data.Current = (Int16)((bytesTmp[pos++] << 8) + bytesTmp[pos++]) / (double)100;
                            // The total voltage is unsigned 16-bit divided by 1000, so 52000 gives
                            // 52.0.
                            data.TotalVoltage = (UInt16)((bytesTmp[pos++] << 8) + bytesTmp[pos++]) / (double)1000;
                            // Both capacities are multiplied by 10 after reading, so a raw 1000
                            // becomes 10000.
                            data.RemainingCapacity = (UInt16)((bytesTmp[pos++] << 8) + bytesTmp[pos++]) * 10;
                            data.FullCapacity = (UInt16)((bytesTmp[pos++] << 8) + bytesTmp[pos++]) * 10;

                            // SOC is the remaining-to-full ratio in percent, rounded to a whole
                            // number and clamped to the range 0 to 100.
                            var soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow. Their use below differs from 0x44: state1
                            // and state2 go to GetProtectStr, stateOut2 goes to GetFaultStr, and
                            // adr with stateOut21 go to GetAlarmStr.
                            var state1 = bytesTmp[pos++];
                            var state2 = bytesTmp[pos++];
                            var stateOut2 = bytesTmp[pos++];
                            var adr = bytesTmp[pos++];
                            var stateOut21 = bytesTmp[pos++];
                            byte isbalanceTmp = 0;
                            // The balance byte is optional. It is read only if at least one
                            // payload byte remains; otherwise 0 is passed as the third argument of
                            // GetProtectStr.
                            if (bytesTmp.Count() >= pos + 1)
                            {
                                isbalanceTmp = bytesTmp[pos++];
                            }
                            //差值
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            // Max and Min throw on an empty list, so a record with zero cells
                            // lands in the catch and stops record reading.
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            // The spread is computed in raw voltage units, e.g. 3412 - 3398 = 14.
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(stateOut2);
                            data.ProtectMsg = GetProtectStr(state1, state2, isbalanceTmp);
                            data.WarnningMsg = GetAlarmStr(adr, stateOut21);
                            // While isGenedSaveRecordsCloumn is false, this branch sends a
                            // DynamicBMSTEM carrying this record's cell and temperature counts
                            // under the "GenBoardColumn" token. It never sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added on the UI thread, followed by a "ScrollLast1"
                            // message with an empty object as payload.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                this.BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                            }
                            catch (Exception)
                            {
                                // Any decoding failure, such as a payload shorter than its counts
                                // require, ends record reading. The exception itself is discarded.
                                this.BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also ends record reading. Unlike the empty case, the
                            // counters are not reset.
                            this.BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                    }
                    break;
                // Device-clock reply of six bytes.
                case 0xB1:  //BMS时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var protectMsg = _rpack.Bytes;
                            // The year is the first byte plus 2000. The other five fields are
                            // zero-padded to two digits with "D2", so hour 8 prints as "08". The
                            // int sum on the left is computed before any string concatenation.
                            this.BmsInstance.BMSTime = protectMsg[0] + 2000 + "-" + protectMsg[1].ToString("D2") + "-" + protectMsg[2].ToString("D2") + " " + protectMsg[3].ToString("D2") + ":" + protectMsg[4].ToString("D2") + ":" + protectMsg[5].ToString("D2");
                            // Success pulse. ShowSuccess is raised for about one second on a
                            // background task, so AnalyseData returns without waiting.
                            Task.Factory.StartNew(() =>
                            {
                                this.BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                this.BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Acknowledges step 1 of the parameter write. The payload content is not used.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // A nonzero num marks the step as failed. A background task clears
                            // ShowExecuting and raises ShowErr for about two seconds.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            // ReadStatu advances to the step label whether or not the step failed,
                            // and later steps keep running.
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
                // Read-back for step 1 into FormCfg1[0]. The layout is an enable byte, three
                // unsigned 16-bit values and a trailing byte, 8 bytes in all.
                case 0xD1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            // Any nonzero enable byte counts as enabled.
                            this.BmsInstance.FormCfg1[0].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            // Each of the three values is divided by 1000 and shown with three
                            // decimals, so 3650 becomes "3.650". They fill the warning, protection
                            // and recovery fields in that order.
                            this.BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(zysctempV / (double)1000, 3)).ToString("F3"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(zybhtempV / (double)1000, 3)).ToString("F3"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(zyhftempV / (double)1000, 3)).ToString("F3"));
                            // The trailing byte is multiplied by 100, so 20 becomes "2000", and
                            // stored as the protection delay text.
                            var yxtempV = tmpData[pos++];
                            this.BmsInstance.FormCfg1[0].SetProtectionDelayValue((yxtempV * 100).ToString());
                        }
                    }
                    break;
                // Acknowledges step 2 of the write.
                case 0xD2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
                // Read-back for step 2 into FormCfg1[1], with the same 8-byte layout and scaling
                // as 0xD1.
                case 0xD3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.FormCfg1[1].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(zysctempV / (double)1000, 3)).ToString("F3"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(zybhtempV / (double)1000, 3)).ToString("F3"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(zyhftempV / (double)1000, 3)).ToString("F3"));
                            var yxtempV = tmpData[pos++];
                            this.BmsInstance.FormCfg1[1].SetProtectionDelayValue((yxtempV * 100).ToString());
                        }
                    }
                    break;
                // Acknowledges step 4. Step numbers do not follow the command codes: 0xD6 is step
                // 3.
                case 0xD4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
                // Read-back for step 4 into FormCfg1[2], with the same layout and scaling as 0xD1.
                case 0xD5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.FormCfg1[2].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(zysctempV / (double)1000, 3)).ToString("F3"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(zybhtempV / (double)1000, 3)).ToString("F3"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(zyhftempV / (double)1000, 3)).ToString("F3"));
                            var yxtempV = tmpData[pos++];
                            this.BmsInstance.FormCfg1[2].SetProtectionDelayValue((yxtempV * 100).ToString());
                        }
                    }
                    break;
                // Acknowledges step 3.
                case 0xD6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                // Read-back for step 3 into FormCfg1[3], with the same layout and scaling as 0xD1.
                case 0xD7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.FormCfg1[3].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(zysctempV / (double)1000, 3)).ToString("F3"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(zybhtempV / (double)1000, 3)).ToString("F3"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(zyhftempV / (double)1000, 3)).ToString("F3"));
                            var yxtempV = tmpData[pos++];
                            this.BmsInstance.FormCfg1[3].SetProtectionDelayValue((yxtempV * 100).ToString());
                        }
                    }
                    break;
                // Acknowledges step 5.
                case 0xD8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                // Read-back for step 5 into BmsCfgs[0]. It holds an enable byte, two unsigned
                // 16-bit values for Configs[0] and Configs[1], and a trailing byte.
                case 0xD9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.BmsCfgs[0].IsEnable = tmpData[pos++] != 0;
                            var cdxztempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            // These values are passed to SetValue unscaled, unlike the FormCfg1
                            // values, which are divided by 1000.
                            this.BmsInstance.BmsCfgs[0].Configs[0].SetValue(cdxztempV);
                            var cdxqdgltempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[0].Configs[1].SetValue(cdxqdgltempV);
                            var dyxtempV = tmpData[pos++];
                            // The trailing byte times 100 goes to Configs[2], so 30 becomes 3000.
                            this.BmsInstance.BmsCfgs[0].Configs[2].SetValue(dyxtempV * 100);
                        }
                    }
                    break;
                // Acknowledges step 6.
                case 0xDA:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                // Read-back for step 6. It fills BmsCfgs[2], not BmsCfgs[1], which 0xAF fills.
                case 0xDB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.BmsCfgs[2].IsEnable = tmpData[pos++] != 0;
                            // Both values are signed 16-bit and stored as absolute values, so
                            // 0xFF9C (-100) and 0x0064 both become 100.
                            var cdltempV = (Int16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(cdltempV));
                            var fdltempV = (Int16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(fdltempV));
                            var dyxtempV = tmpData[pos++];
                            // The trailing byte is multiplied by 100, as in 0xD9.
                            this.BmsInstance.BmsCfgs[2].Configs[2].SetValue(dyxtempV * 100);
                        }
                    }
                    break;
                // Acknowledges step 9.
                case 0xDC:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                // Read-back for step 9. Two groups of three temperatures share one enable byte and
                // fill FormCfg2[0] and then FormCfg2[2], 13 bytes in all.
                case 0xDD:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.FormCfg2[0].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            // Each temperature is raw divided by 10, rounded to two decimals,
                            // minus 273, and shown with two decimals. So 3230 becomes "50.00" and
                            // 2630 becomes "-10.00". The 273 offset matches the 2730 used in 0x42
                            // because of the division by 10.
                            this.BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((zysctempV / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((zybhtempV / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((zyhftempV / (double)10), 2) - 273d).ToString("F2"));

                            // No second enable byte exists. FormCfg2[2] copies the enable of
                            // FormCfg2[0], and the next six bytes are its warning, protection and
                            // recovery values.
                            this.BmsInstance.FormCfg2[2].IsEnable = this.BmsInstance.FormCfg2[0].IsEnable;
                            var zysctempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((zysctempV2 / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((zybhtempV2 / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((zyhftempV2 / (double)10), 2) - 273d).ToString("F2"));
                        }
                    }
                    break;
                // Acknowledges step 10.
                case 0xDE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                // Read-back for step 10. FormCfg2[1] is filled first, then FormCfg2[3] with the
                // shared enable, using the same 13-byte layout and scaling as 0xDD.
                case 0xDF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.FormCfg2[1].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((zysctempV / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((zybhtempV / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((zyhftempV / (double)10), 2) - 273d).ToString("F2"));

                            // FormCfg2[3] copies the enable of FormCfg2[1].
                            this.BmsInstance.FormCfg2[3].IsEnable = this.BmsInstance.FormCfg2[1].IsEnable;
                            var zysctempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((zysctempV2 / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((zybhtempV2 / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((zyhftempV2 / (double)10), 2) - 273d).ToString("F2"));
                        }
                    }
                    break;
                // Acknowledges step 7.
                case 0xE2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                // Read-back for step 7. It fills Configs[3] and Configs[4] of BmsCfgs[2] and has
                // no enable byte.
                case 0xE3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            // The signed 16-bit value is stored as its absolute value, so -250 and
                            // 250 both give 250.
                            var fdzkzhltempV = (Int16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(fdzkzhltempV));
                            // The byte is multiplied by 25, so 4 becomes 100.
                            var dyhfkztempV = tmpData[pos++];
                            this.BmsInstance.BmsCfgs[2].Configs[4].SetValue(dyhfkztempV * 25);
                        }
                    }
                    break;
                // Acknowledges step 11.
                case 0xE4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                // Read-back for step 11. A single byte times 25 goes to BmsCfgs[2].Configs[5].
                case 0xE5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            // pos is not advanced because nothing else is read. Any bytes after
                            // the first are ignored.
                            var dyhfkztempV = tmpData[pos];
                            this.BmsInstance.BmsCfgs[2].Configs[5].SetValue(dyhfkztempV * 25);
                        }
                    }
                    break;
                // Acknowledges step 13.
                case 0xA8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                // Read-back for step 13 into BmsCfgs[3], filling Configs[2] and Configs[3].
                case 0xA0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            var qdzytempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            // The first value is divided by 1000, so 54000 gives 54.0. The second
                            // is stored unscaled.
                            this.BmsInstance.BmsCfgs[3].Configs[2].SetValue(qdzytempV / (double)1000);
                            var qdfktempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[3].Configs[3].SetValue(qdfktempV);
                        }
                    }
                    break;
                // Acknowledges step 12.
                case 0xB5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                // Read-back for step 12 into BmsCfgs[3], filling Configs[0] and Configs[1] with
                // the same scaling as 0xA0.
                case 0xB6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            var hczytempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            // The value is divided by 1000, so 56500 gives 56.5. The next value is
                            // stored unscaled.
                            this.BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(hczytempV / (double)1000));
                            var hcfktempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[3].Configs[1].SetValue(hcfktempV);
                        }
                    }
                    break;
                // Acknowledges step 8.
                case 0xAE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                // Read-back for step 8 into BmsCfgs[1]. It holds a value divided by 1000 and an
                // unscaled 16-bit value.
                case 0xAF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            var cydytempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(cydytempV / (double)1000));
                            var cyfdltempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.BmsCfgs[1].Configs[1].SetValue(cyfdltempV);
                            // This trailing byte is stored as is, whereas the trailing bytes of
                            // 0xD9 and 0xDB are multiplied by 100.
                            var dytempV = tmpData[pos++];
                            this.BmsInstance.BmsCfgs[1].Configs[2].SetValue(dytempV);
                        }
                    }
                    break;
                // Acknowledges step 14.
                case 0xE0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                // Read-back for step 14. It fills a single group, FormCfg2[4], with its own enable
                // byte, using the temperature scaling of 0xDD.
                case 0xE1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowExecuting = false;
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            this.BmsInstance.FormCfg2[4].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((zysctempV / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((zybhtempV / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((zyhftempV / (double)10), 2) - 273d).ToString("F2"));
                        }
                    }
                    break;
                // Final write acknowledgement. It ends the progress display instead of advancing a
                // step.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // ShowExecuting is cleared here on the calling thread, whether or not
                            // the step failed. In the step branches it is cleared only inside the
                            // error task.
                            this.BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            // An empty ReadStatu ends the progress text after step 14.
                            this.BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                // Final read-back. It ends the sequence the same way as 0xE6, then decodes two
                // groups with one shared enable byte.
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // ShowExecuting is cleared unconditionally, as in 0xE6.
                            this.BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                            }
                            this.BmsInstance.ReadStatu = string.Empty;
                            var tmpData = _rpack.Bytes;
                            int pos = 0;
                            // FormCfg2[6] is filled first and FormCfg2[5] second, the reverse of
                            // the index order used by 0xDD and 0xDF.
                            this.BmsInstance.FormCfg2[6].IsEnable = tmpData[pos++] != 0;
                            var zysctempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((zysctempV / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((zybhtempV / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((zyhftempV / (double)10), 2) - 273d).ToString("F2"));

                            // FormCfg2[5] copies the enable of FormCfg2[6].
                            this.BmsInstance.FormCfg2[5].IsEnable = this.BmsInstance.FormCfg2[6].IsEnable;
                            var zysctempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((zysctempV2 / (double)10), 2) - 273d).ToString("F2"));
                            var zybhtempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((zybhtempV2 / (double)10), 2) - 273d).ToString("F2"));
                            var zyhftempV2 = (UInt16)((tmpData[pos++] << 8) + tmpData[pos++]);
                            this.BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((zyhftempV2 / (double)10), 2) - 273d).ToString("F2"));
                        }
                    }
                    break;
                // System-parameter reply. It holds three unsigned 16-bit values and does not check
                // num.
                case 0xA6:  //系统参数读取
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var sysMsg = _rpack.Bytes;
                            int pos = 0;
                            var c1 = (UInt16)((sysMsg[pos++] << 8) + sysMsg[pos++]);
                            // Each value is multiplied by 10, so 50 becomes 500. SetValue is
                            // assigned here as a property, not called as in the step branches.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = c1 * 10;  //高压切换时间                              
                            var c2 = (UInt16)((sysMsg[pos++] << 8) + sysMsg[pos++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = c2 * 10;//上电运行切换时间
                            var c3 = (UInt16)((sysMsg[pos++] << 8) + sysMsg[pos++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = c3 * 10; //开机延迟响应时间
                            // Success pulse of about one second.
                            Task.Factory.StartNew(() =>
                            {
                                this.BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                this.BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // A single unsigned 16-bit value is stored unscaled in SystemCfgs[3].Configs[0],
                // followed by the success pulse.
                case 0xED:  //485设备地址
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var sysMsg = _rpack.Bytes;
                            int pos = 0;
                            var c4 = (UInt16)((sysMsg[pos++] << 8) + sysMsg[pos++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = c4; //地址编号                              
                            Task.Factory.StartNew(() =>
                            {
                                this.BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                this.BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Network-style settings reply, read strictly in order. It holds 4 bytes, 6 bytes,
                // three groups of 4, a 16-bit value, another 4 bytes and a final 16-bit value, 30
                // bytes in all.
                case 0xF3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var sysMsg = _rpack.Bytes;
                            int pos = 0;
                            var c4 = sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++];
                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = c4;

                            // The six-byte group is shown as two-digit uppercase hex pairs joined
                            // by colons, so 0x0A followed by 0xFF gives "0A:FF".
                            var c5 = sysMsg[pos++].ToString("X2") + ":" + sysMsg[pos++].ToString("X2") + ":" + sysMsg[pos++].ToString("X2") + ":" + sysMsg[pos++].ToString("X2") + ":" + sysMsg[pos++].ToString("X2") + ":" + sysMsg[pos++].ToString("X2");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = c5;

                            var c6 = sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++];
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = c6;
                            var c7 = sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++];
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = c7;
                            var c8 = sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = c8;
                            // The 16-bit value is big-endian and stored as decimal text, so 0x01F6
                            // becomes "502".
                            var c9 = (UInt16)((sysMsg[pos++] << 8) + sysMsg[pos++]);
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = c9.ToString();

                            // The last dotted group and 16-bit value go to SystemCfgs[9] rather
                            // than SystemCfgs[8].
                            var c10 = sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++] + "." + sysMsg[pos++];
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = c10;
                            var c11 = (UInt16)((sysMsg[pos++] << 8) + sysMsg[pos++]);
                            BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = c11.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                this.BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                this.BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                #endregion
                #region 全局模式
                // Global-mode reply. The status is restored whenever a payload is present. A
                // visible result follows only for num 0 with more than 25 bytes that start with
                // 0xE5.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                var tmpReadType = _rpack.Bytes;
                                // The first 25 bytes are compared with a fixed sequence. A match
                                // gives the success pulse and a mismatch gives the error pulse,
                                // and both paths return.
                                if (tmpReadType.Length > 25 && tmpReadType[0] == 0xE5)
                                {
                                    // This 25-byte sequence starts with 229 (0xE5), so the
                                    // first-byte test above rejects other payloads before the full
                                    // comparison.
                                    var headers = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                    if (tmpReadType.Take(25).SequenceEqual(headers))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            this.BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            this.BmsInstance.ShowSuccess = false;
                                        });
                                        return;
                                    }
                                    Task.Factory.StartNew(() =>
                                    {
                                        this.BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        this.BmsInstance.ShowErr = false;
                                    });
                                    return;
                                }
                            }
                        }
                        // All other 0xFF payloads reach this break with no pulse and no counter
                        // reset.
                        break;
                    }
                // Any other command code is handled as a plain acknowledgement.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // A nonzero num restores the status, shows the error pulse and returns
                            // before the counters are reset.
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    this.BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    this.BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            // On success the counters are reset and the success pulse is shown.
                            // The payload content is not used.
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>()
                                  .TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Task.Factory.StartNew(() =>
                            {
                                this.BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                this.BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                    #endregion
            }
        }

    }
}
