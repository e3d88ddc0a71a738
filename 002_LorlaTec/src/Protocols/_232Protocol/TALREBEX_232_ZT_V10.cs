/*
 * Decodes each reply frame from a battery management unit over the serial link and routes its
 * payload into the shared BmsInstance model that the monitoring and settings views bind to.
 * AnalyseData switches on the frame's command code, reads big-endian 16-bit fields with fixed
 * scale factors, and writes pack readings, alarm and state bits, version strings, history records,
 * thresholds and protocol lists. Most branches call GlobalMaster.RestoreStatus and flash the
 * ShowSuccess or ShowErr flag from a short background task. Changes to bound collections go
 * through DispatcherHelper so they run on the UI thread. Rejected real-time and alarm frames are
 * logged when logging is on and increment TaskManager.errIndex.
 */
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
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_ZT_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one received frame. Cmd picks the branch, Bytes holds the payload, num carries
        /// the unit's status code, adr and InfoLen go to the real-time and alarm parsers, and
        /// PACKCOMMAND supplies the extra header bytes the protocol-name reply needs. Nearly every
        /// branch does nothing when Bytes is null. The toggle reply is the only exception, because
        /// it looks at num alone.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each label is a BatteryCommand value cast to int. Offsets such as
            // WriteWarningCfg_ContrlVoltage + 3 are also labels, so any new code must not equal
            // one of these sums, or the switch will not compile because of the duplicate case
            // label.
            switch (_rpack.cmd)
            {
                #region 0x63 电池组开机/关机
                // The toggle reply is judged by its status byte alone. There is no Bytes check, so
                // it runs even when the payload is null.
                case (int)BatteryCommand.ToggleCmd:
                    // A status of 0x09 is treated as failure and shows an error notice. Any other
                    // status, including nonzero ones, counts as success and only pulses
                    // ShowSuccess.
                    if (_rpack.num == 0x09)
                    {
                        // The status is restored before the notice is queued, so the rest of the
                        // application is released even if the notice is delayed on the UI thread.
                        GlobalMaster.RestoreStatus();
                        // MvvmLight's CheckBeginInvokeOnUI runs the action at once when already on
                        // the UI thread and otherwise posts it to the dispatcher. The notice
                        // control has to be created on the UI thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The title comes from GlobalMaster's two-key lookup ("Toggle",
                            // "Fault") and the caption from the SoftwareSetting resource. The 3
                            // and the Error icon are passed to the notice as given.
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the success pulse used throughout the file. A task sets
                        // ShowSuccess, blocks its own thread for 1000 ms, then clears it, so a
                        // bound indicator shows for about a second while AnalyseData returns at
                        // once.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region PACE协议的BMS老协议 0x00
                // A reply under command 0x00 lands here. A payload shorter than 20 bytes is
                // ignored completely, and then RestoreStatus is not called either.
                case (int)BatteryCommand.OldProtocol:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and space is
                        // removed wherever it occurs, not only at the ends. For example, "V
                        // 1.2\0\0" becomes "V1.2".
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).
                            Replace("\0", "").Replace(" ", "");
                    }
                    break;
                #endregion

                #region 0x90 电池组数量
                // Handles the pack-count reply. Only the first payload byte is used.
                case (int)BatteryCommand.StackCount:
                    if (_rpack.Bytes != null)
                    {
                        // An empty but non-null payload would throw here, because element 0 is
                        // read without a length check.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // TaskManager and SerialConnectViewModel are resolved from the container
                        // on each call. The communication slot keyed by the view model's
                        // SelectPack is set to 0 before Analysed is raised.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Analysed is set only after the pack list is initialised and the counter
                        // is reset, so code that polls this flag sees both changes already made.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                #endregion

                #region 实时数据 0x42
                // Handles the real-time reply. It copies one pack's analog values into the
                // selected MonitoringData entry and rebuilds the cell and temperature lists that
                // the monitoring view binds to.
                case (int)BatteryCommand.RealTimeData:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the frame address and InfoLen. Only
                        // packs[0] is read below, whatever else it produced.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                        if (analog != null && analog.packs[0] != null)
                        {
                            #region 检查总压单体压和是否匹配
                            // The sum of the cell voltages is checked against the reported pack
                            // voltage, and a frame that disagrees by more than 20% is dropped
                            // before anything is stored.
                            double voltage = 0;
                            // CurrentAdr is updated before the plausibility check, so even a frame
                            // that is dropped below changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The sum is taken in the same units as the cell values, because
                            // PackAllVoltage is compared against it unscaled.
                            foreach (var cellVoltage in analog.packs[0].SingleBatteryVoltages)
                            {
                                voltage = voltage + cellVoltage;
                            }
                            // The sum must lie within 80% to 120% of PackAllVoltage. With
                            // PackAllVoltage 52000 the accepted sums are 41600 to 62400, so a sum
                            // of 40000 rejects the frame.
                            if (voltage < analog.packs[0].PackAllVoltage * 0.8 || voltage > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // The log is written only when SysConfig.Log is true. The frame is
                                // discarded either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // errIndex counts rejected frames. The return leaves AnalyseData
                                // entirely, so RestoreStatus is skipped and no field of this frame
                                // is stored.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            #endregion

                            #region 遥信数据
                            // SelectPack is used as a one-based index into MonitoringData, and
                            // every write below targets that one entry. The pack voltage is
                            // divided by 1000, so 52000 becomes 52.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;

                            // Current keeps its sign and is divided by 100, so -1500 becomes
                            // -15.0. The alarm branch later reads this sign to set the charge and
                            // discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;

                            // SOH, SOC and cycle count are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;

                            // Both capacities are stored unscaled, unlike TotalKwh and TotalAh
                            // below.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values: 1000 and 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                analog.packs[0].IndependentCurrent / 100.0;
                            // Both totals are divided by 10, so 1234 becomes 123.4.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalKwh = analog.packs[0].AllRemainingCapacity / 10.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalAh = analog.packs[0].AllFullyCapacity / 10.0;

                            #region 电池单元和 温度位置

                            #region 单体组
                            // When BatteryNum is 0, the cell list and the max, min, index and
                            // difference fields all keep their previous values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The rebuild is queued to the UI thread because SingleBatteries
                                // is a bound ObservableCollection. The lambda captures analog and
                                // reads it when it runs.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // A list built by an earlier frame has alarm and balance flags
                                    // set by the alarm reply. They are copied out by position
                                    // before the list is cleared, so they survive the rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // These lists are temporary snapshots.
                                        // ObservableCollection is used here only as a list.
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalance = new ObservableCollection<bool>();
                                        foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(battery.Alarm);
                                            isBalance.Add(battery.IsBalanced);
                                        }
                                        // Clearing and re-adding replaces every cell object, so
                                        // bindings to individual old items no longer track the
                                        // list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // SingleBatteryVoltages is indexed up to BatteryNum - 1,
                                        // so the parser must supply at least BatteryNum voltages.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // no larger than the old one. With 16 old cells and 16
                                            // new ones, each cell keeps its flags. With 15 old and
                                            // 16 new, every cell starts with alarm 0 and balance
                                            // false.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                      analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0,
                                                      analog.packs[0].BatteryNum <= isBalance.Count ? isBalance[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // The first fill uses the two-argument constructor,
                                        // leaving alarm and balance at whatever defaults
                                        // SingleBatteryVoltage sets.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                      analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Unlike the list rebuild, these statistics are written on the
                                // calling thread straight from the parsed array, so they can
                                // update before the queued list does.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                            analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and 1 is added to make
                                // the number one-based. For the voltages [3300, 3350, 3350], the
                                // maximum 3350 gets index 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                   Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is the maximum minus the minimum. For the example
                                // above, 3350 - 3300 gives 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #endregion

                            #region 温度组Temperatures
                            // The temperature list is rebuilt the same way. The last two sensors
                            // get the MOS and environment labels, and all earlier ones are
                            // numbered from 1.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // This is queued to the UI thread for the same reason as the cell
                                // list, because Temperatures is bound.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Earlier alarm levels are carried over by position.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        // Unlike the cell list, an alarm is reused whenever
                                        // position i exists in the old list, even if the new list
                                        // is longer.
                                        foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // With TemperatureNum 6 the labels are Header1 to Header4,
                                        // then MOS, then ENV. With TemperatureNum 1 only the last
                                        // branch matches (i == 0 == N - 1), so the single sensor
                                        // is labelled ENV.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value has 2730 subtracted, is scaled by
                                                // 0.1 and is rounded to one decimal. A raw 2980
                                                // therefore becomes 25.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                     i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The next-to-last sensor takes the MOS header. With
                                                // TemperatureNum 2 it is the first entry.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                   ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                     i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                // The last sensor always takes the ENV header.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                   ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                     i < alarms.Count() ? alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The first fill has no earlier alarms to keep, so the
                                        // constructor without an alarm argument is used.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The numbering and conversion are the same as in
                                                // the branch above, starting from 1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                   ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                   ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            #endregion

                            #endregion

                            // CurrentMonitoringData is pointed at the entry just updated, so views
                            // bound to it follow the selected pack.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            #endregion

                            // The status is restored only when the frame passed the voltage check
                            // and packs[0] existed.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This runs when PACKAnalog produced no first pack. It is logged and
                            // counted like a voltage mismatch, and RestoreStatus is skipped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #endregion

                #region 告警数据 0x44
                // Handles the alarm and state reply. Per-cell and per-sensor alarms attach only to
                // the lists a real-time reply has already built.
                case (int)BatteryCommand.SystemAlarm:
                    if (_rpack.Bytes != null)
                    {
                        // Any exception raised while parsing or applying the reply is caught
                        // below, logged and counted, so a malformed frame does not escape
                        // AnalyseData.
                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            // When packs[0] is missing, break leaves the switch without calling
                            // RestoreStatus.
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // The pack voltage alarm value is stored without conversion.
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                            // The two equalisation bytes become one flag per cell. bArray is
                            // indexed by cell below, so it must have at least as many entries as
                            // there are cells.
                            bool[] bArray = BalancedStatus2Array(new byte[2] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });

                            // Alarms are applied only when the alarm count equals the current cell
                            // count. Before the first real-time reply the list is empty, so a
                            // non-empty alarm array is skipped.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[
                           BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                // Each cell's alarm and balance flag are set by position. The
                                // real-time rebuild later copies these values forward.
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bArray[i];
                                }
                            }

                            // The temperature alarms must match the full list, including the MOS
                            // and ENV entries, or none are applied.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[
                           BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Bit 0x80 of ProtectStates2 marks a full charge.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // Instruction bits 0x02, 0x04 and 0x80 drive the charge MOS, discharge
                            // MOS and heater states through their update methods.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            // Bit 0x20 gives ACin and bit 0x01 gives Limit.
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last real-time reply, not from this frame. A current
                            // of exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[
                BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[
                BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // These two bits are inverted: a clear 0x20 bit means the LED alarm is
                            // enabled, and a clear 0x10 bit means the limit is enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                            // The beep bit is not inverted: a set 0x01 bit means beep enabled.
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                            // The three text states are stored per pack, at index SelectPack - 1,
                            // and the Current properties below are copied from them.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(
                                alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
                                alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2,
                                alarms.packs[0].InstructionsStates);
                            // The warning text is built from the two alarm state bytes.
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1,
                                alarms.packs[0].AlarmStates2);

                            // These copies refresh the displayed states for the selected pack.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus acts as a one-shot latch. Only the first alarm reply
                            // after it is set writes the "0x99_0809" config entry.
                            if (DefaultStatus)
                            {
                                // The config value is the inverse of ControlStates bit 0x08: a set
                                // bit stores false.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                    !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                // Clearing the latch means later alarm replies leave that config
                                // entry alone.
                                DefaultStatus = false;
                            }
                            // The status is restored only after every field above was applied
                            // without an exception.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // The exception text is added to the log entry only when logging is
                            // on. errIndex is incremented either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                #endregion

                #region 0xC1 电池组软件版本号
                // Handles the software version reply. The version is read from a fixed 20-byte
                // field.
                case (int)BatteryCommand.BMSSoftVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded. A payload shorter than 20 bytes
                        // makes GetString throw an ArgumentOutOfRangeException, which this branch
                        // does not catch.
                        string version = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                #endregion

                #region 0xC6 下位机所有版本信息
                // Handles the reply that carries both versions. The hardware version takes the
                // last 10 bytes, and the software version takes everything before them.
                case (int)BatteryCommand.AllVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //PACS软件版本长度
                        int length = _rpack.Bytes.Length - 10;
                        // For a 30-byte payload, length is 20: bytes 0 to 19 give the software
                        // version and bytes 20 to 29 the hardware version. A payload under 10
                        // bytes gives a negative length and GetString throws.
                        BmsInstance.PACESoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, length)
                            .Replace("\0", "").Replace(" ", "");
                        //最后十字节为硬件版本
                        BmsInstance.HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, length, 10)
                            .Replace("\0", "").Replace(" ", "");
                    }
                    break;
                #endregion

                #region 系统识别号 0xC2
                // Handles the identifier reply. The first 20 characters become BMSInfo, and any
                // characters beyond them become PACKInfo.
                case (int)BatteryCommand.SystemCode:
                    if (_rpack.Bytes != null)
                    {
                        //包含两部分，前20位是BMS编码，后面有两种长度。
                        //1.如果后面没有数据，表示老设备没有PACK编码

                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is taken as the character count. For example, an InfoLen
                        // of 80 gives 40 characters: 20 for BMSInfo and 20 for PACKInfo.
                        int length = _rpack.InfoLen / 2;
                        bool isRecognition = false;
                        // This is the count of characters after the first 20. It is zero or
                        // negative when the reply has 20 characters or fewer.
                        int recogintionLength = length - 20;
                        int i = 0;
                        string strID = string.Empty;
                        string strRecognitionID = string.Empty;

                        // Each pass decodes the whole payload as ASCII and takes one character, so
                        // the payload must hold at least length bytes or Substring throws.
                        for (i = 0; i < length; i++)
                        {
                            // Indexes 0 to 19 form the BMS part.
                            if (i <= 19)
                            {
                                string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strID += ch;
                                continue;
                            }
                            // The flag turns true as soon as any index of 20 or more is reached.
                            isRecognition = true;
                            if (i - 20 < recogintionLength)
                            {
                                string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strRecognitionID += ch;
                            }

                        }

                        // NULs and spaces are stripped from anywhere in the identifier, not only
                        // the padding.
                        strID = strID.Replace("\0", "").Replace(" ", "");

                        // PACKInfo is written only when the reply went past 20 characters. A
                        // shorter reply leaves the earlier PACKInfo unchanged.
                        if (isRecognition == true)
                        {
                            strRecognitionID = strRecognitionID.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strRecognitionID;
                        }
                        // BMSInfo is always overwritten, even with an empty string when the first
                        // 20 characters are all padding.
                        BmsInstance.BMSInfo = strID;
                    }
                    break;
                #endregion

                #region 动态数据
                // Handles one history record per reply and appends it to BoardData. Record reading
                // stops when a reply is empty, null or fails to parse.
                case (int)BatteryCommand.RecordData:
                    if (_rpack.Bytes != null)
                    {
                        // The status is restored before parsing, so it is released even when the
                        // record below fails.
                        GlobalMaster.RestoreStatus();

                        // An empty payload marks the end of the records. Break leaves the switch
                        // directly.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;

                        }
                        try
                        {
                            byte[] receiveData = _rpack.Bytes;
                            // PackNo is fixed at 1, as the inline note says. Every record is
                            // attributed to the first pack.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;  //目前只有一组pack

                            //解析数据 
                            int index = 0;
                            string datatime = string.Empty;
                            // Six bytes give year, month, day, hour, minute and second. The year
                            // byte is added to 2000, and the other fields are appended without
                            // zero padding, so single-digit values show as one digit. The time
                            // reply below pads with D2.
                            datatime += (receiveData[index++] + 2000);
                            datatime += "-" + receiveData[index++];
                            datatime += "-" + receiveData[index++];
                            datatime += " " + receiveData[index++];
                            datatime += ":" + receiveData[index++];
                            datatime += ":" + receiveData[index++];
                            data.DataTime = datatime;

                            // The row number is one more than the number of rows already in
                            // BoardData when this reply is parsed.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            //单体数量
                            int singleNum = ((byte)receiveData[index++]);
                            // A count byte comes first, then that many big-endian 16-bit voltages.
                            // The bytes 0x0C, 0xE4 give 3300.
                            for (int i = 0; i < singleNum; i++)
                            {
                                // The high byte is shifted left by 8 and added to the low byte,
                                // and the cast to ushort keeps the value unsigned.
                                double value = (double)(ushort)((receiveData[index++] << 8) + receiveData[index++]);
                                data.SingleBMSVoltages.Add(value);
                            }

                            //温度数量
                            int temperatureNum = ((byte)receiveData[index++]);
                            // The temperatures follow the same count-then-values layout as the
                            // cell voltages.
                            for (int i = 0; i < temperatureNum; i++)
                            {
                                // The raw value has 2730 subtracted and is divided by 10. The
                                // bytes 0x0B, 0xBA give 3002, which becomes 27.2.
                                var result = (((ushort)((receiveData[index++] << 8) +
                                    receiveData[index++]) - 2730) / 10.0);
                                data.Temperatures.Add(result);
                            }

                            // Current is read as signed 16-bit and divided by 100. The bytes 0xFF,
                            // 0x38 give -200, which becomes -2.0.
                            data.Current = (short)((receiveData[index++] << 8) + receiveData[index++]) / 100.0;
                            // Total voltage is unsigned and divided by 1000, so 52000 becomes
                            // 52.0.
                            data.TotalVoltage = (((ushort)((receiveData[index++] << 8) + receiveData[index++])) / 1000.0);
                            // Both capacities are multiplied by 10, so a raw 500 is stored as
                            // 5000.
                            data.RemainingCapacity = ((ushort)((receiveData[index++] << 8) + receiveData[index++])) * 10;
                            data.FullCapacity = ((ushort)((receiveData[index++] << 8) + receiveData[index++])) * 10;
                            // SOC is the remaining capacity over the full capacity, as a
                            // percentage rounded to a whole number. With 5000 over 10000 it is 50.
                            // With 0 full and a nonzero remaining value, the division gives
                            // positive infinity, which the upper clamp turns into 100.
                            double _soc = Math.Round((double)data.RemainingCapacity / (double)data.FullCapacity * 100.0, 0);
                            // The result is clamped to the range 0 to 100.
                            if (_soc > 100.0)
                            {
                                _soc = 100.0;
                            }
                            if (_soc < 0.0)
                            {
                                _soc = 0.0;
                            }
                            data.SOC = _soc;

                            //3*2字节告警数据
                            byte byte4 = receiveData[index++];
                            // Five status bytes follow in a fixed order. Bytes 4 and 5 are
                            // protection bytes, byte 6 is the fault byte, and bytes 7 and 8 are
                            // alarm bytes.
                            byte byte5 = receiveData[index++];
                            byte byte6 = receiveData[index++];
                            byte byte7 = receiveData[index++];
                            byte byte8 = receiveData[index++];
                            // A sixth status byte is optional and is read only when the payload
                            // still has one more byte. Without it, 0 is passed to the protection
                            // text.
                            byte byte9 = 0;
                            if (receiveData.Count() >= index + 1)
                            {
                                byte9 = receiveData[index++];
                            }

                            // A record with a cell count of 0 leaves the voltage list empty. Max
                            // then throws, and the catch below stops record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // Only one fault byte exists in a record, so 0 is passed as the second
                            // fault byte.
                            data.ErrMsg = GetFaultStr(byte6, 0);
                            // The same text helpers as the alarm reply are used, with byte 9 in
                            // place of the instruction byte.
                            data.ProtectMsg = GetProtectStr(byte4, byte5, byte9);
                            data.WarnningMsg = GetAlarmStr(byte7, byte8);

                            // Until something else sets isGenedSaveRecordsCloumn, every record
                            // sends the column-layout message with this record's cell and
                            // temperature counts. This code never sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //发送消息给查询界面第一次刷新的时候生成保存历史数据的表
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()),
                                    "GenBoardColumn");
                            }

                            // The row is added on the UI thread because BoardData is bound. The
                            // "ScrollLast1" message is sent after the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<Object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any failure, such as reading past the end of a short payload, ends
                            // record reading. The partly built record is dropped.
                            BmsInstance.IsReadBoardRecords = false;
                        }

                    }
                    else
                    {
                        // A null payload also ends record reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;
                #endregion

                #region 0xB1 电池组时间
                // Handles the unit's clock reply. The clock is shown as text with every field
                // padded to two digits, and a success pulse follows.
                case (int)BatteryCommand.Time:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] rdata = _rpack.Bytes;
                        string time = string.Empty;
                        // The year byte is added to 2000. The remaining five bytes use D2, so 5 is
                        // shown as "05".
                        time += (rdata[0] + 2000);
                        time += "-" + rdata[1].ToString("D2");
                        time += "-" + rdata[2].ToString("D2");
                        time += " " + rdata[3].ToString("D2");
                        time += ":" + rdata[4].ToString("D2");
                        time += ":" + rdata[5].ToString("D2");
                        BmsInstance.BMSTime = time;

                        // The success pulse is shown after every clock reply, without looking at
                        // num.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                #endregion

                #region 解析0xD0 设置告警阀值
                // This is the first of paired replies based at 0xD0. Even offsets echo a write and
                // only report status and progress, while odd offsets carry the read-back values.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero status shows the error pulse and hides the executing
                        // indicator. Processing continues, and the progress label is still set.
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
                        // ReadStatu holds the localized word plus the step text. The step numbers
                        // come from these literals, not from the command offset.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // The read-back layout is one enable byte, three big-endian 16-bit thresholds and
                // one delay byte, 8 bytes in all. This reply fills FormCfg1[0].
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 1:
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
                        // The progress label is updated before parsing. A short payload throws
                        // while parsing, after the label has already changed.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = readData[index++] != 0;
                        // Each threshold is divided by 1000 and formatted with three decimals. The
                        // bytes 0x0E, 0x10 give 3600, which becomes "3.600".
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(value3 / 1000.0, 3)).ToString("F3"));
                        byte value4 = readData[index++];
                        // The delay byte is multiplied by 100, so 5 becomes "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                // This write echo reports step 2.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 2:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // The read-back has the same 8-byte layout as FormCfg1[0] and fills FormCfg1[1].
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(value3 / 1000.0, 3)).ToString("F3"));
                        byte value4 = readData[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                // The label reports step 4 for this pair, although the pair comes before the one
                // labelled step 3.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // The read-back has the same layout and fills FormCfg1[2].
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(value3 / 1000.0, 3)).ToString("F3"));
                        byte value4 = readData[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                // This write echo reports step 3.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // The read-back has the same layout and fills FormCfg1[3], the last of the four
                // FormCfg1 rows.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(value3 / 1000.0, 3)).ToString("F3"));
                        byte value4 = readData[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((value4 * 100).ToString());
                    }
                    break;
                // This write echo reports step 5.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // The read-back for BmsCfgs[0] has a different layout: one enable byte, two
                // unsigned 16-bit values stored raw, and one byte multiplied by 100, 6 bytes in
                // all.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 9:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        // The values are passed to SetValue unscaled, so any unit conversion is
                        // left to the config item.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value1);
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
                        byte value3 = readData[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value3 * 100);
                    }
                    break;
                // This write echo reports step 6.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 10:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // The read-back for BmsCfgs[2] reads both 16-bit values as signed, and stores
                // their absolute values.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 11:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = readData[index++] != 0;
                        // The bytes 0xFF, 0x38 read as -200, and Math.Abs stores 200. A positive
                        // 200 would store the same value.
                        short value1 = (short)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value1));
                        short value2 = (short)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value2));
                        byte value3 = readData[index++];
                        // The delay byte is multiplied by 100, as in the BmsCfgs[0] reply.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value3 * 100);
                    }
                    break;
                // This write echo reports step 9.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 12:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // This read-back fills two FormCfg2 rows from one payload. After the enable byte
                // come three thresholds for row 0, then three for row 2, 13 bytes in all.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 13:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        // Each threshold is divided by 10, rounded to two decimals, has 273
                        // subtracted and is formatted with F2. A raw 3230 becomes 323.0, then
                        // "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(value1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(value2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(value3 / 10.0, 2)) - 273).ToString("F2"));
                        // The payload has only one enable byte, so row 2 copies row 0's state and
                        // both always share it.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort value4 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(value4 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value5 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(value5 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value6 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(value6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // This write echo reports step 10.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 14:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // This read-back has the same 13-byte layout and fills FormCfg2 rows 1 and 3. Row
                // 3 mirrors row 1's enable state.
                case (int)BatteryCommand.WriteWarningCfg_ContrlVoltage + 15:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(value1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(value2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(value3 / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort value4 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(value4 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value5 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(value5 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value6 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(value6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 解析0xE2 温度配置
                // This is the first of two write and read pairs based at 0xE2. The write echo
                // reports step 7.
                case (int)BatteryCommand.WriteWarningCfg_Temperature:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";

                    }
                    break;
                // The read-back is 3 bytes: a signed 16-bit value stored as its absolute value,
                // then one byte multiplied by 25.
                case (int)BatteryCommand.WriteWarningCfg_Temperature + 1:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        short value1 = (short)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value1));
                        byte value2 = readData[index++];
                        // A byte of 4 is stored as 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value2 * 25);
                    }
                    break;
                // This write echo reports step 11.
                case (int)BatteryCommand.WriteWarningCfg_Temperature + 2:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // The read-back is a single byte multiplied by 25 and stored in
                // BmsCfgs[2].Configs[5].
                case (int)BatteryCommand.WriteWarningCfg_Temperature + 3:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        byte value1 = readData[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(value1 * 25);
                    }
                    break;
                #endregion

                #region 解析0xA8 重置模式时间
                // This code only ever appears as a write echo here. It reports step 13 and has no
                // read-back case.
                case (int)BatteryCommand.WriteWarningCfg_AutoClearTime:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                #endregion

                #region 解析0xA0 设备地址和波特率
                // The base code of this group is a read-back, not a write echo. It reports reading
                // step 13, the same step the 0xA8 write reports.
                case (int)BatteryCommand.WriteWarningCfg_AddressSpeed:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        // The first value is divided by 1000, so 3600 becomes 3.6, and the second
                        // is stored raw. They go to BmsCfgs[3] items 2 and 3.
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value1 / 1000.0);
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value2);
                    }

                    break;
                #endregion

                #region 解析0xB5 时间、ASH和 电池组总数
                // This write echo reports step 12.
                case (int)BatteryCommand.WriteWarningCfg_AddressSpeed + 21:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // The read-back uses the same 4-byte layout as the base reply of this group, but
                // fills BmsCfgs[3] items 0 and 1.
                case (int)BatteryCommand.WriteWarningCfg_AddressSpeed + 22:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;

                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(value1 / 1000.0);
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value2);
                    }
                    break;
                #endregion

                #region 解析0xAE 电池配置
                // This write echo reports step 8.
                case (int)BatteryCommand.WriteWarningCfg_BAT:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // The read-back is 5 bytes. The first value is divided by 1000, and the second
                // value and the final byte are stored raw in BmsCfgs[1].
                case (int)BatteryCommand.WriteWarningCfg_BAT + 1:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(value1 / 1000.0);
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value2);
                        byte value3 = readData[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value3);
                    }
                    break;
                #endregion

                #region 解析0xE0 LCD配置和DO
                // This write echo reports step 14.
                case (int)BatteryCommand.WriteWarningCfg_LCD:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // The read-back has one enable byte and three thresholds, converted like the other
                // FormCfg2 rows, and fills row 4 only.
                case (int)BatteryCommand.WriteWarningCfg_LCD + 1:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[4].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(value1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(value2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(value3 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 解析0xE6 风扇配置
                // This is the last step of the sequence. ShowExecuting is cleared right away,
                // whatever the status, and the progress label is emptied.
                case (int)BatteryCommand.WriteWarningCfg_fans:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // ShowExecuting is cleared here on the calling thread, so the error task
                        // below only repeats it.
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
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // The read-back for the last step also closes the sequence. The executing
                // indicator is cleared first, and the label is emptied.
                case (int)BatteryCommand.WriteWarningCfg_fans + 1:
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
                        byte[] readData = _rpack.Bytes;
                        int index = 0;


                        // The 13-byte layout is read in the opposite order from the 0xDD and 0xDF
                        // replies. Row 6 comes first and row 5 copies its enable state.
                        BmsInstance.FormCfg2[6].IsEnable = readData[index++] != 0;
                        ushort value1 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(value1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(value2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(value3 / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort value4 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(value4 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value5 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(value5 / 10.0, 2)) - 273).ToString("F2"));
                        ushort value6 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(value6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region PACE控制器配置
                // Handles the controller-config reply. It holds three big-endian 16-bit values,
                // each multiplied by 10, and a success pulse follows.
                case (int)BatteryCommand.ReadSystemConfig:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        ushort value = (ushort)((readData[index++] << 8) + readData[index++]);
                        // SetValue is assigned here as a property, unlike the SetValue method
                        // calls above. A raw 25 is stored as 250.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                        ushort value2 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                        ushort value3 = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10;

                        //下发回复后提示下发成功
                        Task.Factory.StartNew(() =>
                        {
                            // The success pulse is shown without looking at num.
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                #endregion

                #region 容量恢复之后的返回
                // Handles the capacity-restore reply. One 16-bit value is stored unscaled in
                // SystemCfgs[3], and a success pulse follows.
                case (int)BatteryCommand.WriteRecCapacity:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        ushort value = (ushort)((readData[index++] << 8) + readData[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;

                        //下发回复后提示下发成功
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xEB 读取/修改协议配置参数
                // Handles the protocol-setting reply. A 3-byte payload carries the CAN protocol,
                // RS485 protocol and mode. Any other length sets all three to -1.
                case (int)BatteryCommand.ReadOrSetProtocolNumber:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        //回复长度为3衣度写协议命令，否则读协议命令，故用长度加以区分
                        if (readData.Length == 0x03)
                        {
                            // The raw bytes are stored directly, as 0 to 255.
                            BmsInstance.ProtocolSetting.CanProtocol = readData[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = readData[index++];
                            BmsInstance.ProtocolSetting.Mode = readData[index++];
                        }
                        else
                        {
                            // -1 is used for every length other than 3, including an empty
                            // payload.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                    }
                    break;
                #endregion

                #region 解析0x60 返回协议列表
                // Handles the protocol-list reply. It has a CAN count byte and that many serial
                // bytes, then an RS485 count byte and that many serial bytes.
                case (int)BatteryCommand.ReadProtocolList:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        // The counts are stored as received. The items are appended to whatever
                        // the lists already hold, without clearing them first.
                        byte CANProtocolNumber = readData[index++];
                        BmsInstance.CANProtocolNumber = CANProtocolNumber;
                        // With CAN count 2 the layout reads bytes 1 and 2 as serials, and the
                        // RS485 count is read from byte 3.
                        for (int i = 0; i < CANProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(readData[index++]));
                        }
                        // A payload shorter than its counts promise throws here, because the read
                        // is not guarded.
                        byte RS485ProtocolNumber = readData[index++];
                        BmsInstance.RS485ProtocolNumber = RS485ProtocolNumber;
                        for (int i = 0; i < RS485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(readData[index++]));
                        }
                    }
                    break;
                #endregion

                #region 解析0x61 返回协议名称
                // Handles the protocol-name reply. Each entry is a serial byte followed by a
                // zero-terminated name, and the name is written into the matching ProtocolItem of
                // one list.
                case (int)BatteryCommand.ReadProtocolString:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        string protocolName = string.Empty;
                        // The first payload byte is the entry count. It is checked against
                        // PACKCOMMAND[2] before any name is read.
                        byte protocolCount = readData[index++];
                        //文字编码格式（0为ASCII）
                        bool isASCII = _rpack.PACKCOMMAND[0] == 0x00 ? true : false;

                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] equal to 0x01 selects the RS485 list. Any other value
                            // selects the CAN list.
                            var list = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // When the counts differ, the whole reply is ignored and no names
                            // change.
                            for (int i = 0; i < protocolCount; i++)
                            {
                                //协议流水号/协议标识
                                byte protocolNumber = readData[index++];
                                // The name buffer is reset for each entry.
                                protocolName = string.Empty;
                                //协议名称（字符串，以0结尾）
                                if (isASCII == true)
                                {
                                    // Characters are read one byte at a time up to the zero
                                    // terminator or the end of the payload. A final name without a
                                    // terminator is still kept.
                                    while (index < readData.Length)
                                    {
                                        // Each byte is decoded on its own, so this path handles
                                        // only single-byte characters.
                                        string read = System.Text.Encoding.ASCII.GetString(readData, index++, 1);
                                        if (read == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolName += read;
                                        }
                                    }
                                }
                                else
                                {
                                    // In the non-ASCII path the raw bytes are collected up to the
                                    // terminator and decoded together afterwards.
                                    System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();
                                    while (index < readData.Length)
                                    {
                                        byte read = readData[index++];
                                        if (read == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            data.Add(read);
                                        }
                                    }
                                    // The bytes are turned into a hex string only to test the
                                    // first nibble.
                                    string str = BitConverter.ToString(data.ToArray()).Replace("-", "");
                                    // If the first byte's high nibble is E, the name is decoded as
                                    // UTF-8. Otherwise GB2312 is used. An empty name falls to the
                                    // GB2312 branch and decodes to an empty string.
                                    if (str.StartsWith("E"))
                                    {
                                        protocolName = System.Text.Encoding.UTF8.GetString(data.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = System.Text.Encoding.GetEncoding("GB2312").GetString(data.ToArray());
                                    }
                                }
                                // The name is matched by ProtocolSerial. A serial not in the
                                // selected list is read and then skipped.
                                var protocol = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = protocolName;
                                }
                            }
                        }
                        else
                        {
                            //数量不一致，放弃
                        }

                    }
                    break;
                #endregion

                #region 0x62 返回协议设置信息
                // Handles the current-protocol reply. A 2-byte payload holds the selected CAN and
                // RS485 serials, which are turned into list positions.
                case (int)BatteryCommand.ReadProtocolSetting:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] readData = _rpack.Bytes;
                        int index = 0;
                        if (readData.Length == 0x02)
                        {
                            // The CAN serial is looked up in CANProtocolList, and its position is
                            // stored. If the serial is not found, CanProtocol keeps its previous
                            // value.
                            byte CANProtocolNumber = readData[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CANProtocolNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            // The RS485 serial is looked up the same way. Both lookups need the
                            // list reply to have filled the lists first.
                            byte RS485ProtocolNumber = readData[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485ProtocolNumber)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches of this reply, never to a value
                            // from the payload.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // For any length other than 2, both selections become -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }

                    }
                    break;
                #endregion

                #region 0xFF 通用页应答帧
                // Handles the general reply. Only a zero status with a payload over 25 bytes whose
                // first byte is 0xE5 leads to a pulse. Any other reply here only restores the
                // status.
                case (int)BatteryCommand.CommonResponse:
                    if (_rpack.Bytes != null)
                    {
                        byte[] readData = _rpack.Bytes;
                        GlobalMaster.RestoreStatus();
                        // A nonzero status ends here with no pulse.
                        if (_rpack.num == 0)
                        {
                            // The length test makes sure Take(25) below compares a full 25 bytes.
                            if (readData.Length > 25 && readData[0] == 0xE5)
                            {
                                //解析是否强制预充的回复，判断
                                byte[] b = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8,
                            0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A}; 
                                // The first 25 payload bytes must match the fixed table exactly,
                                // byte for byte, for the reply to count as success.
                                if (readData.Take(25).SequenceEqual(b))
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
                                    // A 0xE5-prefixed reply that does not match the table gets the
                                    // 2000 ms error pulse.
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
                #endregion

                // Any code not listed above is judged by num alone. Nonzero shows the error pulse,
                // and zero shows the success pulse. A null payload is ignored.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Both branches restore the status before starting their pulse.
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
                            // A zero status here is counted as success, whatever the payload
                            // contains.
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
        /// Command codes of the replies AnalyseData decodes, as its regions name them; the threshold pairs run from
        /// 0xD0 to 0xDF and 0xE2 to 0xE5, 0xA0 + 21/22 are 0xB5/0xB6. RecordData, ReadSystemConfig and WriteRecCapacity
        /// decode what 0xA1, 0xA6 and 0xED carry in the other versions.
        /// </summary>
        public enum BatteryCommand
        {
            /// <summary>
            /// The toggle reply's status byte, not its payload, decides between the fault notice
            /// and the success pulse.
            /// </summary>
            ToggleCmd = 0x63,
            /// <summary>
            /// A command byte of zero selects the old protocol reply.
            /// </summary>
            OldProtocol = 0x00,
            /// <summary>
            /// This is the first pack-count byte read by InitPACKS.
            /// </summary>
            StackCount = 0x90,
            /// <summary>
            /// The alarm reply's per-cell data attaches only to the lists this reply builds.
            /// </summary>
            RealTimeData = 0x42,
            SystemAlarm = 0x44,
            BMSSoftVersion = 0xC1,
            AllVersion = 0xC6,
            SystemCode = 0xC2,
            /// <summary>
            /// An empty payload under this code ends history reading.
            /// </summary>
            RecordData = 0xA1,
            Time = 0xB1,
            /// <summary>
            /// AnalyseData adds offsets 0 to 15 to this value. Even sums are write echoes and odd
            /// sums are read-backs.
            /// </summary>
            WriteWarningCfg_ContrlVoltage = 0xD0,
            /// <summary>
            /// Offsets 0 to 3 are used. Offsets 1 and 3 carry read-back data for BmsCfgs[2].
            /// </summary>
            WriteWarningCfg_Temperature = 0xE2,
            /// <summary>
            /// This code is only a write echo for the step labelled 13.
            /// </summary>
            WriteWarningCfg_AutoClearTime = 0xA8,
            /// <summary>
            /// The base value is a read-back. Offsets 21 and 22 form a separate write and read pair
            /// for BmsCfgs[3].
            /// </summary>
            WriteWarningCfg_AddressSpeed = 0xA0,
            /// <summary>
            /// Offset 1 is the read-back for BmsCfgs[1].
            /// </summary>
            WriteWarningCfg_BAT = 0xAE,
            /// <summary>
            /// Offset 1 is the read-back for FormCfg2 row 4.
            /// </summary>
            WriteWarningCfg_LCD = 0xE0,
            /// <summary>
            /// Both this value and offset 1 end the sequence and clear the progress label.
            /// </summary>
            WriteWarningCfg_fans = 0xE6,
            ReadSystemConfig = 0xA6,
            WriteRecCapacity = 0xED,
            /// <summary>
            /// The reply is told apart by payload length. Exactly 3 bytes fills the setting.
            /// </summary>
            ReadOrSetProtocolNumber = 0xEB,
            /// <summary>
            /// The list reply has to arrive before the name and setting replies, which search these
            /// lists.
            /// </summary>
            ReadProtocolList = 0x60,
            /// <summary>
            /// The name reply also depends on PACKCOMMAND bytes 0 to 2 for encoding, target list
            /// and expected count.
            /// </summary>
            ReadProtocolString = 0x61,
            /// <summary>
            /// The setting reply maps serials to positions in the lists filled by the list reply.
            /// </summary>
            ReadProtocolSetting = 0x62,
            /// <summary>
            /// The general reply is checked against a fixed 25-byte prefix.
            /// </summary>
            CommonResponse = 0xFF
        }
    }
}
