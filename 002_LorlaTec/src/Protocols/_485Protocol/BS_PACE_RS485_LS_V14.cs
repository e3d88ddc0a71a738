/*
 * Implements one RS485 protocol variant: it builds the system-settings page list and turns each
 * decoded reply frame into updates on the shared BmsInstance state. AnalyseData switches on the
 * reply's command byte. The 0x42 and 0x44 monitoring replies fill the selected pack's slot in
 * MonitoringData at index SelectPack - 1. 0x42 rebuilds the cell and temperature lists, and 0x44
 * lays alarm and balance flags on them only when the counts match, so a 0x42 must arrive first.
 * The configuration replies parse big-endian fields into FormCfg1, FormCfg2, BmsCfgs and
 * SystemCfgs, advance a "(n/15)" progress text, and raise timed ShowErr or ShowSuccess flags.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_RS485_LS_V14 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：以太网服务端、客户端两页（SystemCfgs[8]、[9]，应答 0xF3 填），应答 0x1F 的值（[10]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // WithEthernetPages takes the base pages and returns the collection the extra page is
            // added to, so the 0x1F page ends up last. The reply handlers below write into
            // BmsInstance.SystemCfgs by position: 0xF3 writes [8] and [9], 0x1F writes [10], 0xA6
            // writes [5] and 0xED writes [3]. Adding, removing or reordering pages here shifts
            // which page those replies update.
            var packs = WithEthernetPages(base.GenSystemSettingPack());
            // The 0x1F reply handler fills only Configs[0] of this page, from a single two-byte
            // big-endian value. The two trailing arguments are passed to FramePage unchanged.
            packs.Add(FramePage(0x1F, 1, 1));
            return packs;
        }



        /// <summary>
        /// Dispatches one reply on its command byte and writes the parsed values into BmsInstance,
        /// GlobalMaster or TaskManager state. Most configuration replies follow the same steps: a
        /// null-payload guard, GlobalMaster.RestoreStatus, a two-second ShowErr when _rpack.num is
        /// non-zero, a "Writing" or "Reading" progress text, then a fixed big-endian field layout.
        /// Only 0x42 and 0x44 catch or count parse failures. In the other cases, a payload shorter
        /// than its layout throws out of this method. The read cases index the payload directly.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            var _cmd = _rpack.cmd;
            // Only 0x90 (with a payload) and 0x42 leave through return. Every other path reaches a
            // break, and nothing follows the switch, so the two exits behave the same for callers.
            switch (_cmd)
            {
                case 0x00:
                    // Replies with a null payload or fewer than 20 bytes are dropped without
                    // calling RestoreStatus and without changing OldProtocol.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and space is
                        // removed, including spaces inside the text. For example, "AB 12\0\0"
                        // becomes "AB12".
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                //获得PACK数量
                case 0x90:
                    {
                        // An empty or null payload falls through to break. In that case the pack
                        // list is not initialised and the timeout counters below are not reset.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                        {
                            // Only the first byte is used as the pack count. Any further payload
                            // bytes are ignored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The communication slot is indexed by the serial view model's
                            // SelectPack as is, with no minus one. The monitoring cases below
                            // index MonitoringData with BmsInstance.SelectPack - 1 instead.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Returns directly after resetting the counters and setting Analysed.
                            // RestoreStatus is not called on this path, unlike most other replies.
                            return;
                        }
                    }
                    break;
                // 获得电池模拟量信息
                case 0x42:
                    {
                        // There is no length check here. PACKAnalog receives the raw payload and
                        // InfoLen, and a frame it cannot parse shows up as packs[0] being null,
                        // which the else branch logs as a length error.
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when the first PACKCOMMAND byte is
                            // 0xFF. The address and InfoLen from the frame are passed through
                            // unchanged.
                            PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (packAnalog != null && packAnalog.packs[0] != null)
                            {
                                // The summed cell voltages are checked against the pack total
                                // below. The sum uses the same raw units as PackAllVoltage, before
                                // any scaling.
                                double allSingleVoltage = 0;
                                // CurrentAdr is set as soon as packs[0] exists, so it changes even
                                // when the total-voltage check below rejects the frame.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var v in packAnalog.packs[0].SingleBatteryVoltages)
                                    allSingleVoltage += v;
                                // Accepts the frame only if the cell sum lies within 80% to 120%
                                // of the reported total. For a total of 52000 the window is 41600
                                // to 62400: sixteen cells of 3250 (sum 52000) pass, while a sum of
                                // 40000 is discarded.
                                if (allSingleVoltage < packAnalog.packs[0].PackAllVoltage * 0.8 ||
                                    allSingleVoltage > packAnalog.packs[0].PackAllVoltage * 1.2)
                                {
                                    //解析失败
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // A rejected 0x42 bumps errIndex and returns before any
                                    // monitoring field, CurrentMonitoringData or RestoreStatus is
                                    // touched, so the previous values stay on screen.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;

                                }
                                // SelectPack is treated as 1-based, so it must be at least 1 for
                                // this index to be valid. The total is divided by 1000, so a raw
                                // 52000 is stored as 52.0.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                                // The raw current is divided by 100 and keeps its sign. For
                                // example, -1250 becomes -12.5. The sign is read later by 0x44 to
                                // set the charge and discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and both capacities are copied without
                                // scaling. Only the voltage and current fields in this block are
                                // divided.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same scales as the
                                // pack totals: divided by 1000 and by 100.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                                // With a cell count of zero, the cell list and the max/min
                                // statistics keep their previous values.
                                if (packAnalog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an ObservableCollection that may be bound
                                    // to the UI, so it is rebuilt through the dispatcher. When
                                    // this runs off the UI thread, the rebuild is queued and may
                                    // finish after the max/min lines below and after this method
                                    // returns.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When a list already exists, its Alarm and IsBalanced
                                        // values are captured first. 0x44 replies set those flags
                                        // and 0x42 does not carry them, so without this snapshot
                                        // every rebuild would wipe them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // The snapshot is taken inside the dispatched lambda.
                                            // It therefore reflects the list as it is when the UI
                                            // thread runs, including any 0x44 update applied
                                            // before then.
                                            ObservableCollection<PACKData.AlarmEnum> enums = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> bools = new ObservableCollection<bool>();
                                            foreach (var c in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                enums.Add(c.Alarm);
                                                bools.Add(c.IsBalanced);
                                            }
                                            // The list is cleared and refilled rather than updated
                                            // in place. This lets the number of entries follow
                                            // BatteryNum when the cell count changes.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Only the first BatteryNum voltages are listed. Cell
                                            // numbers shown to the user start at 1.
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // The carry-over is all or nothing. The old flags
                                                // are reused only when BatteryNum is no larger than
                                                // the old list. Old 16 cells with a new count of 16
                                                // or 15 keeps the flags by index; a new count of 17
                                                // gives every cell NoAlarm and false.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new
                                                    SingleBatteryVoltage
                                                    (i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                                    packAnalog.packs[0].BatteryNum <= enums.Count ? enums[i] : PACKData.AlarmEnum.NoAlarm,
                                                    packAnalog.packs[0].BatteryNum <= bools.Count ? bools[i] : false, false));
                                            }

                                        }
                                        else
                                        {
                                            // With no previous list, the cells are created through
                                            // the voltage-only constructor. The alarm and balance
                                            // state then comes from that constructor's defaults
                                            // until a matching 0x44 arrives.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new
                                                    SingleBatteryVoltage
                                                    (i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));

                                            }

                                        }


                                    });
                                    // Max and Min run over the whole SingleBatteryVoltages array,
                                    // not just the first BatteryNum entries. These lines run on
                                    // the calling thread, possibly before the dispatched rebuild
                                    // above.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                        = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage
                                        = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first matching position, plus one
                                    // to make it 1-based. For voltages [3300, 3250, 3310], the max
                                    // is 3310 at cell 3 and the min is 3250 at cell 2. On ties,
                                    // the lowest-numbered cell wins.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex
                                        = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages
                                        , BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex
                                        = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages
                                        , BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // Uses the raw max and min, so the difference is in raw
                                    // voltage units. The example above gives 3310 - 3250 = 60.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference
                                        = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                        - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // A temperature count of zero leaves the temperature list as it
                                // was.
                                if (packAnalog.packs[0].TemperatureNum > 0)
                                {
                                    // Rebuilt through the dispatcher for the same UI-binding
                                    // reason as the cell list, so it too may finish after this
                                    // method returns.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Alarms are carried over per index: entry i keeps its old
                                        // alarm whenever i is below the old count. This differs
                                        // from the all-or-nothing rule used for cells.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> enums = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var c in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                enums.Add(c.Alarm);
                                            }
                                            // The naming rule treats the last two entries of the
                                            // count as special. Growing or shrinking the count
                                            // therefore renames entries near the end.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // Each raw value is converted as (raw - 2730) * 0.1
                                            // and rounded to one decimal, so raw 2981 gives 25.1.
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // Naming by position, for TemperatureNum 6: indexes
                                                // 0 to 3 get the TemperatureHeader text plus 1 to 4,
                                                // index 4 gets MOSTemperatureHeader and index 5 gets
                                                // ENVTemperatureHeader. With a count of 2, there is
                                                // only a MOS and an environment entry; with a count
                                                // of 1, only the environment entry.
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    //普通温度
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new
                                                         TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                         Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                         i < enums.Count() ? enums[i] : PACKData.AlarmEnum.NoAlarm));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    //MOS温度
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new
                                                         TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                         Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                         i < enums.Count() ? enums[i] : PACKData.AlarmEnum.NoAlarm));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    //环境温度
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new
                                                         TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                         Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                         i < enums.Count() ? enums[i] : PACKData.AlarmEnum.NoAlarm));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill, using the constructor without an alarm
                                            // argument. Alarms are applied by the next 0x44 whose
                                            // count matches.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // Uses the same last-two-entries naming rule and the
                                                // same conversion as the branch above.
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new
                                                         TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                         Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new
                                                        TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new
                                                         TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                         Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }


                                    });
                                }


                                // Points CurrentMonitoringData at the selected pack's entry
                                // itself, so the dispatched list rebuilds still pending above land
                                // in the object it exposes.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus runs only after a frame passes both checks. The
                                // rejected paths return without it.
                                GlobalMaster.RestoreStatus();
                                return;
                            }
                            else
                            {
                                // Reached when PACKAnalog produced no first pack. The frame is
                                // counted in errIndex, and all monitoring data stays as it was.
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

                // Applies the alarm, balance and state-bit reply to the pack selected by
                // BmsInstance.SelectPack. The whole decode sits in a try block, so any exception
                // is logged when logging is on and counted in errIndex.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The second argument is the frame address, and InfoLen bounds the
                                // parse. Unlike PACKAnalog, no 0xFF flag is passed.
                                PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                // The packAlarms null test follows a constructor call, so the real
                                // check is whether packs[0] is null.
                                if (packAlarms == null || packAlarms.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // This break leaves the switch from inside the try block. The
                                    // else block, including the TaskManager counter resets, does
                                    // not run.
                                    break;
                                }
                                else
                                {
                                    // VAlarm takes the pack total-voltage alarm value as reported,
                                    // with no mapping.
                                    BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                    // The two equalisation bytes are expanded into one flag per
                                    // cell. The loop below reads Balanceds[i] for every alarm
                                    // index. If the array were shorter, the exception would be
                                    // caught by the catch below, after earlier cells had already
                                    // been updated.
                                    bool[] Balanceds = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                    // Alarms are applied only when the count matches the cell list
                                    // built by the last 0x42. A 0x44 handled before any 0x42 has
                                    // an empty list, so its cell alarms are skipped. The
                                    // dispatched 0x42 rebuild may also still be pending when this
                                    // count is read.
                                    if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // Sets the existing entries in place. The next 0x42
                                            // rebuild copies these Alarm and IsBalanced values
                                            // forward through its snapshot.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Balanceds[i];
                                        }
                                    }
                                    // The temperature list built by 0x42 includes the MOS and
                                    // environment entries, so the alarm array length must count
                                    // those two as well for the update to apply.
                                    if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    // Bit 7 of ProtectStates2 gives FullyCharge.
                                    BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    // Bits of InstructionsStates: bit 1 is the charge MOS, bit 2
                                    // the discharge MOS, bit 7 the heater, bit 5 ACin and bit 0
                                    // Limit. For 0x26 (0x20 + 0x04 + 0x02), both MOS states and
                                    // ACin are true, while the heater and Limit are false.
                                    BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // The charge and discharge flags come from the sign of the
                                    // current stored by the last 0x42, not from this frame. A
                                    // current of exactly 0.0 makes both false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                                    // Two of these bits are inverted. ControlStates bit 5 set
                                    // means LED alarm disabled, and bit 4 set means limit
                                    // disabled, while bit 0 set means beep enabled. For 0x21, the
                                    // LED alarm is disabled, the limit is enabled and the beep is
                                    // enabled.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                                    // The fault, protection and warning texts are stored per pack
                                    // at SelectPack - 1. The protection text also receives
                                    // InstructionsStates, as the board-record case does.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                    // The Current* properties are copied from the per-pack arrays
                                    // just written, so they always show the pack this reply was
                                    // applied to.
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus makes this a one-shot. The first successful
                                    // 0x44 seeds the "0x99_0809" system setting from ControlStates
                                    // bit 3, inverted: bit set gives false. Later replies leave
                                    // that setting untouched while DefaultStatus stays false.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }

                                    // Only the successful path resets the TaskManager
                                    // communication and timeout slots and sets Analysed. Both the
                                    // null-pack path and the catch path leave those slots
                                    // unchanged.
                                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                }

                            }
                            catch (Exception e)
                            {
                                // The exception text is appended to the log line, and the catch
                                // counts the frame in errIndex the same way as the null-pack path.
                                // Fields set before the exception keep their new values.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                //获得软件版本信息
                case 0xC1:
                    {
                        // RestoreStatus runs before the decode. GetString with a fixed count of 20
                        // needs at least 20 payload bytes, and there is no try block here.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only the first 20 bytes are read; later bytes are ignored. NULs and
                            // spaces are removed as in the 0x00 case.
                            var soft = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = soft;
                        }
                    }
                    break;
                //获得BMS和PACK的厂家信息
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Half of InfoLen is used as the character count. With InfoLen 80, len
                            // is 40: characters 0 to 19 form the BMS text and characters 20 to 39
                            // form the PACK text. The payload must hold at least len bytes, or
                            // Substring throws.
                            int len = _rpack.InfoLen / 2;
                            bool hasPackInfo = false;
                            // packInfoLength is len - 20, so the i - 20 test inside the loop holds
                            // for every i below len, and each character from 20 onward goes to the
                            // PACK text.
                            int packInfoLength = len - 20;
                            string strBMS = string.Empty;
                            string strPACK = string.Empty;
                            // Each step decodes the payload again and takes one character. The
                            // result matches decoding once, because ASCII maps one byte to one
                            // character.
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strBMS += character;
                                }
                                else
                                {
                                    hasPackInfo = true;
                                    if (i - 20 < packInfoLength)
                                    {
                                        var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        strPACK += character;
                                    }
                                }

                            }
                            // The BMS text is cleaned like the other strings, with every NUL and
                            // space removed.
                            strBMS = strBMS.Replace("\0", "").Replace(" ", "");
                            // When len is 20 or less, hasPackInfo stays false and PACKInfo keeps
                            // whatever an earlier 0xC2 stored. BMSInfo is always overwritten.
                            if (hasPackInfo == true)
                            {
                                strPACK = strPACK.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = strPACK;
                            }
                            BmsInstance.BMSInfo = strBMS;
                        }
                    }
                    break;
                // 电池板测试数据
                case 0xA1:
                    {
                        // Board test records arrive one per reply. A null payload or an empty one
                        // (next branch) ends the read by clearing IsReadBoardRecords. So does any
                        // exception while parsing, such as running past the end of a short
                        // payload.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload acts as the end-of-records marker, after
                            // RestoreStatus has already run.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }

                            try
                            {
                                var _bytes = _rpack.Bytes;
                                // Each record is stamped with the currently selected pack number,
                                // not with an address from the frame.
                                SinglePackData data = new SinglePackData();
                                data.PackNo = BmsInstance.SelectPack;
                                int index = 0;
                                string time = string.Empty;
                                // Six time bytes: year offset from 2000, month, day, hour, minute,
                                // second. They are not zero-padded, so hour, minute and second
                                // bytes 4, 5 and 6 give "4:5:6", whereas 0xB1 pads to "04:05:06".
                                time += (_bytes[index++] + 2000).ToString();
                                time += "-";
                                time += _bytes[index++].ToString();
                                time += "-";
                                time += _bytes[index++].ToString();
                                time += " ";
                                time += _bytes[index++].ToString();
                                time += ":";
                                time += _bytes[index++].ToString();
                                time += ":";
                                time += _bytes[index++].ToString();
                                data.DataTime = time;
                                // The record index is one more than the number of records already
                                // in BoardData. Records are added later on the UI thread.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte is followed by that many two-byte big-endian cell
                                // voltages, so the count fixes where every later field starts.
                                int bmsVoltageLen = _bytes[index++];
                                for (int i = 0; i < bmsVoltageLen; i++)
                                {
                                    // C# evaluates the two index++ reads left to right, so the
                                    // first byte is the high byte. 0x0C then 0xE4 gives 3300. The
                                    // same pattern is used for every two-byte field in this
                                    // method.
                                    ushort cellVoltage = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                                    data.SingleBMSVoltages.Add(cellVoltage);
                                }

                                // A second count byte introduces the temperatures, two bytes each.
                                int tempLen = _bytes[index++];
                                for (int i = 0; i < tempLen; i++)
                                {
                                    // Converted as (raw - 2730) / 10.0, so raw 0x0BA5 (2981) gives
                                    // 25.1. Unlike the 0x42 path, there is no rounding.
                                    double temperature =
                                        (((ushort)((_bytes[index++] << 8) + _bytes[index++])) - 2730) /
                                        10.0;
                                    data.Temperatures.Add(temperature);
                                }

                                // The Int16 cast makes the current signed before dividing by 100.
                                // 0xFB then 0x1E (64286) becomes -1250 and then -12.5.
                                data.Current = (Int16)((_bytes[index++] << 8) + _bytes[index++]) / 100.0;
                                // The total voltage is divided by 1000, while both capacities
                                // below are multiplied by 10, so the two scales differ.
                                data.TotalVoltage = (ushort)((_bytes[index++] << 8) + _bytes[index++]) / 1000.0;
                                data.RemainingCapacity = (ushort)((_bytes[index++] << 8) + _bytes[index++]) * 10;
                                data.FullCapacity = (ushort)((_bytes[index++] << 8) + _bytes[index++]) * 10;
                                // SOC is derived here, not read from the frame: remaining divided
                                // by full, times 100, rounded to a whole number and clamped to 0
                                // to 100. Remaining 12000 with full 10000 gives 120, which is
                                // stored as 100.
                                var percentValue = Math.Round(data.RemainingCapacity / data.FullCapacity * 100,
                                    0);
                                if (percentValue > 100)
                                {
                                    percentValue = 100;
                                }

                                if (percentValue < 0)
                                {
                                    percentValue = 0;
                                }

                                data.SOC = percentValue;
                                // Five status bytes follow in a fixed order: protection 1,
                                // protection 2, fault, alarm 1, alarm 2.
                                byte protectByte1 = _bytes[index++];
                                byte protectByte2 = _bytes[index++];
                                byte faultByte = _bytes[index++];
                                byte alarmByte1 = _bytes[index++];
                                byte alarmByte2 = _bytes[index++];
                                byte instructionByte = 0;
                                // The instruction byte is optional. It is read only when one more
                                // byte remains; otherwise 0 is passed to GetProtectStr.
                                if (_bytes.Count() >= index + 1)
                                {
                                    instructionByte = _bytes[index++];
                                }

                                // Max and Min throw for an empty sequence of numbers, so a record
                                // with a cell count of zero ends in the catch and stops the board
                                // read.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // A board record carries only one fault byte, so 0 fills the
                                // second fault byte that the 0x44 path passes.
                                data.ErrMsg = GetFaultStr(faultByte, 0);
                                data.ProtectMsg = GetProtectStr(protectByte1, protectByte2, instructionByte);
                                data.WarnningMsg = GetAlarmStr(alarmByte1, alarmByte2);

                                // The column-generation message carries the cell and temperature
                                // counts of this record. It is sent whenever
                                // isGenedSaveRecordsCloumn is false, and this method never sets
                                // that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(
                                        new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()),
                                        "GenBoardColumn");
                                }

                                // The record is added to BoardData on the UI thread, and
                                // ScrollLast1 is sent after the add within the same dispatched
                                // call.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any parse exception stops the board read without logging and
                                // without counting in errIndex, and the record is dropped.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also stops the board read, but here RestoreStatus is
                            // not called.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;
                //获得电池板时间
                case 0xB1:
                    {
                        // Needs at least six bytes, in the same order as the board-record time:
                        // year offset from 2000, month, day, hour, minute, second.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var SerMess = _rpack.Bytes;
                            string time = string.Empty;
                            time += (SerMess[0] + 2000).ToString();
                            time += "-";
                            // The "D2" format pads to two digits, so a byte of 9 becomes "09" and
                            // the stored string has a fixed width, unlike 0xA1.
                            time += SerMess[1].ToString("D2");
                            time += "-";
                            time += SerMess[2].ToString("D2");
                            time += " ";
                            time += SerMess[3].ToString("D2");
                            time += ":";
                            time += SerMess[4].ToString("D2");
                            time += ":";
                            time += SerMess[5].ToString("D2");
                            BmsInstance.BMSTime = time;
                            // The success flag is raised on a thread-pool task that sleeps one
                            // second and clears it. The sleep blocks that worker, not the thread
                            // handling replies.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                //写均衡控制权限回复
                case 0xD0:
                    {
                        // Reply to a write in the fifteen-step configuration sequence. The step
                        // numbers shown are not in command order: D0/D1 is 1, D2/D3 is 2, D6/D7 is
                        // 3, D4/D5 is 4, D8/D9 is 5, DA/DB is 6, E2/E3 is 7, AE/AF is 8, DC/DD is
                        // 9, DE/DF is 10, E4/E5 is 11, B5/B6 is 12, A8/A0 is 13, and e0/E1 is 14.
                        // E6/E7 then clear the text.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero num clears ShowExecuting and raises ShowErr for two
                            // seconds. The progress text below still advances, so the sequence
                            // moves on after a rejected step.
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
                            // The progress text is built from the localized "Writing" string plus
                            // the step counter.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
                //读均衡控制权限回复
                case 0xD1:
                    {
                        // Read reply for step 1. It fills FormCfg1[0] from 8 bytes: an enable
                        // byte, three two-byte thresholds, then a delay byte.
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
                            // The payload is parsed even when num reports an error, so a failed
                            // read still overwrites FormCfg1[0] from whatever bytes arrived.
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            // Any non-zero enable byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = _bytes[index++] != 0;
                            // Each threshold is divided by 1000 and formatted with three decimals.
                            // 0x0E then 0x10 (3600) becomes "3.600".
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            // The delay byte is multiplied by 100 before it is stored as text, so
                            // a byte of 5 becomes "500".
                            byte delay = _bytes[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }

                    }
                    break;
                //写充电均衡控制权限回复
                case 0xD2:
                    {
                        // Write reply for step 2, with the same error and progress handling as
                        // 0xD0.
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
                //读充电均衡控制权限回复
                case 0xD3:
                    {
                        // Read reply for step 2. It uses the 0xD1 layout and scaling but fills
                        // FormCfg1[1].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _bytes[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }

                    }
                    break;
                //写放电均衡控制权限回复
                case 0xD4:
                    {
                        // Write reply for step 4, not step 3: the fan pair 0xD6/0xD7 takes step 3
                        // in the sequence.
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
                //读放电均衡控制权限回复
                case 0xD5:
                    {
                        // Read reply for step 4. It uses the 0xD1 layout and fills FormCfg1[2].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _bytes[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }

                    }
                    break;
                //写风扇均衡控制权限
                case 0xD6:
                    {
                        // Write reply for step 3. This pair runs in the sequence before the
                        // 0xD4/0xD5 pair.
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
                // Reads one two-byte big-endian value into the page appended last by
                // GenSystemSettingPack. num is not checked, so ShowSuccess is raised for every
                // non-null payload.
                case 0x1F:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            ushort v1 = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            // Here SetValue is a property being assigned, while the BmsCfgs
                            // entries are set by calling a SetValue method. The raw value is
                            // stored without scaling.
                            BmsInstance.SystemCfgs[10].Configs[0].SetValue = v1;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //读风扇均衡控制权限回复
                case 0xD7:
                    {
                        // Read reply for step 3. It uses the 0xD1 layout and fills FormCfg1[3].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _bytes[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }

                    }
                    break;
                //写主动均衡控制权限回复
                case 0xD8:
                    {
                        // Write reply for step 5, with the same error handling as the other write
                        // replies.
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
                    }
                    break;
                //读主动均衡控制权限回复
                case 0xD9:
                    {
                        // Read reply for step 5. It fills BmsCfgs[0] from 6 bytes: enable, two raw
                        // two-byte values, then a delay byte. There is no recovery field.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            // Unlike the FormCfg1 cases, these values are passed as raw numbers,
                            // with no division and no text formatting.
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                            byte delay = _bytes[index++];
                            // The delay byte is multiplied by 100, as in the FormCfg1 reads.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        }

                    }
                    break;
                //写SOC均衡控制权限回复
                case 0xDA:
                    {
                        // Write reply for step 6.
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

                //读SOC均衡控制权限回复
                case 0xDB:
                    {
                        // Read reply for step 6. It fills Configs[0] to [2] of BmsCfgs[2].
                        // Configs[3] and [4] come from 0xE3, and Configs[5] from 0xE5.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = _bytes[index++] != 0;
                            // The two bytes are read as a signed short, and only the magnitude is
                            // stored. 0xFF then 0x9C (-100) is stored as 100.
                            short warning = (short)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                            short protection = (short)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                            byte delay = _bytes[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        }

                    }
                    break;
                //写温升均衡控制权限回复
                case 0xDC:
                    {
                        // Write reply for step 9.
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
                //读温升均衡控制权限回复
                case 0xDD:
                    {
                        // Read reply for step 9. It uses 13 bytes: an enable byte, then two sets
                        // of warning, protection and recovery temperatures. The first set goes to
                        // FormCfg2[0] and the second to FormCfg2[2].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = _bytes[index++] != 0;
                            // Temperatures are converted as raw / 10 minus 273 and formatted with
                            // two decimals. Raw 3230 becomes "50.00". This matches the (raw -
                            // 2730) * 0.1 rule used for monitoring temperatures.
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(
                                ((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"))
                                );
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2")));
                            // The frame has a single enable byte, so FormCfg2[2] copies the enable
                            // state just decoded for FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort secondWarning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2")
                            );
                            ushort secondProtection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort secondRecovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2")));

                        }

                    }
                    break;
                //写温差均衡控制权限回复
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
                //读温差均衡控制权限回复
                case 0xDF:
                    {
                        // Read reply for step 10. It uses the 0xDD layout and conversion, filling
                        // FormCfg2[1] and then FormCfg2[3].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2")));
                            // FormCfg2[3] has no enable byte of its own in the frame and mirrors
                            // FormCfg2[1].
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort secondWarning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2")
                            );
                            ushort secondProtection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort secondRecovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2")));

                        }

                    }
                    break;
                //写温升风扇均衡控制权限回复
                case 0xE2:
                    {
                        // Write reply for step 7.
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
                //读温升风扇均衡控制权限回复
                case 0xE3:
                    {
                        // Read reply for step 7. It has no enable byte: a signed two-byte value
                        // followed by a delay byte, 3 bytes in all.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;

                            // As in 0xDB, the value is read as signed and stored as its magnitude,
                            // here into BmsCfgs[2].Configs[3].
                            short protection = (short)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                            byte delay = _bytes[index++];
                            // This delay uses a factor of 25, not 100, so a byte of 4 is stored as
                            // 100.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                        }

                    }
                    break;
                //写温度均衡等级回复
                case 0xE4:
                    {
                        // Write reply for step 11.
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
                //读温度均衡等级
                case 0xE5:
                    {
                        // Read reply for step 11. A single byte is the whole payload.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            // index is not advanced because no further field is read. The byte is
                            // multiplied by 25 and stored in BmsCfgs[2].Configs[5].
                            byte shortCircuitDelay = _bytes[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                        }

                    }
                    break;
                //无线配置权限回复
                case 0xA8:
                    {
                        // Write reply for step 13. It pairs with the read reply 0xA0, not with a
                        // neighbouring command code.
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

                //读后台管理静置均衡回复
                case 0xA0:
                    {
                        // Read reply for step 13. It fills Configs[2] and [3] of BmsCfgs[3];
                        // Configs[0] and [1] come from 0xB6.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            // The first value is divided by 1000, so 3000 is stored as 3.0.
                            ushort sleepVoltage = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                            ushort sleepDelay = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            // The second value is stored raw, with no scaling.
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                        }

                    }
                    break;

                //写静置均衡回复
                case 0xB5:
                    {
                        // Write reply for step 12.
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
                //读静置均衡回复
                case 0xB6:
                    {
                        // Read reply for step 12. It uses 4 bytes: a start value divided by 1000,
                        // then a raw difference, stored in BmsCfgs[3].Configs[0] and [1].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            ushort balanceStartVoltage = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000.0);
                            ushort balanceVoltageDiff = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);

                        }

                    }
                    break;
                //写后台管理权限回复
                case 0xAE:
                    {
                        // Write reply for step 8.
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
                //读后台管理权限回复
                case 0xAF:
                    {
                        // Read reply for step 8. It fills BmsCfgs[1] from 5 bytes: a two-byte
                        // value divided by 1000, a raw two-byte value, then one raw byte.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            ushort cutOffVoltage = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                            ushort cutOffCurrent = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                            // This single byte is stored as read, without a multiplier, unlike the
                            // delay bytes in other cases.
                            byte lowSocWarning = _bytes[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                        }

                    }
                    break;
                //写电池环境温度配置回复
                case 0xe0:
                    {
                        // Write reply for step 14. The command is written in lower-case hex, but
                        // it is the same value as 0xE0.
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
                //读电池环境温度配置回复
                case 0xE1:
                    {
                        // Read reply for step 14. It uses 7 bytes: an enable byte and one set of
                        // warning, protection and recovery temperatures, converted as in 0xDD,
                        // into FormCfg2[4].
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2")));

                        }


                    }
                    break;
                //写环境温度
                case 0xE6:
                    {
                        // Write reply for the step after 14. Unlike the earlier write replies,
                        // ShowExecuting is cleared whatever num reports.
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
                            // The progress text is emptied here, which ends the visible "(n/15)"
                            // sequence.
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                //读环境温度配置
                case 0xE7:
                    {
                        // Read reply that ends the read sequence. It clears ShowExecuting, empties
                        // the progress text, then decodes 13 bytes in the 0xDD layout.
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
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            // The order is reversed compared with 0xDD and 0xDF: the first set
                            // goes to FormCfg2[6] and the second to FormCfg2[5].
                            BmsInstance.FormCfg2[6].IsEnable = _bytes[index++] != 0;
                            ushort warning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
                            ushort protection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort recovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2")));
                            // FormCfg2[5] mirrors the enable state of FormCfg2[6], because the
                            // frame carries only one enable byte.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort secondWarning = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2")
                            );
                            ushort secondProtection = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2")));
                            ushort secondRecovery = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2")));
                        }
                    }
                    break;
                //写厂家设备权限回复
                case 0xA6:
                    {
                        // Reads three big-endian values, each multiplied by 10, into Configs[0] to
                        // [2] of SystemCfgs[5]. num is not checked, so ShowSuccess is raised for
                        // any non-null payload.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            // A raw 25 is stored as 250. The same factor applies to the two values
                            // after it.
                            ushort mosset = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = mosset * 10;
                            ushort offdifset = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = offdifset * 10;
                            ushort tempserset = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = tempserset * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    break;
                //写设置充电电压回复
                case 0xED:
                    {
                        // Reads one raw big-endian value into SystemCfgs[3].Configs[0] and raises
                        // ShowSuccess without checking num.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            ushort startUpCurrent = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //写以太网配置回复
                case 0xF3:
                    {
                        // Reads a fixed 30-byte layout into the two ethernet pages. SystemCfgs[8]
                        // gets two 4-byte addresses, a 6-byte hardware address, a 4-byte mask and
                        // a port. SystemCfgs[9] gets a 4-byte address and a port.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var _bytes = _rpack.Bytes;
                            int index = 0;
                            // Each byte is written in decimal and joined with dots. Adding a byte
                            // to a string uses its numeric text. The index++ reads run left to
                            // right, so the payload order is kept.
                            var eth0Ip = _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = eth0Ip;
                            // The six hardware-address bytes are written as two-digit upper-case
                            // hex joined by colons, so a byte of 0x0A becomes "0A".
                            var macAdd = _bytes[index++].ToString("X2") + ":" + _bytes[index++].ToString("X2") + ":" + _bytes[index++].ToString("X2") + ":" + _bytes[index++].ToString("X2") + ":" + _bytes[index++].ToString("X2") + ":" + _bytes[index++].ToString("X2");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAdd;
                            var domain = _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = domain;
                            var ip = _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ip;
                            var mask = _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = mask;
                            // The port is a big-endian two-byte value stored as decimal text. 0x01
                            // then 0xF6 becomes "502".
                            ushort port = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = port.ToString();
                            // The second page's address and port follow straight after the first
                            // page's port, using the same formats.
                            var defaultIp = _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++] + "." + _bytes[index++];
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = defaultIp;
                            ushort defaultPort = (ushort)((_bytes[index++] << 8) + _bytes[index++]);
                            BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = defaultPort.ToString();
                            // The success flag is raised after all eight fields are written. num
                            // is not checked in this case.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                //对时回复
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero num shows no flag at all in this case, unlike the default
                            // branch, which raises ShowErr.
                            if (_rpack.num == 0)
                            {
                                var _bytes = _rpack.Bytes;
                                // The payload must hold more than 25 bytes and start with 0xE5
                                // before the prefix is compared. Shorter replies, or ones with
                                // another first byte, raise no flag.
                                if (_bytes.Length > 25 && _bytes[0] == 0xe5)
                                {
                                    // The expected prefix is kept as raw bytes and compared byte
                                    // for byte. It must keep exactly 25 entries to match the 25
                                    // bytes taken from the reply.
                                    byte[] expectedPrefix = new byte[]
                                    {
                                        0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad,
                                        0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6,
                                        0x98, 0xaf, 0x3a

                                    };
                                    // Success requires the first 25 bytes to match expectedPrefix
                                    // exactly. Any other prefix shows the error banner.
                                    if (_bytes.Take(25).SequenceEqual(expectedPrefix))
                                    {
                                        // On a match, ShowSuccess is raised for one second. Bytes
                                        // after the first 25 are ignored.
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
                    }
                    break;
                // Any command not listed above is treated as a plain acknowledgement: only num is
                // inspected, and the payload contents are ignored.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // A non-zero num raises ShowErr for two seconds. ShowExecuting is not
                            // touched on this path.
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
                                // A num of zero raises ShowSuccess for one second. RestoreStatus
                                // is called on both branches, but not when the payload is null.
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





}
