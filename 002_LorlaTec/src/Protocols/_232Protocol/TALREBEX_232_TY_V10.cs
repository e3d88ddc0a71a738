/*
 * Turns each received reply frame into application state. AnalyseData switches on the frame's
 * command byte, reads big-endian fields from the payload and writes the results into the shared
 * BmsInstance, calling GlobalMaster.RestoreStatus on most handled paths. Live readings come in two
 * steps: 0x42 rebuilds the selected pack's cell and temperature lists, and 0x44 then stamps
 * alarms, balance flags and status bits onto those lists, but only when their counts match what
 * 0x42 built. Parameter replies 0xD0–0xE7, with 0xA0, 0xA8, 0xAE, 0xAF, 0xB5 and 0xB6, drive a
 * "Reading/Writing (n/15)" progress text that 0xE6 or 0xE7 clears, and protocol replies chain the
 * same way: 0x60 fills the lists, 0x61 names their entries and 0x62 maps the current choice to
 * list positions. Bound collections are changed through the UI dispatcher, while short success and
 * error flags are raised and dropped on background tasks.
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
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_TY_V10:RS232Protocal
    {
        /// <summary>
        /// Dispatches one parsed reply on _rpack.cmd. Payload fields are read from offset 0 of
        /// _rpack.Bytes, and 16-bit values are built as (first &lt;&lt; 8) + second. C# evaluates
        /// operands left to right, so the first byte is always the high one: bytes 0x0E, 0x10 give
        /// 3600. _rpack.num is used as the device's result code, where zero is success in the
        /// parameter replies and the default case. Most cases first check that Bytes is not null;
        /// when it is null they fall through to break and change nothing.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Nothing follows the switch, so inside a case "return" and "break" both end the
            // method. The choice between them in the cases below has no effect on what happens
            // afterwards.
            switch (_rpack.cmd)
            {
                // Reply to 0x63. This case never looks at Bytes and chooses its path only from
                // num: num 9 shows a warning notice, and any other value flashes the success flag.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        // Status is restored before the notice is queued, so the caller sees the
                        // reply as handled even though the notice itself appears later on the UI
                        // thread.
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The message text is looked up through GlobalMaster with two keys,
                            // and the title through ResourceManager.Current. Notice.Show runs
                            // inside CheckBeginInvokeOnUI because it creates UI elements.
                            var resource = GlobalMaster.GetStringResourceByKey("Toggle", "Fault");
                            Notice.Show(resource,
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                        return;
                    }

                    GlobalMaster.RestoreStatus();
                    // ShowSuccess is held true for 1000 ms on a separate task. The Thread.Sleep
                    // blocks only that task, so AnalyseData returns at once, and the flag is
                    // written from a thread other than the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    return;

                // Reply to 0x00. Its payload is treated as a text identifier only when it has at
                // least 20 bytes. A shorter payload falls to break without calling RestoreStatus
                // and leaves OldProtocol unchanged.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded, not just the first 20 bytes.
                        // Encoding.ASCII turns any byte above 0x7F into '?'.
                        var temp = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length);
                        // Every NUL and every space is removed, including those inside the text,
                        // so the bytes of "AB 12" followed by two NULs end up as "AB12".
                        temp = temp.Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = temp;
                        return;
                    }
                    break;

                // Reply to 0x90. The first payload byte goes to InitPACKS, so the payload needs at
                // least one byte. This path does not call RestoreStatus.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        //开始解析轮询
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Setting Analysed marks the 0x90 reply as processed for TaskManager. The
                        // communication slot it resets is keyed by
                        // SerialConnectViewModel.SelectPack, not by BmsInstance.SelectPack.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        return;
                    }
                    break;

                // Reply to 0x42, the live analog readings. PACKAnalog parses the payload using the
                // frame address and InfoLen. Only packs[0] is used, and it is written into the
                // MonitoringData slot chosen by BmsInstance.SelectPack.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {

                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null first pack is how a parse that failed on length shows up here.
                        // The frame is dropped: it is logged only when SysConfig.Log is on,
                        // TaskManager.errIndex is incremented, and RestoreStatus is not called.
                        if (analog == null || analog.packs[0] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            // errIndex is a shared failure counter. The 0x42 and 0x44 handlers
                            // bump it for every rejected frame.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }

                        var calcVol = 0.0;
                        // CurrentAdr is set before the voltage check, so it tracks the latest 0x42
                        // sender even when the frame is then rejected.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        // The cell voltages are summed in the same raw units the device sends. The
                        // sum is used only for the plausibility check below.
                        foreach (var v in analog.packs[0].SingleBatteryVoltages)
                        {
                            calcVol += v;
                        }

                        // The frame is accepted only when the sum of the cells lies within
                        // 80%–120% of the reported pack total. For a raw total of 53000, sums from
                        // 42400 to 63600 pass, and a sum of 40000 is rejected. A rejected frame is
                        // counted in errIndex and changes no readings.
                        if (calcVol < analog.packs[0].PackAllVoltage * 0.8 || calcVol > analog.packs[0].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        else
                        {
                            // MonitoringData is indexed with SelectPack - 1, so SelectPack is
                            // 1-based here and must be at least 1. The raw total is divided by
                            // 1000 and the current by 100: 53250 becomes 53.25 and -1250 becomes
                            // -12.5. The independent voltage and current lines below use the same
                            // scales.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                analog.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, Cycles and both capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                analog.packs[0].IndependentCurrent / 100.0;
                            // The cell list, the extremes and the voltage difference are refreshed
                            // only when BatteryNum is positive. A frame reporting zero cells
                            // leaves the previous list and the extremes as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is rebuilt on the UI thread because it is a
                                // bound collection. The lambda is queued, so the extremes computed
                                // after it may be stored before the list is rebuilt. They read the
                                // analog arrays directly and do not depend on the list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // are saved before Clear. Those values come from earlier 0x44
                                    // frames, which only update existing entries, so this keeps
                                    // them across the refresh.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var blances = new ObservableCollection<bool>();
                                        foreach (var ele in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .SingleBatteries)
                                        {
                                            alarms.Add(ele.Alarm);
                                            blances.Add(ele.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int batteryIndex = 0;
                                            batteryIndex < analog.packs[0].BatteryNum;
                                            batteryIndex++)
                                        {
                                            // Saved states carry over only when the new BatteryNum
                                            // is no larger than the old count. With 16 old cells
                                            // and 16 new ones, each cell keeps its own alarm. With
                                            // 15 old and 16 new, every cell restarts at Normal and
                                            // unbalanced until the next 0x44. Cell numbers are
                                            // 1-based (batteryIndex + 1).
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(batteryIndex + 1,
                                                    analog.packs[0].SingleBatteryVoltages[batteryIndex],
                                                    analog.packs[0].BatteryNum <= alarms.Count
                                                        ? alarms[batteryIndex]
                                                        : PACKData.AlarmEnum.Normal,
                                                    analog.packs[0].BatteryNum <= blances.Count ? blances[batteryIndex] : false));
                                        }

                                        // This return leaves only the dispatched lambda, so the
                                        // first-fill loop below is skipped. AnalyseData itself has
                                        // already moved on.
                                        return;
                                    }

                                    // First fill, when the list was empty. Cells are created from
                                    // number and voltage only, so their alarm and balance fields
                                    // take whatever defaults SingleBatteryVoltage gives them.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int batteryIndex = 0; batteryIndex < analog.packs[0].BatteryNum; batteryIndex++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Add(new SingleBatteryVoltage(batteryIndex + 1,
                                                analog.packs[0].SingleBatteryVoltages[batteryIndex]));
                                    }
                                });

                                // The extremes come from the whole SingleBatteryVoltages array and
                                // are stored in raw units, not divided like the pack total.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and +1 makes it a 1-based
                                // cell number. For voltages {3300, 3350, 3350}, MaxSingleIndex is
                                // 2, not 3, and MinSingleIndex is 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference is in raw units. With the example above it is
                                // 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt the same way as the cells, on the UI
                            // thread. Again the rebuild is skipped when the frame reports no
                            // sensors.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell case, saved alarms are reused per position.
                                    // Any index that existed before keeps its alarm, and only new
                                    // positions get Normal, whatever the old and new counts are.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var ele in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(ele.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // The last two readings are labelled as MOS and ENV, and
                                        // all the earlier ones as numbered sensors. With
                                        // TemperatureNum 6, indexes 0–3 become header+1 to
                                        // header+4, index 4 is MOS and index 5 is ENV. With 1
                                        // reading, only the ENV entry is made; with 2, only MOS
                                        // and ENV.
                                        for (int tempIndex = 0; tempIndex < analog.packs[0].TemperatureNum; tempIndex++)
                                        {
                                            if (tempIndex < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The value is (raw - 2730) * 0.1, rounded to one
                                                // decimal: raw 2980 gives 25.0 and raw 2700 gives
                                                // -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (tempIndex + 1).ToString(),
                                                        Math.Round(
                                                            (analog.packs[0].Temperatures[tempIndex] - 2730) *
                                                            0.1, 1),
                                                        tempIndex < alarms.Count()
                                                            ? alarms[tempIndex]
                                                            : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (tempIndex == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round(
                                                            (analog.packs[0].Temperatures[tempIndex] - 2730) *
                                                            0.1, 1),
                                                        tempIndex < alarms.Count()
                                                            ? alarms[tempIndex]
                                                            : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (tempIndex == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round(
                                                            (analog.packs[0].Temperatures[tempIndex] - 2730) *
                                                            0.1, 1),
                                                        tempIndex < alarms.Count()
                                                            ? alarms[tempIndex]
                                                            : PACKData.AlarmEnum.Normal));
                                            }
                                        }

                                        // Leaves only the lambda, which skips the first-fill
                                        // branch below.
                                        return;
                                    }

                                    // First fill, when no temperatures existed. The labels and the
                                    // conversion are the same, and the entries are built without
                                    // alarms.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int tempIndex = 0; tempIndex < analog.packs[0].TemperatureNum; tempIndex++)
                                    {
                                        if (tempIndex < analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                .Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (tempIndex + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[tempIndex] - 2730) * 0.1, 1)));
                                        }
                                        else if (tempIndex == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                .Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[tempIndex] - 2730) * 0.1, 1)));
                                        }
                                        else if (tempIndex == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                .Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[tempIndex] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the selected pack's slot. Status
                            // is restored only on this accepted path; neither rejection path above
                            // restores it.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                            return;
                        }

                    }
                    break;

                // Reply to 0x44, the alarm and state flags. Everything runs inside try so that a
                // parse or index error inside the block is logged and counted in errIndex, as a
                // null first pack is, instead of leaving the method with an exception.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarm == null || alarm.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            else
                            {
                                // VAlarm takes the pack-voltage alarm exactly as PACKAlarms
                                // decoded it.
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are passed to BalancedStatus2Array,
                                // and the resulting array is read with the cell index in the loop
                                // below. That loop reads bes up to the number of alarm entries;
                                // any index error there is caught by the catch at the end of this
                                // case.
                                bool[] bes = BalancedStatus2Array(new byte[]
                                {
                                    alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2
                                });
                                // Alarms are written only when the alarm array has exactly as many
                                // entries as the cell list built by the last 0x42. If the counts
                                // differ, the cells are left alone without any log. These writes
                                // run on the calling thread, not through the dispatcher.
                                if (alarm.packs[0].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==
                                    alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int batteryCount = 0;
                                        batteryCount < alarm.packs[0].SingleBatteryAlarms.Length;
                                        batteryCount++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[batteryCount]
                                                .Alarm =
                                            alarm.packs[0].SingleBatteryAlarms[batteryCount];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[batteryCount]
                                            .IsBalanced = bes[batteryCount];
                                    }
                                }

                                // Temperature alarms follow the same rule: they are applied only
                                // when the count equals the Temperatures list built by 0x42, and
                                // are otherwise skipped.
                                if (alarm.packs[0].TemperatureAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
                                    alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int tempIndex = 0;
                                        tempIndex < alarm.packs[0].TemperatureAlarms.Length;
                                        tempIndex++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[tempIndex]
                                                .Alarm =
                                            alarm.packs[0].TemperatureAlarms[tempIndex];
                                    }
                                }

                                // Status bits are tested individually. FullyCharge is bit 0x80 of
                                // ProtectStates2. In InstructionsStates, 0x02 is the charge MOS,
                                // 0x04 the discharge MOS, 0x80 the heater, 0x20 ACin and 0x01
                                // Limit. For example, InstructionsStates 0x23 gives Limit, charge
                                // MOS and ACin true, and discharge MOS and heater false.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState(
                                    (alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState(
                                    (alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable(
                                    (alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                                // The system-lock state is taken from bit 0x40 of ErrStates2, not
                                // from the instruction byte.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarm.packs[0].ErrStates2 & 0x40) == 0x40);
                                // The charge and discharge flags come from the sign of the current
                                // stored by the last 0x42, not from this frame. Zero current sets
                                // both to false.
                                BmsInstance.PackStates.NomalChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // LED alarm and limit are inverted, so a set bit means disabled:
                                // ControlStates 0x30 turns both off. The beep flag, bit 0x01, is
                                // taken as it is.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(
                                    !((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(
                                    (alarm.packs[0].ControlStates & 0x01) == 0x01);

                                // The fault, protection and warning texts are built by the shared
                                // formatters, kept per pack at SelectPack - 1, and then copied
                                // into the Current* properties. The 0xA1 history records use the
                                // same formatters.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(
                                    alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
                                    alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2,
                                    alarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(
                                    alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2,
                                    alarm.packs[0].ProtectStates3);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus is a one-shot flag. The first accepted 0x44 after
                                // it is set copies the inverse of ControlStates bit 0x08 into
                                // system setting "0x99_0809" and clears the flag, so later 0x44
                                // frames leave that setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                        !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                GlobalMaster.RestoreStatus();
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception anywhere in the 0x44 parse is logged only when logging
                            // is on, is counted in errIndex, and skips RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                // Reply to 0xC1. The first 20 bytes are read as the software version text, so the
                // payload must hold at least 20 bytes. NULs and spaces are then removed.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var temp = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20);
                        temp = temp.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = temp;
                        return;
                    }
                    break;

                // Reply to 0xC6. The last 10 bytes are the hardware version and everything before
                // them is the software version. For a 30-byte payload, bytes 0–19 give
                // PACESoftWareVersion and bytes 20–29 give HardwareVersion. The payload must hold
                // at least 10 bytes for len to be valid.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var len = _rpack.Bytes.Length - 10;
                        var temp = Encoding.ASCII.GetString(_rpack.Bytes, 0, len);
                        temp = temp.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = temp;
                        
                        temp = Encoding.ASCII.GetString(_rpack.Bytes, len, 10);
                        temp = temp.Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = temp;
                        return;
                    }
                    break;

                // Reply to 0xC2. InfoLen / 2 characters are split at position 20: the first 20 go
                // to BMSInfo and the rest to PACKInfo. With InfoLen 80, len is 40, characters 0–19
                // are BMS info and 20–39 are pack info.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var len = _rpack.InfoLen / 2;
                        // isPackInfoExists becomes true only when len is over 20. For a shorter
                        // reply PACKInfo keeps its previous value, while BMSInfo is always
                        // replaced.
                        bool isPackInfoExists = false;
                        int d = len - 20;
                        string bmsinfo = string.Empty;
                        string packinfo = string.Empty;
                        // BMS信息最大长度2*20=40字节
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded again for each character before
                                // Substring picks one position. Bytes must therefore decode to at
                                // least len characters.
                                var idx = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsinfo += idx;
                            }
                            else
                            {
                                isPackInfoExists = true;
                                if (i - 20 < d)
                                {
                                    var idx = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packinfo += idx;
                                }
                            }
                        }
                        
                        // Spaces and NULs are removed only after the text has been split, so
                        // padding inside the first 20 characters does not shift characters between
                        // the two fields.
                        bmsinfo = bmsinfo.Replace("\0", "").Replace(" ", "");
                        if (isPackInfoExists)
                        {
                            packinfo = packinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packinfo;
                        }
                        BmsInstance.BMSInfo = bmsinfo;
                        return;
                    }
                    break;

                // Reply to 0xA1, one stored history record per frame. An empty payload ends record
                // reading (IsReadBoardRecords false), and so does a null one through the else
                // branch below.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            var bytes = _rpack.Bytes;
                            // The record layout in order: 6 date/time bytes; a cell count followed
                            // by 2-byte cell voltages; a temperature count followed by 2-byte
                            // temperatures; current, total voltage, remaining and full capacity as
                            // 2-byte values; five alarm bytes; and an optional sixth alarm byte.
                            var pack = new SinglePackData();
                            pack.PackNo = 1;
                            var idx = 0;
                            var dateStr = string.Empty;
                            // The year is the byte plus 2000. The other parts are written without
                            // zero padding, so hour 9, minute 5, second 7 becomes "9:5:7", while
                            // 0xB1 writes "09:05:07".
                            dateStr += (bytes[idx++] + 2000);
                            dateStr += "-";
                            dateStr += bytes[idx++];
                            dateStr += "-";
                            dateStr += bytes[idx++];
                            dateStr += " ";
                            dateStr += bytes[idx++];
                            dateStr += ":";
                            dateStr += bytes[idx++];
                            dateStr += ":";
                            dateStr += bytes[idx++];
                            pack.DataTime = dateStr;
                            // Records are numbered from 1 using the count of BoardData when the
                            // frame is parsed. The Add itself happens later, on the UI thread.
                            pack.Index = BmsInstance.BoardData.Count() + 1;
                            {
                                // Cell voltages are stored raw, with no scaling. A count byte of 0
                                // leaves the list empty.
                                var count = bytes[idx++];
                                for (var i = 0; i < count; i++)
                                {
                                    pack.SingleBMSVoltages.Add((((bytes[idx++] << 8) + bytes[idx++])));
                                }
                            }

                            {
                                var count = bytes[idx++];
                                for (var i = 0; i < count; i++)
                                {
                                    // Temperatures use (raw - 2730) / 10.0 without rounding, so
                                    // raw 2983 gives 25.3.
                                    var tempT = ((((bytes[idx++] << 8) + bytes[idx++])) - 2730) / 10.0;
                                    pack.Temperatures.Add(tempT);
                                }
                            }

                            // The cast to short makes the current signed: 0xFF38 becomes -200,
                            // then -2.00. Total voltage is divided by 1000, and both capacities
                            // are multiplied by 10.
                            pack.Current = ((short) ((bytes[idx++] << 8) + bytes[idx++])) / 100.0;
                            pack.TotalVoltage = (((bytes[idx++] << 8) + bytes[idx++])) / 1000.0;
                            pack.RemainingCapacity = (((bytes[idx++] << 8) + bytes[idx++])) * 10;
                            pack.FullCapacity = (((bytes[idx++] << 8) + bytes[idx++])) * 10;
                            // SOC is the remaining capacity as a percentage of the full capacity,
                            // rounded to a whole number. It is then clamped to 0–100.
                            var value =
                                Math.Round((pack.RemainingCapacity / pack.FullCapacity) * 100, 0);
                            if (value > 100)
                            {
                                value = 100;
                            }

                            if (value < 0)
                            {
                                value = 0;
                            }

                            pack.SOC = value;
                            var alarm0 = bytes[idx++];
                            var alarm1 = bytes[idx++];
                            var alarm2 = bytes[idx++];
                            var alarm3 = bytes[idx++];
                            var alarm4 = bytes[idx++];
                            var alarm5 = (byte) 0x00;
                            // The sixth alarm byte is read only when at least one byte remains
                            // after the fifth. Otherwise it stays 0x00, which makes GetProtectStr
                            // see no bits from it.
                            if (bytes.Count() >= idx + 1)
                            {
                                alarm5 = bytes[idx++];
                            }

                            // Max and Min throw on an empty list. A record with zero cells
                            // therefore reaches the catch below, which stops record reading.
                            pack.SingleMaxVoltage = pack.SingleBMSVoltages.Max();
                            pack.SingleMinVoltage = pack.SingleBMSVoltages.Min();
                            pack.SingleVoltageDiff = pack.SingleMaxVoltage - pack.SingleMinVoltage;

                            // These are the same formatters as in 0x44, with 0x00 standing in for
                            // the second fault byte and the third warning byte, which the record
                            // does not carry.
                            pack.ErrMsg = GetFaultStr(alarm2, 0x00);
                            pack.ProtectMsg = GetProtectStr(alarm0, alarm1, alarm5);
                            pack.WarnningMsg = GetAlarmStr(alarm3, alarm4, 0x00);
                            // Asks the view to build its record columns, sized by this record's
                            // cell and temperature counts. It is sent only while
                            // isGenedSaveRecordsCloumn is false, and that flag is not set here.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(
                                    new DynamicBMSTEM(pack.SingleBMSVoltages.Count(), pack.Temperatures.Count()),
                                    "GenBoardColumn");
                            }

                            // BoardData is bound, so the Add and the "ScrollLast1" message run on
                            // the UI thread, in that order, after this method returns.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(pack);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception while reading the record, such as a payload shorter
                            // than its counts claim, ends record reading without logging.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;

                // Reply to 0xB1, the device clock. The parts are zero-padded to two digits, the
                // year is the first byte plus 2000, and the success flag then flashes for 1000 ms.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var dateStr = string.Empty;
                        dateStr += (bytes[0] + 2000);
                        dateStr += "-";
                        dateStr += bytes[1].ToString("D2");
                        dateStr += "-";
                        dateStr += bytes[2].ToString("D2");
                        dateStr += " ";
                        dateStr += bytes[3].ToString("D2");
                        dateStr += ":";
                        dateStr += bytes[4].ToString("D2");
                        dateStr += ":";
                        dateStr += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = dateStr;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;

                // Write acknowledgement, step 1 of 15. This pattern is the same for all parameter
                // replies: a non-zero num clears ShowExecuting and flashes ShowErr for 2000 ms,
                // and ReadStatu shows the localized "Writing" text with the step number whatever
                // the result.
                case 0xD0:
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
                        return;
                    }
                    break;

                case 0xD1:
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

                        // Read reply for step 1. The fields are still parsed when num is non-zero.
                        // Layout: one enable byte, then warning, protection and recovery values as
                        // 16-bit values divided by 1000 with three decimals, then a delay byte
                        // multiplied by 100. For example 3600 becomes "3.600" and a delay byte of
                        // 10 becomes "1000".
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0]
                            .SetWarnningValue(Math.Round(warninValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0]
                            .SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0]
                            .SetProtectionRecoveryValue(Math.Round(recoveredValue / 1000.0, 3).ToString("F3"));
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delayValue * 100).ToString());
                        return;
                    }
                    break;

                // Write acknowledgement for step 2, which follows the error and progress pattern
                // described at 0xD0.
                case 0xD2:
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
                        return;
                    }
                    break;

                case 0xD3:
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

                        // Read reply for step 2. It has the same layout as 0xD1 and fills
                        // FormCfg1[1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1]
                            .SetWarnningValue(Math.Round(warninValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1]
                            .SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1]
                            .SetProtectionRecoveryValue(Math.Round(recoveredValue / 1000.0, 3).ToString("F3"));
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delayValue * 100).ToString());
                        return;
                    }
                    break;

                // Write acknowledgement reported as step 4. The step numbers follow the text given
                // to each code, not the order of the codes or slots.
                case 0xD4:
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
                        return;
                    }
                    break;

                case 0xD5:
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

                        // Read reply for step 4. It has the same layout as 0xD1 and fills
                        // FormCfg1[2].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2]
                            .SetWarnningValue(Math.Round(warninValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2]
                            .SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2]
                            .SetProtectionRecoveryValue(Math.Round(recoveredValue / 1000.0, 3).ToString("F3"));
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delayValue * 100).ToString());
                        return;
                    }
                    break;

                // Write acknowledgement reported as step 3.
                case 0xD6:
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

                        return;
                    }
                    break;

                case 0xD7:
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

                        // Read reply for step 3. It has the same layout as 0xD1 and fills
                        // FormCfg1[3].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3]
                            .SetWarnningValue(Math.Round(warninValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3]
                            .SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3]
                            .SetProtectionRecoveryValue(Math.Round(recoveredValue / 1000.0, 3).ToString("F3"));
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delayValue * 100).ToString());
                        return;
                    }
                    break;

                // Write acknowledgement for step 5.
                case 0xD8:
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
                        return;
                    }
                    break;

                case 0xD9:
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

                        // Read reply for step 5, filling BmsCfgs[0]. Layout: an enable byte, then
                        // two unsigned 16-bit limits passed to SetValue without scaling, then a
                        // delay byte multiplied by 100.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var topLimit = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(topLimit);
                        var bottomLimit = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(bottomLimit);
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delayValue * 100);
                        return;
                    }
                    break;

                // Write acknowledgement for step 6.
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
                        return;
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

                        // Read reply for step 6, filling BmsCfgs[2]. The limits are signed 16-bit
                        // values stored as magnitudes: 0xFF38 is -200 and is stored as 200. The
                        // delay byte is multiplied by 100.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        var topLimit = (short) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(topLimit));
                        var bottomLimit = (short) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(bottomLimit));
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delayValue * 100);
                        return;
                    }
                    break;

                // Write acknowledgement for step 9.
                case 0xDC:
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
                        return;
                    }
                    break;

                case 0xDD:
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

                        // Read reply for step 9. One enable byte is followed by two blocks of
                        // warning, protection and recovery values, which fill FormCfg2[0] and then
                        // FormCfg2[2]. Both slots share the single enable flag. Each value is raw
                        // / 10 - 273 with two decimals: 2980 gives "25.00".
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0]
                            .SetWarnningValue((Math.Round(warninValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0]
                            .SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue / 10.0, 2) - 273).ToString("F2"));

                        // The second slot has no enable byte of its own, so it copies the flag
                        // just read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var warninValue1 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2]
                            .SetWarnningValue((Math.Round(warninValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2]
                            .SetProtectValue((Math.Round(protectValue2 / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue2 / 10.0, 2) - 273)
                                .ToString("F2"));
                        return;
                    }
                    break;

                // Write acknowledgement for step 10.
                case 0xDE:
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
                        return;
                    }
                    break;

                case 0xDF:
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

                        // Read reply for step 10. It has the same two-block layout as 0xDD and
                        // fills FormCfg2[1], then FormCfg2[3], with the shared enable flag.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1]
                            .SetWarnningValue((Math.Round(warninValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1]
                            .SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var warninValue1 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3]
                            .SetWarnningValue((Math.Round(warninValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3]
                            .SetProtectValue((Math.Round(protectValue2 / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue2 / 10.0, 2) - 273)
                                .ToString("F2"));
                        return;
                    }
                    break;

                // Write acknowledgement for step 7.
                case 0xE2:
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
                        return;
                    }
                    break;

                case 0xE3:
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

                        // Read reply for step 7. It fills two more entries of BmsCfgs[2]: a signed
                        // 16-bit value stored as its magnitude, and a delay byte multiplied by 25
                        // rather than 100, so 4 becomes 100.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var topLimit = (short) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(topLimit));
                        var delayValue = (byte) bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delayValue * 25);
                        return;
                    }
                    break;

                // Write acknowledgement for step 11.
                case 0xE4:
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
                        return;
                    }
                    break;

                case 0xE5:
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

                        // Read reply for step 11. Its single byte is multiplied by 25 (8 becomes
                        // 200) and stored in BmsCfgs[2].Configs[5].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The cast binds to bytes[index] alone, so the product is an int and
                        // values above 255 are not truncated.
                        var delayValue = (byte) bytes[index] * 25;
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delayValue);
                        return;
                    }
                    break;

                // Write acknowledgement for step 13. Its read partner is 0xA0.
                case 0xA8:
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
                        return;
                    }
                    break;

                case 0xA0:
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

                        // Read reply for step 13. A 16-bit value divided by 1000 and a raw 16-bit
                        // value fill BmsCfgs[3].Configs[2] and [3]: 1500 becomes 1.5.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var currentValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(currentValue / 1000.0);
                        var delayValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delayValue);
                        return;
                    }
                    break;

                // Write acknowledgement for step 12. Its read partner is 0xB6.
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
                        return;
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

                        // Read reply for step 12. It has the same layout as 0xA0 but fills
                        // BmsCfgs[3].Configs[0] and [1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var currentValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(currentValue / 1000.0);
                        var delayValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(delayValue);
                        return;
                    }
                    break;

                // Write acknowledgement for step 8.
                case 0xAE:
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
                        return;
                    }
                    break;

                case 0xAF:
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

                        // Read reply for step 8, filling BmsCfgs[1]. Layout: a 16-bit value
                        // divided by 1000, a raw 16-bit value, and a raw single byte, each with no
                        // further scaling.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var currentValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((currentValue / 1000.0));
                        var delayValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue((delayValue));
                        var delayHValue = (byte) bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue((delayHValue));
                        return;
                    }
                    break;

                // Write acknowledgement for step 14.
                case 0xE0:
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
                        return;
                    }
                    break;

                case 0xE1:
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

                        // Read reply for step 14. It has a single enable-and-three-values block,
                        // converted like 0xDD, and fills FormCfg2[4] only.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4]
                            .SetWarnningValue((Math.Round(warninValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4]
                            .SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue / 10.0, 2) - 273).ToString("F2"));
                        return;
                    }
                    break;

                // Final write acknowledgement. It always clears ShowExecuting and empties
                // ReadStatu, which ends the progress text. A non-zero num still flashes the error
                // flag.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        return;
                    }
                    break;

                // Final read reply. It also clears ShowExecuting and the progress text, then
                // parses the 0xDD two-block layout into FormCfg2[6] and then FormCfg2[5], which
                // share one enable flag.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            // The error task does not clear ShowExecuting here, because the line
                            // above already did.
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false;});
                        }

                        BmsInstance.ReadStatu = "";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        var warninValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6]
                            .SetWarnningValue((Math.Round(warninValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6]
                            .SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var warninValue1 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5]
                            .SetWarnningValue((Math.Round(warninValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5]
                            .SetProtectValue((Math.Round(protectValue2 / 10.0, 2) - 273).ToString("F2"));
                        var recoveredValue2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5]
                            .SetProtectionRecoveryValue((Math.Round(recoveredValue2 / 10.0, 2) - 273)
                                .ToString("F2"));

                        return;
                    }
                    break;

                // Reply to 0xA6. Three 16-bit values, each multiplied by 10, are assigned to
                // SystemCfgs[5] through the SetValue property: 250 becomes 2500. The success flag
                // then flashes.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var value0 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value0 * 10;
                        var value1 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value1 * 10;
                        var value2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value2 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;

                // Reply to 0xED. One raw 16-bit value goes into SystemCfgs[3].Configs[0], followed
                // by a success flash.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var value0 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value0;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;

                // Reply to 0xEB. Exactly 3 bytes are read as the CAN protocol, RS485 protocol and
                // mode codes. Any other length sets all three to -1. Unlike 0x62, these are the
                // raw codes and not list positions.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        if (bytes.Count() == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = (byte) bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = (byte) bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = (byte) bytes[index++];
                            break;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                // Reply to 0x60. It reads a count and that many serial bytes for CAN, then a
                // second count and its serials for RS485. Bytes 2, 1, 3, 1, 5 give CAN serials 1
                // and 3 and RS485 serial 5. Items are appended without clearing the lists, so each
                // reply adds its entries again.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var canProtocolNumber = bytes[index++];
                        BmsInstance.CANProtocolNumber = canProtocolNumber;
                        for (int i = 0; i < canProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }

                        var rs485ProtocolNumber = bytes[index++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                        for (int i = 0; i < rs485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }

                        break;
                    }
                    break;

                // Reply to 0x61, the protocol names. The context comes from the request bytes in
                // PACKCOMMAND: [0] == 0 selects ASCII names, [1] == 1 selects the RS485 list over
                // the CAN list, and [2] is the expected count. If the reply's count byte differs
                // from it, the whole reply is ignored.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var protocolCount = bytes[index++];
                        var isASCII = _rpack.PACKCOMMAND[0] == 0;
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            var list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protocolCount; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The index moves past the NUL, so the next entry starts right
                                // after it. A reply that runs out of bytes ends the name early.
                                var protocolNumber = bytes[index++];
                                var temp2 = "";
                                if (isASCII)
                                {
                                    while (index < bytes.Length)
                                    {
                                        // ASCII mode decodes one byte at a time and stops at the
                                        // first NUL.
                                        var t = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (t == "\0")
                                        {
                                            break;
                                        }

                                        temp2 += t;
                                    }
                                }
                                else
                                {
                                    List<byte> t = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        var temp_byte = bytes[index++];
                                        if (temp_byte == 0)
                                        {
                                            break;
                                        }

                                        t.Add(temp_byte);
                                    }

                                    // In the other mode the name bytes are turned into hex text.
                                    // If the first byte's high nibble is E (for example 0xE5), the
                                    // name is decoded as UTF-8; any other first byte, such as
                                    // 0xC4, uses the GB2312 code page. An empty name takes the
                                    // GB2312 branch and gives an empty string.
                                    string ss = BitConverter.ToString(t.ToArray()).Replace("-", "");
                                    if (ss.StartsWith("E"))
                                    {
                                        temp2 = Encoding.UTF8.GetString(t.ToArray());
                                    }
                                    else
                                    {
                                        temp2 = Encoding.GetEncoding("GB2312").GetString(t.ToArray());
                                    }
                                }

                                // The name goes to the first list item with a matching serial.
                                // Entries whose serial is not in the list are read and skipped.
                                var temp_item = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (temp_item != null)
                                {
                                    temp_item.ProtocolName = temp2;
                                }
                            }

                            break;
                        }
                    }
                    break;

                // Reply to 0x62, the current selection. Exactly 2 bytes give a CAN serial and an
                // RS485 serial, and each is turned into the position of the first list item with
                // that serial. A serial with no match leaves that setting as it was. Mode is set
                // to -2 in both branches, and any other length sets both protocols to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        if (bytes.Count() == 2)
                        {
                            var can = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if ((int) BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            var rs485 = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if ((int) BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            BmsInstance.ProtocolSetting.Mode = -2;
                            break;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;

                // Reply to 0xF1. Four raw 16-bit values fill SystemCfgs[8].Configs[0]–[3],
                // followed by a success flash.
                case 0xF1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var value0 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = value0;
                        var value1 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = value1;
                        var value2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = value2;
                        var value3 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = value3;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;

                // Reply to 0xEF. Four 16-bit values divided by 10 fill SystemCfgs[9]: 125 becomes
                // 12.5. A success flash follows.
                case 0xEF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var value0 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[9].Configs[0].SetValue = value0 / 10.0;
                        var value1 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[9].Configs[1].SetValue = value1 / 10.0;
                        var value2 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[9].Configs[2].SetValue = value2 / 10.0;
                        var value3 = (ushort) ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[9].Configs[3].SetValue = value3 / 10.0;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                    break;

                // Reply to 0xFF. The reply is judged only when num is zero and the payload is
                // longer than 25 bytes and starts with 0xE5. Its first 25 bytes must then equal
                // the fixed table for a success flash; any other content flashes the error. Every
                // other case restores status without showing anything.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                var str = new byte[]
                                    { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Take(25) always yields 25 bytes here because the length check
                                // above requires more than 25. SequenceEqual therefore compares
                                // the table byte by byte.
                                if (bytes.Take(25).SequenceEqual(str))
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


                        break;
                    }
                    break;

                // Any other command with a payload only reports its result: a non-zero num flashes
                // ShowErr for 2000 ms, and zero flashes ShowSuccess for 1000 ms. A null payload
                // does nothing and skips RestoreStatus.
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
