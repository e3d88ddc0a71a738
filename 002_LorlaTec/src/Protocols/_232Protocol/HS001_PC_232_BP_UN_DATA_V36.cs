/*
 * Turns reply frames from a battery management board on a serial link into values on the shared
 * BmsInstance model, and supplies the form rows and setting pages those values land in.
 * AnalyseData switches on the reply command code, reads the payload as big-endian fields at fixed
 * offsets, scales them and writes them to monitoring data, alarm flags, configuration rows or
 * protocol lists. Most branches then call GlobalMaster.RestoreStatus and flash a success, error or
 * unsupported flag from a background task. Some replies depend on earlier ones: alarm replies
 * apply per-cell and per-temperature alarms only once an analog reply has built lists of matching
 * length, and protocol names and selections look up lists filled by the 0x60 reply.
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

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// Protocol handler for one board firmware variant. The GenFormConfig and GenSystemSettingPack
    /// overrides decide which rows and pages exist, and AnalyseData fills them by fixed index, so
    /// the two sides must stay in step.
    /// </summary>
    public class HS001_PC_232_BP_UN_DATA_V36 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1~0xD7 的名字为电压、压差、电流、SOC 的告警值与保护值；电压与 SOC 未给高低，检查同 base。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // AnalyseData writes the 0xD1, 0xD3, 0xD5 and 0xD7 read replies into FormCfg1 indices
            // 0, 1, 2 and 3, the same order as the four rows given here. Reordering or inserting a
            // row here would put each reply's values under a different heading.
            return VoltageRows((Text("Voltage"), false), (Text("VolDiffProtect"), false), (Text("Current"), false), (Text("SOC"), false));
        }

        /// <summary>
        /// 温度行：0xDD 为 BMS充电高温、BMS充电低温，0xDF 为 BMS放电高温、BMS放电低温，0xE7 为环境温度高温、环境温度低温；0xE1 的名字（放电高压截压）不是温度，按命令码称呼。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The read replies index FormCfg2 as follows: 0xDD fills 0 and 2, 0xDF fills 1 and 3,
            // 0xE1 fills 4, and 0xE7 fills 6 for the high limits and 5 for the low ones. The three
            // rows passed here must therefore end up at indices 4, 5 and 6, in this order.
            return ChargeDischargeTemperatureRows(true, (GroupTitle(0xE1, 0), false), (Text("ENVIR_LOW_TEMP_GUARD"), true),
                (Text("ENVIR_HIGH_TEMP_GUARD"), false));
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // AnalyseData writes network replies into SystemCfgs indices 8 (0x64), 9 (0x66), 10
            // and 11 (0x67), and also into indices 3 and 5 (0xED, 0xA6). The pack returned here
            // must therefore reach at least index 11, with the pages in that order.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// 协议解析
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Apart from 0x63, each case acts only when the payload is non-null. With a null
            // payload nothing happens, except in 0xA1, which then stops board record reading.
            // _rpack.num acts as a status code: in most configuration branches a non-zero value
            // shows the error flag. Commands not listed fall to the default branch, which flashes
            // success or error on that value alone.
            switch (_rpack.cmd)
            {
                // A num of 0x09 raises a warning notice, and any other value counts as success and
                // flashes ShowSuccess for one second. Both paths call RestoreStatus first, without
                // looking at the payload.
                case 0x63:
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it goes through the dispatcher.
                        // CheckBeginInvokeOnUI runs the action at once when already on the UI
                        // thread, and otherwise queues it there.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised and lowered on a thread-pool task, so the one-second
                        // sleep never blocks the thread that is parsing replies. The same pattern
                        // recurs throughout this switch, with two seconds for error and
                        // unsupported flags.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Reply 0x00 accepts only payloads of at least 20 bytes. A shorter one is ignored,
                // and RestoreStatus is not called for it.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // removed, so a padded field such as "AB 12" followed by NULs becomes
                            // "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }

                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed to InitPACKS, and RestoreStatus
                        // runs after it.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Analog reply. The payload is parsed into PACKAnalog and only packs[0] is used,
                // for the pack at BmsInstance.SelectPack. The frame is dropped if the cell
                // voltages do not add up to roughly the pack total.
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {

                        // PACKAnalog gets the address and InfoLen along with the bytes. When it
                        // yields no first pack, the else branch below logs the frame, counts an
                        // error and skips RestoreStatus.
                        var data = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (data != null && data.packs[0] != null)
                        {
                            // Sums every entry of SingleBatteryVoltages for the plausibility check
                            // that follows.
                            double singleVSum = 0;
                            // CurrentAdr is set before the check, so it also changes for a frame
                            // that is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in data.packs[0].SingleBatteryVoltages)
                            {
                                singleVSum += item;
                            }
                            // The cell sum must lie within 80% to 120% of PackAllVoltage, both in
                            // the same raw units. For example, a pack total of 52000 accepts sums
                            // from 41600 to 62400. Sixteen cells of 3250 (sum 52000) pass, but
                            // fifteen such cells plus one reading of 30000 give 78750 and are
                            // rejected.
                            if (singleVSum < data.packs[0].PackAllVoltage * 0.8 || singleVSum > data.packs[0].PackAllVoltage * 1.2)
                            {
                                // A rejected frame is logged only when logging is enabled,
                                // increments the TaskManager error counter and leaves through
                                // break. None of the fields below change, and RestoreStatus is not
                                // called.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // MonitoringData is indexed with SelectPack - 1, so SelectPack is
                            // one-based. Voltages arrive in thousandths and currents in
                            // hundredths: a raw PackAllVoltage of 53120 becomes 53.12 and a raw
                            // PackCurrent of -1250 becomes -12.5. The 0x44 branch later reads that
                            // sign to tell charging from discharging.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, cycles and the capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same thousandths and
                            // hundredths scaling as the pack values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = data.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = data.packs[0].AllRemainingCapacity;
                            // The cell list and the cell extremes are refreshed only when the
                            // frame reports at least one cell. With zero cells, the previous list
                            // and extremes stay as they were.
                            if (data.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection and is rebuilt
                                // through the dispatcher, so this action may run after the
                                // statements that follow it. Those statements therefore compute
                                // the extremes from the parsed array, not from the collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The list is cleared and rebuilt on every frame. The alarm
                                    // and balancing flags last set by a 0x44 reply are copied out
                                    // first so they can be written back by index.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                            oldBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // not larger than the old list. With 16 old cells, a
                                            // frame of 16 or 15 cells keeps the flags for those
                                            // cells. A frame of 17 cells starts every cell with
                                            // alarm 0 and not balanced, until the next 0x44 reply
                                            // sets them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i], data.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, data.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // With an empty list there is nothing to keep, so the
                                        // cells are created with the constructor's defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Maximum and minimum run over the whole parsed voltage array.
                                // Array.IndexOf returns the first match, and adding one makes the
                                // index one-based. For voltages 3300, 3350, 3280, 3350 the maximum
                                // is 3350 at index 2, the minimum is 3280 at index 3 and the
                                // difference is 70.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures follow the same rule: the list is rebuilt on the
                            // dispatcher only when at least one temperature is reported.
                            if (data.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cells, each old alarm is reused whenever its
                                    // index exists in the old list. A longer new list therefore
                                    // keeps the alarms of the overlapping entries and gives the
                                    // extra entries alarm 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are always labelled as the MOS
                                            // and environment temperatures, and the others are
                                            // numbered sensors. With six readings the labels are
                                            // sensor 1 to 4, then MOS, then environment. With a
                                            // single reading only the environment label is used,
                                            // because index 0 is then the last index.
                                            if (i < data.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw temperatures are tenths of a kelvin with 2730
                                                // as zero degrees Celsius. Raw 2981 gives (2981 -
                                                // 2730) × 0.1 = 25.1 after rounding to one decimal.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}" + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First frame or empty list: entries are created without
                                        // stored alarms, using the same labels and conversion as
                                        // above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}" + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry.
                            // RestoreStatus is reached only for frames that passed both checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack. The frame is logged
                            // if logging is enabled, counted as an error and otherwise ignored.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm reply. Any exception while parsing or applying it is caught below, logged
                // if logging is enabled and counted in errIndex. The handler then skips
                // RestoreStatus.
                case 0x44://告警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alramData = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack is dropped the same way as a failed analog
                            // frame: optional log entry, error count, no status reset.
                            if (alramData == null || alramData.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // The pack voltage alarm is copied straight to VAlarm.
                            BmsInstance.VAlarm = alramData.packs[0].PACKAllVoltage;
                            // BalancedStatus2Array expands the two equalisation state words into
                            // per-cell balancing flags.
                            var balanced = BalancedStatus2Array(new[] { alramData.packs[0].EqualisationStates1, alramData.packs[0].EqualisationStates2 });
                            // Per-cell alarms are applied only when the alarm array has exactly as
                            // many entries as the cell list built by the 0x42 branch. Before the
                            // first analog frame, or after one with a different cell count, the
                            // whole per-cell update is skipped for this reply.
                            if (alramData.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alramData.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alramData.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alramData.packs[0].SingleBatteryAlarms[i];
                                    // balanced is indexed with the cell index, so
                                    // BalancedStatus2Array has to yield at least one flag per cell
                                    // reported in the alarm frame.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }
                            // Temperature alarms follow the same rule against the temperature
                            // list. That list includes the MOS and environment entries, so the
                            // alarm array must count those two as well.
                            if (alramData.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alramData.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alramData.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alramData.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit 7 of ProtectStates2 sets FullyCharge, and bits 0 and 1 of
                            // ProtectStates3 set BTStatus and WIFIStatus.
                            BmsInstance.PackStates.FullyCharge = (alramData.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (alramData.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (alramData.packs[0].ProtectStates3 & 0x02) == 0x02;

                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin and 0x01 Limit. For example, 0x26 sets the charge
                            // MOS, discharge MOS and ACin states and clears the heater and Limit
                            // states.
                            BmsInstance.PackStates.UpdateChargeMOSState((alramData.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alramData.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alramData.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alramData.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alramData.packs[0].InstructionsStates & 0x01) == 0x01;


                            // ControlStates bit 0x40 drives the system lock state directly.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alramData.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge flags come from the sign of SelectCurrent
                            // stored by the last analog frame, not from this payload. A current of
                            // exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // Bits 0x20 and 0x10 of ControlStates are inverted: a set bit turns
                            // the LED alarm or the limit enable off. Bit 0x01 enables the beep
                            // alarm directly.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alramData.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alramData.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alramData.packs[0].ControlStates & 0x01) == 0x01);
                            // The fault, protection and warning texts are built from the raw state
                            // bytes and stored per pack at SelectPack - 1. They are then copied to
                            // the Current properties that show the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alramData.packs[0].ErrStates, alramData.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alramData.packs[0].ProtectStates1, alramData.packs[0].ProtectStates2, alramData.packs[0].InstructionsStates, alramData.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alramData.packs[0].AlarmStates1, alramData.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus gates a one-time update. The first alarm reply after
                            // it is set copies the inverted ControlStates bit 0x08 into system
                            // config "0x99_0809" and clears the flag, so later replies leave that
                            // setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alramData.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Exactly the first 20 payload bytes are decoded as ASCII and stripped of NULs and
                // spaces. Any bytes beyond 20 are ignored.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string text = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = text;
                    }
                    break;
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last ten payload bytes hold the hardware text and everything before
                        // them the software version. A 30-byte payload gives a 20-byte version
                        // field and a 10-byte hardware field.
                        var versionLength = _rpack.Bytes.Length - 10;
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = version;
                        string type = Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = type;
                    }

                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen counts two units per payload byte, so count is the number of
                        // payload characters. The first 20 characters form the BMS text and any
                        // beyond them the PACK text. For example, InfoLen 80 gives count 40, with
                        // 20 BMS and 20 PACK characters.
                        var count = _rpack.InfoLen / 2;
                        // havePACK becomes true only when count exceeds 20. A reply carrying only
                        // the BMS text therefore leaves PACKInfo as it was, while BMSInfo is
                        // always replaced.
                        bool havePACK = false;
                        var ptempBys = new byte[20];
                        var packLength = count - 20;
                        var pTempBys = new byte[Math.Max(packLength, 0)];
                        string strBMS = string.Empty;
                        string strPACK = string.Empty;
                        // Each iteration decodes the whole payload to ASCII and takes the
                        // character at index i, so characters map one-to-one onto payload bytes.
                        for (int i = 0; i < count; i++)
                        {
                            if (i <= 19)
                            {
                                var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strBMS += character;
                            }
                            else
                            {
                                havePACK = true;
                                if (i - 20 < packLength)
                                {
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strPACK += character;
                                }
                            }
                        }
                        // Both texts lose their NULs and spaces before being stored.
                        strBMS = strBMS.Replace("\0", "").Replace(" ", "");
                        if (havePACK)
                        {
                            strPACK = strPACK.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strPACK;
                        }
                        BmsInstance.BMSInfo = strBMS;
                    }
                    break;
                // Board record reply, one per stored record. An empty payload marks the end of the
                // records and clears IsReadBoardRecords; a null payload or any parse exception
                // does the same.
                case 0xA1://板级数据0xA1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] buf = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = 1;
                            int offset = 0;
                            string date = string.Empty;
                            // The first six bytes form the timestamp. The year byte is offset by
                            // 2000, and each part is appended without zero padding, unlike the
                            // 0xB1 clock reply.
                            date += buf[offset++] + 2000;
                            date += "-";
                            date += buf[offset++];
                            date += "-";
                            date += buf[offset++];
                            date += " ";
                            date += buf[offset++];
                            date += ":";
                            date += buf[offset++];
                            date += ":";
                            date += buf[offset++];
                            data.DataTime = date;
                            // Index numbers records from 1 upward, continuing from the count
                            // already held in BoardData.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体电池电压
                            {
                                // A count byte precedes the cell voltages, each a big-endian
                                // unsigned word, so a count of 16 consumes 33 bytes.
                                int cellCount = buf[offset++];
                                for (int i = 0; i < cellCount; i++)
                                {
                                    data.SingleBMSVoltages.Add((ushort)((buf[offset++] << 8) + buf[offset++]));
                                }
                            }
                            {
                                // Temperatures use the same count-then-words layout and the 2730
                                // offset in tenths: raw 3031 becomes 30.1.
                                int temperatureCount = buf[offset++];
                                for (int i = 0; i < temperatureCount; i++)
                                {
                                    var temperature = ((ushort)((buf[offset++] << 8) + buf[offset++]) - 2730) / 10.0;
                                    data.Temperatures.Add(temperature);
                                }
                            }

                            //电流
                            data.Current = ((short)((buf[offset++] << 8) + buf[offset++])) / 100.0;
                            // Before this line the current was read as a signed word in
                            // hundredths, so 0xFF38 gives -2.00. The total voltage is a word in
                            // thousandths, and the two capacities are words multiplied by ten.
                            data.TotalVoltage = ((ushort)((buf[offset++] << 8) + buf[offset++]) / 1000.0);
                            data.RemainingCapacity = ((ushort)((buf[offset++] << 8) + buf[offset++])) * 10;
                            data.FullCapacity = ((ushort)((buf[offset++] << 8) + buf[offset++])) * 10;

                            // SOC is derived from the two capacities as a percentage, rounded to a
                            // whole number and clamped into 0 to 100.
                            double tempSoc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (tempSoc > 100)
                            {
                                tempSoc = 100;
                            }
                            if (tempSoc < 0)
                            {
                                tempSoc = 0;
                            }
                            data.SOC = tempSoc;

                            // Five status bytes follow in fixed order and are always read. Their
                            // values are only passed on to the text builders below.
                            byte 板级地址 = buf[offset++];
                            byte 充放电状态 = buf[offset++];
                            byte BMS告警 = buf[offset++];
                            byte CAN告警 = buf[offset++];
                            byte 校验和 = buf[offset++];

                            // From here the trailing bytes are optional: each is read only if the
                            // buffer still holds it, and stays 0 otherwise. The two bytes after
                            // the first optional byte are skipped unconditionally.
                            byte 保护 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                保护 = buf[offset++];
                            }
                            offset++;
                            offset++;
                            byte 环境温度 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                环境温度 = buf[offset++];
                            }
                            byte 风扇状态 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                风扇状态 = buf[offset++];
                            }
                            byte RtcDelay = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                RtcDelay = buf[offset++];
                            }
                            byte 数据记录原因 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                数据记录原因 = buf[offset++];
                            }
                            // Extremes come from the stored cell list. A record with no cells
                            // makes Max throw, and the catch below turns that into the end of
                            // record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // Each text builder takes a fixed selection of the status and optional
                            // trailing bytes read above, with absent optional bytes passed as 0.
                            // GetProtectStr gets null as its fourth state, where the live alarm
                            // reply passes ProtectStates3.
                            data.ErrMsg = GetFaultStr(BMS告警, 环境温度, 风扇状态);

                            data.ProtectMsg = GetProtectStr(板级地址, 充放电状态, 保护, null);

                            data.WarnningMsg = GetAlarmStr(CAN告警, 校验和);

                            data.RecordReason = GetStatusStr(RtcDelay, 数据记录原因);
                            // The board table columns depend on the cell and temperature counts.
                            // While isGenedSaveRecordsCloumn is false, a column-generation message
                            // carrying both counts is sent with each record.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>
                                    (new DynamicBMSTEM
                                    (data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is appended through the dispatcher. The ScrollLast1
                            // message is sent inside the same action, so it always follows the
                            // append.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>
                                (new object(), "ScrollLast1");

                            });
                        }
                        catch (Exception)
                        {
                            // Any exception, such as a payload shorter than its counts announce,
                            // stops record reading and does not add the record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Board clock reply. The six bytes are formatted with two-digit fields after the
                // 2000 year offset, so a month byte of 3 shows as "03". ShowSuccess is then
                // flashed.
                case 0xB1://板级时钟
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        string date = string.Empty;
                        date += $"{buf[0] + 2000}-{buf[1].ToString("D2")}-{buf[2].ToString("D2")} {buf[3].ToString("D2")}:{buf[4].ToString("D2")}:{buf[5].ToString("D2")}";
                        BmsInstance.BMSTime = date;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Each configuration reply from 0xD0 onward sets ReadStatu to a step out of 15:
                // 0xD0/0xD1 1, 0xD2/0xD3 2, 0xD6/0xD7 3, 0xD4/0xD5 4, 0xD8/0xD9 5, 0xDA/0xDB 6,
                // 0xE2/0xE3 7, 0xAE/0xAF 8, 0xDC/0xDD 9, 0xDE/0xDF 10, 0xE4/0xE5 11, 0xB5/0xB6 12,
                // 0xA8/0xA0 13, 0xE0/0xE1 14. 0xE6 and 0xE7 clear it. In each pair the first code
                // sets "Writing" and the second sets "Reading" and parses values.
                case 0xD0://设置板级告警配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num stops the executing indicator and shows the error flag
                        // for two seconds. The step text below is still updated, so the step
                        // display moves on either way.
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
                case 0xD1://读取板级告警配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        //电压告警配置
                        BmsInstance.FormCfg1[0].IsEnable = buf[offset++] > 0;
                        int 电压告警值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        // Words are shown in thousandths with three decimals, so raw 3650 becomes
                        // "3.650". The delay byte is multiplied by 100, so 5 becomes "500".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(电压告警值 / 1000.0, 3).ToString("F3"));
                        int 电压保护值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(电压保护值 / 1000.0, 3).ToString("F3"));
                        int 电压保护恢复值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(电压保护恢复值 / 1000.0, 3).ToString("F3")); ;
                        byte 保护延时 = buf[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((保护延时 * 100).ToString());

                    }
                    break;
                case 0xD2://压差告警配置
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
                case 0xD3://读取压差告警配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Same ten-byte layout and scaling as 0xD1, written to row 1.
                        BmsInstance.FormCfg1[1].IsEnable = buf[offset++] > 0;
                        int 压差告警值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(压差告警值 / 1000.0, 3).ToString("F3"));
                        int 压差保护值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(压差保护值 / 1000.0, 3).ToString("F3"));
                        int 压差保护恢复值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(压差保护恢复值 / 1000.0, 3).ToString("F3")); ;
                        byte 保护延时 = buf[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((保护延时 * 100).ToString());
                    }
                    break;
                case 0xD4://电流告警配置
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
                case 0xD5://读取电流告警配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Same layout and the same thousandths scaling, written to row 2.
                        BmsInstance.FormCfg1[2].IsEnable = buf[offset++] > 0;
                        int 电流告警值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(电流告警值 / 1000.0, 3).ToString("F3"));
                        int 电流保护值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(电流保护值 / 1000.0, 3).ToString("F3"));
                        int 电流保护恢复值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(电流保护恢复值 / 1000.0, 3).ToString("F3")); ;
                        byte 保护延时 = buf[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((保护延时 * 100).ToString());
                    }
                    break;
                case 0xD6://SOC告警配置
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
                case 0xD7://读取SOC告警配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Same layout and scaling, written to row 3, so the SOC words are also
                        // divided by 1000.
                        BmsInstance.FormCfg1[3].IsEnable = buf[offset++] > 0;
                        int SOC告警值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(SOC告警值 / 1000.0, 3).ToString("F3"));
                        int SOC保护值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(SOC保护值 / 1000.0, 3).ToString("F3"));
                        int SOC保护恢复值 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(SOC保护恢复值 / 1000.0, 3).ToString("F3")); ;
                        byte 保护延时 = buf[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((保护延时 * 100).ToString());
                    }
                    break;
                case 0xD8://充、放电 MOS 温度告警配置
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
                case 0xD9://读取充、放电 MOS 温度告警配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Layout: an enable byte, two big-endian words stored raw in Configs[0]
                        // and [1], and a delay byte multiplied by 100 in Configs[2], seven bytes
                        // in all.
                        BmsInstance.BmsCfgs[0].IsEnable = buf[offset++] > 0;
                        int BMS短路告警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(BMS短路告警);
                        int BMS过流告警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(BMS过流告警);
                        byte BMS短路 = buf[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(BMS短路 * 100);
                    }
                    break;
                case 0xDA:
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // The two words are read as signed 16-bit values and stored as magnitudes,
                        // so 0xFF9C (-100) and 0x0064 (100) both give 100. The delay byte is again
                        // multiplied by 100.
                        BmsInstance.BmsCfgs[2].IsEnable = buf[offset++] > 0;
                        int 参数值1 = (short)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(参数值1));
                        int 参数值2 = (short)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(参数值2));
                        byte 保护延时 = buf[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(保护延时 * 100);
                    }
                    break;
                case 0xDC://BMS 充电参数配置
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
                case 0xDD://读取 BMS 充电参数配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Layout: an enable byte, then the high warning, protection and recovery
                        // words, then the low warning, protection and recovery words, 13 bytes in
                        // all. High values go to row 0 and low values to row 2, which takes its
                        // enable from row 0.
                        BmsInstance.FormCfg2[0].IsEnable = buf[offset++] > 0;
                        int BMS充电高温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        // Threshold words are tenths of a kelvin, shown in Celsius with two
                        // decimals: raw 3231 gives 323.1 - 273 = "50.10". Subtracting 273 here
                        // matches the 2730-tenths offset used for the monitoring temperatures.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(BMS充电高温预警 / 10.0, 2) - 273).ToString("F2"));
                        int BMS充电高温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(BMS充电高温 / 10.0, 2) - 273).ToString("F2"));
                        int BMS充电高温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(BMS充电高温恢复 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        int BMS充电低温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(BMS充电低温预警 / 10.0, 2) - 273).ToString("F2"));
                        int BMS充电低温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(BMS充电低温 / 10.0, 2) - 273).ToString("F2"));
                        int BMS充电低温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(BMS充电低温恢复 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE://BMS 放电参数配置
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
                case 0xDF://读取 BMS 放电参数配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Same layout and conversion as 0xDD: high values go to row 1 and low
                        // values to row 3, which copies row 1's enable.
                        BmsInstance.FormCfg2[1].IsEnable = buf[offset++] > 0;
                        int BMS放电高温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(BMS放电高温预警 / 10.0, 2) - 273).ToString("F2"));
                        int BMS放电高温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(BMS放电高温 / 10.0, 2) - 273).ToString("F2"));
                        int BMS放电高温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(BMS放电高温恢复 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        int BMS放电低温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(BMS放电低温预警 / 10.0, 2) - 273).ToString("F2"));
                        int BMS放电低温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(BMS放电低温 / 10.0, 2) - 273).ToString("F2"));
                        int BMS放电低温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(BMS放电低温恢复 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2://充电低温截止配置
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
                case 0xE3://读取充电低温截止配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // There is no enable byte here. A signed word is stored as its magnitude
                        // in BmsCfgs[2].Configs[3], then one byte multiplied by 25 goes to
                        // Configs[4], so 128 becomes 3200.
                        int 充电低温截止电流 = (short)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(充电低温截止电流));
                        byte 充电低温截止电压 = buf[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(充电低温截止电压 * 25);
                    }
                    break;
                case 0xAE://SOC 初始化配置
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
                case 0xAF://读取 SOC 初始化配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Layout: a word shown in thousandths (3400 becomes 3.4), a raw word and a
                        // raw byte, stored in BmsCfgs[1].Configs[0] to [2].
                        int SOC初始化电压 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(SOC初始化电压 / 1000.0);

                        int SOC初始化电流 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(SOC初始化电流);

                        byte SOC初始化时间 = buf[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(SOC初始化时间);
                    }
                    break;
                case 0xE4://充电高压截止配置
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
                case 0xE5://读取充电高压截止配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // A single byte multiplied by 25 goes to BmsCfgs[2].Configs[5]. Only the
                        // first payload byte is read.
                        byte 充电高压截止 = buf[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(充电高压截止 * 25);
                    }
                    break;
                case 0xB5:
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // A word in thousandths goes to BmsCfgs[3].Configs[0] and a raw word to
                        // Configs[1].
                        int 参数值1 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(参数值1 / 1000.0);
                        int 参数值2 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(参数值2);
                    }
                    break;
                // 0xA8 is the write reply and 0xA0 the matching read reply for step 13.
                case 0xA8://放电低温截止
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
                case 0xA0://放电低温截止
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // A word in thousandths goes to BmsCfgs[3].Configs[2] and a raw word to
                        // Configs[3], the same shape as 0xB6 two entries further on.
                        int 放电低压截压 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(放电低压截压 / 1000.0);
                        int 放电低压截止 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(放电低压截止);
                    }
                    break;
                case 0xE0://放电高压截压配置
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
                case 0xE1://读取放电高压截压配置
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Same enable-plus-three-words layout as the high half of 0xDD, with the
                        // same tenths-of-kelvin conversion, written to row 4.
                        BmsInstance.FormCfg2[4].IsEnable = buf[offset++] > 0;
                        int 放电高压截压预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(放电高压截压预警 / 10.0, 2) - 273).ToString("F2"));
                        int 放电高压截压 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(放电高压截压 / 10.0, 2) - 273).ToString("F2"));
                        int 放电高压截压恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(放电高压截压恢复 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6://读取单体均衡功能开关
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is cleared before the status check, so it ends whether the
                        // write succeeded or not. Clearing ReadStatu ends the step display.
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
                // The final read reply also clears the executing indicator and the step text. Its
                // layout matches 0xDD: high values go to row 6 and low values to row 5, which
                // copies row 6's enable.
                case 0xE7://读取环境温度告警参数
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
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[6].IsEnable = buf[offset++] > 0;
                        int 环境温度高温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(环境温度高温预警 / 10.0, 2) - 273).ToString("F2"));
                        int 环境温度高温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(环境温度高温 / 10.0, 2) - 273).ToString("F2"));
                        int 环境温度高温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(环境温度高温恢复 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        int 环境温度低温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(环境温度低温预警 / 10.0, 2) - 273).ToString("F2"));
                        int 环境温度低温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(环境温度低温 / 10.0, 2) - 273).ToString("F2"));
                        int 环境温度低温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(环境温度低温恢复 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6://RTC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // The variable names repeat those of the branch above. Here three
                        // big-endian words are each multiplied by 10 and assigned to the SetValue
                        // property of SystemCfgs[5].Configs[0] to [2], so raw 30 becomes 300.
                        int 环境温度高温预警 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (环境温度高温预警 * 10);
                        int 环境温度高温 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (环境温度高温 * 10);
                        int 环境温度高温恢复 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (环境温度高温恢复 * 10);

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED://RTC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // One big-endian word is stored unscaled in SystemCfgs[3].Configs[0],
                        // followed by the success flash.
                        int RD网络断网延时时间 = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = RD网络断网延时时间;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB://CAN 单总线协议/485 协议/切换模式
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Exactly three bytes are expected: CAN protocol, RS485 protocol and mode.
                        // Any other length sets all three to -1.
                        if (buf.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = buf[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = buf[offset++];
                            BmsInstance.ProtocolSetting.Mode = buf[offset++];

                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0x60://协议列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Layout: a CAN count byte and that many serial bytes, then an RS485 count
                        // byte and its serials. Items are appended, so each list keeps whatever it
                        // held before this reply.
                        byte canCount = buf[offset++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(buf[offset++]));
                        }
                        byte rs485Count = buf[offset++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(buf[offset++]));
                        }
                    }
                    break;
                case 0x61://协议详情
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        string pName = string.Empty;
                        byte count = buf[offset++];
                        // PACKCOMMAND byte 0 selects ASCII names when it is zero. Byte 1 selects
                        // the RS485 list when it is one and the CAN list otherwise, and byte 2 is
                        // the expected entry count. A payload whose count byte differs from it is
                        // ignored.
                        bool isASCII = _rpack.PACKCOMMAND[0] == 0;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocols = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name. A
                                // name that runs to the end of the payload ends there without a
                                // NUL.
                                byte protocolNumber = buf[offset++];
                                pName = "";
                                if (isASCII)
                                {
                                    while (offset < buf.Length)
                                    {
                                        var character = Encoding.ASCII.GetString(buf, offset++, 1);
                                        if (character == "\0") break;
                                        pName += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (offset < buf.Length)
                                    {
                                        byte nameByte = buf[offset++];
                                        if (nameByte == 0x00) break;
                                        nameBytes.Add(nameByte);
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the first byte's
                                    // high hex digit is E, the lead byte of a three-byte UTF-8
                                    // character, and as GB2312 otherwise. An empty name gives an
                                    // empty hex string and so falls to GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        pName = Encoding.UTF8.GetString(nameBytes.ToArray());

                                    }
                                    else
                                    {
                                        pName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }

                                // Names are attached only to serials already present from the 0x60
                                // reply; unknown serials are skipped.
                                var item = protocols.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = pName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62://协议选择
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // The two bytes are the selected CAN and RS485 serials, turned into
                        // positions in their lists: with CAN serials 3, 7 and 9, a serial of 7
                        // sets CanProtocol to 1. A serial that is not found leaves the previous
                        // value. A length other than two sets both protocols to -1, and Mode
                        // becomes -2 either way.
                        if (buf.Length == 2)
                        {
                            byte canPnum = buf[offset++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canPnum)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Pnum = buf[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Pnum)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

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
                case 0x64://DM功能设置
                    if (_rpack.Bytes != null)
                    {
                        // The network replies reset the communication counter for the pack
                        // selected in SerialConnectViewModel and set Analysed, and they do not
                        // call RestoreStatus. A non-zero num shows the error flag and skips the
                        // payload.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // The first byte is a result flag: 1 means data follows, 0 means the
                        // feature is unsupported, and any other value is an error. The else-if
                        // reads that same byte again through offset - 1.
                        if (buf[offset++] == 1)
                        {
                            byte networkState = buf[offset++];

                            // Network states 0 to 4 map to resource texts; any other value shows
                            // the literal "Unknown".
                            switch (networkState)
                            {
                                case 00:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 01:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 02:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 03:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 04:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            // Six bytes are shown as hex without separators, so 0A 1B 2C 3D 4E 5F
                            // becomes "0A1B2C3D4E5F".
                            byte[] macAddress = new byte[6];
                            Array.Copy(_rpack.Bytes, offset, macAddress, 0, 6);
                            string macAddr = BitConverter.ToString(macAddress).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddr;
                            offset += 6;
                            // Four length-prefixed ASCII strings follow, with a single count byte
                            // between the second and the third. Each string loses its NULs and
                            // spaces and goes to Configs[2], [3], [5] and [6]; the count byte goes
                            // as text to Configs[4].
                            byte backAddressLength = buf[offset++];
                            string backAddress = (Encoding.ASCII.GetString(_rpack.Bytes, offset, backAddressLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = backAddress;
                            offset += backAddressLength;
                            byte backAddress2Length = buf[offset++];
                            string backAddress2 = (Encoding.ASCII.GetString(_rpack.Bytes, offset, backAddress2Length) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = backAddress2;
                            offset += backAddress2Length;
                            byte counter4 = buf[offset++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = counter4.ToString();
                            byte backAddressBackUpLength = buf[offset++];
                            string backAddressBackUp = (Encoding.ASCII.GetString(_rpack.Bytes, offset, backAddressBackUpLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = backAddressBackUp;
                            offset += backAddressBackUpLength;
                            byte backAddress2BackUpLength = buf[offset++];
                            string backAddress2BackUp = (Encoding.ASCII.GetString(_rpack.Bytes, offset, backAddress2BackUpLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = backAddress2BackUp;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (buf[offset - 1] == 0x00)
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
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0x66://GPRS配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Same result-flag convention as 0x64. On 1, a single length-prefixed
                        // ASCII string is stored in SystemCfgs[9].Configs[0].
                        if (buf[offset++] == 1)
                        {
                            byte backAddressLength = buf[offset++];
                            string backAddress = (Encoding.ASCII.GetString(_rpack.Bytes, offset, backAddressLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = backAddress;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (buf[offset - 1] == 0x00)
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
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0x67://WIFI
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] buf = _rpack.Bytes;

                        // Byte 5 is the result: 0 success, 1 unsupported, anything else error. On
                        // success, bytes 3 and 4 form a big-endian sub-command that decides what
                        // is read.
                        if (buf[5] == 0)
                        {
                            switch ((buf[3] << 8) + buf[4])
                            {
                                // Sub-command 0x0F03 carries no data and only flashes success.
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04:
                                    // Sub-commands 0x0F04 and 0x0F05 take byte 8 as a signal value
                                    // and show it with a negated unit, so 65 becomes "65
                                    // dbm*(-1)". A zero byte instead stores an error text and
                                    // shows the error flag. 0x0F04 fills SystemCfgs[10] and 0x0F05
                                    // fills SystemCfgs[11].
                                    if (buf[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = buf[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0F05:
                                    if (buf[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = buf[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("SSID")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                default:
                                    // Any other sub-command is treated as an error.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (buf[5] == 1)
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
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                    }
                    break;
                case 0x68://4G配置
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Besides the counter and Analysed flag set by the other network
                            // replies, this reply also sets IsPassThrough and clears the timeout
                            // count for the selected pack.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] buf = _rpack.Bytes;
                            // Layout: bytes 2 and 3 are the sub-command, byte 4 the result code,
                            // bytes 5 and 6 the data length, and data starts at byte 7.
                            byte resultCode = buf[4];
                            string info = "";
                            var length = buf[5] << 8 | buf[6];
                            switch (buf[2] << 8 | buf[3])
                            {
                                case 0x0500:
                                    // The status sub-command reads flags from bytes 7 to 18,
                                    // skipping byte 13. A flag equal to 1 selects the positive
                                    // text and any other value the negative one, while byte 8 is
                                    // shown as a number.
                                    BmsInstance.DMParameter.GpsSignal = buf[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = buf[8].ToString();
                                    BmsInstance.DMParameter.SimCard = buf[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = buf[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = buf[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = buf[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = buf[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = buf[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = buf[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = buf[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = buf[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // The address is a fixed 40-byte ASCII field and the port a
                                    // 6-byte field, joined with a colon and decoded as is, without
                                    // trimming.
                                    var szIp = Encoding.ASCII.GetString(buf, 7, 40);
                                    var szPort = Encoding.ASCII.GetString(buf, 47, 6);
                                    BmsInstance.DMParameter.ReadIp = szIp + ":" + szPort;
                                    break;
                                case 0x0503:
                                    // Two-byte big-endian counter.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = buf[7] << 8 | buf[8];
                                    break;
                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = buf[7] << 8 | buf[8];
                                    break;
                                case 0x0506:
                                    // Variable-length text uses the data length taken from bytes 5
                                    // and 6.
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(buf, 7, length);
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(buf, 7, length);
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(buf, 7, length);
                                    break;
                                case 0x050B:
                                    BmsInstance.DMParameter.ReadLoggingTime = buf[7];
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(buf, 7, length);
                                    break;
                                case 0x050F:
                                    var szIp2 = Encoding.ASCII.GetString(buf, 7, 40);
                                    var szPort2 = Encoding.ASCII.GetString(buf, 47, 6);
                                    BmsInstance.DMParameter.ReadOtherIp = szIp2 + ":" + szPort2;
                                    break;
                                case 0x0511:
                                    // Two 32-bit big-endian values, from bytes 7 to 10 and bytes
                                    // 11 to 14.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (buf[7] << 24) + (buf[8] << 16) + (buf[9] << 8) + buf[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (buf[11] << 24) + (buf[12] << 16) + (buf[13] << 8) + buf[14];
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(buf, 7, length);
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(buf, 7, length);
                                    break;
                                case 0x0581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(buf, 7, length);
                                    // Only this sub-command turns the result code into a detail
                                    // text; codes above 5 leave the text empty.
                                    switch (resultCode)
                                    {
                                        case 0x00:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 0x01:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 0x02:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 0x03:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 0x04:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 0x05:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;
                                // These sub-commands store nothing, but they still produce the
                                // notice below.
                                case 0x0501:
                                    break;
                                case 0x0504:
                                    break;
                                case 0x0508:
                                    break;
                                case 0x050A:
                                    break;
                                case 0x050D:
                                    break;
                                case 0x050E:
                                    break;
                                case 0x0510:
                                    break;
                                case 0x0512:
                                    break;
                            }
                            // A result code of 0 shows a success notice. Any other code shows a
                            // failure notice with the detail text, which is empty except after
                            // 0x0581. ShowExecuting is cleared in both cases.
                            if (resultCode == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                                });
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // The exception is rethrown unchanged, so a failure here reaches the
                        // caller of AnalyseData rather than being counted like the analog and
                        // alarm errors.
                        throw;
                    }
                    break;
                case 0x80://字节统计
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] buf = _rpack.Bytes;
                        int offset = 0;
                        // Layout: a clock-type byte (0 external, otherwise internal), an MCU
                        // status byte (0 normal, otherwise abnormal) and a big-endian word of
                        // operating time shown as a plain number.
                        BmsInstance.MCUFreqClockType = buf[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = buf[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        int operatingTime = (ushort)((buf[offset++] << 8) + buf[offset++]);
                        BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero num with a payload longer than 25 bytes whose first byte is
                        // 0xE5 is checked further. Its first 25 bytes must equal the fixed
                        // sequence for the success flash, and any difference shows the error flag.
                        // Any other payload only resets the status.
                        if (_rpack.num == 0)
                        {
                            byte[] buf = _rpack.Bytes;
                            if (buf.Length > 25 && buf[0] == 0xE5)
                            {
                                if (Enumerable.SequenceEqual(Enumerable.Take(buf, 25), new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A }))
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
                        // Unlisted commands have no payload parsing. A non-zero num flashes the
                        // error flag and zero flashes success, each after RestoreStatus.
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
