/*
 * Decodes each reply frame that arrives over the serial link. It switches on the command byte and
 * writes the decoded values into the shared BmsInstance state: live pack readings and alarms,
 * version and identity strings, stored run records, the stepped parameter read/write sequence,
 * protocol lists, and module details. Most branches read big-endian fields with a moving index and
 * scale the raw integers before storing them. Collection changes are posted to the UI dispatcher,
 * while short success, error and unsupported flags are pulsed from thread-pool tasks. Some replies
 * rely on earlier ones: 0x44 applies per-cell and per-sensor alarms only after 0x42 has filled
 * lists of matching length, and 0x61 and 0x62 look up entries that 0x60 added.
 */
using Newtonsoft.Json.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using LorlaTec.Service;
using Newtonsoft.Json;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS012_PC_232_BP_HS_DATA_V10:RS232Protocal
    {
        /// <summary>
        /// Called with one parsed reply. _rpack.cmd picks the branch, _rpack.Bytes holds the
        /// payload, and _rpack.num is the reply status that most setting and module branches treat
        /// as a failure when it is nonzero. Nearly every branch does nothing when Bytes is null.
        /// The exception is 0x63, which reads only num.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x63:
                    // A status of 9 ends with an error notice and an early return. Any other
                    // status pulses ShowSuccess for one second. Both paths call RestoreStatus
                    // first.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the lambda at once when the caller is already
                        // on the dispatcher thread, and queues it otherwise. The notice therefore
                        // always appears on the UI thread, whichever thread delivered the frame.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag pulse runs as a thread-pool task, so the Thread.Sleep inside it
                        // never blocks the parser. The same true, sleep, false pattern recurs
                        // throughout: one second for success, two seconds for errors and
                        // unsupported replies.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0x00:
                    // Payloads shorter than 20 bytes are ignored completely. OldProtocol keeps its
                    // previous value and RestoreStatus is not called.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {

                        GlobalMaster.RestoreStatus();
                        // Decodes the whole payload as ASCII and strips every NUL and every space,
                        // including spaces inside the text. For example, "AB 12" followed by NUL
                        // padding becomes "AB12".
                        var protocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = protocol;
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte goes to InitPACKS. The TaskManager entries for
                        // the pack selected in SerialConnectViewModel are then zeroed and Analysed
                        // is set, so a 0x90 reply also counts as a completed exchange.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        // communication and TimeOutTimes are indexed by
                        // SerialConnectViewModel.SelectPack. The monitoring code below uses
                        // BmsInstance.SelectPack - 1 instead; these are two separate properties.
                        taskManager.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        taskManager.Analysed = true;
                        taskManager.TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // Only packs[0] of the decoded analog block is used. All per-pack storage
                        // goes to the slot chosen by BmsInstance.SelectPack.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // When packs[0] is null, the else branch further down logs the failure (if
                        // SysConfig.Log is on) and increments errIndex instead of updating
                        // anything.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double totalVol = 0;
                            // CurrentAdr is set before the voltage check, so a frame that is later
                            // discarded still updates the current address.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the individual cell readings so the sum can be compared with
                            // the pack's reported total.
                            foreach (var sing in analog.packs[0].SingleBatteryVoltages)
                            {
                                totalVol += sing;
                            }
                            // Discards the frame when the cell sum falls outside 80% to 120% of
                            // the reported pack total. Example: sixteen cells of 3300 sum to
                            // 52800. A reported total of 52000 gives a window of 41600 to 62400,
                            // so the frame is kept. A reported total of 70000 gives 56000 to
                            // 84000, so the frame is dropped.
                            if ((totalVol < (analog.packs[0].PackAllVoltage * 0.8)) || (totalVol > (analog.packs[0].PackAllVoltage * 1.2)))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // Counts the rejected frame in errIndex. The return skips every
                                // field update, the collection rebuilds and RestoreStatus, so the
                                // previous readings stay on screen.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // All writes target MonitoringData[SelectPack - 1], so SelectPack is
                            // one-based here. Raw totals are divided by 1000 and currents by 100.
                            // For example, 52800 is stored as 52.8 and a current of -150 as -1.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            // The independent voltage and current use the same scaling as the pack
                            // values: divide by 1000 and by 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            // Cell-level fields are touched only when the frame reports at least
                            // one cell. With zero cells, the previous list and its min/max
                            // statistics stay as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt on the UI thread. The rebuild may run
                                // after the min/max lines below, but those read the decoded array
                                // rather than the collection, so their results do not depend on
                                // when the rebuild runs.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before the list is cleared, each cell's alarm and balance
                                    // flags are copied out by position. A voltage refresh
                                    // therefore does not wipe the state set by the most recent
                                    // 0x44 reply.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var isbalanceds = new ObservableCollection<bool>();
                                        var isActiveBalancedds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            isbalanceds.Add(item.IsBalanced);
                                            isActiveBalancedds.Add(item.IsActiveBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // The copied flags are reused only when the new cell
                                            // count is no larger than the old list. Example: 16
                                            // old entries and 16 new cells keep each cell's alarm
                                            // and balance flag. 20 new cells after 16 old entries
                                            // start every cell with alarm 0 and balance off.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analog.packs[0].BatteryNum <= isbalanceds.Count ? isbalanceds[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill there is nothing to preserve, so each
                                        // cell gets only its one-based number and voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Maximum and minimum come from the decoded array, not from the
                                // collection being rebuilt on the dispatcher.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = (analog.packs[0].SingleBatteryVoltages.Max());
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = (analog.packs[0].SingleBatteryVoltages.Min());
                                // Array.IndexOf returns the first matching position, and adding
                                // one makes it one-based. For example, readings {3300, 3310, 3310}
                                // give MaxSingleIndex 2, even though cell 3 ties with it.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is the maximum minus the minimum just stored. For
                                // example, 3310 and 3290 give 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //温度数据:= 节数据+mos+环境
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // The temperature list is rebuilt on the UI thread in the same
                                // way. The previous alarms are kept by position so a refresh does
                                // not clear them.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Labels are assigned by position. All but the last
                                            // two sensors get the numbered header, the
                                            // second-to-last gets the MOS header and the last gets
                                            // the environment header. With six sensors, entries 0
                                            // to 3 become header 1 to header 4, entry 4 is MOS and
                                            // entry 5 is environment. With one sensor, that sensor
                                            // is labeled environment.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw 2980 is shown as (2980 - 2730) / 10 = 25.0.
                                                // Alarms are reused per index whenever that index
                                                // existed before, unlike the cell list, which
                                                // requires the whole new count to fit. For example,
                                                // 8 old entries and 10 new sensors keep alarms for
                                                // the first 8 positions.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) / 10.0, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) / 10.0, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) / 10.0, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill, each sensor is created with its label
                                        // and converted value only.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                            }
                                        }

                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry only
                            // after all scalar fields are written. RestoreStatus is reached only
                            // on this successful path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // Reached when packs[0] is null. The frame is dropped and counted in
                            // errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }

                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm decode is wrapped in a try. Any exception from the
                        // decode or from indexing is logged and counted in errIndex instead of
                        // escaping AnalyseData.
                        try
                        {
                            // The alarm block is decoded from the payload, the address and
                            // InfoLen. As with 0x42, only packs[0] is used.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen, 32);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The four passive-balance status bytes, and separately the four
                                // active-balance bytes, are expanded into per-cell boolean arrays
                                // by BalancedStatus2Array.
                                bool[] isbalanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1,
                                                                                alarms.packs[0].EqualisationStates2,
                                                                            alarms.packs[0].EqualisationStates3,
                                                                            alarms.packs[0].EqualisationStates4 });
                                bool[] isActiveBalanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].ActiveEqualisationStates1,
                                                                                alarms.packs[0].ActiveEqualisationStates2,
                                                                            alarms.packs[0].ActiveEqualisationStates3,
                                                                            alarms.packs[0].ActiveEqualisationStates4 });
                                // Per-cell alarms and balance flags are applied only when the cell
                                // list already has exactly as many entries as the alarm array.
                                // That means a 0x42 reply with the same cell count must already
                                // have been rebuilt. Otherwise the cell part of this frame is
                                // skipped, while the pack flags below still update.
                                if (alarms.packs[0].SingleBatteryAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count() == alarms.packs[0].SingleBatteryAlarms.Length))
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isbalanceds[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = isActiveBalanceds[i];
                                    }
                                }
                                // Sensor alarms follow the same rule. The temperature list length
                                // must equal the alarm array length, or this frame's sensor alarms
                                // are skipped.
                                if (alarms.packs[0].TemperatureAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count() == alarms.packs[0].TemperatureAlarms.Length))
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Pack flags are single bits. ProtectStates2 bit 7 is full charge.
                                // ProtectStates3 bits 0 and 1 are Bluetooth and Wi-Fi.
                                // InstructionsStates bits 1, 2, 7, 5 and 0 drive charge MOS,
                                // discharge MOS, heater, ACin and Limit.
                                BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80);
                                BmsInstance.PackStates.BTStatus = ((alarms.packs[0].ProtectStates3 & 0x01) == 0x01);
                                BmsInstance.PackStates.WIFIStatus = ((alarms.packs[0].ProtectStates3 & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20);
                                BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01);
                                // ControlStates bit 6 is system lock and bit 0 is the beep alarm.
                                // Bits 5 and 4 are inverted: a set bit turns the LED alarm or the
                                // limit off. Example: ControlStates 0x21 gives lock off, LED alarm
                                // off, limit on and beep on.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge are judged from the sign of SelectCurrent,
                                // which the last accepted 0x42 reply stored, not from this frame.
                                // A current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                                // The fault, protection and warning texts built by GetFaultStr,
                                // GetProtectStr and GetAlarmStr are stored per pack, then mirrored
                                // into the Current properties for the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2, alarms.packs[0].ErrStates3);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus gates a one-time copy. The first successful 0x44
                                // reply while it is true writes the inverse of ControlStates bit 3
                                // into the "0x99_0809" system config, then clears the flag so
                                // later frames leave that config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when packs[0] is null. The frame is dropped and errIndex
                                // counted; pack state stays unchanged.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception during the alarm decode lands here. If logging is on,
                            // the exception text is appended to the log line.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                //版本号
                case 0xC1:
                    // The software version is a fixed 20-byte ASCII field at the start of the
                    // payload. NULs and spaces are stripped before it is stored.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var version = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is split from the end: the last 10 bytes are the hardware
                        // version and everything before them is the software version. For example,
                        // 30 bytes give bytes 0 to 19 for software and 20 to 29 for hardware.
                        int verlen = _rpack.Bytes.Length - 10;
                        var version = (Encoding.ASCII.GetString(_rpack.Bytes, 0, verlen) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = version;
                        var hardversion = (Encoding.ASCII.GetString(_rpack.Bytes, verlen, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardversion;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // datalen is half of InfoLen. The first 20 positions form the BMS text and
                        // any positions beyond that form the PACK text. For example, InfoLen 80
                        // gives datalen 40: 20 characters of BMS text and 20 of PACK text.
                        int datalen = _rpack.InfoLen / 2;
                        var verdata = new byte[20];
                        var isExsit = false;
                        int numslen = datalen - 20;
                        var numsdata = new byte[Math.Max(numslen, 0)];
                        string bmsversion = string.Empty;
                        string nums = string.Empty;
                        for (int i = 0; i < datalen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by decoding the whole payload as ASCII
                                // and picking position i. Character i of the text therefore
                                // matches byte i of the payload.
                                var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsversion += temp;
                            }
                            else
                            {
                                // isExsit records that the payload reached past position 19.
                                // PACKInfo is replaced only in that case, so a 20-character reply
                                // leaves the previous PACK text in place.
                                isExsit = true;
                                // The guard covers positions 20 through datalen - 1, which is
                                // every later position, since numslen is datalen - 20.
                                if (i - 20 < numslen)
                                {
                                    var tp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    nums += tp;
                                }

                            }
                        }
                        // NULs and spaces are removed from both texts before they are stored, the
                        // same as in the other version branches.
                        bmsversion = bmsversion.Replace("\0", "").Replace(" ", "");
                        if (isExsit == true)
                        {
                            nums = nums.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = nums;
                        }
                        BmsInstance.BMSInfo = bmsversion;
                    }
                    break;
                //运行记录
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // An empty payload is the signal to stop reading stored run records.
                        // IsReadBoardRecords is cleared and nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Each reply carries one record. The index walks the payload in order,
                            // so every field's position depends on the counts read before it.
                            byte[] src = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string timestr = string.Empty;
                            // The timestamp is built from six bytes: the first plus 2000, then
                            // month, day, hour, minute and second with no zero padding. Month 3,
                            // day 7 prints as "-3-7" here, while the 0xB1 branch prints "-03-07".
                            timestr += src[index++] + 2000;
                            timestr += "-";
                            timestr += src[index++];
                            timestr += "-";
                            timestr += src[index++];
                            timestr += " ";
                            timestr += src[index++];
                            timestr += ":";
                            timestr += src[index++];
                            timestr += ":";
                            timestr += src[index++];
                            data.DataTime = timestr;
                            // Record numbers are one-based and taken from the BoardData count at
                            // parse time. The record itself is appended later on the dispatcher.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Variable-length section: a count byte, then that many 16-bit cell
                            // values, then a count byte and that many temperatures. For example,
                            // 16 cells and 4 sensors take 1 + 32 + 1 + 8 bytes after the 6-byte
                            // time.
                            int cellVoltagesNum = src[index++];
                            for (int i = 0; i < cellVoltagesNum; i++)
                            {
                                // Operands are evaluated left to right, so the first index++
                                // supplies the high byte. For example, 0x0C then 0xE4 give 3300.
                                ushort voltage = (ushort)((src[index++] << 8) + src[index++]);
                                data.SingleBMSVoltages.Add(voltage);
                            }
                            int tempratureNum = src[index++];
                            for (int i = 0; i < tempratureNum; i++)
                            {
                                ushort temprature = (ushort)((src[index++] << 8) + src[index++]);
                                // Same conversion as the live readings. For example, 2980 gives
                                // 25.0 and 2700 gives -3.0.
                                double degree = (temprature - 2730) / 10.0;
                                data.Temperatures.Add(degree);
                            }
                            // Current is signed: 0xFF, 0x38 is 65336, and the Int16 cast turns it
                            // into -200, stored as -2.0. Total voltage is divided by 1000, and
                            // both capacities are multiplied by 10.
                            data.Current = ((Int16)((src[index++] << 8) + src[index++])) / 100.0;
                            data.TotalVoltage = (ushort)((src[index++] << 8) + src[index++]) / 1000.0;
                            data.RemainingCapacity = (ushort)((src[index++] << 8) + src[index++]) * 10;
                            data.FullCapacity = (ushort)((src[index++] << 8) + src[index++]) * 10;
                            // SOC is the remaining capacity over the full capacity as a rounded
                            // percentage, clamped to 0 to 100. For example, equal remaining and
                            // full capacity give 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100d, 0);
                            soc = soc > 100 ? 100 : soc;
                            soc = soc < 0 ? 0 : soc;
                            data.SOC = soc;
                            // Five status bytes always follow the capacities. Further down they
                            // feed the message helpers in a different grouping from the order in
                            // which they are read.
                            var er = src[index++];
                            var bms = src[index++];
                            var can = src[index++];
                            var chk = src[index++];
                            var cmd = src[index++];
                            byte state = 0;
                            // From here on, each byte is read only when the array still holds a
                            // byte at the current index. Otherwise it stays 0, so a record that
                            // ends early still parses.
                            if (src.Count() >= (index + 1))
                                state = src[index++];
                            // Two bytes are skipped unconditionally between state and fan. After
                            // that, the length checks compare against the higher index.
                            index++; index++;
                            byte fan = 0;
                            if (src.Count() >= (index + 1))
                                fan = src[index++];
                            byte sys = 0;
                            if (src.Count() >= (index + 1))
                                sys = src[index++];
                            byte sta = 0;
                            if (src.Count() >= (index + 1))
                                sta = src[index++];
                            byte hex = 0;
                            if (src.Count() >= (index + 1))
                                hex = src[index++];
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // Fault text uses can, fan and sys; protection text uses er, bms and
                            // state, with no fourth byte; warning text uses chk and cmd; and the
                            // record reason uses sta and hex.
                            data.ErrMsg = GetFaultStr(can, fan, sys);
                            data.ProtectMsg = GetProtectStr(er, bms, state, null);
                            data.WarnningMsg = GetAlarmStr(chk, cmd);
                            data.RecordReason = GetStatusStr(sta, hex);
                            // While isGenedSaveRecordsCloumn is false, each record sends a
                            // DynamicBMSTEM with its cell and sensor counts on the
                            // "GenBoardColumn" token. This branch only reads the flag and never
                            // changes it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                var jsonDynamicTem = new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count());
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(jsonDynamicTem, "GenBoardColumn");
                            }
                            // The record is appended on the UI thread, followed by a "ScrollLast1"
                            // message so listeners can scroll to the newest row.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any failure while reading the record, such as running past the end
                            // of the payload, stops the record read instead of propagating.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        string strTime = string.Empty;
                        // The device clock is formatted with two-digit month, day, hour, minute
                        // and second. For example, month 3, day 7, hour 9 becomes "-03-07 09".
                        strTime += src[0] + 2000;
                        strTime += "-";
                        strTime += src[1].ToString("D2");
                        strTime += "-";
                        strTime += src[2].ToString("D2");
                        strTime += " ";
                        strTime += src[3].ToString("D2");
                        strTime += ":";
                        strTime += src[4].ToString("D2");
                        strTime += ":";
                        strTime += src[5].ToString("D2");
                        BmsInstance.BMSTime = strTime;
                        // A success pulse follows every clock read that has a payload.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //设置
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num marks the step as rejected: ShowExecuting drops and
                        // ShowErr pulses for two seconds. The progress text still advances, and in
                        // read branches the payload is still decoded.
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
                        // The progress text is the localized Writing or Reading word plus
                        // "(step/15)". For example, it reads "Writing(1/15)" when the resource
                        // returns "Writing".
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1" + "/" + 15 + ")";
                        break;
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
                        // The read branches build the same progress text with the Reading
                        // resource, then decode the payload into the matching settings form.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Read layout: an enable byte (any nonzero value means enabled), three
                        // 16-bit big-endian thresholds, and a delay byte, nine bytes in all.
                        BmsInstance.FormCfg1[0].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        // Thresholds are divided by 1000 and formatted with three decimals. For
                        // example, 0x0E, 0x10 is 3600, shown as 3.600.
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warn / 1000d, 3)).ToString("F3"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protect / 1000d, 3)).ToString("F3"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recover / 1000d, 3)).ToString("F3"));
                        var delay = ((byte)src[index++]);
                        // The delay byte is multiplied by 100 before it is stored as text. For
                        // example, 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Same nine-byte layout, stored into the second FormCfg1 entry.
                        BmsInstance.FormCfg1[1].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warn / 1000d, 3)).ToString("F3"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protect / 1000d, 3)).ToString("F3"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recover / 1000d, 3)).ToString("F3"));
                        var delay = ((byte)src[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Same nine-byte layout, stored into FormCfg1[2], although this pair is
                        // reported as step 4.
                        BmsInstance.FormCfg1[2].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warn / 1000d, 3)).ToString("F3"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protect / 1000d, 3)).ToString("F3"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recover / 1000d, 3)).ToString("F3"));
                        var delay = ((byte)src[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Same nine-byte layout, stored into FormCfg1[3], although this pair is
                        // reported as step 3.
                        BmsInstance.FormCfg1[3].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warn / 1000d, 3)).ToString("F3"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protect / 1000d, 3)).ToString("F3"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recover / 1000d, 3)).ToString("F3"));
                        var delay = ((byte)src[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Layout: an enable byte, two 16-bit values passed to SetValue unscaled,
                        // and a delay byte multiplied by 100. Seven bytes in all.
                        BmsInstance.BmsCfgs[0].IsEnable = src[index++] == 0 ? false : true;
                        var yu = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(yu);
                        var buzhu = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(buzhu);
                        var delay = ((byte)src[index++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Both 16-bit values are read as signed and stored as absolute values, so
                        // 0xFF, 0x38 (-200) and 0x00, 0xC8 (200) both store 200.
                        BmsInstance.BmsCfgs[2].IsEnable = src[index++] == 0 ? false : true;
                        var chong = (Int16)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue((Math.Abs(chong)));
                        var fang = (Int16)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue((Math.Abs(fang)));
                        var delay = ((byte)src[index++]);
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Thirteen bytes: one enable byte shared by two forms, then three
                        // thresholds for FormCfg2[0] and three for FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        // Temperature thresholds are divided by 10, then 273 is subtracted, with
                        // two decimals. For example, 0x0B, 0xA4 is 2980, giving 298.0 - 273 =
                        // 25.00. This equals the (raw - 2730) / 10 used for live readings.
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(warn / 10d, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protect / 10d, 2)) - 273).ToString("F2"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recover / 10d, 2)) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own; it copies the enable state
                        // just read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var warn1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(warn1 / 10d, 2)) - 273).ToString("F2"));
                        var protect1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(protect1 / 10d, 2)) - 273).ToString("F2"));
                        var recover1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(recover1 / 10d, 2)) - 273).ToString("F2"));
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Same thirteen-byte layout, filling FormCfg2[1] and then FormCfg2[3],
                        // which shares the first form's enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(warn / 10d, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protect / 10d, 2)) - 273).ToString("F2"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recover / 10d, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var warn1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(warn1 / 10d, 2)) - 273).ToString("F2"));
                        var protect1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(protect1 / 10d, 2)) - 273).ToString("F2"));
                        var recover1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(recover1 / 10d, 2)) - 273).ToString("F2"));
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // A signed 16-bit value is stored as an absolute value in Configs[3]. It
                        // is followed by a delay byte multiplied by 25, so 8 becomes 200, in
                        // Configs[4].
                        var chon = (Int16)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue((Math.Abs(chon)));
                        var delay = ((byte)src[index++]);
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay *25);
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // A single byte, multiplied by 25 and stored in Configs[5]. Only one field
                        // is read, so the index does not advance.
                        var offD = src[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(offD * 25);
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // The first 16-bit value is divided by 1000 for Configs[2], and the second
                        // is stored raw in Configs[3]. For example, 0x07, 0xD0 is 2000, stored as
                        // 2.0.
                        var discommc = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((discommc / 1000.0));
                        var lock1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(lock1);
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Same two-value layout as 0xA0, stored into Configs[0] and Configs[1] of
                        // the same group.
                        var charcmc = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((charcmc / 1000.0));
                        var lock1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(lock1);
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // The first value is divided by 1000 and the second kept raw. The trailing
                        // delay byte is stored unscaled, unlike the multipliers of 100 and 25 used
                        // in the other read branches.
                        var chon = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((chon / 1000.0));
                        var lock1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(lock1);
                        var delay = ((byte)src[index++]);
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);
                        break;
                    }
                    break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14" + "/" + 15 + ")";
                        break;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14" + "/" + 15 + ")";
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Seven bytes: enable plus three temperature thresholds for FormCfg2[4],
                        // converted the same way as in 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(warn / 10d, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protect / 10d, 2)) - 273).ToString("F2"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recover / 10d, 2)) - 273).ToString("F2"));
                        break;
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final write acknowledgement. ShowExecuting is cleared whatever the
                        // status, and the progress text is emptied to end the sequence.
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
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read reply. ShowExecuting is cleared before the status check, so
                        // the error pulse below only raises ShowErr.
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
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // The enable byte and the first three thresholds belong to FormCfg2[6];
                        // the next three go to FormCfg2[5], which copies that enable state. This
                        // is the reverse index order of 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].IsEnable = src[index++] == 0 ? false : true;
                        var warn = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(warn / 10d, 2)) - 273).ToString("F2"));
                        var protect = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(protect / 10d, 2)) - 273).ToString("F2"));
                        var recover = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recover / 10d, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var warn1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(warn1 / 10d, 2)) - 273).ToString("F2"));
                        var protect1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(protect1 / 10d, 2)) - 273).ToString("F2"));
                        var recover1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(recover1 / 10d, 2)) - 273).ToString("F2"));
                        break;
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Three 16-bit values are each multiplied by 10 and assigned to the
                        // SetValue property. For example, 30 becomes 300. There is no status
                        // check, and a success pulse always follows.
                        var action = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = action * 10;
                        var lock1 = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = lock1 * 10;
                        var delay = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = delay * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // A single 16-bit value is stored raw in the first config of
                        // SystemCfgs[3], followed by a success pulse.
                        var balance = (ushort)((src[index++] << 8) + src[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = balance;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes give the CAN protocol, the RS485 protocol and the
                        // mode. Any other length sets all three to -1.
                        if (src.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = src[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = src[index++];
                            BmsInstance.ProtocolSetting.Mode = src[index++];
                            return;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                            return;
                        }
                    }
                    break;
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        // Twelve bytes: the start date and time, then the end date and time, each
                        // as year-offset, month, day, hour, minute and second bytes.
                        int index = 0;
                        //年月日 时分秒
                        var yearstart = (ushort)((src[index++] + 2000));
                        var monthstart = (ushort)(src[index++]);
                        var daystart = (ushort)(src[index++]);
                        var hourstart = (ushort)(src[index++]);
                        var minutestart = (ushort)(src[index++]);
                        var secondstart = (ushort)(src[index++]);
                        var yearend = (ushort)((src[index++] + 2000));
                        var monthend = (ushort)(src[index++]);
                        var dayend = (ushort)(src[index++]);
                        var hourend = (ushort)(src[index++]);
                        var minuteend = (ushort)(src[index++]);
                        var secondend = (ushort)(src[index++]);
                        // Both rental bounds are formatted as day/month/year hour:minute:second
                        // with no zero padding. For example, day 7, month 3, hour 9, minute 5
                        // gives "7/3/<year> 9:5:...".
                        BmsInstance.RentalDateStart = string.Format("{0}/{1}/{2} {3}:{4}:{5}",
                            daystart,monthstart,yearstart,hourstart,minutestart,secondstart);                  
                        BmsInstance.RentalDateEnd =   string.Format("{0}/{1}/{2} {3}:{4}:{5}",
                            dayend,monthend,yearend,hourend,minuteend,secondend);
                        //租赁提示
                        if (BmsInstance.IsCheckRental)
                        {
                            // Runs only on the first 0xF2 reply after IsCheckRental is set. The
                            // end string is parsed with Convert.ToDateTime under the current
                            // culture. A warning notice appears when three days or less remain,
                            // including when the end has already passed. The flag is then cleared
                            // either way.
                            if (Convert.ToDateTime(BmsInstance.RentalDateEnd) - DateTime.Now <= TimeSpan.FromDays(3))
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, MessageBoxIcon.Warning);
                            }
                            BmsInstance.IsCheckRental = false;
                        }

                    }
                    break;
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Layout: a CAN count, that many serial bytes, an RS485 count and that
                        // many serials. For example, 02 01 05 01 03 adds CAN serials 1 and 5 and
                        // RS485 serial 3. The counts are stored, and the entries are appended to
                        // the existing lists.
                        var cancount = src[index++]; BmsInstance.CANProtocolNumber = cancount;
                        for (int i = 0; i < cancount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(src[index++]));
                        }
                        var rscount = src[index++]; BmsInstance.RS485ProtocolNumber = rscount;
                        for (int i = 0; i < rscount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(src[index++]));
                        }
                        break;
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        var count = src[index++];
                        // PACKCOMMAND byte 0 selects the decoding path (0 sets isUTF8 and uses the
                        // byte-by-byte ASCII path). Byte 1 selects the list: 1 is RS485 and
                        // anything else is CAN. Byte 2 must equal the entry count in the payload,
                        // or the whole reply is ignored.
                        var isUTF8 = _rpack.PACKCOMMAND[0] == 0;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            var protocols = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                // Each entry is a serial byte followed by its name, which ends at
                                // a zero byte or at the end of the payload. The index then points
                                // at the next serial.
                                byte protocolNumber = (byte)src[index++];
                                string temString = "";
                                if (isUTF8)
                                {
                                    while (index < src.Length)
                                    {
                                        // Each byte is decoded as one ASCII character until a NUL
                                        // string is met. The NUL is consumed but not appended.
                                        string one = Encoding.ASCII.GetString(src, index++, 1);
                                        if (one == "\0")
                                        {
                                            break;
                                        }
                                        temString += one;

                                    }
                                }
                                else
                                {
                                    // Raw name bytes are collected up to the terminator so the
                                    // encoding can be chosen from the first byte.
                                    List<byte> bytes = new List<byte>();
                                    while (index < src.Length)
                                    {

                                        byte one = src[index++];
                                        if (one == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(one);
                                    }
                                    // The hex dump starts with "E" exactly when the first byte is
                                    // between 0xE0 and 0xEF. Such names decode as UTF-8, and
                                    // everything else, including empty names, as GB2312.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        temString = Encoding.UTF8.GetString(bytes.ToArray());

                                    }
                                    else
                                    {
                                        temString = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }

                                // Names are matched to existing entries by serial. A serial that
                                // 0x60 did not add is read past and dropped.
                                var protocol = protocols.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = temString;
                                }
                            }
                        }
                        break;
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] src = _rpack.Bytes;
                        int index = 0;
                        // Two bytes give the active CAN serial and RS485 serial. Each is turned
                        // into its position in the list from 0x60. If a serial is not found, that
                        // setting keeps its previous value.
                        if (src.Length == 2)
                        {
                            byte cp = src[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cp)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rp = src[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rp)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths of this reply, while 0xEB stores a
                            // mode value read from the device.
                            BmsInstance.ProtocolSetting.Mode = -2;
                            return;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                            return;
                        }
                    }
                    break;
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The communication counter and Analysed flag are reset before the status
                        // is checked, so even a rejected 0x64 reply counts as answered.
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
                        }
                        else
                        {
                            byte[] src = _rpack.Bytes;
                            int index = 0;
                            // A leading 0x01 means module data follows. Otherwise the same byte
                            // tells the reply apart: 0 means unsupported, and any other value
                            // means error.
                            if (src[index++] == 0x01)
                            {
                                byte state = src[index++];
                                // Connection state byte: 0 to 4 map to localized texts, and any
                                // other value is shown as "Unknown".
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
                                // Six MAC bytes become an uppercase hex string without separators.
                                // For example, 0A 1B 2C 3D 4E 5F gives "0A1B2C3D4E5F".
                                byte[] mac = new byte[6];
                                Array.Copy(_rpack.Bytes, index, mac, 0, 6);
                                string macAddress = BitConverter.ToString(mac).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                                index += 6;
                                // Each text field is a length byte followed by that many ASCII
                                // bytes, with NULs removed and the ends trimmed. Advancing the
                                // index past the field lines up the next length byte. For example,
                                // 04 'H' 'u' 'b' '1' gives "Hub1".
                                byte hubNameLen = src[index++];
                                string hubName = (Encoding.ASCII.GetString(_rpack.Bytes, index, hubNameLen) ?? "").Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = hubName;
                                index += hubNameLen;
                                byte hubVersonLen = src[index++];
                                string hubVerson = (Encoding.ASCII.GetString(_rpack.Bytes, index, hubVersonLen) ?? "").Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = hubVerson;
                                index += hubVersonLen;
                                // Capacity is a single byte stored as its decimal text. For
                                // example, 100 gives "100".
                                byte capacity = src[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = capacity.ToString();
                                byte batteryManufacturerLen = src[index++];
                                string batteryManufacturer = (Encoding.ASCII.GetString(_rpack.Bytes, index, batteryManufacturerLen) ?? "").Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = batteryManufacturer;
                                index += batteryManufacturerLen;
                                byte strBatterCodeLen = src[index++];
                                // The battery code removes every space instead of only trimming
                                // the ends, so "AB 12" is stored as "AB12".
                                string strBatterCode = (Encoding.ASCII.GetString(_rpack.Bytes, index, strBatterCodeLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = strBatterCode;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (src[0] == 0x00)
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
                case 0x66:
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
                        }
                        else
                        {
                            byte[] src = _rpack.Bytes;
                            int index = 0;
                            // Same lead-byte rule as 0x64: 0x01 is followed by a length-prefixed
                            // Wi-Fi name with all spaces removed, 0x00 pulses the unsupported
                            // flag, and anything else pulses error.
                            if (src[index++] == 0x01)
                            {
                                byte wifiNameLen = src[index++];
                                string wifiName = (Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNameLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = wifiName;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (src[0] == 0x00)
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
                case 0x67:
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
                        }
                        else
                        {
                            byte[] src = _rpack.Bytes;
                            // Byte 5 is the result: 0 means success, 1 unsupported and anything
                            // else error. Bytes 3 and 4 form a big-endian type code; for example,
                            // 0x0F, 0x04 gives 0x0F04.
                            if (src[5] == 0x00)
                            {
                                var type = ((src[3] << 8) + src[4]);
                                switch (type)
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // A positive byte 8 is shown with " dbm*(-1)" appended;
                                        // for example, 65 shows "65 dbm*(-1)". Zero stores an
                                        // error text built from the BlueToothName and HasErr
                                        // resources and pulses error.
                                        if (src[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = src[8].ToString() + " dbm*(-1)";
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
                                    case 0x0F05:
                                        // Same rule for type 0x0F05, written to SystemCfgs[11].
                                        // The error text is built from the SSID and HasErr
                                        // resources.
                                        if (src[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = src[8].ToString() + " dbm*(-1)";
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

                                    default:
                                        // Any other type code with a zero result byte is still
                                        // treated as an error.
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (src[5] == 0x01)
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
                case 0x80:
                    /*
                     * 查询主频与时钟源
                     */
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
                        }
                        else
                        {
                            // Layout: a clock-source byte (0 gives the "external" text), an MCU
                            // status byte (0 gives "normal"), and a 16-bit run time stored as
                            // decimal text. For example, 0x01, 0x2C gives "300".
                            byte[] src = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.MCUFreqClockType = src[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = src[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            var runTimeInternal = (ushort)((src[index++] << 8) + src[index++]);
                            BmsInstance.InternalMCUOperatingTime = runTimeInternal.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    break;
                case 0x6B:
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
                        }
                        else
                        {

                            byte[] src = _rpack.Bytes;
                            // The switch follows the first payload byte: 0 turns it off, and any
                            // nonzero value turns it on.
                            if (src[0] == 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
                            }
                            else
                            {
                                BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
                            }
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A success or error pulse appears only when num is 0, the payload is
                        // longer than 25 bytes and it begins with 0xE5. Any other reply calls
                        // RestoreStatus and shows no flag.
                        if (_rpack.num == 0)
                        {
                            byte[] src = _rpack.Bytes;
                            if (src.Length > 25 && src[0] == 0xE5)
                            {
                                byte[] datas = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 payload bytes must equal the fixed table exactly
                                // for success. Any difference pulses error.
                                if (src.Take(25).SequenceEqual(datas))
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
                    // Any command without its own case is treated as a plain acknowledgement: a
                    // nonzero num pulses error, zero pulses success, and a null payload does
                    // nothing.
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
