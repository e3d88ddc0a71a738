/*
 * Decodes reply frames from a battery management unit on a serial link and pushes the decoded
 * values into the shared BmsInstance model and its settings forms. AnalyseData switches on the
 * reply's command byte. Most cases first mark the reply as answered for the pack chosen in
 * SerialConnectViewModel: they zero its communication entry and timeout count in TaskManager and
 * set Analysed. They then read big-endian fields from _rpack.Bytes in a fixed order. Collections
 * bound to the UI are rebuilt on the UI thread through DispatcherHelper, while ShowSuccess and
 * ShowErr are flashed on background tasks that sleep and then reset them. The 42H reply builds the
 * cell and temperature lists that the 44H reply later fills with alarm and balancing state, and
 * the paired D-, E- and A-range replies report the steps of a fifteen-step settings write and
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using static LorlaTec.Common.GlobalMaster;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT037_GN_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Takes one parsed reply: _rpack.cmd selects the handler, _rpack.Bytes holds the payload
        /// and _rpack.num is read as the device's result code. Nothing is returned; every effect
        /// lands on BmsInstance, TaskManager, the settings rows or UI flags. An early return inside
        /// a case skips the bookkeeping that follows it, so a rejected 42H frame leaves the pack's
        /// communication entry and timeout count as they were.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte alone picks the handler. Most cases check only that Bytes is not
            // null and then index fixed offsets without a length check, so a short payload throws
            // IndexOutOfRangeException. Only the 44H and A1H cases catch exceptions.
            switch (_rpack.cmd)
            {
                #region 通讯是否正常 63H
                // The communication check treats any result code other than 9 as success and
                // flashes ShowSuccess for one second. A code of 9 raises an error notice built
                // from the Toggle and Fault resource strings. RestoreStatus runs on both paths
                // before the feedback is shown.
                case 0x63: //通讯是否正常
                    if (_rpack.num != 9)
                    {
                        RestoreStatus();
                        // StartNew runs the flash off the calling thread, so the one-second
                        // Thread.Sleep does not hold up frame parsing.
                        Task.Factory.StartNew((() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    else
                    {
                        RestoreStatus();
                        // Notice.Show creates UI elements, so it goes through the dispatcher.
                        // CheckBeginInvokeOnUI runs the call inline when already on the UI thread
                        // and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI((() =>
                        {
                            Notice.Show(
                                GlobalMaster.GetStringResourceByKey(new[] { "Toggle", "Fault" }),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3, MessageBoxIcon.Error);
                        }));
                    }
                    break;
                #endregion

                #region 机型信息 00H
                case 0x00:
                    // Payloads shorter than 20 bytes are ignored without any bookkeeping. The
                    // whole payload is read as ASCII and every NUL and space is stripped, so
                    // padded text such as "AB 12" followed by NULs becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        RestoreStatus();
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.OldProtocol = str;
                    }
                    break;
                #endregion

                #region 电池模组数量 90H
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is read, and it is passed to InitPACKS. An
                        // empty but non-null payload throws IndexOutOfRangeException here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // This reply zeroes the communication entry and sets Analysed but leaves
                        // TimeOutTimes alone. These TaskManager arrays are indexed by the
                        // SerialConnectViewModel pack number, not by BmsInstance.SelectPack - 1 as
                        // MonitoringData is.
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                #endregion

                #region 解析电交换42H PackAnalog 协议
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the analog block from the payload, the frame address
                        // and the info length. Only packs[0] is used below, so a reply holding
                        // several packs contributes only its first one, and it is written to the
                        // pack currently selected in BmsInstance.
                        PACKAnalog dData = new PACKAnalog(_rpack.Bytes, _rpack.adr,_rpack.InfoLen);
                        // A null first pack is handled as a failed 42H parse in the else branch
                        // below.
                        if (dData != null && dData.packs[0] != null)
                        {
                            //在读到该42H数据前，必先读到44H，这样数据才不会错乱
                            double index = 0;
                            // CurrentAdr is updated before the plausibility check, so it changes
                            // even when this frame is then dropped.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            #region 这步主要是防止读取电压不正常的临时方法


                            // Sums the cell voltages to cross-check the reported pack total. The
                            // double named index holds this sum, not a position.
                            foreach (var value in dData.packs[0].SingleBatteryVoltages)
                            {
                                index += value;
                            }

                            // The frame is rejected when the cell sum falls outside 80% to 120% of
                            // the reported total. For a total of 52000 the sum must lie between
                            // 41600 and 62400. Sixteen cells of 3250 (sum 52000) pass, but a frame
                            // in which half of those cells read 0 (sum 26000) is dropped. A
                            // rejected frame returns before any monitoring value or TaskManager
                            // entry is updated.
                            if (index < dData.packs[0].PackAllVoltage * 0.8 ||
                                index > dData.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + dData.packs[0].PackAllVoltage.ToString() +
                                                       "单体电压:" + index.ToString() + ",丢弃");
                                }

                                // errIndex counts discarded frames. Every parse failure in this
                                // method adds one, and nothing here resets it.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            #endregion

                            // MonitoringData is indexed by SelectPack - 1, so SelectPack counts
                            // packs from 1. Total and independent voltages are scaled by 1/1000
                            // and currents by 1/100: a raw total of 52000 becomes 52.0 and a raw
                            // current of -1250 becomes -12.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                dData.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                dData.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, cycles and both capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = dData.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = dData.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = dData.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                dData.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                dData.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                dData.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                dData.packs[0].IndependentCurrent / 100.0;
                            // The cell list is touched only when the pack reports at least one
                            // cell. With zero cells, the previous list and the max/min figures
                            // below stay as they were.
                            if (dData.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is bound to the UI, so it is rebuilt on the
                                // dispatcher. The max/min figures after this block are computed at
                                // once on the calling thread, so they can be published before the
                                // queued rebuild runs.
                                DispatcherHelper.CheckBeginInvokeOnUI((() =>
                                {
                                    // When a list already exists, each cell's alarm and balancing
                                    // flag are saved before the clear. Those values come from the
                                    // 44H reply, and the 42H frame does not carry them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Count > 0)
                                    {
                                        // These collections only hold the saved flags. They are
                                        // filled in list order, so saved entry i belongs to cell i
                                        // + 1.
                                        ObservableCollection<AlarmEnum> alarm = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> balanced = new ObservableCollection<bool>();
                                        foreach (var battery in BmsInstance
                                            .MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarm.Add(battery.Alarm);
                                            balanced.Add(battery.IsBalanced);
                                        }

                                        // The list is cleared and refilled rather than updated in
                                        // place, so every SingleBatteryVoltage object is new after
                                        // each accepted 42H frame.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Clear();
                                        // Saved alarm and balancing values are reused only when
                                        // the new cell count is no larger than the saved count. If
                                        // the count grew, every cell starts at Normal and not
                                        // balanced, including cells that had values. With 16 saved
                                        // and 16 new, cell i keeps its old flags; with 15 saved
                                        // and 16 new, all 16 are reset. Cell numbers start at 1.
                                        for (int i = 0; i < dData.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(new SingleBatteryVoltage(i + 1,
                                                    dData.packs[0].SingleBatteryVoltages[i],
                                                    dData.packs[0].BatteryNum <= alarm.Count
                                                        ? alarm[i]
                                                        : AlarmEnum.Normal,
                                                    dData.packs[0].BatteryNum <= balanced.Count
                                                        ? balanced[i]
                                                        : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Clear();
                                        // On a first fill, cells get only their number and
                                        // voltage, so alarm and balancing state use the
                                        // SingleBatteryVoltage defaults until a 44H reply arrives.
                                        for (int i = 0; i < dData.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(new SingleBatteryVoltage(i + 1,
                                                    dData.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                }));

                                // Max and Min scan the whole decoded voltage array, not just the
                                // first BatteryNum entries.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    dData.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    dData.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and adding one gives a
                                // cell number counted from 1. For voltages 3300, 3350, 3350 the
                                // max is 3350 and MaxSingleIndex is 2, not 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(
                                        dData.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(
                                        dData.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MinSingleBatteryVoltage) + 1;
                                // The spread between the two extremes, in the same raw units: for
                                // example, 3350 - 3300 gives 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                        .MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt the same way, but saved alarms carry over
                            // per sensor: index i keeps its alarm whenever i is below the saved
                            // count, even if the sensor count grew.
                            if (dData.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI((() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                            .Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarm = new ObservableCollection<AlarmEnum>();
                                        foreach (var temp in BmsInstance
                                            .MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarm.Add(temp.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                            .Clear();
                                        // Each reading is converted as (raw - 2730) * 0.1 and
                                        // rounded to one decimal, so raw 2980 gives 25.0 and raw
                                        // 2630 gives -10.0. The last two readings are labelled MOS
                                        // and environment, and all earlier ones are numbered from
                                        // 1. With six readings the labels are 1 to 4, then MOS,
                                        // then ENV. A single reading falls to the last branch and
                                        // is labelled ENV.
                                        for (int i = 0; i < dData.packs[0].TemperatureNum; i++)
                                        {
                                            // i < TemperatureNum - 2 selects the numbered sensors.
                                            // The two else-if branches cover exactly the last two
                                            // positions, so every index matches exactly one
                                            // branch.
                                            if (i < dData.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey("TemperatureHeader") +
                                                        (i + 1).ToString(),
                                                        Math.Round((dData.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1),
                                                        i < alarm.Count() ? alarm[i] : AlarmEnum.Normal));
                                            else if (i == dData.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((dData.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1),
                                                        i < alarm.Count() ? alarm[i] : AlarmEnum.Normal));
                                            else if (i == dData.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((dData.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1),
                                                        i < alarm.Count() ? alarm[i] : AlarmEnum.Normal));
                                        }
                                    }
                                    else
                                    {
                                        // First fill: entries are created without an alarm
                                        // argument, with the same labels and conversion as the
                                        // branch above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                            .Clear();
                                        for (int i = 0; i < dData.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < dData.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey("TemperatureHeader") +
                                                        (i + 1).ToString(),
                                                        Math.Round((dData.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            else if (i == dData.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((dData.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            else if (i == dData.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((dData.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                        }
                                    }
                                }));
                            }

                            // CurrentMonitoringData is set to the selected pack's entry after all
                            // synchronous updates. The queued list rebuilds may still be pending
                            // at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Reached only for an accepted frame. Clearing the communication entry
                            // and timeout count here means a frame dropped by the voltage check
                            // leaves both unchanged.
                            BootStrapper.Resolve<TaskManager>().communication[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                                .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Whether a failure is logged depends on SysConfig.Log; the error
                            // counter is incremented either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion

                #region 解析告警信息44H PackAlarms
                // The 44H alarm reply is decoded inside try/catch. Any exception, from decoding or
                // from indexing the lists, is logged when logging is enabled and adds one to
                // errIndex. RestoreStatus is skipped in that case.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // PACKAlarms takes the same address and info-length inputs as the 42H
                            // decoder, and again only packs[0] is read.
                            PACKAlarms dData = new PACKAlarms(_rpack.Bytes, _rpack.adr,_rpack.InfoLen);

                            // A null first pack returns early, which skips RestoreStatus and all
                            // status updates for this reply.
                            if (dData == null || dData.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // VAlarm takes the pack total-voltage alarm value as decoded, without
                            // scaling.
                            BmsInstance.VAlarm = dData.packs[0].PACKAllVoltage;

                            // The two equalisation state words are combined into one flag array,
                            // indexed by cell position next to the alarms below.
                            bool[] balanced = BalancedStatus2Array(new[]
                                {dData.packs[0].EqualisationStates1, dData.packs[0].EqualisationStates2});
                            // Cell alarms are written only when the list built by a 42H frame has
                            // exactly as many entries as the alarm array. With 16 cells shown and
                            // 15 alarms nothing is written, and a 44H reply that arrives before
                            // any 42H has no effect on the cells.
                            if (dData.packs[0].SingleBatteryAlarms != null && BmsInstance
                                .MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                .Count == dData.packs[0].SingleBatteryAlarms.Length)
                            {
                                // balanced is read at the same index, so the two equalisation
                                // words must produce at least as many flags as there are cell
                                // alarms. Otherwise this loop throws and the catch below counts an
                                // error.
                                for (int i = 0; i < dData.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                        .SingleBatteries[i].Alarm = dData.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                        .SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }

                            // Temperature alarms follow the same rule: the counts must match
                            // exactly, or the whole array is skipped.
                            if (dData.packs[0].TemperatureAlarms != null && BmsInstance
                                .MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
                                dData.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < dData.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .Temperatures[i].Alarm =
                                        dData.packs[0].TemperatureAlarms[i];
                                }
                            }

                            #region 设备状态

                            // Status bits: bit 7 (0x80) of ProtectStates2 means full charge. In
                            // InstructionsStates, bit 1 (0x2) is the charge MOS, bit 2 (0x4) the
                            // discharge MOS, bit 7 (0x80) the heater, bit 5 (0x20) ACin and bit 0
                            // (0x1) Limit. For InstructionsStates 0x06, both MOS states are on and
                            // the heater, ACin and Limit are off.
                            BmsInstance.PackStates.FullyCharge =
                                (dData.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((dData.packs[0].InstructionsStates & 0x2) ==
                                                                        0x2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState(
                                (dData.packs[0].InstructionsStates & 0x4) == 0x4);
                            BmsInstance.PackStates.UpdateHeaterEnable(
                                (dData.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (dData.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (dData.packs[0].InstructionsStates & 0x1) == 0x1;
                            // Bit 6 (0x40) of ErrStates2 drives the system lock state.
                            BmsInstance.PackStates.UpdateSystemLockEnable(
                                (dData.packs[0].ErrStates2 & 0x40) == 0x40);
                            // Charge and discharge direction come from the sign of the current
                            // stored by the latest 42H frame, not from this reply. A current of
                            // exactly 0 sets both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                    .SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                    .SelectCurrent < 0;
                            // Bits 5 (0x20) and 4 (0x10) of ControlStates are inverted: a set bit
                            // disables the LED alarm or limiting. Bit 0 (0x1) is not inverted and
                            // enables the beeper. ControlStates 0x21 therefore gives LED alarm
                            // off, limit on and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((dData.packs[0].ControlStates & 0x20) ==
                                                                          0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((dData.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((dData.packs[0].ControlStates & 0x1) == 0x1);
                            // The fault, protection and warning texts are stored per pack and then
                            // copied into the Current properties for the selected pack. The
                            // history reply below passes its status bytes to the same three
                            // helpers.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(
                                dData.packs[0].ErrStates,
                                dData.packs[0].ErrStates2);
                            // The protection text also takes InstructionsStates as its third word.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                GetProtectStr(dData.packs[0].ProtectStates1
                                    , dData.packs[0].ProtectStates2
                                    , dData.packs[0].InstructionsStates
                                );
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                GetAlarmStr(dData.packs[0].AlarmStates1
                                    , dData.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState =
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState =
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState =
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            #endregion

                            #region 设备内存保存的信息
                            // Runs once while DefaultStatus is set. Bit 3 (0x08) of ControlStates,
                            // inverted, is written to the system config keyed 0x99_0809. The flag
                            // is then cleared, so later 44H replies do not overwrite that config.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                    !((dData.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }


                            #endregion

                            // RestoreStatus is reached only when the whole reply decoded without
                            // an exception.
                            RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                // The exception text is appended to the log line.
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion

                #region 软件版本 C1H
                // The software version is the first 20 bytes read as ASCII, with NULs and spaces
                // stripped.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The bookkeeping is cleared before decoding. A payload shorter than 20
                        // bytes therefore still counts as answered, and then GetString throws
                        // ArgumentOutOfRangeException, which this case does not catch.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        string result =
                            (Encoding.ASCII.GetString(bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = result;
                    }
                    break;
                #endregion

                #region 软件版本和硬件版本 C6H
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        // The last 10 bytes hold the hardware version and everything before them
                        // the software version, so a 30-byte payload splits into bytes 0–19 and
                        // 20–29. With fewer than 10 bytes the count is negative and GetString
                        // throws ArgumentOutOfRangeException.
                        int count = _rpack.Bytes.Length - 10;
                        string result =
                            (Encoding.ASCII.GetString(bytes, 0, count) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = result;
                        string result1 =
                            (Encoding.ASCII.GetString(bytes, count, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = result1;
                    }
                    break;
                #endregion

                #region BMS信息 C2

                // The C2 reply carries two ASCII strings. RestoreStatus is called first, and this
                // case does not touch the TaskManager bookkeeping.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();

                        // rDataLen comes from InfoLen as (InfoLen - 4) / 2 with integer division,
                        // so both 84 and 85 give 40. It caps how many characters are taken.
                        int rDataLen = (_rpack.InfoLen - 4) / 2;

                        string bmsInfo = String.Empty;
                        string packInfo = String.Empty;
                        bool newFlag = false;

                        // The first two payload bytes are skipped before any text is read.
                        var bytes = _rpack.Bytes.Skip(2).ToArray();

                        // The first 20 characters belong to the BMS text and the remaining
                        // rDataLen - 20 to the pack text. With rDataLen 40 each gets 20
                        // characters; with rDataLen of 20 or less there is no pack text.
                        int bmsLen = 20;
                        int packLen = rDataLen - 20;
                        byte[] bmsInfoByte = new byte[bmsLen];
                        byte[] packInfoByte = new byte[Math.Max(packLen, 0)];

                        // Each pass decodes the whole array and takes a single character from it.
                        // The skipped array must hold at least rDataLen bytes, or Substring throws
                        // ArgumentOutOfRangeException.
                        for (int i = 0; i < rDataLen; i++)
                        {
                            if (i <= 19)
                            {
                                var tempBmsInfo = Encoding.ASCII.GetString(bytes).Substring(i, 1);
                                bmsInfo += tempBmsInfo;
                            }
                            else
                            {
                                newFlag = true;
                                if (i - 20 >= packLen) continue;
                                var tempPackInfo = Encoding.ASCII.GetString(bytes).Substring(i, 1);
                                packInfo += tempPackInfo;
                            }
                        }

                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when at least one character past the 20th was
                        // read; otherwise the earlier pack text stays.
                        if (newFlag)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }

                        BmsInstance.BMSInfo = bmsInfo;
                    }

                    break;
                #endregion

                #region 电池的历史记录
                // History record reply. Each accepted payload adds one record to BoardData. An
                // empty payload, a null payload or any exception while decoding sets
                // IsReadBoardRecords false instead.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload ends record reading at once, after the bookkeeping
                        // above has been cleared.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            byte[] curStates = _rpack.Bytes;
                            // Each record is tagged PackNo 1, whichever pack is selected.
                            SinglePackData data = new SinglePackData
                            {
                                PackNo = 1
                            };
                            // Payload layout: six time bytes (year as an offset from 2000, then
                            // month, day, hour, minute, second); a cell count N followed by N
                            // big-endian 16-bit voltages; a sensor count T followed by T 16-bit
                            // temperatures; then current, total voltage, remaining and full
                            // capacity as 16-bit values; then five status bytes and an optional
                            // sixth.
                            int index = 0;
                            string timeStr = string.Empty;
                            // Time parts are written without zero padding, so a month byte of 3
                            // appears as "3". The B1H reply below pads to two digits instead.
                            timeStr += (curStates[index++] + 2000).ToString();
                            timeStr += "-";
                            timeStr += curStates[index++].ToString();
                            timeStr += "-";
                            timeStr += curStates[index++].ToString();
                            timeStr += " ";
                            timeStr += curStates[index++].ToString();
                            timeStr += ":";
                            timeStr += curStates[index++].ToString();
                            timeStr += ":";
                            timeStr += curStates[index++].ToString();
                            data.DataTime = timeStr;
                            // Index continues the numbering of BoardData. It is read on this
                            // thread, while the Add that grows BoardData is queued to the UI
                            // thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // The counts are single bytes, so a record holds at most 255 cell
                            // voltages and 255 temperatures.
                            int count = curStates[index++];
                            for (int j = 0; j < count; j++)
                            {
                                // C# evaluates the two index++ reads left to right, so the first
                                // byte is the high byte: 0x0C then 0xE4 gives 12 * 256 + 228 =
                                // 3300.
                                data.SingleBMSVoltages.Add((ushort)(curStates[index++] * 256 + curStates[index++]));
                            }

                            int tCount = curStates[index++];
                            for (int j = 0; j < tCount; j++)
                            {
                                // Temperatures use (raw - 2730) / 10, so raw 2980 gives 25.0. The
                                // cast to ushort comes before the subtraction, so raw values below
                                // 2730 give negative temperatures rather than wrapping.
                                double tData = ((ushort)(curStates[index++] * 256 + curStates[index++]) - 273 * 10) /
                                               10.0;
                                data.Temperatures.Add(tData);
                            }

                            // Current is cast to short, so values at or above 0x8000 become
                            // negative: 0xFB1E is -1250, which gives -12.5. Total voltage stays
                            // unsigned and is scaled by 1/1000.
                            data.Current = (short)(curStates[index++] * 256 +
                                                   curStates[index++]) / 100.0;
                            data.TotalVoltage = (ushort)(curStates[index++] * 256 +
                                                         curStates[index++]) / 1000.0;

                            // Capacities are multiplied by 10 rather than divided, so raw 500
                            // becomes 5000. They are not cast, so the raw value is 0 to 65535
                            // before scaling.
                            data.RemainingCapacity = (curStates[index++] * 256 +
                                                      curStates[index++]) *
                                                     10.0;

                            data.FullCapacity = (curStates[index++] * 256 +
                                                 curStates[index++]) *
                                                10.0;

                            // SOC is remaining divided by full capacity, as a whole percentage
                            // clamped to 0–100: remaining 5000 and full 10000 give 50. A full
                            // capacity of 0 gives Infinity, which is clamped to 100, or NaN when
                            // remaining is also 0, which neither clamp changes.
                            double s = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (s > 100)
                                s = 100;
                            if (s < 0)
                                s = 0;
                            data.SOC = s;

                            // The five status bytes are passed on by position. The first, second
                            // and optional sixth go to GetProtectStr, the third goes to
                            // GetFaultStr with 0 as its second word, and the fourth and fifth go
                            // to GetAlarmStr.
                            byte AND = curStates[index++];
                            byte BMS = curStates[index++];
                            byte CAN = curStates[index++];
                            byte CHK = curStates[index++];
                            byte CMD = curStates[index++];
                            byte END = 0;
                            // The sixth status byte is read only when the payload has a byte left
                            // at index; otherwise GetProtectStr receives 0 for it.
                            if (curStates.Count() >= index + 1)
                            {
                                END = curStates[index++];
                            }

                            // Max and Min throw on an empty list, so a record with a cell count of
                            // 0 ends in the catch and stops record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(CAN, 0);
                            data.ProtectMsg = GetProtectStr(AND, BMS, END);
                            data.WarnningMsg = GetAlarmStr(CHK, CMD);

                            // While isGenedSaveRecordsCloumn is false, each record sends a
                            // GenBoardColumn message with its cell and sensor counts. This method
                            // never sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(
                                    new DynamicBMSTEM(data.SingleBMSVoltages.Count(),
                                        data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the UI. The Add and the ScrollLast1 message
                            // are queued together, so the scroll request is sent only after the
                            // new row exists.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);

                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any read past the end of the payload, or an empty cell list, lands
                            // here. The partial record is discarded and nothing is queued to the
                            // UI.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, but without the bookkeeping
                        // reset done on the non-null path.
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;
                #endregion

                #region 读取时间：B1H

                // Clock reply: six bytes formatted as the year (offset from 2000) followed by
                // two-digit month, day, hour, minute and second, so month 3 and minute 5 become 03
                // and 05. The payload must hold at least six bytes.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        string result = string.Empty;
                        result += (bytes[0] + 2000).ToString();
                        result += "-";
                        result += bytes[1].ToString("D2");
                        result += "-";
                        result += bytes[2].ToString("D2");
                        result += " ";
                        result += bytes[3].ToString("D2");
                        result += ":";
                        result += bytes[4].ToString("D2");
                        result += ":";
                        result += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = result;
                        // Success is flashed for one second without checking the result code.
                        Task.Factory.StartNew((() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }

                    break;
                #endregion

                #region 写保护告警设置 D0toD7

                // Write acknowledgement for step 1 of 15. A non-zero result code clears
                // ShowExecuting and shows ShowErr for two seconds, but the progress text still
                // advances. The write cases from D0 to E6 share this shape. Their step numbers do
                // not follow the command codes: D6 is step 3 and D4 is step 4.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // num carries the device's result; the acknowledgement cases treat only 0
                        // as success.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        // The progress text is the localized Writing word followed by a step
                        // counter, giving for example Writing(1/15).
                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }

                    break;
                // Read reply for step 1 of 15, filling the first FormCfg1 row. Layout, 8 bytes: an
                // enable byte (any non-zero value enables), three big-endian 16-bit values for
                // warning, protection and recovery, then a delay byte. The payload is parsed even
                // when the result code is non-zero.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = rData[index++] != 0x00;
                        // Shifting the first byte left by 8 and OR-ing in the second builds a
                        // big-endian value; the two index++ reads run left to right.
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        // Thresholds are shown in thousandths with three decimals: 0x0D then 0x48
                        // is 3400, shown as "3.400".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(interv / 1000.00, 3)).ToString("F3"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(threeType / 1000.00, 3)).ToString("F3"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[0]
                            .SetProtectionRecoveryValue((Math.Round(fiveType / 1000.00, 3)).ToString("F3"));
                        var delayType = rData[index++];
                        // The delay byte is multiplied by 100, so 5 is shown as 500.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delayType * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 2.
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }

                    break;
                // Read reply for step 2, with the D1 layout, filling FormCfg1 row 1.
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(interv / 1000.00, 3)).ToString("F3"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(threeType / 1000.00, 3)).ToString("F3"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[1]
                            .SetProtectionRecoveryValue((Math.Round(fiveType / 1000.00, 3)).ToString("F3"));
                        var delayType = rData[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delayType * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 4; step 3 belongs to D6.
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }

                    break;
                // Read reply for step 4, with the D1 layout, filling FormCfg1 row 2.
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(interv / 1000.00, 3)).ToString("F3"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(threeType / 1000.00, 3)).ToString("F3"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[2]
                            .SetProtectionRecoveryValue((Math.Round(fiveType / 1000.00, 3)).ToString("F3"));
                        var delayType = rData[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delayType * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 3, although its command code comes after D4.
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }

                    break;
                // Read reply for step 3, filling FormCfg1 row 3. Rows 0 to 3 are filled by D1, D3,
                // D5 and D7 in code order, while the progress counter runs 1, 2, 4, 3.
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(interv / 1000.00, 3)).ToString("F3"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(threeType / 1000.00, 3)).ToString("F3"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg1[3]
                            .SetProtectionRecoveryValue((Math.Round(fiveType / 1000.00, 3)).ToString("F3"));
                        var delayType = rData[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delayType * 100).ToString());
                    }

                    break;
                #endregion

                #region 写充放电参数设置 D8toDB

                // Write acknowledgement for step 5.
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }

                    break;
                // Read reply for step 5 into BmsCfgs[0]. Layout, 6 bytes: an enable byte, two
                // unsigned 16-bit values passed unscaled to Configs 0 and 1, then a delay byte
                // multiplied by 100 for Configs 2.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        // IsEnable is true for any non-zero first byte, not only 0x01.
                        BmsInstance.BmsCfgs[0].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(interv);
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(threeType);
                        var delayType = rData[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delayType * 100);
                    }

                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }

                    break;
                // Read reply for step 6 into BmsCfgs[2]; BmsCfgs[1] is filled by the AF reply
                // instead.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = rData[index++] != 0x00;
                        // Both values are signed 16-bit and stored as magnitudes: 0xFF38 is -200
                        // and is shown as 200. A raw 0x8000 is -32768, for which Math.Abs throws
                        // OverflowException, and this case has no catch.
                        Int16 interv = (Int16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(interv));

                        Int16 threeType = (Int16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(threeType));

                        var delayType = rData[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delayType * 100);
                    }

                    break;
                #endregion

                #region 温度参数设置 DCtoDF

                // Write acknowledgement for step 9.
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }

                    break;
                // Read reply for step 9. Layout, 13 bytes: an enable byte, then six big-endian
                // 16-bit temperatures. The first three fill FormCfg2[0] and the next three fill
                // FormCfg2[2].
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        // Temperatures arrive in tenths with a 273 offset: raw 3231 gives 323.1 -
                        // 273 = 50.10, shown with two decimals, and raw 2630 gives -10.00.
                        BmsInstance.FormCfg2[0]
                            .SetWarnningValue((Math.Round((interv / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((threeType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[0]
                            .SetProtectionRecoveryValue((Math.Round((fiveType / 10.00) - 273, 2)).ToString("F2"));

                        // The frame has no enable byte for FormCfg2[2], so it copies the flag of
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 threeMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[2]
                            .SetWarnningValue((Math.Round((threeMinType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((fiveMinType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveTotalMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((fiveTotalMinType / 10.00) - 273, 2))
                            .ToString("F2"));
                    }

                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }

                    break;
                // Read reply for step 10, with the 13-byte DD layout, filling FormCfg2[1] and
                // FormCfg2[3], which share one enable flag.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[1]
                            .SetWarnningValue((Math.Round((interv / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((threeType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[1]
                            .SetProtectionRecoveryValue((Math.Round((fiveType / 10.00) - 273, 2)).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 threeMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[3]
                            .SetWarnningValue((Math.Round((threeMinType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((fiveMinType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveTotalMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((fiveTotalMinType / 10.00) - 273, 2))
                            .ToString("F2"));
                    }

                    break;
                #endregion

                #region E2toE5

                // Write acknowledgement for step 7.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }

                    break;
                // Read reply for step 7. Layout, 3 bytes: a signed 16-bit value and a delay byte,
                // both written to BmsCfgs[2] after the three entries set by DB.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        // Stored as a magnitude, as in DB: 0xFF9C (-100) becomes 100.
                        Int16 interv = (Int16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(interv));

                        var delayType = rData[index++];
                        // This delay is multiplied by 25 rather than 100, so a byte of 4 becomes
                        // 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delayType * 25);
                    }

                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }

                    break;
                // Read reply for step 11: only the first byte is read, multiplied by 25 into
                // BmsCfgs[2] entry 5, so 8 becomes 200.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        byte interv = rData[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(interv * 25);
                    }

                    break;
                #endregion

                #region A8A0B5B6

                // Write acknowledgement for step 13.
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }

                    break;
                // Read reply for step 13: two unsigned 16-bit values go into BmsCfgs[3] entries 2
                // and 3. The first is passed as a double in thousandths (1500 becomes 1.5) and the
                // second as the raw integer.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(interv / 1000.00);
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(threeType);
                    }

                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }

                    break;
                // Read reply for step 12, with the A0 layout, filling BmsCfgs[3] entries 0 and 1.
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(interv / 1000.00);
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(threeType);
                    }

                    break;
                #endregion

                #region AEAF

                // Write acknowledgement for step 8.
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }

                    break;
                // Read reply for step 8 into BmsCfgs[1]: a 16-bit value in thousandths, a raw
                // 16-bit value, and a delay byte passed unscaled, unlike the ×100 delays of D9 and
                // DB.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(interv / 1000.00);
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(threeType);
                        var delayType = rData[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(delayType);
                    }

                    break;
                #endregion

                #region 温度告警设置 E0E1E6E7

                // Write acknowledgement for step 14.
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }

                    break;
                // Read reply for step 14. Layout, 7 bytes: an enable byte and three temperatures,
                // written to FormCfg2[4] with the same tenths-minus-273 conversion as DD.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu =
                            ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[4]
                            .SetWarnningValue((Math.Round((interv / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((threeType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[4]
                            .SetProtectionRecoveryValue((Math.Round((fiveType / 10.00) - 273, 2)).ToString("F2"));
                    }

                    break;
                // Last write acknowledgement: ShowExecuting is cleared straight away, not only on
                // error, and the progress text is emptied, which ends the write sequence.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu = string.Empty;
                    }

                    break;
                // Last read reply, with the 13-byte DD layout. The first three values fill
                // FormCfg2[6] and the next three fill FormCfg2[5], which copies the enable flag of
                // [6]; this is the reverse of the DD and DF pairs. ShowExecuting is cleared and
                // the progress text emptied before parsing.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }

                        BmsInstance.ReadStatu = string.Empty;
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = rData[index++] != 0x00;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[6]
                            .SetWarnningValue((Math.Round((interv / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((threeType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[6]
                            .SetProtectionRecoveryValue((Math.Round((fiveType / 10.00) - 273, 2)).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 threeMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[5]
                            .SetWarnningValue((Math.Round((threeMinType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((fiveMinType / 10.00) - 273, 2)).ToString("F2"));
                        UInt16 fiveTotalMinType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((fiveTotalMinType / 10.00) - 273, 2))
                            .ToString("F2"));
                    }

                    break;
                #endregion

                #region 校时A6

                // A6 reply: three unsigned 16-bit values, each multiplied by 10 and assigned to
                // the SetValue property of SystemCfgs[5] entries 0 to 2, so 0x0032 (50) becomes
                // 500. Success is flashed without checking the result code.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue=(interv * 10);
                        UInt16 threeType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue=(threeType * 10);
                        UInt16 fiveType = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue=(fiveType * 10);

                        Task.Factory.StartNew((() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }

                    break;
                #endregion

                #region 均衡开启策略设置 ED

                // ED reply: one unsigned 16-bit value assigned unscaled to SystemCfgs[3] entry 0,
                // then a success flash; the result code is not checked.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        UInt16 interv = (UInt16)(rData[index++] << 8 | rData[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue =(interv);

                        Task.Factory.StartNew((() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }

                    break;
                #endregion

                #region 协议切换命令 EB
                // A reply of exactly three bytes sets the CAN protocol, the RS485 protocol and the
                // mode, in that order.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>()
                            .SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        // Because the length must match exactly, a payload with extra bytes is
                        // handled the same as a short one: all three settings become -1.
                        if (rData.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = rData[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = rData[index++];
                            BmsInstance.ProtocolSetting.Mode = rData[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol =
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                #endregion

                #region 读取所有通讯协议号/编号 60
                // Reads a CAN count and that many single-byte protocol serials, then an RS485
                // count and its serials: 02 05 07 01 03 gives CAN serials 5 and 7 and RS485 serial
                // 3. Items are appended to the existing lists, which are not cleared here.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>()
                            .SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        int countType = rData[index++];
                        // The count is stored as a byte and is the same value that bounds the
                        // loop.
                        BmsInstance.CANProtocolNumber = (byte)countType;
                        for (int i = 0; i < countType; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(rData[index++]));
                        }

                        int countType2 = rData[index++];
                        BmsInstance.RS485ProtocolNumber = (byte)countType2;
                        for (int i = 0; i < countType2; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(rData[index++]));
                        }
                    }

                    break;
                #endregion

                #region 读取指定编号的通讯协议名 61
                // Protocol-name reply. The first byte is the number of entries, and it must equal
                // the third byte of the request command, or the whole reply is ignored. Each entry
                // is a serial byte followed by a NUL-terminated name; a name that runs to the end
                // of the payload stops there.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        // This case calls RestoreStatus instead of clearing the TaskManager
                        // bookkeeping.
                        RestoreStatus();
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        byte serialNum = rData[index++];

                        // PACKCOMMAND[0] selects how names are decoded (0x00 means one ASCII byte
                        // per character). PACKCOMMAND[1] selects which list receives them (0x01
                        // means the RS485 list). The two bytes are checked separately.
                        bool isRS485 = _rpack.PACKCOMMAND[0] == 0x00;
                        if (serialNum == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 0x01
                                ? BmsInstance.RS485ProtocolList
                                : BmsInstance.CANProtocolList;

                            for (int i = 0; i < serialNum; i++)
                            {
                                byte protocolNumber = rData[index++];
                                string protocolNameV = "";
                                if (isRS485)
                                {
                                    // ASCII names are built one byte at a time until a NUL or the
                                    // end of the payload.
                                    while (index < rData.Length)
                                    {
                                        String tempStr = Encoding.ASCII.GetString(rData, index++, 1);
                                        if (tempStr == "\0") break;
                                        protocolNameV += tempStr;
                                    }
                                }
                                else
                                {
                                    // Other names are collected as raw bytes up to the NUL and
                                    // then decoded as a whole.
                                    List<byte> unicodeBytes = new List<byte>();
                                    while (index < rData.Length)
                                    {
                                        byte TempByte = rData[index++];
                                        if (TempByte == 0x00) break;
                                        unicodeBytes.Add(TempByte);
                                    }
                                    // 判断首字节高位是否为 0xE
                                    bool isCheckData = BitConverter.ToString(unicodeBytes.ToArray()).Replace("-", "")
                                        .StartsWith("E");
                                    // A hex text starting with E means the first byte is
                                    // 0xE0–0xEF, the lead byte of a three-byte UTF-8 sequence, so
                                    // the name is decoded as UTF-8. Anything else, such as a first
                                    // byte of 0xC4 or an empty name, is decoded as GB2312.
                                    if (isCheckData)
                                    {
                                        protocolNameV = Encoding.UTF8.GetString(unicodeBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolNameV = Encoding.GetEncoding("GB2312").GetString(unicodeBytes.ToArray());
                                    }
                                }

                                // Names are matched by serial, and a serial not in the chosen list
                                // is skipped, so the 60H reply must have filled the list first.
                                var protocol =
                                    protocolList.FirstOrDefault(n =>
                                        n.ProtocolSerial == (int)protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName =
                                        protocolNameV;
                                }
                            }
                        }
                    }

                    break;
                #endregion

                #region 查询指定闲时切换 62
                // Idle-switch query. A reply of exactly two bytes, CAN serial then RS485 serial,
                // is turned into positions within the protocol lists: CAN serial 7 in the list 5,
                // 7 sets CanProtocol to 1. A serial missing from its list leaves the previous
                // position. Mode is set to -2 on both paths, rather than the -1 used by EB.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>()
                            .SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rData = _rpack.Bytes;
                        int index = 0;
                        if (rData.Length == 2)
                        {
                            byte canProtocol = rData[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            byte rsProtocol = rData[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsProtocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol =
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }

                    break;
                #endregion
                #region FF 执行结果
                // Execution result: RestoreStatus always runs for a non-null payload. Feedback is
                // shown only when the result code is 0, the payload is longer than 25 bytes and it
                // starts with 0xE5. In that case its first 25 bytes are compared with a fixed byte
                // sequence: a match flashes success and a mismatch flashes an error. Any other
                // reply shows nothing.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] rData = _rpack.Bytes;
                            if (rData.Length > 25 && rData[0] == 0xE5)
                            {
                                byte[] pwd = new byte[]
                                    { 0XE5, 0XA4, 0X8D, 0XE4, 0XBD, 0X8D, 0XE5, 0XAF, 0X84, 0XE5, 0XAD, 0X98, 0XE5, 0X99, 0XA8, 0XE7, 0X9A, 0X84, 0XE5, 0X80, 0XBC, 0XE6, 0X98, 0XAF, 0X3A };
                                // Take(25) and SequenceEqual compare byte by byte in order, and
                                // the length check above guarantees all 25 bytes exist.
                                if (rData.Take(25).SequenceEqual(pwd))
                                {
                                    Task.Factory.StartNew((() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew((() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                    }

                    break;
                #endregion

                // Any command code not listed above is treated as a plain acknowledgement. A
                // non-zero result code restores status, flashes an error for two seconds and
                // returns before the TaskManager bookkeeping, leaving the pack's communication
                // entry and timeout count unchanged. A zero code clears the bookkeeping and
                // flashes success for one second.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            RestoreStatus();
                            Task.Factory.StartNew((() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }

                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                            .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        Task.Factory.StartNew((() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }

                    break;
            }
        }
    }
}
