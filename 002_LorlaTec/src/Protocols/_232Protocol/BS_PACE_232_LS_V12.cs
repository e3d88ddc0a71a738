/*
 * Decodes reply frames that arrive from a battery management board over the serial link and turns
 * them into state on the shared BmsInstance model, choosing the handler by the frame's command
 * byte. AnalyseData is the only entry point: it switches on RecivePack.cmd, reads the payload in
 * Bytes as single bytes and high-byte-first 16-bit words, scales them into volts, amps, degrees or
 * delays, and writes them into MonitoringData, PackStates, FormCfg1, FormCfg2, BmsCfgs or
 * SystemCfgs. The SingleBatteries, Temperatures and BoardData collections are rebuilt or appended
 * through DispatcherHelper.CheckBeginInvokeOnUI. Parameter write and read replies move ReadStatu
 * through numbered steps out of fifteen, and a nonzero RecivePack.num shows an error flag for two
 * seconds on a background task.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;


namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LS_V12 : RS232Protocal
    {
        /// <summary>
        /// Positions in BMS.FormCfg1, FormCfg2 and SystemCfgs that the handlers fill, as BS_PACE_232_LS_V11, V13 and
        /// BS_PACE_232_LS_V10 fill them with the same replies.
        /// </summary>
        public enum ControlEnum
        {
            /// <summary>
            /// The first three members index FormCfg1 and are used by the 0xD1, 0xD3 and 0xD5
            /// replies; the 0xD7 reply fills FormCfg1[3] with a literal index instead of a member
            /// of this enum.
            /// </summary>
            V1Continued = 0,
            V1Discontinued = 1,
            TempRichedContinued = 2,
            /// <summary>
            /// Numbering restarts at zero here because these seven members index FormCfg2, not
            /// FormCfg1, so members with equal numeric values point at rows of different arrays.
            /// </summary>
            CharTemperatureHighDischarge = 0,
            CharTemperatureHighContinued = 1,
            /// <summary>
            /// The two environment rows (2 and 3) and EnvTempLowCharge (5) have no enable byte of
            /// their own in their replies; the handlers copy IsEnable from the charge-temperature
            /// row decoded from the same frame.
            /// </summary>
            EnvTempHighDischarge = 2,
            EnvTempHighContinued = 3,
            TempLowCharge = 4,
            EnvTempLowCharge = 5,
            CharTemperatureLowCharge = 6,
            /// <summary>
            /// PackRatedInfo indexes SystemCfgs, not FormCfg1 or FormCfg2; the 0xA6 reply fills
            /// Configs[0] to Configs[2] of that row.
            /// </summary>
            PackRatedInfo = 5,
        }

        /// <summary>
        /// Handles one received frame. Only the 0x44 and 0xA1 branches wrap their decoding in
        /// try/catch; every other branch assumes Bytes holds at least the fields it reads. Every
        /// branch does nothing when Bytes is null, except 0xA1, which then ends the board-record
        /// session. A few branches leave with return instead of break, which skips the code after
        /// the switch, though nothing follows it here.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Codes with no case of their own fall to default, which only reports success or
            // failure from RecivePack.num and decodes no payload.
            switch (_rpack.cmd)
            {
                // Protocol-number reply. Payloads of fewer than 20 bytes are ignored entirely, and
                // in that case RestoreStatus is not called either.
                case 0x00:
                    {
                        //协议号
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 20)
                            {
                                GlobalMaster.RestoreStatus();
                                // The whole payload, not only the first 20 bytes, is read as
                                // ASCII, and every NUL and space is removed, including ones inside
                                // the text; for example the bytes of "V 1.2" followed by NULs
                                // become "V1.2".
                                var chars = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                                BmsInstance.OldProtocol = chars;
                            }
                        }
                    }
                    break;
                // Reply to the address-setting command. Unlike most branches it never calls
                // GlobalMaster.RestoreStatus; it passes the first payload byte on and clears the
                // TaskManager counters for the selected pack.
                case 0x90:
                    {
                        //设地址预定义响应
                        if (_rpack.Bytes != null)
                        {
                            // Only Bytes[0] is read; what InitPACKS does with it is decided in
                            // that method.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // communication and TimeOutTimes are indexed by
                            // SerialConnectViewModel.SelectPack, read from a different object than
                            // the BmsInstance.SelectPack used by the analog and alarm branches.
                            // The same three TaskManager writes appear again in the 0x80 branch.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // Both counters are reset to zero for that pack only; other packs keep
                            // their values.
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                //bms模拟量
                case 0x42:
                    {
                        // Analog reply: total voltage, current, SOC, SOH, cycles, capacities, cell
                        // voltages and temperatures for the pack on screen.
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true when the first PACKCOMMAND byte is 0xFF.
                            // Only packs[0] of the result is used below, so any further packs the
                            // parser returns are not shown.
                            var bmsAnalog = PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, true, _rpack.adr, _rpack.InfoLen);



                            // A null result or an empty first pack counts as a bad frame: the else
                            // branch logs it when SysConfig.Log is on and increments
                            // TaskManager.errIndex, and nothing on screen changes.
                            if (bmsAnalog != null && bmsAnalog.packs[0] != null)
                            {
                                // Running sum of the raw cell voltages, compared with the reported
                                // pack voltage before anything is written.
                                var sumVoltage = 0.00;

                                // CurrentAdr is set before the voltage check below, so it changes
                                // even for a frame that is then discarded.
                                BmsInstance.CurrentAdr = _rpack.adr;


                                // Sums every entry of the array, without regard to BatteryNum.
                                foreach (var item in bmsAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    sumVoltage += item;
                                }

                                // Plausibility check: the sum of cell voltages must lie within 20
                                // percent of PackAllVoltage, both in the same raw units. Example:
                                // PackAllVoltage 52000 accepts sums from 41600 to 62400; sixteen
                                // cells of 3300 sum to 52800 and pass, while a frame whose cells
                                // all read zero sums to 0 and is dropped.
                                if (sumVoltage < bmsAnalog.packs[0].PackAllVoltage * 0.8 || sumVoltage > bmsAnalog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts discarded frames; it is incremented here and
                                    // in the other decode-failure paths of the 0x42 and 0x44
                                    // branches.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;

                                    // return skips all writes below, including
                                    // CurrentMonitoringData and RestoreStatus, so the screen keeps
                                    // the previous frame's values.
                                    return;
                                }






                                // All writes go to MonitoringData[SelectPack - 1], so SelectPack
                                // is 1-based and names the pack on screen; _rpack.adr only reaches
                                // CurrentAdr. Raw 52000 gives 52.000.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = bmsAnalog.packs[0].PackAllVoltage / 1000.00;
                                // The sign of the raw current is kept: raw -1250 gives -12.50, and
                                // the 0x44 branch later reads this sign to set the charge and
                                // discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = bmsAnalog.packs[0].PackCurrent / 100.00;
                                // SOH, SOC, cycles and both capacities are copied without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = (double)bmsAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = (double)bmsAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = bmsAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = (double)bmsAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = (double)bmsAnalog.packs[0].PackFullyCapacity;
                                // The cell list and the max/min statistics are only touched when
                                // the frame reports at least one cell; otherwise the previous
                                // values stay.
                                if (bmsAnalog.packs[0].BatteryNum > 0)
                                {
                                    // CheckBeginInvokeOnUI runs the lambda on the UI thread, at
                                    // once if already there and otherwise queued, so the max/min
                                    // lines after it can run before the list is rebuilt; they read
                                    // the frame's array, not the collection.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {

                                        // When a list already exists, its per-cell Alarm and
                                        // IsBalanced values, which the 0x44 reply sets, are saved
                                        // before Clear and carried into the new entries, so the
                                        // view keeps them until the next alarm frame.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {

                                            var oldAlarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                            var oldBalances = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                oldAlarms.Add(item.Alarm);
                                                oldBalances.Add(item.IsBalanced);
                                            }
                                            // The list is cleared and refilled rather than updated
                                            // in place, so each cell entry is a new object after
                                            // every analog frame.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                            // Cells are numbered from 1 in the order of
                                            // SingleBatteryVoltages.
                                            for (int i = 0; i < bmsAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // Saved flags are reused only when the new cell
                                                // count does not exceed the old one. Example: 16 old
                                                // and 16 new entries keep every flag, while 15 old
                                                // and 16 new reset all cells to Normal and not
                                                // balanced.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new Model.Monitoring.SingleBatteryVoltage(
                                                        i + 1,
                                                        bmsAnalog.packs[0].SingleBatteryVoltages[i]
                                                        , (bmsAnalog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[i] : PACKData.AlarmEnum.Normal
                                                        , (bmsAnalog.packs[0].BatteryNum <= oldBalances.Count) ? oldBalances[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill after an empty list: entries are built
                                            // with the two-argument constructor, so alarm and
                                            // balance take that constructor's defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                            for (int i = 0; i < bmsAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new Model.Monitoring.SingleBatteryVoltage(i + 1, bmsAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });




                                    // Max and Min scan the frame's whole voltage array, in the
                                    // same raw units as the cell entries.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = bmsAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = bmsAnalog.packs[0].SingleBatteryVoltages.Min();

                                    // Array.IndexOf returns the first position holding the value,
                                    // and +1 makes it a 1-based cell number, so on a tie the
                                    // lowest-numbered cell is reported. Example: [3300, 3350,
                                    // 3350, 3280] gives MaxSingleIndex 2 and MinSingleIndex 4.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(bmsAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(bmsAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                    // Spread between the highest and lowest cell; for the example
                                    // above, 3350 - 3280 = 70.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature list, rebuilt the same way as the cell list. The
                                // last two sensors of the frame are labelled as MOS and
                                // environment, and all earlier ones as numbered cell-temperature
                                // sensors.
                                if (bmsAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Temperature alarms are carried over by position whenever
                                        // that position existed before, unlike the cell list,
                                        // which needs the whole new count to fit. Example: 5 old
                                        // and 6 new entries keep the first five alarms and set the
                                        // sixth to Normal.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var oldAlarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                            // Example with TemperatureNum 6: positions 0 to 3
                                            // become sensors 1 to 4, position 4 the MOS sensor and
                                            // position 5 the environment sensor.
                                            for (int i = 0; i < bmsAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // Raw values are in tenths of a kelvin offset by
                                                // 273.0: raw 2980 gives (2980 - 2730) × 0.1 = 25.0
                                                // degrees, rounded to one decimal.
                                                if (i < bmsAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].
                                                        Temperatures.Add(new
                                                        Model.Monitoring.TemperatureInfo(
                                                            (ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString())
                                                            , Math.Round((bmsAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                            , (i < oldAlarms.Count()) ? oldAlarms[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == bmsAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Second-to-last sensor; it takes the
                                                    // MOSTemperatureHeader label with no number
                                                    // appended.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].
                                                        Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((bmsAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                        , (i < oldAlarms.Count()) ? oldAlarms[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == bmsAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    // Last sensor; it takes the ENVTemperatureHeader
                                                    // label with no number appended.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].
                                                        Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((bmsAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                        , (i < oldAlarms.Count()) ? oldAlarms[i] : PACKData.AlarmEnum.Normal));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill after an empty list: the same labels and
                                            // conversion, but built with the constructor that
                                            // takes no alarm.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                            for (int i = 0; i < bmsAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // With TemperatureNum 1, TemperatureNum - 2 is -1,
                                                // so no position matches this branch and the single
                                                // sensor is labelled as the environment sensor.
                                                if (i < bmsAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].
                                                        Temperatures.Add(new
                                                        Model.Monitoring.TemperatureInfo(
                                                            (ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString())
                                                            , Math.Round((bmsAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == bmsAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].
                                                        Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((bmsAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == bmsAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].
                                                        Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((bmsAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });

                                }



                                // CurrentMonitoringData points at the same entry that was just
                                // filled; this line and RestoreStatus run only for frames that
                                // passed both checks.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when the parser returns null or no first pack; the log
                                // text says the data length was wrong.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                // Alarm and status reply. It decorates the cell and temperature lists built by the
                // last 0x42 frame and updates the pack state flags and the fault, protection and
                // warning texts.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Any exception thrown while parsing or applying this frame is
                                // caught below, logged with its details when logging is on, and
                                // counted in errIndex.
                                var bmsAlarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                                if (bmsAlarm != null && bmsAlarm.packs[0] != null)
                                {

                                    // VAlarm takes the pack-voltage alarm state from the first
                                    // pack.
                                    BmsInstance.VAlarm = bmsAlarm.packs[0].PACKAllVoltage;

                                    // The two equalisation status bytes are passed in that order,
                                    // EqualisationStates1 first; balances is read by cell position
                                    // in the loop below.
                                    var balances = BalancedStatus2Array(new byte[2] { bmsAlarm.packs[0].EqualisationStates1, bmsAlarm.packs[0].EqualisationStates2 });

                                    // Per-cell alarms are applied only when the frame's alarm
                                    // count equals the number of cells on screen; on a mismatch,
                                    // for example before any 0x42 frame has filled the list, they
                                    // are skipped. balances[i] uses the same index, so it needs at
                                    // least as many entries as there are cells.
                                    if (bmsAlarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == bmsAlarm.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < bmsAlarm.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // These writes change properties of existing entries,
                                            // not the collection itself, and run on the calling
                                            // thread.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = bmsAlarm.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                        }
                                    }


                                    // Temperature alarms follow the same rule: they are applied
                                    // only when the counts match exactly, position by position.
                                    if (bmsAlarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == bmsAlarm.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < bmsAlarm.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = bmsAlarm.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    // Bit 0x80 of the second protection byte is the fully-charged
                                    // flag.
                                    BmsInstance.PackStates.FullyCharge = (bmsAlarm.packs[0].ProtectStates2 & 0x80) == 0x80;

                                    // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge
                                    // MOS, 0x80 heater, 0x20 ACin, 0x01 Limit. Example: 0x06 turns
                                    // both MOS flags on and leaves the other three off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((bmsAlarm.packs[0].InstructionsStates & 0x02) == 0x02);

                                    BmsInstance.PackStates.UpdateDisChargeMOSState((bmsAlarm.packs[0].InstructionsStates & 0x04) == 0x04);

                                    BmsInstance.PackStates.UpdateHeaterEnable((bmsAlarm.packs[0].InstructionsStates & 0x80) == 0x80);


                                    BmsInstance.PackStates.ACin = (bmsAlarm.packs[0].InstructionsStates & 0x20) == 0x20;

                                    BmsInstance.PackStates.Limit = (bmsAlarm.packs[0].InstructionsStates & 0x01) == 0x1;

                                    // The charge and discharge flags come from the sign of the
                                    // current stored by the last 0x42 frame, not from this frame;
                                    // a current of exactly zero clears both.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // The ControlStates bits do not share one polarity: a set 0x20
                                    // or 0x10 bit disables LED alarm or limiting, while a set 0x01
                                    // bit enables the beep. Example: 0x21 gives LED alarm off,
                                    // limit on, beep on.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(((bmsAlarm.packs[0].ControlStates & 0x20) == 0x20) ? false : true);
                                    BmsInstance.PackStates.UpdateLimitEnable(((bmsAlarm.packs[0].ControlStates & 0x10) == 0x10) ? false : true);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable(((bmsAlarm.packs[0].ControlStates & 0x01) == 0x01) ? true : false);

                                    // The three texts are stored per pack at SelectPack - 1 and
                                    // then copied to the Current properties the view shows.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(bmsAlarm.packs[0].ErrStates);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(bmsAlarm.packs[0].ProtectStates1, bmsAlarm.packs[0].ProtectStates2, bmsAlarm.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(bmsAlarm.packs[0].AlarmStates1, bmsAlarm.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // One-shot sync: while DefaultStatus is true, the first alarm
                                    // frame copies the inverted 0x08 bit of ControlStates into
                                    // system config "0x99_0809" and clears the flag, so later
                                    // frames leave that config alone until DefaultStatus is true
                                    // again.
                                    if (DefaultStatus == true)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((bmsAlarm.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }

                                    // RestoreStatus runs only when the frame was applied.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // Parser returned no first pack; the frame is logged when
                                    // logging is on and counted as an error.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog($"解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception e)
                            {
                                // The exception text is appended to the log line only when logging
                                // is on; errIndex is incremented either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃，" + e);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                // Software-version reply: the first 20 payload bytes are read as ASCII with NULs
                // and spaces removed; this assumes a payload of at least 20 bytes.
                case 0xC1:
                    {

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            var chars = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                            BmsInstance.SoftWareVersion = chars;
                        }

                    }
                    break;
                // Information reply with two text fields: the first 20 characters become BMSInfo
                // and any characters after them become PACKInfo.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count is half of InfoLen. Example: InfoLen 80 gives
                            // len 40 and len2 20, so characters 0 to 19 go to BMSInfo and 20 to 39
                            // to PACKInfo.
                            var len = _rpack.InfoLen / 2;


                            // Becomes true only when the reply has more than 20 characters;
                            // otherwise PACKInfo keeps its previous value and only BMSInfo is
                            // replaced.
                            var PACKInfo_Valid = false;
                            var len2 = len - 20;



                            var temp = string.Empty;
                            var temp1 = string.Empty;

                            for (int i = 0; i < len; i++)
                            {

                                if (i <= 19)
                                {
                                    // Takes character i of the ASCII decoding of the whole
                                    // payload, so len must not exceed the decoded length.
                                    var temp2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    temp += temp2;
                                }
                                else
                                {
                                    PACKInfo_Valid = true;

                                    if (i - 20 < len2)
                                    {
                                        var temp2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        temp1 += temp2;
                                    }
                                }
                            }
                            // NULs and spaces are stripped from both fields, including spaces
                            // inside the text.
                            temp = temp.Replace("\0", "").Replace(" ", "");
                            if (PACKInfo_Valid == true)
                            {
                                temp1 = temp1.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = temp1;
                            }
                            BmsInstance.BMSInfo = temp;
                        }
                    }
                    break;
                // Stored board-record reply: each frame holds one record, appended to BoardData.
                // An empty payload ends the reading session.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // An empty payload is how the end of the records shows up here:
                        // IsReadBoardRecords is cleared and nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Layout in order: six time bytes, a cell count and that many words, a
                            // temperature count and that many words, then current, total voltage,
                            // remaining and full capacity as words, and five single bytes for
                            // protection, fault and alarm.
                            var cmd = _rpack.Bytes;
                            var data = new SinglePackData();
                            // Each record is labelled pack 1 whatever pack it came from.
                            data.PackNo = 1;

                            var index = 0;
                            data.DataTime = string.Empty;
                            // The year byte is an offset from 2000, and no field is zero-padded,
                            // unlike the 0xB1 time: a month byte of 3 gives "3" here and "03"
                            // there.
                            data.DataTime += (cmd[index++] + 2000).ToString();
                            data.DataTime += "-";
                            data.DataTime += cmd[index++].ToString();
                            data.DataTime += "-";
                            data.DataTime += cmd[index++].ToString();
                            data.DataTime += " ";
                            data.DataTime += cmd[index++].ToString();
                            data.DataTime += ":";
                            data.DataTime += cmd[index++].ToString();
                            data.DataTime += ":";
                            data.DataTime += cmd[index++].ToString();

                            // Row number is one more than the rows already in BoardData when the
                            // frame is decoded.
                            data.Index = BmsInstance.BoardData.Count() + 1;


                            {
                                // The braces only limit the scope of the count; singleCnt words of
                                // two bytes follow.
                                var singleCnt = cmd[index++];
                                for (int i = 0; i < singleCnt; i++)
                                {
                                    // Cell voltages are kept as raw numbers, not scaled: bytes
                                    // 0x0C, 0xE4 give 3300.
                                    data.SingleBMSVoltages.Add(((cmd[index++] << 8) + cmd[index++]) * 1.0);
                                }
                            }

                            {
                                var tempCnt = cmd[index++];
                                for (int i = 0; i < tempCnt; i++)
                                {
                                    // Same kelvin-offset scale as the analog frame, with the
                                    // result unrounded: bytes 0x0B, 0xA4 are 2980, giving 25.0
                                    // degrees.
                                    var _temp = (((cmd[index++] << 8) + cmd[index++]) - 2730) / 10.0;
                                    data.Temperatures.Add(_temp);
                                }
                            }





                            // The short cast makes the current signed: bytes 0xFB, 0x1E are 64286
                            // unsigned, -1250 as a short, giving -12.50.
                            data.Current = (short)((cmd[index++] << 8) + cmd[index++]) / 100.0;
                            // Total voltage in thousandths: 0xCB, 0x20 is 52000, giving 52.000.
                            data.TotalVoltage = (((cmd[index++] << 8) + cmd[index++])) / 1000.0;

                            // Both capacities are stored as the raw word times 10, so they are in
                            // the same units and their ratio below is unaffected by the scale.
                            data.RemainingCapacity = (((cmd[index++] << 8) + cmd[index++])) * 10;
                            data.FullCapacity = (((cmd[index++] << 8) + cmd[index++])) * 10;



                            // SOC is remaining over full as a rounded percentage, clamped to
                            // 0..100. Example: 50000 of 100000 gives 50, and a remaining value
                            // above full is reported as 100.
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




                            // Two protection bytes, passed to GetProtectStr with 0 in place of the
                            // instruction byte that the 0x44 reply supplies.
                            var pro86 = cmd[index++];
                            var pro87 = cmd[index++];

                            // One fault byte, decoded into text by GetFaultStr below.
                            var _err = cmd[index++];


                            // The two bytes after the fault byte are handed to GetAlarmStr as its
                            // two alarm inputs.
                            var _adr = cmd[index++];
                            var _and = cmd[index++];



                            // With a cell count of zero, Max throws on the empty list, and the
                            // catch below ends the reading session.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = (data.SingleMaxVoltage - data.SingleMinVoltage);

                            data.ErrMsg = GetFaultStr(_err);

                            data.ProtectMsg = GetProtectStr(pro86, pro87, 0);

                            data.WarnningMsg = GetAlarmStr(_adr, _and);




                            // Only the flag is tested here; the message asks the view to build its
                            // cell and temperature columns from this first record's counts.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is appended on the UI thread, and the ScrollLast1 message
                            // follows so the view can move to the newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");

                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding failure, such as a payload shorter than its counts
                            // imply, ends the reading session without adding a row.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the reading session; this is the only branch
                        // that acts on a null payload.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // Board-time reply: six bytes (year offset from 2000, month, day, hour, minute,
                // second), each field after the year zero-padded to two digits; a month byte of 3
                // gives "03".
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            var cmd = _rpack.Bytes;
                            var date = string.Empty;
                            date += (cmd[0] + 2000).ToString();
                            date += "-";
                            date += (cmd[1].ToString("D2"));
                            date += "-";
                            date += (cmd[2].ToString("D2"));
                            date += " ";
                            date += (cmd[3].ToString("D2"));
                            date += ":";
                            date += (cmd[4].ToString("D2"));
                            date += ":";
                            date += ((cmd[5].ToString("D2")));
                            BmsInstance.BMSTime = date;

                            // The success flag is raised and lowered one second later on a
                            // thread-pool task, so this method returns without waiting.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
                // Write acknowledgement for parameter step 1 of 15. Even-numbered codes in the
                // 0xD0..0xDE series only acknowledge writes; the odd codes that follow carry the
                // values read back.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A nonzero num marks a failed step: ShowExecuting is cleared and
                            // ShowErr stays up for two seconds, while ReadStatu still advances to
                            // this step's text.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                        }
                    }
                    break;
                // Read-back for step 1: one enable byte, then warning, protection and recovery
                // thresholds as words in thousandths, then one delay byte in units of 100, 8 bytes
                // in all.
                case 0xD1:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            // The status text is set before decoding, so it shows this step even
                            // if the payload is too short to decode.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";

                            var cmd = _rpack.Bytes;
                            var index = 0;


                            // Any nonzero byte enables the row; only 0 disables it.
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Continued].IsEnable = cmd[index++] == 0 ? false : true;

                            var warning = ((cmd[index++] << 8) + cmd[index++]);
                            // Word divided by 1000 with three decimals: 0x0E, 0x10 is 3600, shown
                            // as "3.600".
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Continued].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));


                            var protection = ((cmd[index++] << 8) + cmd[index++]);
                            // Same scale as the warning value: a word of 2800 is shown as "2.800".
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Continued].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));


                            var recovery = ((cmd[index++] << 8) + cmd[index++]);
                            // Recovery uses the same scale: a word of 3400 is shown as "3.400".
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Continued].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));


                            var delay = cmd[index++];
                            // Delay byte times 100: 20 gives "2000".
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Continued].SetProtectionDelayValue((delay * 100).ToString());






                        }
                    }
                    break;
                // Write acknowledgement for step 2, the FormCfg1 row read back by 0xD3.
                case 0xD2:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                        }
                    }
                    break;
                // Read-back for step 2 into FormCfg1 row V1Discontinued, with the same 8-byte
                // layout and scales as 0xD1.
                case 0xD3:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";

                            var cmd = _rpack.Bytes;
                            var index = 0;


                            // Nonzero enables, 0 disables, as in 0xD1.
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Discontinued].IsEnable = cmd[index++] == 0 ? false : true;

                            var warning = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Discontinued].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));


                            var protection = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Discontinued].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));


                            var recovery = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Discontinued].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));


                            // Delay byte times 100, as in 0xD1.
                            var delay = cmd[index++];
                            BmsInstance.FormCfg1[(int)ControlEnum.V1Discontinued].SetProtectionDelayValue((delay * 100).ToString());

                        }
                    }
                    break;
                // Write acknowledgement for step 4; the step numbers do not follow the command
                // codes, since 0xD6 and 0xD7 are step 3.
                case 0xD4:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                        }
                    }
                    break;
                // Read-back for step 4 into FormCfg1 row TempRichedContinued, again with the 0xD1
                // layout and the same divide-by-1000 scale.
                case 0xD5:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;


                            BmsInstance.FormCfg1[(int)ControlEnum.TempRichedContinued].IsEnable = cmd[index++] == 0 ? false : true;

                            var warning = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[(int)ControlEnum.TempRichedContinued].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));


                            var protection = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[(int)ControlEnum.TempRichedContinued].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));


                            var recovery = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[(int)ControlEnum.TempRichedContinued].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));


                            // The fifth field is the same one-byte delay in units of 100.
                            var i1 = cmd[index++];
                            BmsInstance.FormCfg1[(int)ControlEnum.TempRichedContinued].SetProtectionDelayValue((i1 * 100).ToString());


                        }
                    }
                    break;
                // Write acknowledgement for step 3.
                case 0xD6:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                        }
                    }
                    break;
                // Read-back for step 3. It uses the 0xD1 layout but writes FormCfg1[3], an index
                // with no ControlEnum member.
                case 0xD7:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;


                            // Row 3 of FormCfg1 must exist; the enum's FormCfg1 members only reach
                            // index 2.
                            BmsInstance.FormCfg1[3].IsEnable = cmd[index++] == 0 ? false : true;

                            var warning = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / 1000.0, 3).ToString("F3")));


                            var protection = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protection / 1000.0, 3).ToString("F3")));


                            var recovery = ((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3).ToString("F3")));


                            var delay = cmd[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());


                        }
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                        }
                    }
                    break;
                // Read-back for step 5 into BmsCfgs[0]: one enable byte, two unsigned words stored
                // unscaled, and a delay byte times 100.
                case 0xD9:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;


                            BmsInstance.BmsCfgs[0].IsEnable = cmd[index++] == 0 ? false : true;


                            // The ushort cast keeps the word non-negative: bytes 0x1F, 0x40 give
                            // 8000.
                            var c_ac_w = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(c_ac_w);

                            var c_ac_p = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(c_ac_p);

                            // A delay byte of 10 is stored as 1000.
                            var c_ac_d = cmd[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(c_ac_d * 100);


                        }
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                        }
                    }
                    break;
                // Read-back for step 6 into BmsCfgs[2]: one enable byte, two signed words stored
                // as their absolute value, and a delay byte times 100.
                case 0xDB:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";

                            var cmd = _rpack.Bytes;
                            var index = 0;


                            BmsInstance.BmsCfgs[2].IsEnable = cmd[index++] == 0 ? false : true;


                            // The words are read as signed and their sign is dropped: bytes 0xFC,
                            // 0x18 are -1000 and are stored as 1000.
                            var de_bd_w = (short)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(de_bd_w));

                            var de_bd_p = (short)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(de_bd_p));

                            // A delay byte of 10 is stored as 1000.
                            var de_bd_d = cmd[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(de_bd_d * 100);



                        }
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                        }
                    }
                    break;
                // Read-back for step 9: one enable byte, then three temperature words for the
                // charge-temperature high row and three for the environment-temperature high row
                // of FormCfg2, 13 bytes in all.
                case 0xDD:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";

                            var cmd = _rpack.Bytes;
                            var index = 0;

                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighDischarge].IsEnable = cmd[index++] == 0 ? false : true;

                            var w1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            // Word divided by 10, rounded to two decimals, minus 273: 0x0C, 0x6C
                            // is 3180, giving 318.0 - 273 = "45.00".
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighDischarge].SetWarnningValue(((Math.Round(w1 / 10.0, 2) - 273.00).ToString("F2")));

                            var p1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighDischarge].SetProtectValue(((Math.Round(p1 / 10.0, 2) - 273.00).ToString("F2")));

                            var r1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighDischarge].SetProtectionRecoveryValue(((Math.Round(r1 / 10.0, 2) - 273.00).ToString("F2")));




                            // The environment row has no enable byte of its own in this reply and
                            // takes the flag just decoded for the charge-temperature row.
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighDischarge].IsEnable = BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighDischarge].IsEnable;

                            var w2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighDischarge].SetWarnningValue(((Math.Round(w2 / 10.0, 2) - 273.00).ToString("F2")));

                            var p2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighDischarge].SetProtectValue(((Math.Round(p2 / 10.0, 2) - 273.00).ToString("F2")));

                            var r2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighDischarge].SetProtectionRecoveryValue(((Math.Round(r2 / 10.0, 2) - 273.00).ToString("F2")));


                        }
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                        }
                    }
                    break;
                // Read-back for step 10: same 13-byte layout as 0xDD, filling the
                // CharTemperatureHighContinued and EnvTempHighContinued rows of FormCfg2.
                case 0xDF:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";

                            var cmd = _rpack.Bytes;
                            var index = 0;

                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighContinued].IsEnable = cmd[index++] == 0 ? false : true;

                            // Same kelvin conversion as 0xDD: a word of 3230 gives 323.0 - 273 =
                            // "50.00".
                            var w1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighContinued].SetWarnningValue(((Math.Round(w1 / 10.0, 2) - 273.00).ToString("F2")));

                            var p1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighContinued].SetProtectValue(((Math.Round(p1 / 10.0, 2) - 273.00).ToString("F2")));

                            var r1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighContinued].SetProtectionRecoveryValue(((Math.Round(r1 / 10.0, 2) - 273.00).ToString("F2")));




                            // Again the environment row copies the enable flag of the
                            // charge-temperature row.
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighContinued].IsEnable = BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureHighContinued].IsEnable;

                            var w2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighContinued].SetWarnningValue(((Math.Round(w2 / 10.0, 2) - 273.00).ToString("F2")));

                            var p2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighContinued].SetProtectValue(((Math.Round(p2 / 10.0, 2) - 273.00).ToString("F2")));

                            var r2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempHighContinued].SetProtectionRecoveryValue(((Math.Round(r2 / 10.0, 2) - 273.00).ToString("F2")));
                        }
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                        }
                    }
                    break;
                // Read-back for step 7: a signed word stored as its absolute value in
                // BmsCfgs[2].Configs[3], then one byte times 25 in Configs[4], 3 bytes in all.
                case 0xE3:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;

                            // The signed word loses its sign as in 0xDB: -500 is stored as 500.
                            var de_bd_d = (short)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(de_bd_d));

                            var de_ld_d = cmd[index++];
                            // Byte times 25: 8 gives 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(de_ld_d * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                        }
                    }
                    break;
                // Read-back for step 11: a single byte times 25 into BmsCfgs[2].Configs[5]; a byte
                // of 4 gives 100.
                case 0xE5:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;

                            // Only the first byte is read; index is not advanced since nothing
                            // follows.
                            var rel_bd_d = cmd[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(rel_bd_d * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 13; the read-back for this step arrives as 0xA0.
                case 0xA8:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                        }
                    }
                    break;
                // Read-back for step 13 into BmsCfgs[3]: a word divided by 1000 into Configs[2]
                // and an unscaled word into Configs[3], 4 bytes in all.
                case 0xA0:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";

                            var cmd = _rpack.Bytes;
                            var index = 0;

                            var temp_high_am = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            // Example: 0x13, 0x88 is 5000, stored as 5.0.
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp_high_am / 1000.0);

                            var prot_delay = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            // The second word is stored as read: a word of 300 stays 300.
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(prot_delay);


                        }
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                        }
                    }
                    break;
                // Read-back for step 12 into BmsCfgs[3].Configs[0] and Configs[1]: a word divided
                // by 1000, then an unscaled word.
                case 0xB6:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;

                            var temp_low_p = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            // A word of 2500 is stored as 2.5.
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((temp_low_p / 1000.0));
                            var temp_low_r = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp_low_r);

                        }
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                        }
                    }
                    break;
                // Read-back for step 8 into BmsCfgs[1]: a word divided by 1000, an unscaled word,
                // and a delay byte, 5 bytes in all.
                case 0xAF:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;

                            var temp_high_p = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(temp_high_p / 1000.0);
                            var temp_high_r = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp_high_r);
                            var temp_high_d = cmd[index++];
                            // Unlike the delay bytes of the 0xD1..0xDB replies, this byte is
                            // stored without the factor of 100.
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(temp_high_d);
                        }
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                        }
                    }
                    break;
                // Read-back for step 14 into FormCfg2 row TempLowCharge: one enable byte and three
                // temperature words with the kelvin conversion of 0xDD, 7 bytes in all.
                case 0xE1:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";


                            var cmd = _rpack.Bytes;
                            var index = 0;


                            BmsInstance.FormCfg2[(int)ControlEnum.TempLowCharge].IsEnable = cmd[index++] == 0 ? false : true;

                            var warning = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            // A word of 2730 gives 273.0 - 273 = "0.00", and 2630 gives "-10.00".
                            BmsInstance.FormCfg2[(int)ControlEnum.TempLowCharge].SetWarnningValue(((Math.Round(warning / 10.0, 2) - 273.00).ToString("F2")));

                            var protection = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.TempLowCharge].SetProtectValue(((Math.Round(protection / 10.0, 2) - 273.00).ToString("F2")));

                            var recovery = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.TempLowCharge].SetProtectionRecoveryValue(((Math.Round(recovery / 10.0, 2) - 273.00).ToString("F2")));

                        }
                    }
                    break;
                // Write acknowledgement for the final step. It clears ShowExecuting whatever num
                // is, and it empties ReadStatu instead of showing a step number, which ends the
                // progress display.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            // Cleared before the num check, so the error task below only toggles
                            // ShowErr.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                // Read-back for the final step, ending the read sequence the same way as 0xE6,
                // then decoding 13 bytes like 0xDD into the CharTemperatureLowCharge and
                // EnvTempLowCharge rows of FormCfg2.
                case 0xE7:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            BmsInstance.ReadStatu = string.Empty;


                            var cmd = _rpack.Bytes;
                            var index = 0;

                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureLowCharge].IsEnable = cmd[index++] == 0 ? false : true;

                            var w1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureLowCharge].SetWarnningValue(((Math.Round(w1 / 10.0, 2) - 273.00).ToString("F2")));

                            var p1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureLowCharge].SetProtectValue(((Math.Round(p1 / 10.0, 2) - 273.00).ToString("F2")));

                            var r1 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureLowCharge].SetProtectionRecoveryValue(((Math.Round(r1 / 10.0, 2) - 273.00).ToString("F2")));




                            // EnvTempLowCharge takes the enable flag of the charge-temperature low
                            // row, as the environment rows do in 0xDD and 0xDF.
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempLowCharge].IsEnable = BmsInstance.FormCfg2[(int)ControlEnum.CharTemperatureLowCharge].IsEnable;
                            var w2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempLowCharge].SetWarnningValue(((Math.Round(w2 / 10.0, 2) - 273.00).ToString("F2")));

                            var p2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempLowCharge].SetProtectValue(((Math.Round(p2 / 10.0, 2) - 273.00).ToString("F2")));

                            var r2 = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.FormCfg2[(int)ControlEnum.EnvTempLowCharge].SetProtectionRecoveryValue(((Math.Round(r2 / 10.0, 2) - 273.00).ToString("F2")));

                        }
                    }
                    break;
                // Rated-information reply: three words, each cast to PACKData.RatedEnum and stored
                // back as its integer value times 10 in SystemCfgs row PackRatedInfo.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            var cmd = _rpack.Bytes;
                            var index = 0;

                            // The enum cast does not change the number: a word of 10 is stored as
                            // 100.
                            var bms_rw_1 = (PACKData.RatedEnum)((cmd[index++] << 8) + cmd[index++]);
                            // SetValue is assigned as a property here, unlike the SetValue method
                            // calls used for BmsCfgs.
                            BmsInstance.SystemCfgs[(int)ControlEnum.PackRatedInfo].Configs[0].SetValue = (int)bms_rw_1 * 10;

                            var bms_rw_2 = (PACKData.RatedEnum)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.SystemCfgs[(int)ControlEnum.PackRatedInfo].Configs[1].SetValue = (int)bms_rw_2 * 10;

                            var bms_rw_3 = (PACKData.RatedEnum)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.SystemCfgs[(int)ControlEnum.PackRatedInfo].Configs[2].SetValue = (int)bms_rw_3 * 10;

                            // A success flag is shown for one second; this branch does not look at
                            // num.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
                // Cell-voltage type reply: one word cast to CellVoltage_TypeEnum and stored as its
                // integer value in SystemCfgs[3].Configs[0].
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            var cmd = _rpack.Bytes;
                            var index = 0;

                            var bms_cv = (CellVoltage_TypeEnum)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = (int)bms_cv;

                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));

                        }
                    }
                    break;
                // Protocol-setting reply: exactly three bytes give the CAN protocol code, the
                // RS485 protocol code and the mode; any other length sets all three settings to
                // -1.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            var cmd = _rpack.Bytes;
                            var index = 0;
                            if (cmd.Length == 3)
                            {
                                var _canCode = cmd[index++];
                                var _485Code = cmd[index++];
                                // Mode is stored as the raw byte, while the two protocol codes are
                                // turned into list positions below.
                                BmsInstance.ProtocolSetting.Mode = cmd[index++];


                                // The code is turned into its position in CANProtocolCodes. If no
                                // entry matches, CanProtocol keeps its previous value; if several
                                // match, the last one wins.
                                for (int i = 0; i < CANProtocolCodes.Count(); i++)
                                {
                                    if (CANProtocolCodes[i].Code == _canCode)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                    }
                                }

                                // Same lookup for the RS485 code in RS485ProtocolCodes, with the
                                // same no-match and last-match rules.
                                for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == _485Code)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    }
                                }

                            }
                            else
                            {
                                // -1 is written to all three settings when the payload is not
                                // exactly three bytes.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                // MCU status reply. Like 0x90 it clears the TaskManager counters for the selected
                // pack, and this branch never calls RestoreStatus.
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // On a nonzero num the error flag is shown and the method returns
                            // before the payload is decoded, so the MCU fields keep their previous
                            // text.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                                return;
                            }

                            var cmd = _rpack.Bytes;
                            var index = 0;

                            // First byte: 0 selects the external clock text, any other value the
                            // internal one. Second byte: 0 selects normal, anything else abnormal.
                            BmsInstance.MCUFreqClockType = cmd[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = cmd[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            // Running-time word as an unsigned decimal string: 0x01, 0x2C gives
                            // "300".
                            var t = (ushort)((cmd[index++] << 8) + cmd[index++]);
                            BmsInstance.InternalMCUOperatingTime = t.ToString();

                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
                //关机等操作响应
                case 0xFF:
                    {
                        // Reply to shutdown-type commands. Feedback is shown only when num is 0
                        // and the payload is longer than 25 bytes and starts with 0xE5; every
                        // other payload shows nothing.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                var cmd = _rpack.Bytes;
                                if (cmd.Length > 25 && cmd[0] == 0xE5)
                                {
                                    // The 25-byte prefix the reply must start with for success;
                                    // its first byte is the 0xE5 tested above.
                                    var need = new byte[]
                                    {
                                        0xE5,0xA4,0x8D,0xE4,
                                        0xBD,0x8D,0xE5,0xAF,
                                        0x84,0xE5,0xAD,0x98,
                                        0xE5,0x99,0xA8,0xE7,
                                        0x9A,0x84,0xE5,0x80,
                                        0xBC,0xE6,0x98,0xAF,
                                        0x3A
                                    };
                                    // Only the first 25 bytes are compared; what follows them is
                                    // not checked. A match shows success for one second, anything
                                    // else shows the error flag for two seconds.
                                    if (cmd.Take(25).SequenceEqual(need))
                                    {
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));

                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                    }
                                }

                            }
                        }
                    }
                    break;
                // Any command code without its own case: no payload is decoded, RestoreStatus is
                // called, and num alone chooses between the two-second error flag and the
                // one-second success flag.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();

                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }

                        }
                    }
                    break;
            }
        }
    }
}
