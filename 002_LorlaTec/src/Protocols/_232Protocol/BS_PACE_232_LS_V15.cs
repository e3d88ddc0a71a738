/*
 * Decodes replies from a battery management unit on a serial link into the monitoring, alarm and
 * settings state held on the shared BmsInstance, and builds the 0xFF sub-command frames sent back
 * to it. The constructor registers the instance in BmsInstance.Protocols, and AnalyseData then
 * dispatches each RecivePack on its cmd byte. A 0x42 reply goes through PACKAnalog to fill cell
 * voltages and temperatures, and a 0x44 reply sets alarm and state flags. The settings replies
 * (most 0xDx and 0xEx codes plus several 0xAx and 0xBx codes) advance a numbered progress string
 * and parse values into FormCfg1, FormCfg2, BmsCfgs and SystemCfgs. Collection edits are
 * marshalled to the UI thread, and short-lived success and error flags are raised and then lowered
 * from background tasks. RandomChar, set by a six-byte 0xFF reply and appended by C_0xFFH to later
 * 0xEC and 0xED frames, is state shared across calls, as are the communication anti-theft fields
 * and DefaultStatus.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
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
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// Extends the V14 protocol: it adds the communication-lock settings pack, replaces the whole
    /// reply decoder, adds the 0xFF sub-command builder and uses its own 0x42 payload parser.
    /// Members it does not override come from the base class.
    /// </summary>
    public class BS_PACE_232_LS_V15 : BS_PACE_232_LS_V14
    {
        /// <summary>
        /// The base constructor runs first with the same BMS, so BmsInstance is available when the
        /// identifiers are set and the instance is registered below.
        /// </summary>
        public BS_PACE_232_LS_V15(BMS bms) : base(bms)
        {
            // These three identifiers describe this protocol variant to the rest of the program.
            // They are set after the base constructor runs, so they replace whatever the V14
            // constructor assigned.
            ProtocolSerial = 16;
            ProtocolVersion = 21;
            CustomSerial = 0;
            // The Contains check stops this instance from being added to BmsInstance.Protocols a
            // second time if it is already in the list.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        /// <summary>
        /// The base initialisation runs first, so the two flag assignments below are the last to
        /// run and decide the final values for this protocol.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            // Shows the gyroscope-lock indicator. Its value comes from bit 0x80 of AlarmStates[10]
            // in every decoded 0x44 reply.
            BmsInstance.PackStates.ShowGyroscopeLock = true;
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = false;
        }

        /// <summary>
        /// Takes the packs built by the base class and appends one more pack for the communication
        /// lock. The new pack holds a writable command config and a read-only text status config.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> pcks = base.GenSystemSettingPack();
            SystemSettingPack pck;
            //充电
            pck = new SystemSettingPack(BmsInstance);
            // GetStringResourceByKey is given two keys here, and with two keys the pack title is
            // built from both resources.
            pck.Title = GlobalMaster.GetStringResourceByKey("Charge", "CommlockEnable");
            // The first constructor argument is the config key. The lock status config below is
            // found again by its key in the 0xFF/0xE8 reply branch, so keys must not be renamed on
            // one side only.
            SystemConfig chargeCommlockEnableConfig = new SystemConfig("ChargeCommlockEnableCommlockEnable", GlobalMaster.GetStringResourceByKey("CommlockEnable"), 0)
            {
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // 231 is 0xE7. C_0xFFH wraps it as a bare one-byte 0xFF sub-command addressed
                    // to BmsInstance.Adr and queues it for transfer.
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(231));
                })
            };
            pck.Configs.Add(chargeCommlockEnableConfig);
            // Shown as a text box. Its text is not set here but by the 0xFF reply whose first byte
            // is 0xE8, which writes "Enable" or "Disable" through SetStrValue.
            SystemConfig mosStatusConfig = new SystemConfig("CommlockEnableEnabledStatus", GlobalMaster.GetStringResourceByKey("Enabled", "Status"), 0)
            {
                IsText = true,
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // 232 is 0xE8. It is sent the same way as the write command above, as a
                    // one-byte 0xFF payload with no extra data.
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(232));
                })
            };
            pck.Configs.Add(mosStatusConfig);
            pcks.Add(pck);
            return pcks;
        }

        /// <summary>
        /// Main decoder for every reply of this protocol. It switches on the reply's cmd byte. Most
        /// branches first require a non-null Bytes array, then parse fixed big-endian fields by
        /// advancing an index. A field such as (hi &lt;&lt; 8) + lo with bytes 0x0C 0xE4 gives
        /// 3300. When a payload is shorter than its branch expects, an IndexOutOfRangeException is
        /// thrown; only the 0x44, 0xA1 and 0x42 paths catch it.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Needs at least 20 payload bytes. Shorter replies are ignored and leave
                // OldProtocol unchanged.
                case 0x00:
                    //读取运行状态
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, not just the first 20 bytes. NUL
                        // padding and spaces are then stripped, so "AB\0\0 C" becomes "ABC".
                        var chars = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length);
                        chars = (chars ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = chars;
                    }
                    break;
                // After the address-change reply, the pack list is rebuilt from the first payload
                // byte. Bytes must hold at least one byte, otherwise the index throws.
                case 0x90:
                    //修改地址
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Resets the communication counter for the pack that is currently selected
                        // in the serial connection view. That view model and TaskManager are
                        // resolved from BootStrapper on each access.
                        BootStrapper
                            .Resolve<TaskManager>()
                            .communication[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack
                            ] = 0;
                        // Sets Analysed on the shared TaskManager. It is set after the pack list
                        // is rebuilt and before the timeout counter is cleared.
                        BootStrapper
                            .Resolve<TaskManager>()
                            .Analysed = true;
                        // The timeout count is cleared with the same SelectPack index as the
                        // communication counter, so both start again at zero for that pack.
                        BootStrapper
                            .Resolve<TaskManager>()
                            .TimeOutTimes[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack
                            ] = 0;
                    }
                    break;
                // Analog (live values) reply. PACKAnalog parses it, and a plausibility check runs
                // before any field is copied into MonitoringData for the selected pack.
                case 0x42:
                    //模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog returns null on any parse failure. It leaves packs[0] null
                        // when InfoLen is 4 or less, and both cases fall to the else branch that
                        // logs a length error.
                        PACKAnalog analog = PACKAnalog(true, _rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // Sum of the raw cell values. It is compared with the raw pack total,
                            // before any scaling, to reject corrupted frames.
                            double sum = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double current in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += current;
                            }
                            // The cell sum must lie within 80% to 120% of the reported pack
                            // voltage. Example: a pack value of 52800 accepts sums from 42240 to
                            // 63360, so 16 cells of 3300 (sum 52800) pass. A pack value of 0
                            // rejects any sum above 0.
                            if (
                                sum < analog.packs[0].PackAllVoltage * 0.8
                                ||
                                sum > analog.packs[0].PackAllVoltage * 1.2
                            )
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // Counts the failure on TaskManager.errIndex. The break then
                                // leaves the switch, so none of the monitoring fields below change
                                // for this reply.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // The index is SelectPack - 1, so SelectPack is treated as one-based
                            // and must be at least 1. The raw total is divided by 1000, so 52800
                            // is shown as 52.8.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            // The current is signed in the frame and divided by 100, so a raw -150
                            // is shown as -1.5. Its sign later drives the charge and discharge
                            // flags in the 0x44 branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current are optional trailing fields. If
                            // the frame ended early, they keep their default value in
                            // PACKAnalogData, and that value is what gets scaled here.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100d;
                            // Cell values are only refreshed when the frame reports at least one
                            // cell. With zero cells, the previous list and the max/min values stay
                            // as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // CheckBeginInvokeOnUI runs the lambda at once on the UI thread,
                                // or queues it there from any other thread. The max/min lines
                                // after it may therefore run before the list is rebuilt, and they
                                // read the analog array, not the collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // If the list already has entries, their alarm and balance
                                    // flags are copied first, because Clear would lose them and
                                    // they are only rewritten by the next 0x44 reply.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> IsBalanceds = new ObservableCollection<bool>();
                                        foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(battery.Alarm);
                                            IsBalanceds.Add(battery.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Copied flags are reused by index only when the new cell
                                        // count is no larger than the old one. Example: old 16,
                                        // new 16 keeps them; old 15, new 16 resets every cell to
                                        // alarm 0 and not balanced.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (AlarmEnum)(analog.packs[0].BatteryNum <= alarms.Count() ? alarms[i] : 0), analog.packs[0].BatteryNum <= IsBalanceds.Count() ? IsBalanceds[i] : false)
                                                );

                                        }

                                    }
                                    else
                                    {
                                        // First fill with an empty list. Cells are numbered from 1
                                        // and built from the voltage only, so alarm and balance
                                        // start at their constructor defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i])
                                                );
                                        }
                                    }
                                });
                                // Max and Min come from the raw array. Array.IndexOf then finds
                                // the first cell holding that value, so with a tie the lower cell
                                // number is reported.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // One is added to the zero-based array position so that the index
                                // matches the one-based cell numbers used when the list is built.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is computed from the two values just stored. Example:
                                // max 3350 and min 3300 give a difference of 50 in raw units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature entries are rebuilt the same way as the cells, but the
                            // last two readings get their own labels instead of numbers.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing temperature alarms are copied first so they survive
                                    // the Clear. Unlike the cell list, each alarm is kept when its
                                    // own index i is below the old count, so a longer new list
                                    // keeps the alarms it can match.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Label layout: indices below Num - 2 are numbered
                                        // sensors, index Num - 2 is the MOS reading, and index Num
                                        // - 1 is the ENV reading. With Num 6 that gives sensors 1
                                        // to 4, then MOS, then ENV.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // With TemperatureNum 1, Num - 2 is -1, so this test
                                            // fails and the only entry becomes the ENV reading.
                                            // With 2, the list is MOS then ENV and has no numbered
                                            // sensors.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The value is (raw - 2730) * 0.1, rounded to one
                                                // decimal. Example: raw 2980 gives 25.0 and raw 2700
                                                // gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                            (AlarmEnum)(i < alarms.Count() ? alarms[i] : 0))
                                                    );
                                            }
                                            else
                                            {
                                                // The continue statements in this else block skip
                                                // nothing, since they are the last statements of the
                                                // loop body.
                                                if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                            (AlarmEnum)(i < alarms.Count() ? alarms[i] : 0))
                                                    );
                                                    continue;
                                                }
                                                if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                            Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                            (AlarmEnum)(i < alarms.Count() ? alarms[i] : 0))
                                                    );
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First-fill path, with the same labels and the same
                                        // conversion but no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                            }
                                            else
                                            {
                                                if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                                    continue;
                                                }
                                                if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                });
                            }
                            // Publishes the updated pack record as the current one. Collections
                            // changed inside the queued UI lambdas may not be refreshed yet at
                            // this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and state reply. Per-cell and per-sensor alarms are applied only when the
                // counts match the lists built by the last 0x42 reply. Flag and string state for
                // the selected pack is set from fixed bits and bytes of the PACKAlarms result.
                case 0x44:
                    //告警状态
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The second argument is whether the first PACKCOMMAND byte equals
                            // 0xFF. Any exception during parsing or indexing below is caught,
                            // logged when logging is on, and counted on errIndex.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into a bool array that is indexed per cell below. It must have
                                // at least as many entries as there are cell alarms.
                                bool[] balanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });

                                // Per-cell alarms are written only when the alarm array length
                                // equals the current cell count, so a 0x44 reply that arrives
                                // before any 0x42 reply, or after a count change, does not touch
                                // the cell list.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }

                                // Temperature alarms follow the same rule: they are applied only
                                // when the array length equals the number of entries the last 0x42
                                // reply created, including the MOS and ENV entries.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Bit 0x80 of ProtectStates2 marks fully charged. The bits of
                                // InstructionsStates below are 0x02 for the charge MOS, 0x04 for
                                // the discharge MOS, 0x80 for the heater, 0x20 for AC in and 0x01
                                // for the current limit.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.Heater = (alarms.packs[0].InstructionsStates & 0x80) == 0x80;
                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // The gyroscope lock uses bit 0x80 of AlarmStates[10], which means
                                // AlarmStates must hold at least 11 bytes.
                                BmsInstance.PackStates.GyroscopeLock = (alarms.packs[0].AlarmStates[10] & 0x80) == 0x80;

                                // These flags come from the current stored by the most recent 0x42
                                // reply, not from this frame. A current of exactly 0 clears both
                                // flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // ControlStates is read with mixed polarity. A clear 0x20 bit
                                // enables the LED alarm and a clear 0x10 bit enables the limit,
                                // while a set 0x01 bit enables the beep alarm. Example: 0x01 gives
                                // LED on, limit on, beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                                // The fault, protection and warning text for the selected pack is
                                // built from fixed AlarmStates indices (4 and 9; 0, 1, 2 and 10; 7
                                // and 8), then copied into the Current properties for display.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].AlarmStates[4], alarms.packs[0].AlarmStates[9]);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].AlarmStates[0], alarms.packs[0].AlarmStates[1], alarms.packs[0].AlarmStates[2], alarms.packs[0].AlarmStates[10]);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates[7], alarms.packs[0].AlarmStates[8]);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot step. While DefaultStatus is set, the first successful
                                // 0x44 reply seeds config "0x99_0809" and then clears the flag, so
                                // later replies do not overwrite the user's value.
                                if (DefaultStatus)
                                {
                                    // The config is true when bit 0x08 of ControlStates is clear.
                                    // Example: ControlStates 0x08 gives false and 0x00 gives true.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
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
                        catch (Exception ex)
                        {
                            // The exception text is added to the log line only when logging is
                            // enabled. The error count rises in every case.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The version string is always taken from exactly the first 20 bytes. A shorter
                // payload throws, and nothing in this branch catches it.
                case 0xC1:
                    //读取软件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ASCII decoding maps bytes above 0x7F to '?'. Only NUL characters and
                        // spaces are stripped, so padding made of other characters stays in the
                        // string.
                        string chars = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20);
                        chars = (chars ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = chars;
                    }
                    break;
                // Model reply. The first 20 characters form BMSInfo and any characters after them
                // form PACKInfo. The field length comes from InfoLen halved, not from the payload
                // length.
                case 0xC2:
                    //读取产品型号，读取CAN通讯协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Example: InfoLen 80 gives infoLen 40, so characters 0 to 19 go to BMSStr
                        // and 20 to 39 go to PACKStr.
                        int infoLen = _rpack.InfoLen / 2;
                        byte[] arrBMS = new byte[20];
                        bool hasPACK = false;
                        // A negative PACKLen is clamped to 0 for the array size. arrBMS and
                        // arrPACK are allocated but not filled in this branch.
                        int PACKLen = infoLen - 20;
                        byte[] arrPACK = new byte[Math.Max(PACKLen, 0)];
                        string BMSStr = string.Empty;
                        string PACKStr = string.Empty;
                        // Each character is cut from a fresh ASCII decode of the whole payload.
                        // Bytes must decode to at least infoLen characters, otherwise Substring
                        // throws.
                        for (int i = 0; i < infoLen; i++)
                        {
                            if (i <= 19)
                            {
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSStr += s;
                            }
                            else
                            {
                                hasPACK = true;
                                int j = i - 20;
                                if (j < PACKLen)
                                {
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PACKStr += s;
                                }
                            }
                        }

                        BMSStr = BMSStr.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the reply is longer than 20 characters. A
                        // short reply updates BMSInfo and leaves the earlier PACKInfo in place.
                        if (hasPACK)
                        {
                            PACKStr = PACKStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKStr;
                        }
                        BmsInstance.BMSInfo = BMSStr;
                    }
                    break;
                // Board record reply, one record per frame. An empty payload, a null payload or a
                // parse exception each set IsReadBoardRecords to false, which marks the end of the
                // read.
                case 0xA1:
                    //读取板卡记录文件
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The break inside this block leaves the switch, so an empty frame
                            // only stops the read and adds no record.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                byte[] btArray = _rpack.Bytes;


                                // PackNo is fixed at 1 for every record from this protocol.
                                SinglePackData pdata = new SinglePackData();
                                pdata.PackNo = 1;
                                int iCount = 0;
                                // The timestamp is built from six bytes without padding, with 2000
                                // added to the first one. Example: month byte 3 becomes "3", where
                                // the 0xB1 branch pads the same byte to "03".
                                pdata.DataTime = (btArray[iCount++] + 2000) + "-";
                                pdata.DataTime += btArray[iCount++] + "-";
                                pdata.DataTime += btArray[iCount++] + " ";
                                pdata.DataTime += btArray[iCount++] + ":";
                                pdata.DataTime += btArray[iCount++] + ":";
                                pdata.DataTime += btArray[iCount++] + "";
                                // The index is the number of records already shown plus one. The
                                // add itself is queued to the UI thread further down.
                                pdata.Index = BmsInstance.BoardData.Count() + 1;

                                {
                                    // Record layout: a cell count, then two bytes per cell, then a
                                    // temperature count, then two bytes per sensor, then current,
                                    // total, remaining and full, each two bytes, then five status
                                    // bytes and an optional sixth.
                                    int iSingleBMSVoltageNum = btArray[iCount++];
                                    for (int i = 0; i < iSingleBMSVoltageNum; i++)
                                    {
                                        // Cell values are stored raw and unsigned, for example
                                        // 0x0D 0x05 gives 3333. They are not divided by 1000,
                                        // unlike the live total voltage.
                                        pdata.SingleBMSVoltages.Add(((btArray[iCount++] << 8) + btArray[iCount++]));
                                    }
                                }
                                {
                                    int iTemperatureNum = btArray[iCount++];
                                    for (int i = 0; i < iTemperatureNum; i++)
                                    {
                                        // Same conversion as the live view: raw 2980 gives (2980 -
                                        // 2730) / 10.0 = 25.0.
                                        double temp = ((btArray[iCount++] << 8) + btArray[iCount++] - 2730) / 10.0;
                                        pdata.Temperatures.Add(temp);
                                    }
                                }
                                // The cast to short keeps the sign, so 0xFF 0x9C gives -100, which
                                // is stored as -1.0.
                                pdata.Current = ((short)((btArray[iCount++] << 8) + btArray[iCount++])) / 100.0;
                                pdata.TotalVoltage = (((btArray[iCount++] << 8) + btArray[iCount++])) / 1000.0;
                                // Both capacities are multiplied by 10, as PACKAnalog does for the
                                // live frame. Example: 0x01 0xF4 gives 500, stored as 5000.
                                pdata.RemainingCapacity = (((btArray[iCount++] << 8) + btArray[iCount++])) * 10;
                                pdata.FullCapacity = (((btArray[iCount++] << 8) + btArray[iCount++])) * 10;
                                // The SOC is the remaining over the full capacity as a percentage,
                                // rounded to a whole number and clamped to 0 to 100. Example: 5000
                                // of 10000 gives 50.
                                double SOC = Math.Round(pdata.RemainingCapacity / pdata.FullCapacity * 100, 0);
                                if (SOC > 100)
                                {
                                    SOC = 100;
                                }
                                if (SOC < 0)
                                {
                                    SOC = 0;
                                }
                                pdata.SOC = SOC;
                                // The five status bytes feed the text fields: bt1 and bt2 go to
                                // protection, bt3 to fault, and bt4 and bt5 to warning.
                                byte bt1 = btArray[iCount++];
                                byte bt2 = btArray[iCount++];
                                byte bt3 = btArray[iCount++];
                                byte bt4 = btArray[iCount++];
                                byte bt5 = btArray[iCount++];
                                byte bt6 = 0;
                                // A sixth status byte is read only when at least one byte is left.
                                // Otherwise bt6 stays 0 and the protection text is built from bt1
                                // and bt2 alone.
                                if (btArray.Count() >= iCount + 1)
                                {
                                    bt6 = btArray[iCount++];
                                }
                                // Max and Min throw on an empty list, so a record with a cell
                                // count of 0 lands in the catch and ends the read.
                                pdata.SingleMaxVoltage = pdata.SingleBMSVoltages.Max();
                                pdata.SingleMinVoltage = pdata.SingleBMSVoltages.Min();
                                pdata.SingleVoltageDiff = pdata.SingleMaxVoltage - pdata.SingleMinVoltage;
                                pdata.ErrMsg = GetFaultStr(bt3);
                                pdata.ProtectMsg = GetProtectStr(bt1, bt2, bt6);
                                pdata.WarnningMsg = GetAlarmStr(bt4, bt5);
                                // Asks the view to build grid columns sized to this record's cell
                                // and sensor counts. The flag is not set in this branch, so the
                                // message is sent again for each record while the flag stays
                                // false.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(
                                        new DynamicBMSTEM(pdata.SingleBMSVoltages.Count(),
                                        pdata.Temperatures.Count()),
                                        "GenBoardColumn"
                                        );
                                }
                                // The record is added and the view is told to scroll on the UI
                                // thread. The record object is built on the calling thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(pdata);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any malformed record, including a short one, stops the read
                                // instead of being skipped.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;
                // Time reply. Six bytes give year (plus 2000), month, day, hour, minute and
                // second, each padded to two digits with D2, then a one-second success flag is
                // shown.
                case 0xB1:
                    //读写时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] btArray = _rpack.Bytes;
                        string bmsTime = string.Empty;
                        bmsTime += (btArray[0] + 2000) + "-";
                        bmsTime += btArray[1].ToString("D2") + "-";
                        bmsTime += btArray[2].ToString("D2") + " ";
                        bmsTime += btArray[3].ToString("D2") + ":";
                        bmsTime += btArray[4].ToString("D2") + ":";
                        bmsTime += btArray[5].ToString("D2");
                        BmsInstance.BMSTime = bmsTime;
                        // Runs on a pool thread so the one-second Sleep does not block the
                        // decoder. Each reply starts its own task.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Write acknowledgements (the 0xD0/0xD2/0xD4... codes paired with the reply below
                // each) only report status. A nonzero num is treated as failure, which clears
                // ShowExecuting and shows the error for two seconds. Then ReadStatu shows step n
                // of 15.
                case 0xD0:
                    //读过压保护设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The error task runs in the background, so ReadStatu below is updated
                        // even when the device reports a failure.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                // Settings read-back, used the same way by the next three odd codes. Layout: an
                // enable byte, three big-endian two-byte values for warning, protection and
                // recovery, and a delay byte.
                case 0xD1:
                    //写过压保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        // Parsing does not depend on num, so fields are read even after an error
                        // reply, as long as the payload is long enough (eight bytes here).
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = bts[iCount++] == 0 ? false : true;
                        // Values are divided by 1000 and formatted with three decimals. Example:
                        // 0x0E 0x10 gives 3600 and "3.600".
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnningValue / 1000d, 3).ToString("F3"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectValue / 1000d, 3).ToString("F3"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000d, 3).ToString("F3"));
                        // The delay byte is multiplied by 100 before display, so 10 gives "1000".
                        byte protectionDelayValue = bts[iCount++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                // Acknowledgement for step 2 of 15. Its data arrives in the 0xD3 reply, which
                // fills FormCfg1[1].
                case 0xD2:
                    //读过压告警设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                // Same layout as 0xD1, but it fills FormCfg1[1]. FormCfg1 must have at least four
                // entries, for indices 0 to 3.
                case 0xD3:
                    //写过压告警设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnningValue / 1000d, 3).ToString("F3"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectValue / 1000d, 3).ToString("F3"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000d, 3).ToString("F3"));
                        byte protectionDelayValue = bts[iCount++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                // The step numbers do not follow the command codes: 0xD4/0xD5 are step 4 and
                // 0xD6/0xD7 are step 3.
                case 0xD4:
                    //读欠压保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                // Same layout as 0xD1, written into FormCfg1[2].
                case 0xD5:
                    //写欠压保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnningValue / 1000d, 3).ToString("F3"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectValue / 1000d, 3).ToString("F3"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000d, 3).ToString("F3"));
                        byte protectionDelayValue = bts[iCount++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                case 0xD6:
                    //读欠压告警设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                // Same layout as 0xD1, written into FormCfg1[3], at step 3 of 15.
                case 0xD7:
                    //写欠压告警设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnningValue / 1000d, 3).ToString("F3"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectValue / 1000d, 3).ToString("F3"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000d, 3).ToString("F3"));
                        byte protectionDelayValue = bts[iCount++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                    }
                    break;
                case 0xD8:
                    //读过流保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                // BmsCfgs layout: an enable byte, protection and recovery as unsigned two-byte
                // values passed raw to SetValue, and a delay byte times 100. Seven bytes in all.
                case 0xD9:
                    //写过流保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(protectValue);
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protectionRecoveryValue);
                        byte protectionDelayValue = bts[iCount++];
                        // The delay goes into the third config of the group. Example: byte 5 gives
                        // 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(protectionDelayValue * 100);
                    }
                    break;
                case 0xDA:
                    //读充电过流保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                // Same seven-byte layout as 0xD9, but written into BmsCfgs[2].
                case 0xDB:
                    //写充电过流保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bts[iCount++] == 0 ? false : true;
                        // The value is read as signed and stored as its absolute value. Example:
                        // 0xFF 0x38 is -200 and is shown as 200.
                        short protectValue = (short)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(protectValue));
                        short protectionRecoveryValue = (short)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protectionRecoveryValue));
                        byte protectionDelayValue = bts[iCount++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(protectionDelayValue * 100);
                    }
                    break;
                // Acknowledgement for step 9 of 15. It pairs with the 0xDD data reply.
                case 0xDC:
                    //读短路保护设置
                    {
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
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                        }
                    }
                    break;
                // Thirteen-byte reply: one enable byte shared by two entries, then three two-byte
                // values for FormCfg2[0] and three for FormCfg2[2].
                case 0xDD:
                    //读短路保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        // The value is divided by 10, has 273 subtracted, and is formatted with
                        // two decimals. Example: 2980 gives 298.0 - 273 = "25.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnningValue / 10d, 2) - 273).ToString("F2"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protectValue / 10d, 2) - 273).ToString("F2"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10d, 2) - 273).ToString("F2"));

                        // There is no second enable byte, so FormCfg2[2] takes its enable state
                        // from FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort warnningValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnningValue2 / 10d, 2) - 273).ToString("F2"));
                        ushort protectValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protectValue2 / 10d, 2) - 273).ToString("F2"));
                        ushort protectionRecoveryValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue2 / 10d, 2) - 273).ToString("F2"));
                    }
                    break;
                // Acknowledgement for step 10 of 15. It pairs with the 0xDF data reply.
                case 0xDE:
                    //读短路保护设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                // Same thirteen-byte layout as 0xDD, written into FormCfg2[1] and FormCfg2[3].
                case 0xDF:
                    //读短路保护设置
                    {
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
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                            var bts = _rpack.Bytes;
                            int iCount = 0;
                            BmsInstance.FormCfg2[1].IsEnable = bts[iCount++] == 0 ? false : true;
                            ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnningValue / 10d, 2) - 273).ToString("F2"));
                            ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protectValue / 10d, 2) - 273).ToString("F2"));
                            ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10d, 2) - 273).ToString("F2"));

                            // FormCfg2[3] copies the enable state just read for FormCfg2[1].
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort warnningValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnningValue2 / 10d, 2) - 273).ToString("F2"));
                            ushort protectValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protectValue2 / 10d, 2) - 273).ToString("F2"));
                            ushort protectionRecoveryValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue2 / 10d, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Acknowledgement for step 7 of 15. It pairs with the 0xE3 data reply.
                case 0xE2:
                    //读均衡开始电压设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                // This reply has no enable byte. A signed two-byte value, taken as absolute, and a
                // delay byte fill the fourth and fifth configs of BmsCfgs[2].
                case 0xE3:
                    //写均衡开始电压设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;

                        short protectionRecoveryValue = (short)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protectionRecoveryValue));
                        byte protectionDelayValue = bts[iCount++];
                        // The multiplier here is 25, not the 100 used by the other delay bytes.
                        // Example: byte 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(protectionDelayValue * 25);
                    }
                    break;
                // Acknowledgement for step 11 of 15. It pairs with the 0xE5 data reply.
                case 0xE4:
                    //读均衡开启压差设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                // The reply is a single byte, multiplied by 25 and stored in the sixth config of
                // BmsCfgs[2]. Example: byte 2 gives 50.
                case 0xE5:
                    //写均衡开启压差设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        byte protectionDelayValue = bts[iCount++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(protectionDelayValue * 25);
                    }
                    break;
                // Acknowledgement for step 13 of 15. It pairs with the 0xA0 data reply.
                case 0xA8:
                    //读单体NTC过温保护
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                // Two two-byte values fill the third and fourth configs of BmsCfgs[3]. 0xB6 fills
                // the first two, so the group needs both replies to be complete.
                case 0xA0:
                    //写单体NTC过温保护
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;

                        // The first value is divided by 1000 before storing, so 1500 becomes 1.5.
                        // The second value is stored raw.
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(warnningValue / 1000d);

                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(protectValue);
                    }
                    break;
                // Acknowledgement for step 12 of 15. It pairs with the 0xB6 data reply.
                case 0xB5:
                    //写NTC设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                // Same two-value layout as 0xA0, written to the first two configs of BmsCfgs[3].
                case 0xB6:
                    //读NTC设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(warnningValue / 1000d);

                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(protectValue);
                    }
                    break;
                // Acknowledgement for step 8 of 15. It pairs with the 0xAF data reply.
                case 0xAE:
                    //读SOC保护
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;

                // Five bytes fill BmsCfgs[1]: a value divided by 1000, a raw value, and a delay
                // byte stored without a multiplier.
                case 0xAF:
                    //写SOC保护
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;

                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(warnningValue / 1000d);
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(protectValue);
                        byte protectionDelayValue = bts[iCount++];
                        // Unlike the other delay bytes, this one is passed through unscaled, so
                        // byte 30 is stored as 30.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(protectionDelayValue);
                    }
                    break;
                // Acknowledgement for step 14 of 15. It pairs with the 0xE1 data reply.
                case 0xE0:
                    //读全局温度计算系数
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                // Same seven-byte enable plus three-value layout as 0xDF's first half, with the
                // divide by 10 and minus 273 conversion, written into FormCfg2[4].
                case 0xE1:
                    //写全局温度计算系数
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnningValue / 10d, 2) - 273).ToString("F2"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protectValue / 10d, 2) - 273).ToString("F2"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10d, 2) - 273).ToString("F2"));
                    }
                    break;
                // Last step of the sequence. ShowExecuting is cleared on every reply, not only on
                // error, and ReadStatu is emptied instead of showing a step number.
                case 0xE6:
                    //接收短路恢复指令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The busy state ends before the outcome is known, so the error task below
                        // only needs to flash ShowErr.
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
                // Final read-back. It clears the progress text, then parses thirteen bytes for
                // FormCfg2[6] and FormCfg2[5].
                case 0xE7:
                    //写短路恢复指令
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
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        // Here the enable byte belongs to FormCfg2[6], the first block, and
                        // FormCfg2[5] copies it. The first block goes to the higher index.
                        BmsInstance.FormCfg2[6].IsEnable = bts[iCount++] == 0 ? false : true;
                        ushort warnningValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnningValue / 10d, 2) - 273).ToString("F2"));
                        ushort protectValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protectValue / 10d, 2) - 273).ToString("F2"));
                        ushort protectionRecoveryValue = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10d, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort warnningValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnningValue2 / 10d, 2) - 273).ToString("F2"));
                        ushort protectValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protectValue2 / 10d, 2) - 273).ToString("F2"));
                        ushort protectionRecoveryValue2 = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue2 / 10d, 2) - 273).ToString("F2"));
                    }
                    break;

                // Three two-byte values are multiplied by 10 and written into the first three
                // configs of SystemCfgs[5], then success is shown for one second. A nonzero num is
                // not checked here.
                case 0xA6:
                    //写主机设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        ushort constantHighdifferenceVoltageDifferenceThreshold = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        // SetValue is a property here, not the method used on BmsCfgs. Example:
                        // 0x00 0x32 gives 50, assigned as 500.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = constantHighdifferenceVoltageDifferenceThreshold * 10;
                        ushort constantLowdifferenceVoltageDifferenceThreshold = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = constantLowdifferenceVoltageDifferenceThreshold * 10;
                        ushort constantCurrentDifferenceThreshold = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = constantCurrentDifferenceThreshold * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single two-byte value is assigned unscaled to SystemCfgs[3].Configs[0],
                // followed by the one-second success flag.
                case 0xED:
                    //写系统设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        ushort constantchargingCurrentThreshold = (ushort)((bts[iCount++] << 8) + bts[iCount++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = constantchargingCurrentThreshold;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol setting reply. Exactly three bytes give the CAN code, the RS485 code
                // and the mode. Any other length resets all three settings to -1.
                case 0xEB:
                    //读系统设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bts = _rpack.Bytes;
                        int iCount = 0;
                        // The length must be exactly 3, so a longer frame with valid leading bytes
                        // is still treated as unknown.
                        if (bts.Length == 3)
                        {

                            byte iCanProtocolCode = bts[iCount++];
                            byte iRS485ProtocolCode = bts[iCount++];
                            BmsInstance.ProtocolSetting.Mode = bts[iCount++];
                            // The code is turned into a list index. If several entries share the
                            // code, the last one wins. If none match, CanProtocol keeps its
                            // earlier value.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == iCanProtocolCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            // Same lookup for RS485. An unmatched code leaves RS485Protocol
                            // unchanged, while Mode was already set from the third byte.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == iRS485ProtocolCode)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            // -1 marks all three settings as unknown, for example after a reply of
                            // the wrong length.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Replies to the sub-commands built by C_0xFFH. A sub-command is handled only when
                // num is 0 and the payload is not empty, and the first payload byte selects the
                // handler.
                case 0xFF:
                    //其他命令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A failed reply (nonzero num) or an empty one is dropped silently here,
                        // with no error flag, unlike the default branch.
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var bts = _rpack.Bytes;
                            // The payload's first byte names the sub-command. Each case below
                            // reads its own fixed offsets after it.
                            switch (bts[0])
                            {
                                // Success requires more than 25 bytes whose first 25 equal the
                                // fixed table below. A 25-byte or shorter reply shows neither
                                // success nor error.
                                case 0xE5:
                                    //恢复出厂设置
                                    if (bts.Length > 25)
                                    {
                                        byte[] FMRTW = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                        // Take(25) compares exactly the first 25 bytes with the
                                        // table. Any single differing byte shows the two-second
                                        // error flag.
                                        if (bts.Take(25).SequenceEqual(FMRTW))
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
                                    break;
                                // Sets the status text of the lock config made in
                                // GenSystemSettingPack. Byte 1 equal to 1 gives "Enable" and any
                                // other value gives "Disable". The payload needs at least two
                                // bytes.
                                case 0xE8:
                                    //写通讯防盗使能和开关设置
                                    var mosStatusConfig = GlobalMaster.GetSystemConfig("CommlockEnableEnabledStatus");
                                    // If no config with this key exists, GetSystemConfig's result
                                    // is used as it comes, so the pack must have been created
                                    // first.
                                    mosStatusConfig.SetStrValue = bts[1] == 1 ? "Enable" : "Disable";
                                    break;
                                // Reads the anti-theft threshold and two states. The payload needs
                                // at least five bytes.
                                case 0xEF:
                                    // The threshold is big-endian, so 0x01 0x2C gives 300. C_0xFFH
                                    // later sends it back in the 0xEE frame.
                                    CommunicationAntiTheftThreshold = (bts[1] << 8) + bts[2];
                                    CommunicationAntiTheftEnableState = bts[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = bts[4] == 1 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // Any other sub-command with a six-byte payload is passed to
                                    // Jiami, and the result becomes RandomChar, which C_0xFFH
                                    // appends to the 0xEC and 0xED frames.
                                    if (bts.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(bts).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                // Codes without a branch are treated as generic acknowledgements: a nonzero num
                // shows the error for two seconds, zero shows success for one second. A null
                // payload shows nothing.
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

        /// <summary>
        /// Builds a 0xFF command frame whose first payload byte is the sub-command. Some
        /// sub-commands get extra data appended, and GenCommand frames the result for
        /// BmsInstance.Adr.
        /// </summary>
        public override dynamic C_0xFFH(dynamic data)
        {
            SendPack pck = new SendPack();
            byte cmd = 0xFF;
            byte[] dt = new byte[] { };
            // The dynamic argument is cast to byte, so callers pass values from 0 to 255. The
            // value 231 from the settings pack becomes 0xE7.
            switch ((byte)data)
            {
                // These two append RandomChar, so they rely on an earlier six-byte 0xFF reply
                // having set it. The frame is the sub-command byte followed by the RandomChar
                // bytes.
                case 0xEC://恢复出厂设置密钥
                case 0xED://开启通讯防盗使能
                    dt = new byte[] { (byte)data };
                    dt = dt.Concat(RandomChar).ToArray();
                    break;
                // Appends the threshold last parsed from a 0xEF reply, in the byte form returned
                // by Int2ByteArray.
                case 0xEE://写入目标值
                    dt = new byte[] { (byte)data };
                    dt = dt.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();
                    break;
                // These sub-commands, like the default case, carry only the one sub-command byte.
                case 0xE7://读取通讯防盗使能和开关设置
                case 0xE8://写通讯防盗使能和开关设置
                    dt = new byte[] { (byte)data };
                    break;
                default:
                    dt = new byte[] { (byte)data };
                    break;
            }
            // The frame is built with the fixed command byte 0xFF, and Cmd is set to the same
            // value.
            byte[] bt = GenCommand(dt, BmsInstance.Adr, cmd);
            pck.Command = bt;
            pck.Cmd = cmd;
            return pck;
        }

        /// <summary>
        /// Parses the 0x42 payload into a one-pack PACKAnalog. It returns null on any exception, or
        /// when the cell count is above 32. When infoLen is 4 or less, packs[0] is left null.
        /// </summary>
        public PACKAnalog PACKAnalog(bool isBS, byte[] bytes, byte adr, int infoLen)
        {
            PACKAnalog analog = new PACKAnalog();
            try
            {
                analog.pkCount = 1;
                analog.pkCount = 1;
                // The first two payload bytes are not part of the pack data. Parsing starts at the
                // copy made from offset 2.
                byte second = bytes[1];
                analog.packs = new PACKAnalogData[analog.pkCount];
                // A payload shorter than two bytes gives a negative array size. That throws, and
                // the outer catch returns null.
                byte[] newBytes = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, newBytes, 0, newBytes.Length);
                // With pkCount 1, batLen is the whole remaining length.
                int batLen = newBytes.Length / analog.pkCount;
                int iCount = 0;
                for (int d = 0; d < analog.pkCount; d++)
                {
                    // For broadcast address 0xFF the slot follows the loop counter. Otherwise it
                    // is 0. With one pack both give 0.
                    int j = adr == 0xFF ? d : 0;
                    //len只有4的是只写从机，报文格式不一样，只写了前两位和后两位
                    if (infoLen > 4)
                    {
                        // Layout after the two skipped bytes: cell count, two bytes per cell,
                        // sensor count, two bytes per sensor, current, total, remaining, one
                        // skipped byte, full, cycles, design capacity, SOC, then optional SOH,
                        // independent voltage and current.
                        try
                        {
                            int iSingleBMSVoltageNum = newBytes[iCount++];
                            // More than 32 cells is rejected as a bad frame, and the caller counts
                            // it as a length error.
                            if (iSingleBMSVoltageNum > 32)
                            {
                                return null;
                            }
                            analog.packs[j] = new PACKAnalogData();
                            analog.packs[j].BatteryNum = iSingleBMSVoltageNum;
                            analog.packs[j].SingleBatteryVoltages = new double[iSingleBMSVoltageNum];
                            for (int i = 0; i < iSingleBMSVoltageNum; i++)
                            {
                                ushort temp = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                                analog.packs[j].SingleBatteryVoltages[i] = temp;
                            }
                            // The sensor count is not bounded. A count larger than the data left
                            // runs past the end, and the inner catch returns null.
                            int iTemperatureNum = newBytes[iCount++];
                            analog.packs[j].TemperatureNum = iTemperatureNum;
                            analog.packs[j].Temperatures = new ushort[iTemperatureNum];
                            for (int i = 0; i < iTemperatureNum; i++)
                            {
                                ushort temp = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                                analog.packs[j].Temperatures[i] = temp;
                            }
                            // The current is signed, so 0xFF 0x9C gives -100. The caller divides
                            // it by 100.
                            short PackCurrent = (short)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                            analog.packs[j].PackCurrent = PackCurrent;

                            ushort PackAllVoltage = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                            analog.packs[j].PackAllVoltage = PackAllVoltage;

                            // The capacity is scaled by 10, so 0x01 0xF4 gives 5000.
                            int RemainingCapacity = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                            RemainingCapacity *= 10;
                            analog.packs[j].PackRemainingCapacity = RemainingCapacity;

                            // Skips one byte between remaining and full capacity without reading
                            // it.
                            iCount++;

                            // The full capacity uses the same times-10 scaling as the remaining
                            // capacity.
                            int FullCapacity = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                            FullCapacity *= 10;
                            analog.packs[j].PackFullyCapacity = FullCapacity;


                            ushort Cycles = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                            analog.packs[j].Cycles = Cycles;


                            // The design capacity is also multiplied by 10. It is needed below
                            // only to decide whether the SOH byte is used.
                            double DesignCapacity = (newBytes[iCount++] << 8) + newBytes[iCount++];
                            DesignCapacity *= 10;
                            analog.packs[j].PackDesignCapacity = DesignCapacity;

                            // The SOC byte is clamped to 100, so 0xFA becomes 100. Values from 0
                            // to 100 pass unchanged.
                            byte tempSOC = newBytes[iCount++];
                            if (tempSOC > 100)
                            {
                                tempSOC = 100;
                            }
                            ushort SOC = tempSOC;
                            analog.packs[j].SOC = SOC;

                            // The trailing fields are optional. Each is read only when enough
                            // bytes remain, so shorter frames from older firmware still parse, and
                            // missing fields keep their defaults.
                            if (newBytes.Count() >= iCount + 1)
                            {
                                double SOH = 0;
                                byte sohByte = newBytes[iCount++];
                                // The SOH byte is always consumed, but its value is used only when
                                // the design capacity is nonzero; otherwise SOH stays 0.
                                if (DesignCapacity != 0)
                                {
                                    SOH = sohByte;
                                }
                                analog.packs[j].SOH = SOH;
                            }
                            // The independent voltage needs two more bytes. If only one is left,
                            // neither it nor the current is read.
                            if (newBytes.Count() >= iCount + 2)
                            {
                                ushort IndependentVoltage = (ushort)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                                analog.packs[j].IndependentVoltage = IndependentVoltage;
                            }
                            if (newBytes.Count() >= iCount + 2)
                            {
                                // Signed like the pack current, so the caller's divide by 100
                                // keeps the sign.
                                short IndependentCurrent = (short)((newBytes[iCount++] << 8) + newBytes[iCount++]);
                                analog.packs[j].IndependentCurrent = IndependentCurrent;
                            }
                        }
                        catch (Exception)
                        {
                            // Any index error inside the pack block makes the whole frame count as
                            // invalid instead of half-filled.
                            return null;
                        }
                    }
                    // Advances iCount to the start of pack j. With pkCount fixed at 1 and j equal
                    // to 0, the bound batLen * j is 0 and the loop body does not run.
                    while (iCount < batLen * j)
                    {
                        iCount++;
                    }
                }
            }
            catch
            {
                // Errors outside the pack block, such as a payload shorter than two bytes, also
                // give null.
                return null;
            }

            return analog;
        }
    }
}
