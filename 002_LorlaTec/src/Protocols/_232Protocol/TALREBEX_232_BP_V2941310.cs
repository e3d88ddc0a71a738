/*
 * Applies each parsed reply packet from a serial battery-management device to the shared
 * BmsInstance state, picking a handler by the packet's command byte. Live-data replies 0x42 and
 * 0x44 fill the selected pack's MonitoringData slot and its cell and temperature collections. The
 * D0–E7, A0, A8, AE, AF, B5 and B6 replies acknowledge writes or decode readbacks of a
 * fifteen-step parameter sequence and report progress through ReadStatu. Other replies carry
 * version strings, stored board records, the clock, protocol lists and names, and network or MCU
 * diagnostics. Multi-byte fields are read big-endian through a running pos cursor, and feedback is
 * given by briefly raising ShowSuccess, ShowErr or ShowUnSup on a background task.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V2941310 : RS232Protocal
    {
        /// <summary>
        /// Entry point for one received packet. _rpack.cmd picks the handler and _rpack.Bytes holds
        /// the payload. Many handlers treat a non-zero _rpack.num as failure and show the error
        /// notice. Handlers write into BmsInstance and into services resolved from BootStrapper,
        /// and return nothing. Exceptions are caught only in the 0x44 and 0xA1 handlers and
        /// propagate from the rest.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case matches one reply command byte. Where a handler ends early with break
            // inside an if, that break leaves this switch and so ends AnalyseData.
            switch (_rpack.cmd)
            {
                // This reply's outcome depends only on num. Unlike most other cases, it does not
                // check Bytes for null.
                case 0x63:
                    {
                        // A num of 9 is treated as failure. Any other value, including 0, counts
                        // as success. RestoreStatus runs on both paths.
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();

                            // The notice is a UI element, so it is shown through
                            // CheckBeginInvokeOnUI. That call runs the action at once when already
                            // on the UI thread and otherwise queues it to the dispatcher. Its two
                            // texts come from string resources.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();

                            // ShowSuccess is raised for one second on a thread-pool task, so the
                            // sleep never blocks the caller. The same raise-sleep-clear pattern
                            // recurs below, with two seconds for ShowErr and ShowUnSup.
                            // Overlapping flashes share one flag, so the first task to wake clears
                            // it for both.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Reply carrying a protocol text.
                case 0x00:
                    {
                        // 0x14 is 20. A null payload or one shorter than 20 bytes leaves
                        // OldProtocol unchanged and skips RestoreStatus.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 0x14)
                        {
                            // Two statements share this line, and RestoreStatus runs before the
                            // assignment. The whole payload is decoded as ASCII, not just its
                            // first 20 bytes. Every NUL and every space is removed, so spaces
                            // inside the text disappear too.
                            GlobalMaster.RestoreStatus(); BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // Reply carrying the number of subordinate modules.
                case 0x90: //获取从模块数量
                    if (_rpack.Bytes != null)
                    {
                        // InitPACKS receives the first payload byte, so the payload must hold at
                        // least one byte.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // These counters are indexed by SerialConnectViewModel.SelectPack as it
                        // stands. MonitoringData below is indexed by BmsInstance.SelectPack - 1
                        // instead. This case clears the communication and timeout counters for
                        // that index and sets Analysed, and it does not call RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }

                    break;
                // Live analog reply for one pack. It is parsed, checked for plausibility and then
                // copied into the selected pack's MonitoringData slot.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the payload using the reply address and InfoLen.
                            // Only packs[0] is read afterwards, so a reply carrying several packs
                            // contributes just its first one here.
                            PACKAnalog data = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (data != null && data.packs[0] != null)
                            {
                                double totalSingleVoltage = 0;
                                // CurrentAdr is set before the plausibility check, so it changes
                                // even when the frame is then discarded.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // The cell voltages are summed so they can be compared with the
                                // reported pack voltage.
                                foreach (double v in data.packs[0].SingleBatteryVoltages)
                                {
                                    totalSingleVoltage += v;
                                }
                                // The sum of cell voltages must lie within 80%–120% of the pack
                                // voltage, in the same raw units, with both bounds inclusive.
                                // Example: 16 cells of 3300 sum to 52800. A pack value of 52800
                                // accepts sums from 42240 to 63360, so the frame passes. A pack
                                // value of 70000 gives a range of 56000–84000, so the frame is
                                // rejected.
                                if (totalSingleVoltage < data.packs[0].PackAllVoltage * 0.8 || totalSingleVoltage > data.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // A rejected frame leaves MonitoringData untouched and only
                                    // increments TaskManager.errIndex. RestoreStatus is not called
                                    // on this path.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                }
                                else
                                {
                                    // Raw integers are scaled here. Voltages are divided by 1000,
                                    // so 52800 becomes 52.8. Currents are divided by 100, so -1250
                                    // becomes -12.5. MonitoringData is indexed by
                                    // BmsInstance.SelectPack - 1, so SelectPack counts from 1 and
                                    // must be at least 1. The slot written is the selected pack's,
                                    // not the one named by _rpack.adr.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[0].PackAllVoltage / 1000.0;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[0].PackCurrent / 100.0;

                                    // SOH, SOC, the cycle count and the four capacity fields are
                                    // copied without any scaling.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[0].SOH;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[0].SOC;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[0].Cycles;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[0].PackRemainingCapacity;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[0].PackFullyCapacity;

                                    // The independent voltage and current use the same scaling as
                                    // the pack values, 1/1000 and 1/100.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[0].IndependentVoltage / 1000.0;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[0].IndependentCurrent / 100.0;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = data.packs[0].AllFullyCapacity;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = data.packs[0].AllRemainingCapacity;

                                    // Cell fields are refreshed only when the frame reports at
                                    // least one cell. With BatteryNum 0, the previous cell list,
                                    // extremes and voltage difference stay as they were.
                                    if (data.packs[0].BatteryNum > 0)
                                    {
                                        // The SingleBatteries collection is rebuilt through
                                        // CheckBeginInvokeOnUI, so the change happens on the UI
                                        // thread. The max and min lines after this block read data
                                        // directly, so they do not wait for the rebuild.
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // When cells already exist, their Alarm and IsBalanced
                                            // values, which 0x44 replies set, are captured before
                                            // clearing. This keeps the rebuild from blanking them
                                            // until the next alarm frame.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                ObservableCollection<bool> blances = new ObservableCollection<bool>();
                                                foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    alarms.Add(item.Alarm);
                                                    blances.Add(item.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                                {
                                                    // Old alarm and balance values are reused only when
                                                    // the new BatteryNum is not larger than the previous
                                                    // list size. If the count grew, for example from 8
                                                    // to 16 cells, every cell starts with alarm 0 and
                                                    // not balanced. Cells are numbered from 1.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i], data.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, data.packs[0].BatteryNum <= blances.Count ? blances[i] : false));
                                                }
                                            }
                                            else
                                            {
                                                // On first fill, cells are created with only their
                                                // number and voltage.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }
                                        });

                                        // The extremes and their positions come from the decoded
                                        // voltage array on the calling thread, not from the
                                        // collection being rebuilt.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Min();

                                        // Array.IndexOf returns the first matching position, and
                                        // adding 1 makes it 1-based. With voltages {3300, 3350,
                                        // 3350}, the maximum 3350 gives MaxSingleIndex 2 and the
                                        // minimum 3300 gives MinSingleIndex 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                        // VoltageDifference is max minus min in raw cell units,
                                        // which is 50 in the example above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                    }

                                    // Temperatures are rebuilt the same way: on the UI thread, and
                                    // only when at least one sensor is reported.
                                    if (data.packs[0].TemperatureNum > 0)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Existing sensor alarms are captured first. Unlike
                                            // the cell case, each index keeps its old alarm
                                            // whenever that index existed before (i <
                                            // alarms.Count), even if the sensor count changed.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                                {
                                                    alarms.Add(item.Alarm);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                                {
                                                    // The last two readings are labelled MOS and
                                                    // environment, and earlier ones get the numbered
                                                    // header. With TemperatureNum 6, indices 0–3 become
                                                    // header 1 to 4, index 4 is MOS and index 5 is
                                                    // environment. With only 1 reading, just the
                                                    // environment entry is created. Each raw value has
                                                    // 2730 subtracted, is multiplied by 0.1 and is
                                                    // rounded to one place: 2980 becomes 25.0.
                                                    if (i < data.packs[0].TemperatureNum - 2)
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                                    else if (i == data.packs[0].TemperatureNum - 2)
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                                    else if (i == data.packs[0].TemperatureNum - 1)
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));

                                                }
                                            }
                                            else
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                                {
                                                    // The first fill uses the same labels and conversion
                                                    // but no alarms.
                                                    if (i < data.packs[0].TemperatureNum - 2)
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    else if (i == data.packs[0].TemperatureNum - 2)
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    else if (i == data.packs[0].TemperatureNum - 1)
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                                }
                                            }

                                        });

                                    }

                                    // CurrentMonitoringData is pointed at the updated slot.
                                    // RestoreStatus runs only on this accepted path.
                                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    GlobalMaster.RestoreStatus();
                                }

                            }
                            else
                            {
                                // This path is reached when PACKAnalog yields no first pack. The
                                // frame is logged when SysConfig.Log is on and is counted in
                                // errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                    }

                    break;
                // Alarm and status reply for the selected pack. It overlays per-cell and
                // per-sensor alarms onto the lists built by 0x42. It also derives PackStates flags
                // and status texts from bit fields. Any exception while parsing is logged and
                // counted rather than propagated.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                PACKAlarms data = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (data != null && data.packs[0] != null)
                                {

                                    // VAlarm takes the pack total-voltage alarm value directly.
                                    BmsInstance.VAlarm = data.packs[0].PACKAllVoltage;
                                    // The two equalisation bytes are combined, in the order given,
                                    // into one bool array by BalancedStatus2Array. Its i-th entry
                                    // is then used as the balancing state of cell i+1.
                                    bool[] balances = BalancedStatus2Array(new byte[] { data.packs[0].EqualisationStates1, data.packs[0].EqualisationStates2 });
                                    // Cell alarms are applied only when the alarm count equals the
                                    // current cell list length, so each alarm lines up with a cell
                                    // created by a 0x42 reply. On a mismatch, for instance before
                                    // any 0x42 reply has built the list, both the cell alarms and
                                    // the balance flags are skipped.
                                    if (data.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                        }
                                    }
                                    // Sensor alarms follow the same equal-length rule against the
                                    // temperature list.
                                    if (data.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    #region 指令状态1&2，保护状态
                                    // Status bits: ProtectStates2 bit 0x80 gives FullyCharge.
                                    // ProtectStates3 bit 0x01 gives BTStatus and bit 0x02 gives
                                    // WIFIStatus. InstructionsStates bit 0x02 gives the charge MOS
                                    // state and bit 0x04 the discharge MOS state.
                                    BmsInstance.PackStates.FullyCharge = (data.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (data.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (data.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    BmsInstance.PackStates.UpdateChargeMOSState((data.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[0].InstructionsStates & 0x04) == 0x04);

                                    // InstructionsStates also supplies bit 0x80 for Heater, 0x20
                                    // for ACin and 0x01 for Limit.
                                    BmsInstance.PackStates.Heater = (data.packs[0].InstructionsStates & 0x80) == 0x80;
                                    BmsInstance.PackStates.ACin = (data.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (data.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // ControlStates bit 0x40 drives the system-lock enable.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((data.packs[0].ControlStates & 0x40) == 0x40);
                                    // Charge and discharge direction are not read from this frame.
                                    // They come from the sign of SelectCurrent stored by the last
                                    // 0x42 reply, so a current of exactly 0 clears both flags.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The next two ControlStates bits are inverted: a cleared 0x20
                                    // means LED alarm enabled, and a cleared 0x10 means limit
                                    // enabled. For the beep alarm, a set 0x01 means enabled.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable((data.packs[0].ControlStates & 0x20) != 0x20);
                                    BmsInstance.PackStates.UpdateLimitEnable((data.packs[0].ControlStates & 0x10) != 0x10);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[0].ControlStates & 0x01) == 0x01);
                                    // The fault, protection and warning texts are built from the
                                    // raw status bytes and stored per pack at SelectPack - 1. They
                                    // are then mirrored into the Current properties below.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[0].ErrStates, data.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[0].ProtectStates1, data.packs[0].ProtectStates2, data.packs[0].InstructionsStates, data.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[0].AlarmStates1, data.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // DefaultStatus makes this a one-shot. Only the first 0x44
                                    // reply after the flag is set copies ControlStates bit 0x08
                                    // into system config "0x99_0809", as true when the bit is
                                    // clear. The flag is then cleared, so later replies leave that
                                    // config alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = (data.packs[0].ControlStates & 0x08) != 0x08;
                                        DefaultStatus = false;
                                    }
                                    #endregion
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
                                // Any exception thrown while parsing or indexing, for example on a
                                // short payload, is logged with its text when logging is on and is
                                // counted in errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }


                    }
                    break;
                // Software version reply.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // Exactly the first 20 bytes are decoded as ASCII, so the payload must
                            // hold at least 20 bytes. NULs and spaces are removed.
                            string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = str;
                        }


                    }
                    break;
                // Reply carrying both a software version and a hardware version.
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // The last 10 bytes are the hardware version, and everything before
                            // them is the software version. For example, a 30-byte payload splits
                            // into 20 + 10. The payload needs at least 10 bytes.
                            int len = _rpack.Bytes.Length - 10;
                            string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, len)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = str;
                            string hw = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, len, 10)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hw;
                        }

                    }
                    break;
                // Info reply split into a BMS string and an optional pack string.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // The character count is half of InfoLen. The first 20 characters form
                            // BMSInfo and the rest form PACKInfo. With InfoLen 80, len is 40:
                            // characters 0–19 go to BMSInfo and 20–39 to PACKInfo.
                            int len = _rpack.InfoLen / 2;
                            byte[] bmsbs = new byte[20];
                            bool pack = false;
                            int packlen = len - 20;
                            byte[] packbs = new byte[Math.Max(packlen, 0)];
                            string bmsstr = string.Empty;
                            string packstr = string.Empty;
                            // For each index, the whole payload is decoded again and one character
                            // is taken with Substring. Bytes must therefore decode to at least len
                            // characters.
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    string temp = System.Text.Encoding.ASCII.GetString(_rpack.Bytes)?.Substring(i, 1);
                                    bmsstr += temp;
                                }
                                else
                                {
                                    pack = true;
                                    if (i - 20 < packlen)
                                    {
                                        string temp = System.Text.Encoding.ASCII.GetString(_rpack.Bytes)?.Substring(i, 1);
                                        packstr += temp;
                                    }
                                }
                            }
                            bmsstr = bmsstr?.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when len exceeds 20, so shorter replies
                            // keep the previous pack string. BMSInfo is overwritten on every reply
                            // that reaches this point.
                            if (pack)
                            {
                                packstr = packstr?.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packstr;
                            }
                            BmsInstance.BMSInfo = bmsstr;
                        }

                    }
                    break;
                // Board history reply. Each packet carries one stored record, which is decoded
                // into a SinglePackData row and appended to BoardData. A null payload, an empty
                // payload or any decoding exception clears IsReadBoardRecords.
                case 0xA1:
                    {

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                // This break leaves the switch, so an empty payload adds no row.
                                break;
                            }
                            try
                            {
                                byte[] bytes = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                // PackNo is set to 1 for every record.
                                data.PackNo = 1;
                                //数据位置
                                int pos = 0;
                                //读取时间
                                string dateTime = string.Empty;
                                // The record time is six bytes: year offset from 2000, then month,
                                // day, hour, minute and second. They are printed without zero
                                // padding, so a month byte of 3 prints as "3", whereas 0xB1 below
                                // pads it to "03".
                                dateTime += bytes[pos++] + 2000;
                                dateTime += "-";
                                dateTime += bytes[pos++];
                                dateTime += "-";
                                dateTime += bytes[pos++];
                                dateTime += " ";
                                dateTime += bytes[pos++];
                                dateTime += ":";
                                dateTime += bytes[pos++];
                                dateTime += ":";
                                dateTime += bytes[pos++];
                                data.DataTime = dateTime;

                                // Index is one more than the number of rows already in BoardData
                                // when this packet is decoded.
                                data.Index = BmsInstance.BoardData.Count() + 1;

                                //解析电压
                                {
                                    // Cell block layout: a count byte, then that many 2-byte
                                    // big-endian values. Because (bytes[pos++] << 8) +
                                    // bytes[pos++] evaluates left to right, the first byte is the
                                    // high one: 0x0C, 0xE4 gives 3300.
                                    int vCount = bytes[pos++];
                                    for (int i = 0; i < vCount; i++)
                                    {
                                        ushort v = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                                        data.SingleBMSVoltages.Add(v);
                                    }

                                }
                                //解析温度
                                {
                                    // The temperature block has the same count-prefixed layout.
                                    int vCount = bytes[pos++];
                                    for (int i = 0; i < vCount; i++)
                                    {
                                        double temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                                        // The conversion subtracts 2730 and divides by 10, so 2980
                                        // gives 25.0 and 2630 gives -10.0.
                                        temp = (temp - 2730) / 10.0;
                                        data.Temperatures.Add(temp);
                                    }
                                }
                                // Current is reinterpreted as a signed 16-bit value before
                                // scaling. So 0xFF, 0x38 (65336) becomes -200 and then -2.00.
                                data.Current = (Int16)((bytes[pos++] << 8) + bytes[pos++]) / 100.0;
                                // Total voltage is unsigned and divided by 1000, and the two
                                // capacities are multiplied by 10.
                                data.TotalVoltage = (ushort)((bytes[pos++] << 8) + bytes[pos++]) / 1000.0;
                                data.RemainingCapacity = (ushort)((bytes[pos++] << 8) + bytes[pos++]) * 10;
                                data.FullCapacity = (ushort)((bytes[pos++] << 8) + bytes[pos++]) * 10;
                                // The capacity ratio is multiplied by 100, rounded to a whole
                                // number and clamped to the range 0–100 before it is stored as
                                // SOC.
                                double result = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (result > 100)
                                {
                                    result = 100;
                                }
                                if (result < 0)
                                {
                                    result = 0;
                                }
                                data.SOC = result;

                                // Five status bytes follow, named adr, protect, bms, can and chk.
                                // An optional sixth byte, cmd, is read only when another byte
                                // remains (bytes.Count() >= pos + 1). Without it, cmd stays 0.
                                byte adr = bytes[pos++];
                                byte protect = bytes[pos++];
                                byte bms = bytes[pos++];
                                byte can = bytes[pos++];
                                byte chk = bytes[pos++];
                                byte cmd = 0;
                                if (bytes.Count() >= pos + 1)
                                {
                                    cmd = bytes[pos++];
                                }


                                // The extremes and their spread are taken over the decoded cell
                                // values of this record.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                // The status bytes go to the text builders as follows: bms to
                                // GetFaultStr; adr, protect and cmd to GetProtectStr; can and chk
                                // to GetAlarmStr.
                                data.ErrMsg = GetFaultStr(bms);
                                data.ProtectMsg = GetProtectStr(adr, protect, cmd);
                                data.WarnningMsg = GetAlarmStr(can, chk);
                                // A column layout message carrying this record's cell and
                                // temperature counts is sent while isGenedSaveRecordsCloumn is
                                // false. This code never sets that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is added and the "ScrollLast1" message is sent on the UI
                                // thread, so BoardData only changes there.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });




                            }
                            catch (Exception ex)
                            {
                                // The exception is not logged. Its only effect is clearing
                                // IsReadBoardRecords.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }

                    }
                    break;
                // Device clock reply.
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            //读取时间
                            string dateTime = string.Empty;
                            // This uses the same six-byte time layout as 0xA1, but month through
                            // second are zero-padded with "D2". The result reads as year-month-day
                            // hour:minute:second with two-digit fields.
                            dateTime += bytes[pos++] + 2000;
                            dateTime += "-";
                            dateTime += bytes[pos++].ToString("D2");
                            dateTime += "-";
                            dateTime += bytes[pos++].ToString("D2");
                            dateTime += " ";
                            dateTime += bytes[pos++].ToString("D2");
                            dateTime += ":";
                            dateTime += bytes[pos++].ToString("D2");
                            dateTime += ":";
                            dateTime += bytes[pos++].ToString("D2");
                            BmsInstance.BMSTime = dateTime;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    break;
                // From here, pairs of command codes form a fifteen-step parameter sequence. In
                // each pair, one code acknowledges a write and only sets "Writing (n/15)", and the
                // other returns read values and sets "Reading (n/15)". In every step, a non-zero
                // num clears ShowExecuting and flashes ShowErr, but the progress text is still set
                // and readbacks are still decoded.
                case 0xD0:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";

                        }

                    }
                    break;
                // Readback for step 1, decoded into FormCfg1[0].
                case 0xD1:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            // Layout: an enable byte, then three big-endian 16-bit values
                            // (warning, protect, recovery), each divided by 1000 and shown with
                            // three decimals, then a delay byte multiplied by 100. Raw 3650
                            // becomes "3.650", and a delay byte of 10 becomes "1000".
                            BmsInstance.FormCfg1[0].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            byte temp3 = bytes[pos++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue(((int)temp3 * 100).ToString());


                        }

                    }
                    break;
                // Write acknowledgement for step 2. It only updates the progress text.
                case 0xD2:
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


                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";


                        }

                    }
                    break;
                // Readback for step 2, same layout as 0xD1, decoded into FormCfg1[1].
                case 0xD3:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.FormCfg1[1].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            byte temp3 = bytes[pos++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue(((int)temp3 * 100).ToString());

                        }

                    }
                    break;
                // Write acknowledgement for step 4. Its readback, 0xD5, fills FormCfg1[2], while
                // step 3 (0xD6 and 0xD7) fills FormCfg1[3].
                case 0xD4:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";

                        }

                    }
                    break;
                // Readback for step 4, same layout as 0xD1.
                case 0xD5:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.FormCfg1[2].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            byte temp3 = bytes[pos++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue(((int)temp3 * 100).ToString());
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

                    }
                    break;
                // Readback for step 3, same layout as 0xD1, decoded into FormCfg1[3].
                case 0xD7:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.FormCfg1[3].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                            byte temp3 = bytes[pos++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue(((int)temp3 * 100).ToString());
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
                        // This break sits inside the case block rather than after it. Either
                        // placement ends the case.
                        break;
                    }
                // Readback for step 5, decoded into BmsCfgs[0].
                case 0xD9:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;

                            // Layout: an enable byte, two unsigned 16-bit values stored unscaled,
                            // then a delay byte multiplied by 100, so a byte of 20 becomes 2000.
                            BmsInstance.BmsCfgs[0].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp1);
                            byte temp2 = bytes[pos++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue((int)temp2 * 100);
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

                    }
                    break;
                // Readback for step 6, decoded into BmsCfgs[2] with the same layout as 0xD9.
                case 0xDB:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = bytes[pos++] != 0;
                            // These two values are read as signed 16-bit and stored as magnitudes.
                            // For example, 0xFF, 0x38 is -200 and is stored as 200.
                            short temp = (short)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                            short temp1 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp1));
                            byte temp2 = bytes[pos++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue((int)temp2 * 100);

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

                    }
                    break;
                // Readback for step 9: one enable flag and six temperature thresholds, for
                // FormCfg2[0] and FormCfg2[2].
                case 0xDD:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.FormCfg2[0].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            // The threshold conversion divides by 10, rounds to two places,
                            // subtracts 273 and formats with two decimals. Raw 3230 becomes 323.0
                            // and then "50.00". This is the same mapping as the live readings'
                            // (raw - 2730) * 0.1.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own, so it copies
                            // FormCfg2[0]'s flag.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort temp3 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp4 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp5 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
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

                    }
                    break;
                // Readback for step 10, same layout as 0xDD, decoded into FormCfg2[1] and
                // FormCfg2[3].
                case 0xDF:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.FormCfg2[1].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[3] shares FormCfg2[1]'s enable flag.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort temp3 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp4 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp5 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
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

                    }
                    break;
                // Readback for step 7: two more BmsCfgs[2] entries, with no enable byte.
                case 0xE3:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            // This signed 16-bit value is stored as a magnitude, as in 0xDB.
                            short temp2 = (short)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp2));
                            byte temp3 = bytes[pos++];
                            // The byte is scaled by 25, so 8 becomes 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(temp3 * 25);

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

                    }
                    break;
                // Readback for step 11.
                case 0xE5:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            // A single byte is read without advancing pos and multiplied by 25, so
                            // 4 becomes 100. It goes into BmsCfgs[2].Configs[5].
                            byte temp = bytes[pos];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(temp * 25);

                        }

                    }
                    break;
                // Write acknowledgement for step 13. Its readback arrives as 0xA0.
                case 0xA8:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";

                        }

                    }
                    break;
                // Readback for step 13, decoded into BmsCfgs[3] entries 2 and 3.
                case 0xA0:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            // The first value is divided by 1000, so 3200 becomes 3.2. The second
                            // is stored unscaled.
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp1);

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

                    }
                    break;
                // Readback for step 12, decoded into BmsCfgs[3] entries 0 and 1 with the same
                // scaling as 0xA0.
                case 0xB6:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(temp / 1000.0);
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp1);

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

                    }
                    break;
                // Readback for step 8, decoded into BmsCfgs[1].
                case 0xAF:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(temp / 1000.0);
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp1);
                            byte temp2 = bytes[pos++];
                            // This trailing byte is stored unscaled, unlike the delay bytes of
                            // steps 1 to 6, which are multiplied by 100.
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(temp2);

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

                    }
                    break;
                // Readback for step 14.
                case 0xE1:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            // Layout: an enable byte plus three temperature thresholds for
                            // FormCfg2[4], converted as in 0xDD.
                            BmsInstance.FormCfg2[4].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        }

                    }
                    break;
                // Final write acknowledgement of the sequence.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // ShowExecuting is cleared whatever num is, which ends the busy state.
                            // ReadStatu is then emptied rather than given a step number.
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
                            BmsInstance.ReadStatu = "";
                        }

                    }
                    break;
                // Final readback: FormCfg2[6] and FormCfg2[5] share one enable flag.
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // As in 0xE6, the busy state ends here before any error flash, so the
                            // flash task only toggles ShowErr.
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
                            BmsInstance.ReadStatu = "";
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            BmsInstance.FormCfg2[6].IsEnable = bytes[pos++] != 0;
                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                            ushort temp1 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp2 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[5] copies FormCfg2[6]'s enable flag. Index 6 is filled from
                            // the payload before index 5.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort temp3 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp4 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                            ushort temp5 = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));

                        }

                    }
                    break;
                // Reply with three values for SystemCfgs[5], followed by a success flash.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            ushort high = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            // Each 16-bit value is multiplied by 10 and assigned through the
                            // SetValue property, which these system configs expose as settable.
                            // For example, raw 500 becomes 5000.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = high * 10;
                            ushort low = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = low * 10;
                            ushort rand = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = rand * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });

                        }
                    }
                    break;
                // Reply with one unscaled 16-bit value for SystemCfgs[3].Configs[0], followed by a
                // success flash.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;

                            ushort temp = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });


                        }
                    }
                    break;
                // Protocol selection reply.
                case 0xeb://获取通讯协议
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int pos = 0;

                            // Exactly three bytes fill CanProtocol, RS485Protocol and Mode in that
                            // order. Any other length sets all three to -1. The raw byte values
                            // are stored here, whereas 0x62 stores positions in the protocol
                            // lists.
                            if (bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = bytes[pos++];
                                BmsInstance.ProtocolSetting.RS485Protocol = bytes[pos++];
                                BmsInstance.ProtocolSetting.Mode = bytes[pos++];

                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                // Reply listing the available protocol serials.
                case 0x60://获取通讯设置数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int pos = 0;
                            //can protocol
                            byte canNumber = bytes[pos++];
                            BmsInstance.CANProtocolNumber = canNumber;
                            // Layout: a count byte and that many CAN serial bytes, then the same
                            // for RS485. Both lists are appended to and not cleared here, so a
                            // repeated reply adds its entries again.
                            for (int i = 0; i < canNumber; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[pos++]));
                            }
                            //rs485 protocol
                            byte rs485Number = bytes[pos++];
                            BmsInstance.RS485ProtocolNumber = rs485Number;
                            for (int i = 0; i < rs485Number; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[pos++]));
                            }
                        }

                    }
                    break;
                // Protocol name reply, matched against the lists built by 0x60.
                case 0x61://获取协议名称
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int pos = 0;

                            // The first byte is the number of entries that follow.
                            byte function = bytes[pos++];
                            // PACKCOMMAND elements steer decoding. Element 0 equal to 0 selects
                            // ASCII names. Element 1 equal to 1 selects the RS485 list, and any
                            // other value the CAN list. Element 2 is the expected entry count.
                            bool ascii = _rpack.PACKCOMMAND[0] == 0;
                            // A reply whose entry count differs from PACKCOMMAND[2] is ignored
                            // entirely, apart from RestoreStatus.
                            if (function == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> currentList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < function; i++)
                                {
                                    // Each entry is a serial byte followed by a NUL-terminated
                                    // name. Reading stops at the terminator, or at the end of the
                                    // payload if none is found.
                                    byte protocolNumber = bytes[pos++];
                                    string name = "";
                                    if (ascii)
                                    {
                                        while (pos < bytes.Length)
                                        {
                                            var tempStr = System.Text.Encoding.ASCII.GetString(bytes, pos++, 1);
                                            if (tempStr == "\0")
                                            {
                                                break;
                                            }
                                            name += tempStr;
                                        }

                                    }
                                    else
                                    {
                                        // Non-ASCII names are collected as raw bytes up to the
                                        // NUL.
                                        List<byte> tempBytes = new List<byte>();
                                        while (pos < bytes.Length)
                                        {
                                            var tempByte = bytes[pos++];
                                            if (tempByte == 0)
                                            {
                                                break;
                                            }
                                            tempBytes.Add(tempByte);
                                        }
                                        // The encoding is chosen by the first byte's high hex
                                        // digit. A name starting with a byte from 0xE0 to 0xEF is
                                        // decoded as UTF-8. Anything else, including an empty
                                        // name, is decoded as GB2312.
                                        if (BitConverter.ToString(tempBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            name = System.Text.Encoding.UTF8.GetString(tempBytes.ToArray());
                                        }
                                        else
                                        {
                                            name = System.Text.Encoding.GetEncoding("GB2312").GetString(tempBytes.ToArray());
                                        }
                                    }
                                    // A name is applied to the first list item with the same
                                    // serial. Names for serials not in the list are dropped.
                                    var currentProtocol = currentList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (currentProtocol != null)
                                    {
                                        currentProtocol.ProtocolName = name;
                                    }

                                }
                            }

                        }
                    }
                    break;
                // Reply naming the protocols currently in use.
                case 0x62://获取协议类型

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int pos = 0;


                        // The payload is exactly two bytes: the CAN serial and the RS485 serial.
                        // Each is translated into its position in the matching list. For example,
                        // with serials {3, 7, 9}, a byte of 7 sets CanProtocol to 1. A serial
                        // missing from its list leaves that setting at its previous value, and
                        // Mode becomes -2 on both paths.
                        if (bytes.Length == 2)
                        {
                            //can protocol type
                            byte canProtocol = bytes[pos++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count; i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Protocol = bytes[pos++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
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
                // Network module status reply. Like 0x66, 0x67 and 0x80, it skips RestoreStatus.
                // Instead, it clears TaskManager's communication counter for the selected pack and
                // sets Analysed.
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;


                            // A non-zero num flashes the error, and break leaves the switch, so
                            // the payload is not read.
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
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            // First byte 1 means data follows. Otherwise the same byte is 0 for
                            // unsupported (info notice) or anything else for an error.
                            if (bytes[pos++] == 0x01)
                            {
                                // The state byte maps the values 0 to 4 to localized status texts.
                                // Any other value is shown as "Unknown".
                                byte state = bytes[pos++];
                                switch (state)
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

                                // Six bytes are rendered as twelve uppercase hex digits without
                                // separators.
                                byte[] mac = new byte[6];
                                Array.Copy(_rpack.Bytes, pos, mac, 0, 6);
                                string strMac = BitConverter.ToString(mac).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = strMac;
                                pos += 6;

                                // The SSID, password, second address and user name are each a
                                // length byte followed by that many ASCII bytes, with pos advanced
                                // past them. NULs are stripped from all four. The first three are
                                // also trimmed, while the user name has all spaces removed.
                                byte ssidLen = bytes[pos++];
                                string ssid = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, pos, ssidLen)?.Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid;
                                pos += ssidLen;

                                byte psdLen = bytes[pos++];
                                string psd = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, pos, psdLen)?.Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = psd;
                                pos += psdLen;

                                // Between the password and the second address sits a single byte,
                                // shown as its decimal value.
                                byte ip1 = bytes[pos++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = ip1.ToString();


                                byte ip2Len = bytes[pos++];
                                string ip2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, pos, ip2Len)?.Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ip2;
                                pos += ip2Len;

                                byte userLen = bytes[pos++];
                                string userNaem = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, pos, userLen)?.Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = userNaem;


                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // When the first byte is not 0x01, a value of 0 shows the
                                // unsupported notice and any other value shows the error notice.
                                if (bytes[0] == 0)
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
                        }
                    }
                    break;
                // Module identity reply: a 0x01 flag, then a length-prefixed ASCII string stored
                // in SystemCfgs[9].Configs[0] with NULs and spaces removed. A flag of 0 shows the
                // unsupported notice, and other values show the error notice.
                case 0x66:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            if (bytes[pos++] == 0x01)
                            {
                                byte imeiLen = bytes[pos++];
                                string imei = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, pos, imeiLen)?.Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = imei;
                            

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (bytes[0] == 0)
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
                        }
                    }
                    break;
                // Parameter reply, read at fixed offsets rather than through a cursor.
                case 0x67:
                    if (_rpack.Bytes != null)
                    {

                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        // As in 0x64, a non-zero num shows the error notice and leaves the switch
                        // before any offset is read.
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
                        byte[] bytes = _rpack.Bytes;
                        // bytes[5] is the result: 0 means success, 1 means unsupported, and any
                        // other value means error.
                        if (bytes[5] == 0x00)
                        {
                            // The parameter code is big-endian in bytes 3 and 4, so 0x0F, 0x04
                            // gives 0x0f04.
                            int param = (bytes[3] << 8) + bytes[4];
                            switch (param)
                            {
                                case 0x0f03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0f04:

                                    // Signal strength is one byte at offset 8, shown as a positive
                                    // number followed by " dbm*(-1)", so 65 becomes "65 dbm*(-1)".
                                    // Zero is treated as a failed read: a resource error text is
                                    // written and the error notice is shown.
                                    byte btRssi = bytes[8];
                                    if (btRssi > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = btRssi.ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });

                                    }
                                    break;

                                case 0x0f05:
                                    // Code 0x0f05 is handled the same way but writes to
                                    // SystemCfgs[11].
                                    byte rssi = bytes[8];
                                    if (rssi > 0)
                                    {

                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = rssi.ToString() + " dbm*(-1)";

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
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;


                                // Any other parameter code shows the error notice.
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else
                        {
                            if (bytes[5] == 0x01)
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
                    }
                    break;
                // MCU diagnostics reply.
                case 0x80:
                    {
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
                            byte[] bytes = _rpack.Bytes;
                            //数据位置
                            int pos = 0;
                            // Byte 0 equal to 0 means the external clock, otherwise internal. Byte
                            // 1 equal to 0 means normal, otherwise abnormal. A big-endian 16-bit
                            // operating time follows and is shown as a plain number.
                            BmsInstance.MCUFreqClockType = bytes[pos++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytes[pos++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort operatingTime = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // This reply gives feedback only when num is 0. Any other num shows nothing.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0x00)
                        {
                            byte[] bytes = _rpack.Bytes;
                            // Success requires more than 25 bytes whose first 25 equal the fixed
                            // table below. A mismatch shows the error notice. A payload of 25
                            // bytes or fewer, or one not starting with 0xE5, shows nothing.
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                byte[] verifyByte = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(verifyByte))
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
                // Any other command is treated as a plain acknowledgement. A num of 0 flashes
                // success and any other value flashes error, with RestoreStatus on both paths. A
                // null payload is ignored.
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
    }
}
