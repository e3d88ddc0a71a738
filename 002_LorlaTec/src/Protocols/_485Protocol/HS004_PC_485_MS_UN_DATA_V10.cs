/*
 * Decodes each reply from a battery management unit on the RS-485 link, picks a branch from the
 * reply's command byte, and writes the decoded values into BmsInstance: live pack readings and
 * alarms, protocol lists, network and wireless pages, stored board records, and protection
 * thresholds. Most branches call GlobalMaster.RestoreStatus first. They then walk the payload with
 * a running index, reading multi-byte fields high byte first. Raw fields are scaled: millivolts to
 * volts, centiamps to amps, tenths of kelvin offset by 2730 to Celsius, and delay bytes multiplied
 * by 100 or 25. Rows bound to the UI are rebuilt through DispatcherHelper. Short-lived success,
 * error and unsupported flags are raised and cleared on background tasks. The threshold replies
 * also report progress of a fifteen-step read or write through ReadStatu.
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class HS004_PC_485_MS_UN_DATA_V10 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The 0x64, 0x66 and 0x67 branches below write straight into SystemCfgs[8] through
            // SystemCfgs[11]. Those fixed indexes depend on the page layout this call returns, so
            // a change here must keep those positions.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// OT030_XH_485_HS004_V10 builds on this protocol with the BMS it serves.
        /// </summary>
        public HS004_PC_485_MS_UN_DATA_V10(BMS bms)
        {
        }

        /// <summary>
        /// 数据解析
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each of these four actions sets a flag, blocks its thread with Thread.Sleep, and
            // then clears the flag. For that reason the branches below always start them with
            // Task.Factory.StartNew instead of calling them inline. Called inline, they would
            // stall parsing for one or two seconds. This one holds ShowSuccess for one second.
            Action showSuccess = () =>
            {
                BmsInstance.ShowSuccess = true;
                Thread.Sleep(1000);
                BmsInstance.ShowSuccess = false;
            };
            // Holds ShowErr for two seconds. It is used for rejected replies, replies whose num
            // field is non-zero, and unknown sub-commands.
            Action showError = () =>
            {
                BmsInstance.ShowErr = true;
                Thread.Sleep(2000);
                BmsInstance.ShowErr = false;
            };
            // Holds ShowUnSup for two seconds. It is used when a reply's status byte says the
            // device lacks the requested feature: status 0 for 0x64 and 0x66, bytes[5] == 1 for
            // 0x67.
            Action showUnsupported = () =>
            {
                BmsInstance.ShowUnSup = true;
                Thread.Sleep(2000);
                BmsInstance.ShowUnSup = false;
            };
            // Clears ShowExecuting before raising ShowErr, so the busy indicator of a staged
            // threshold read or write ends when the error appears. The step replies use this
            // variant because they arrive while ShowExecuting is still set.
            Action showExecutingError = () =>
            {
                BmsInstance.ShowExecuting = false;
                BmsInstance.ShowErr = true;
                Thread.Sleep(2000);
                BmsInstance.ShowErr = false;
            };

            // The branch is chosen by the reply's command byte. Almost every branch first checks
            // that Bytes is not null, and does nothing, not even RestoreStatus, when it is. Where
            // a branch reads fixed offsets without a length check, the payload must be long
            // enough, or the index exception leaves AnalyseData.
            switch (_rpack.cmd)
            {
                case 0X00:
                    // A reply shorter than 20 bytes is ignored entirely, including the status
                    // restore. A longer one is decoded as ASCII over its whole length, not only
                    // the first 20 bytes. Then NULs and spaces are stripped before the text is
                    // stored in OldProtocol.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    // The first payload byte is the number of packs. Zero skips initialisation and
                    // leaves the connection counters as they were.
                    if (_rpack.Bytes != null && _rpack.Bytes[0] > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These TaskManager arrays are indexed with the serial view model's
                        // SelectPack as it is, without the minus one that MonitoringData uses
                        // below. The communication counter and the timeout counter are reset for
                        // that slot, and Analysed tells TaskManager that a reply was consumed.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The pack parser receives the raw payload, a flag that is true when the
                        // first PACKCOMMAND byte is 0xFF, the address and InfoLen. A null first
                        // pack is treated as a length failure in the else branch further down.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            var pack = analog.packs[0];
                            // The cells are summed on the same raw scale as PackAllVoltage, as a
                            // plausibility check on the frame.
                            double cellVoltageSum = 0d;
                            foreach (double cellVoltage in pack.SingleBatteryVoltages)
                            {
                                cellVoltageSum += cellVoltage;
                            }
                            // The frame is accepted only if the cell sum lies within 20% of the
                            // reported total. For example, a PackAllVoltage of 52000 allows sums
                            // from 41600 to 62400, so sixteen cells at 3250 (sum 52000) pass. The
                            // same cells with a total of 40000 would fail, because 52000 is
                            // greater than 48000.
                            if (cellVoltageSum < pack.PackAllVoltage * 0.8 || cellVoltageSum > pack.PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame bumps errIndex. The break then leaves the whole
                                // switch, so no monitoring field, pack state or status restore is
                                // touched for this reply.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            // SelectPack counts packs from 1, so pack 1 lives at
                            // MonitoringData[0]. These scalar fields are written on the receiving
                            // thread. Only the bound collections below go through the dispatcher.
                            var monitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The voltage is in millivolts and becomes volts (52000 gives 52.0).
                            // The current is in hundredths of an amp (1250 gives 12.5 A). Its sign
                            // is later read by 0x44 to tell charging from discharging.
                            monitoringData.AllVoltage = pack.PackAllVoltage / 1000d;
                            monitoringData.SelectCurrent = pack.PackCurrent / 100d;
                            monitoringData.SelectSOH = pack.SOH;
                            monitoringData.SelectSOC = pack.SOC;
                            monitoringData.Cycles = pack.Cycles;
                            monitoringData.RemainingCapacity = pack.PackRemainingCapacity;
                            monitoringData.FullCapacity = pack.PackFullyCapacity;
                            // The cell rows are skipped when BatteryNum is zero. That also keeps
                            // the Max and Min calls below from running on an empty set.
                            if (pack.BatteryNum > 0)
                            {
                                // SingleBatteries is a bound ObservableCollection, so it is
                                // rebuilt on the UI thread. The lambda looks up MonitoringData
                                // again when it runs, but it captures pack, so it uses this
                                // frame's voltages even if it runs later.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var data = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    // Alarm and balance flags are written by 0x44 into the
                                    // existing rows. They are collected here before Clear so that
                                    // the rebuild does not wipe them until the next 0x44 arrives.
                                    if (data.SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage battery in data.SingleBatteries)
                                        {
                                            alarms.Add(battery.Alarm);
                                            balanced.Add(battery.IsBalanced);
                                        }
                                        data.SingleBatteries.Clear();
                                        // Old flags are reused by position only when the old list
                                        // had at least BatteryNum rows. Otherwise every new row
                                        // gets the default alarm and false. For example, 16 old
                                        // rows and 16 new cells keep their flags, but 15 old rows
                                        // and 16 new cells reset all 16. The final false argument
                                        // is passed on every rebuilt row.
                                        for (int i = 0; i < pack.BatteryNum; i++)
                                        {
                                            data.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.SingleBatteryVoltages[i],
                                                pack.BatteryNum <= alarms.Count ? alarms[i] : default(PACKData.AlarmEnum),
                                                pack.BatteryNum <= balanced.Count ? balanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // With no earlier rows there are no flags to keep, so the
                                        // shorter constructor is used for each row.
                                        data.SingleBatteries.Clear();
                                        for (int i = 0; i < pack.BatteryNum; i++)
                                        {
                                            data.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // These values are computed on the receiving thread from the raw
                                // array, not from the rows queued above. The indexes are 1-based
                                // and point to the first match. For example, cells 3300, 3280 and
                                // 3310 give a maximum of 3310 at index 3, a minimum of 3280 at
                                // index 2, and a difference of 30.
                                monitoringData.MaxSingleBatteryVoltage = pack.SingleBatteryVoltages.Max();
                                monitoringData.MinSingleBatteryVoltage = pack.SingleBatteryVoltages.Min();
                                monitoringData.MaxSingleIndex = Array.IndexOf(pack.SingleBatteryVoltages, monitoringData.MaxSingleBatteryVoltage) + 1;
                                monitoringData.MinSingleIndex = Array.IndexOf(pack.SingleBatteryVoltages, monitoringData.MinSingleBatteryVoltage) + 1;
                                monitoringData.VoltageDifference = monitoringData.MaxSingleBatteryVoltage - monitoringData.MinSingleBatteryVoltage;
                            }
                            if (pack.TemperatureNum > 0)
                            {
                                // Temperature rows are rebuilt on the UI thread in the same way as
                                // the cell rows. Existing alarm flags are collected first, because
                                // 0x44 writes them into these rows.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var data = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    ObservableCollection<PACKData.AlarmEnum> alarms = null;
                                    // Unlike the cell rows, old temperature alarms are kept per
                                    // index whenever i < alarms.Count, even if the old list was
                                    // shorter than the new one. Extra rows get the default alarm.
                                    if (data.Temperatures.Count > 0)
                                    {
                                        alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo temperatureInfo in data.Temperatures)
                                        {
                                            alarms.Add(temperatureInfo.Alarm);
                                        }
                                    }
                                    data.Temperatures.Clear();
                                    for (int i = 0; i < pack.TemperatureNum; i++)
                                    {
                                        string header;
                                        // All sensors except the last two get a numbered header.
                                        // The second to last is the MOS sensor and the last is the
                                        // environment sensor. With TemperatureNum 6, rows 1 to 4
                                        // are numbered, then MOS, then environment. With
                                        // TemperatureNum 1, the single row matches neither of the
                                        // first two tests and is labelled as environment.
                                        if (i < pack.TemperatureNum - 2)
                                        {
                                            header = ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString();
                                        }
                                        else if (i == pack.TemperatureNum - 2)
                                        {
                                            header = ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader");
                                        }
                                        else
                                        {
                                            header = ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader");
                                        }
                                        // Raw readings are tenths of a kelvin offset by 2730,
                                        // rounded to one decimal. For example, 2980 gives (2980 -
                                        // 2730) * 0.1 = 25.0 °C, and 2700 gives -3.0 °C.
                                        double temperature = Math.Round((pack.Temperatures[i] - 2730) * 0.1, 1);
                                        if (alarms != null)
                                        {
                                            data.Temperatures.Add(new TemperatureInfo(header, temperature, i < alarms.Count ? alarms[i] : default(PACKData.AlarmEnum)));
                                        }
                                        else
                                        {
                                            data.Temperatures.Add(new TemperatureInfo(header, temperature));
                                        }
                                    }
                                });
                            }
                            // The selected pack's object becomes the current one for the
                            // monitoring view, and the status is restored only after a frame has
                            // been accepted.
                            BmsInstance.CurrentMonitoringData = monitoringData;
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This branch handles a frame whose first pack could not be built.
                            // Like the voltage check, it logs only when logging is enabled in
                            // SysConfig and always bumps errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm decode is wrapped so that any exception, including index
                        // errors from a short payload, is logged and counted in errIndex instead
                        // of leaving AnalyseData.
                        try
                        {
                            // The parser receives the same arguments as the 0x42 parser: payload,
                            // the 0xFF flag, address and InfoLen.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                var pack = alarms.packs[0];
                                var monitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // The pack's whole-voltage alarm value is stored as received,
                                // before the per-row updates.
                                BmsInstance.VAlarm = pack.PACKAllVoltage;
                                // The two equalisation state bytes are expanded by
                                // BalancedStatus2Array. Entry i of its result is paired with cell
                                // row i in the loop below.
                                bool[] balancedStates = BalancedStatus2Array(new byte[] { pack.EqualisationStates1, pack.EqualisationStates2 });
                                // Alarms are applied only when the row count built by the last
                                // 0x42 equals the alarm count. If 0x44 arrives before any 0x42, or
                                // after the cell count changed, the rows stay untouched until the
                                // counts agree again.
                                if (pack.SingleBatteryAlarms != null && monitoringData.SingleBatteries.Count == pack.SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < pack.SingleBatteryAlarms.Length; i++)
                                    {
                                        monitoringData.SingleBatteries[i].Alarm = pack.SingleBatteryAlarms[i];
                                        monitoringData.SingleBatteries[i].IsBalanced = balancedStates[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are applied only
                                // when the row count matches exactly, and are otherwise skipped
                                // silently.
                                if (pack.TemperatureAlarms != null && monitoringData.Temperatures.Count == pack.TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < pack.TemperatureAlarms.Length; i++)
                                    {
                                        monitoringData.Temperatures[i].Alarm = pack.TemperatureAlarms[i];
                                    }
                                }
                                // Bit 0x80 of the second protection byte marks full charge. The
                                // instruction byte carries the following flags: 0x01 limit active,
                                // 0x02 charge MOS, 0x04 discharge MOS, 0x20 AC input and 0x80
                                // heater.
                                BmsInstance.PackStates.FullyCharge = (pack.ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((pack.InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pack.InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((pack.InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (pack.InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (pack.InstructionsStates & 0x01) == 0x01;
                                // The charge and discharge flags come from the sign of the current
                                // decoded by the last 0x42. A current of exactly zero sets both to
                                // false.
                                BmsInstance.PackStates.NomalChargeCurrent = monitoringData.SelectCurrent > 0d;
                                BmsInstance.PackStates.NomalDisChargeCurrent = monitoringData.SelectCurrent < 0d;
                                // In the control byte, 0x20 and 0x10 are inverted: a clear bit
                                // means the LED alarm or the limit is enabled. Bit 0x01 is direct:
                                // a set bit enables the beep alarm.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((pack.ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((pack.ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning text is kept per pack in 0-based
                                // arrays. The selected pack's entries are then copied to the
                                // Current properties shown in the view.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.ProtectStates1, pack.ProtectStates2, pack.InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.AlarmStates1, pack.AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus lets only the first alarm reply after it is set
                                // copy bit 0x08 of the control byte into config 0x99_0809. The
                                // value is true when the bit is clear. Later replies leave that
                                // config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pack.ControlStates & 0x08) != 0x08;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        // The payload layout is: CAN protocol count, that many serial bytes,
                        // RS-485 count, then that many serial bytes. For example, 02 01 03 01 05
                        // gives CAN serials 1 and 3 and RS-485 serial 5. Entries are appended to
                        // the existing lists; nothing here empties them first.
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        byte canCount = bytes[index++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                        byte rs485Count = bytes[index++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The count byte must equal PACKCOMMAND[2], or the whole reply is ignored.
                        // PACKCOMMAND[1] == 1 selects the RS-485 list and any other value selects
                        // the CAN list. A PACKCOMMAND[0] of zero means the names are plain ASCII.
                        byte count = bytes[index++];
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocols = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                byte protocolNumber = bytes[index++];
                                string protocolName = "";
                                if (isAscii)
                                {
                                    // Each entry is a serial byte followed by a name that ends at
                                    // a NUL byte. Reading also stops at the end of the payload, so
                                    // a final name without a terminator is still taken whole.
                                    while (index < bytes.Length)
                                    {
                                        string character = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += character;
                                    }
                                }
                                else
                                {
                                    // Non-ASCII names are collected as raw bytes up to the NUL, so
                                    // that the encoding can be chosen afterwards.
                                    List<byte> nameBytes = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        byte value = bytes[index++];
                                        if (value == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(value);
                                    }
                                    // The hex text starts with "E" exactly when the first name
                                    // byte is 0xE0 to 0xEF, which is the lead byte of a three-byte
                                    // UTF-8 sequence. Such names are decoded as UTF-8 and all
                                    // others as GB2312. An empty name produces empty hex text and
                                    // so takes the GB2312 path, which yields an empty string.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are attached only to items that 0x60 has already added
                                // with a matching serial. Names for unknown serials are dropped,
                                // so 0x60 has to be answered before 0x61 can show any names.
                                ProtocolItem protocol = protocols.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A valid reply has exactly two bytes: the active CAN serial, then the
                        // active RS-485 serial. Each serial is turned into its position in the
                        // matching list. If a serial is not found, that property keeps its
                        // previous value.
                        if (bytes.Length == 2)
                        {
                            byte canSerial = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both outcomes. Any payload length other than 2
                            // marks both protocols as unknown with -1.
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
                    if (_rpack.Bytes != null)
                    {
                        // The link counters are reset and Analysed is set before the result is
                        // checked, so even a rejected reply counts as an answer from the selected
                        // pack.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero num means the request was refused. The error flag is shown
                        // and the payload is not read.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showError);
                            break;
                        }
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The first byte is a status: 1 means data follows, 0 means unsupported,
                        // and any other value is an error.
                        byte status = bytes[index++];
                        if (status == 1)
                        {
                            string stateText;
                            // The connection state byte picks a localised label. Values above 4
                            // show the literal text "Unknown".
                            switch (bytes[index++])
                            {
                                case 0:
                                    stateText = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 1:
                                    stateText = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 2:
                                    stateText = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 3:
                                    stateText = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 4:
                                    stateText = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    stateText = "Unknown";
                                    break;
                            }
                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = stateText;
                            // The six bytes after the state are shown as uppercase hex without
                            // separators. For example, 01 02 0A 0B 0C 0D becomes 01020A0B0C0D.
                            byte[] mac = new byte[6];
                            Array.Copy(_rpack.Bytes, index, mac, 0, 6);
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = BitConverter.ToString(mac).Replace("-", "");
                            index += 6;
                            // The rest of the payload consists of length-prefixed ASCII fields,
                            // with one plain byte between the second and third fields. After the
                            // MAC, the index is at 8, so a length byte of 5 there takes bytes 9 to
                            // 13 and moves the index to 14. No lengths are checked against the
                            // payload size.
                            byte length = bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
                            index += length;
                            length = bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
                            index += length;
                            byte value = bytes[index++];
                            // This single byte is shown as a decimal number, not as text.
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value.ToString();
                            length = bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
                            index += length;
                            length = bytes[index++];
                            // The last field's index is not advanced, because nothing is read
                            // after it. Success is shown only after all seven entries on page 8
                            // have been filled.
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
                            Task.Factory.StartNew(showSuccess);
                        }
                        else if (status == 0)
                        {
                            Task.Factory.StartNew(showUnsupported);
                        }
                        else
                        {
                            Task.Factory.StartNew(showError);
                        }
                    }
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showError);
                            break;
                        }
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The layout is: status byte, then a length byte, then that many ASCII
                        // characters for the one entry on page 9. Status values are handled as in
                        // 0x64.
                        byte status = bytes[index++];
                        if (status == 1)
                        {
                            byte length = bytes[index++];
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
                            Task.Factory.StartNew(showSuccess);
                        }
                        else if (status == 0)
                        {
                            Task.Factory.StartNew(showUnsupported);
                        }
                        else
                        {
                            Task.Factory.StartNew(showError);
                        }
                    }
                    break;
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showError);
                            break;
                        }
                        byte[] bytes = _rpack.Bytes;
                        // bytes[5] is the result: 0 means accepted, 1 means unsupported, and
                        // anything else is an error. bytes[3] and bytes[4] form a big-endian
                        // sub-command, and bytes[8] carries its value. The payload therefore needs
                        // at least nine bytes for the 0x0F04 and 0x0F05 sub-commands.
                        if (bytes[5] == 0)
                        {
                            switch ((bytes[3] << 8) + bytes[4])
                            {
                                // Sub-command 0x0F03 only needs an acknowledgement; no page entry
                                // is written.
                                case 0x0F03:
                                    Task.Factory.StartNew(showSuccess);
                                    break;
                                case 0x0F04:
                                    // A positive bytes[8] is shown on page 10 with a " dbm*(-1)"
                                    // suffix, so 65 becomes "65 dbm*(-1)". Zero instead writes an
                                    // error message into the same entry and shows the error flag.
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(showSuccess);
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(showError);
                                    }
                                    break;
                                case 0x0F05:
                                    // This is the same rule as 0x0F04, but it fills page 11. On
                                    // zero it builds its error text from the SSID label instead of
                                    // the Bluetooth name label.
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(showSuccess);
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(showError);
                                    }
                                    break;
                                default:
                                    Task.Factory.StartNew(showError);
                                    break;
                            }
                        }
                        else if (bytes[5] == 1)
                        {
                            Task.Factory.StartNew(showUnsupported);
                        }
                        else
                        {
                            Task.Factory.StartNew(showError);
                        }
                    }
                    break;
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // C# evaluates the operands from left to right, so the first byte is the
                        // high byte. For example, 0x01 0x2C gives 300.
                        ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(showSuccess);
                    }
                    break;
                case 0xa1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records and stops the board
                        // record read.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            // The year is stored as an offset from 2000. The other fields are
                            // written without zero padding, unlike 0xB1, so a value of 5 appears
                            // as "5" rather than "05".
                            string time = (bytes[index++] + 2000).ToString();
                            time += "-";
                            time += bytes[index++].ToString();
                            time += "-";
                            time += bytes[index++].ToString();
                            time += " ";
                            time += bytes[index++].ToString();
                            time += ":";
                            time += bytes[index++].ToString();
                            time += ":";
                            time += bytes[index++].ToString();
                            data.DataTime = time;
                            // Records are numbered in arrival order from the current BoardData
                            // count. The Add itself is queued to the UI thread below, so the count
                            // read here does not yet include records still waiting in that queue.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // The layout is a cell count followed by that many big-endian
                            // millivolt values, which are kept raw. Then comes a temperature count
                            // followed by that many big-endian raw temperatures.
                            int cellCount = bytes[index++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
                            }
                            int temperatureCount = bytes[index++];
                            for (int i = 0; i < temperatureCount; i++)
                            {
                                // Temperatures use the same offset as the live reading, but are
                                // not rounded. For example, 2985 gives 25.5.
                                double temperature = ((ushort)((bytes[index++] << 8) + bytes[index++]) - 2730) / 10d;
                                data.Temperatures.Add(temperature);
                            }
                            // Current is read as signed, so 0xFF38 gives -200, which is -2.00 A.
                            // Total voltage is in millivolts, and both capacities are stored
                            // multiplied by 10.
                            data.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100d;
                            data.TotalVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]) / 1000d;
                            data.RemainingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
                            data.FullCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
                            // SOC is rounded to a whole percent and clamped to the range 0 to 100,
                            // so an out-of-range ratio cannot leave that range.
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100d, 0);
                            if (soc > 100d)
                            {
                                soc = 100d;
                            }
                            if (soc < 0d)
                            {
                                soc = 0d;
                            }
                            data.SOC = soc;
                            // The five status bytes feed the same text builders that 0x44 uses.
                            byte protectStates1 = bytes[index++];
                            byte protectStates2 = bytes[index++];
                            byte errStates = bytes[index++];
                            byte alarmStates1 = bytes[index++];
                            byte alarmStates2 = bytes[index++];
                            byte instructionsStates = 0;
                            // The instruction byte is optional at the end of a record. When it is
                            // missing, zero is passed, so GetProtectStr sees no instruction bits.
                            if (bytes.Count() >= index + 1)
                            {
                                instructionsStates = bytes[index++];
                            }
                            // A record with zero cells makes Max throw. The catch below then ends
                            // the record read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(errStates);
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                            // A column layout sized to this record's cell and temperature counts
                            // is requested while isGenedSaveRecordsCloumn is false. That flag is
                            // not changed here.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the record is added on the UI
                            // thread, and the table is then asked to scroll to the last row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding failure, such as a record shorter than its counts
                            // imply, stops the record read instead of adding a partial record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        // The payload holds six bytes: year offset from 2000, month, day, hour,
                        // minute and second. The fields after the year are zero-padded to two
                        // digits.
                        string time = (bytes[0] + 2000).ToString();
                        time += "-";
                        time += bytes[1].ToString("D2");
                        time += "-";
                        time += bytes[2].ToString("D2");
                        time += " ";
                        time += bytes[3].ToString("D2");
                        time += ":";
                        time += bytes[4].ToString("D2");
                        time += ":";
                        time += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(showSuccess);
                    }
                    break;
                case 0xC1:
                    // Only the first 20 bytes are taken as the software version, even when the
                    // payload is longer.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.SoftWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. Characters 0 to 19 form the BMS
                        // text and the remainder forms the pack text. For example, an InfoLen of
                        // 80 gives 40 characters: 0 to 19 for the BMS and 20 to 39 for the pack.
                        int charCount = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packInfoLength = charCount - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < charCount; i++)
                        {
                            if (i <= 19)
                            {
                                bmsInfo += Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    packInfo += Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when there are more than 20 characters. BMSInfo
                        // is always replaced, even if stripping leaves it empty.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The staged threshold transfer sends one command per step. The
                        // even-numbered "Writing" replies only move the progress text, and the
                        // matching odd-numbered replies also decode values. Step numbers do not
                        // follow command order: D0/D1 is 1, D2/D3 is 2, D6/D7 is 3, D4/D5 is 4,
                        // D8/D9 is 5, DA/DB is 6, E2/E3 is 7, AE/AF is 8, DC/DD is 9, DE/DF is 10,
                        // E4/E5 is 11, B5/B6 is 12, A8/A0 is 13, E0/E1 is 14, and E6/E7 finishes.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        // A refused step still advances the progress text, so ReadStatu reflects
                        // the last reply received, not the last one that succeeded.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xd1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The layout is: enable byte, then three big-endian millivolt values
                        // (warning, protection, recovery), then a delay byte. Voltages are shown
                        // as volts with three decimals, so 3600 becomes "3.600". The delay is
                        // multiplied by 100, so 20 becomes "2000". No length check is made, so the
                        // payload needs all nine bytes.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnning / 1000d, 3).ToString("F3"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000d, 3).ToString("F3"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000d, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xd3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply has the same nine-byte layout and scaling as 0xD1, but fills
                        // the second entry of FormCfg1.
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnning / 1000d, 3).ToString("F3"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000d, 3).ToString("F3"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000d, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xd5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This is the same layout again, for the third entry of FormCfg1, as step
                        // 4.
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnning / 1000d, 3).ToString("F3"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000d, 3).ToString("F3"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000d, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xd7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This is the fourth entry of FormCfg1, which is step 3 in the progress
                        // text.
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnning / 1000d, 3).ToString("F3"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000d, 3).ToString("F3"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000d, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xd9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The layout is an enable byte, two big-endian values and a delay byte.
                        // The two values go to the entry as received, without scaling, and the
                        // delay is multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(first);
                        ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(second);
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xda:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xdb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        // These two values are read as signed and stored as magnitudes. For
                        // example, 0xFF9C is -100 and is stored as 100. A raw 0x8000 (-32768)
                        // would make Math.Abs throw an overflow exception.
                        short first = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(first));
                        short second = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(second));
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xdc:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xdd:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Temperature thresholds are tenths of a kelvin: the raw value is divided
                        // by 10, rounded to two decimals, reduced by 273 and shown with two
                        // decimals. For example, 3231 becomes 323.1 - 273, which is "50.10". One
                        // enable byte is followed by two threshold triples, and the second triple
                        // goes to FormCfg2[2], which shares the first one's enable state.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply has the same thirteen-byte layout as 0xDD, but fills
                        // FormCfg2[1] and FormCfg2[3], with FormCfg2[3] copying FormCfg2[1]'s
                        // enable state.
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                case 0xe0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xe1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Only one threshold triple follows the enable byte here, so the payload
                        // needs seven bytes.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                case 0xe2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xe3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A signed current is stored as its magnitude in the fourth entry of
                        // BmsCfgs[2], the page that 0xDB fills. The delay byte is scaled by 25
                        // instead of 100, so 8 becomes 200.
                        short current = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(current));
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                case 0xe4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xe5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] bytes = _rpack.Bytes;
                        // The only byte is a delay scaled by 25 into the sixth entry of
                        // BmsCfgs[2].
                        byte delay = bytes[0];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                case 0xe6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This reply finishes the write sequence. The busy flag is cleared before
                        // any error is shown, which is why the plain error action is enough here,
                        // and the progress text is emptied.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showError);
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xe7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This reply finishes the read sequence in the same way as 0xE6, then
                        // decodes the last temperature block.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showError);
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The order of the entries is reversed compared with 0xDD and 0xDF. The
                        // first triple fills FormCfg2[6] and the second fills FormCfg2[5], which
                        // copies entry 6's enable state.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        ushort warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnning / 10d, 2) - 273d).ToString("F2"));
                        protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protect / 10d, 2) - 273d).ToString("F2"));
                        recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Three big-endian values are stored multiplied by 10 on system page 5.
                        // This reply is not part of the staged sequence and always shows success.
                        ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = first * 10;
                        ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = second * 10;
                        ushort third = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = third * 10;
                        Task.Factory.StartNew(showSuccess);
                    }
                    break;
                case 0xa8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xa0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The first value is in millivolts and is stored as volts. The second is
                        // stored raw. These fill the third and fourth entries of BmsCfgs[3], whose
                        // first two entries come from 0xB6.
                        ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000d);
                        ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                    }
                    break;
                case 0xae:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xaf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply holds a millivolt value stored as volts, a raw big-endian
                        // value and a raw single byte, which fill the three entries of BmsCfgs[1]
                        // in that order.
                        ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(voltage / 1000d);
                        ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                        byte lastValue = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lastValue);
                    }
                    break;
                case 0xb5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xb6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showExecutingError);
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply fills the first two entries of BmsCfgs[3] with the same
                        // voltage-then-raw layout as 0xA0.
                        ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000d);
                        ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                    }
                    break;
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A valid reply has exactly three bytes, which are stored as received: CAN
                        // protocol, RS-485 protocol and mode. Unlike 0x62, no serial-to-position
                        // lookup is done. Any other length sets all three to -1, while 0x62 sets
                        // Mode to -2.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Feedback is given only when num is zero, the payload is longer than 25
                        // bytes and it starts with 0xE5. A matching first 25 bytes shows success
                        // and a different prefix shows an error. Any other reply is silent apart
                        // from the status restore.
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                byte[] expectedPrefix = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                // The comparison uses exactly the first 25 bytes, which is the
                                // length of the fixed array above. Anything after them is ignored.
                                if (bytes.Take(25).SequenceEqual(expectedPrefix))
                                {
                                    Task.Factory.StartNew(showSuccess);
                                }
                                else
                                {
                                    Task.Factory.StartNew(showError);
                                }
                            }
                        }
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Every command not handled above is treated as a plain acknowledgement:
                        // num zero shows success and any other value shows an error.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(showError);
                        }
                        else
                        {
                            Task.Factory.StartNew(showSuccess);
                        }
                    }
                    break;
            }
        }
    }
}
