/*
 * Turns reply frames from a battery management unit into application state: AnalyseData switches
 * on the command byte of a RecivePack and writes the decoded values into the shared BmsInstance
 * model, reaching GlobalMaster, TaskManager and ConfigManager through BootStrapper. Live analog
 * frames (0x42) rebuild the per-cell and per-temperature collections, and alarm frames (0x44) then
 * lay alarm and balancing flags over those same collections by position, so 0x42 has to fill them
 * first. Parameter pages come as pairs of write acknowledgements and read replies that update
 * FormCfg1, FormCfg2, BmsCfgs and an "(n/16)" progress label. Bound collections are changed on the
 * UI thread through DispatcherHelper, while short success or error flags are pulsed from
 * background tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.View;
using LorlaTec.View.Monitoring;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BK_V10 : RS232Protocal
    {
        /// <summary>
        /// Each case first checks that _rpack.Bytes is not null. With null Bytes nothing happens,
        /// except in 0xA1, which then ends history reading. Most cases call
        /// GlobalMaster.RestoreStatus once a reply is accepted; the 0x90 case and the rejection
        /// paths of 0x42 and 0x44 do not. Only the 0x44 and 0xA1 cases catch exceptions, so in any
        /// other case a payload shorter than the fields it reads lets an IndexOutOfRangeException
        /// leave this method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // cmd picks the decoder. Every 16-bit field decoded inline below is big-endian, built
            // as (high << 8) + low, so the bytes 0x0C, 0xE4 give 3300.
            switch (_rpack.cmd)
            {
                // Reply to the identification query: the whole payload is read as ASCII text and
                // stored as BmsInstance.OldProtocol.
                case 0X00:
                    {
                        // A reply shorter than 20 bytes is ignored without logging, and
                        // RestoreStatus is not called for it.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Every NUL and every space is removed, including those inside the
                            // text, so the bytes "AB 12" followed by two NULs become "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // Pack-count reply: the first payload byte is passed to InitPACKS, and the retry
                // bookkeeping for the pack selected in SerialConnectViewModel is reset.
                // RestoreStatus is not called here.
                case 0X90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // An empty payload makes Bytes[0] throw, and nothing in this case
                            // catches it.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // communication and TimeOutTimes are indexed by
                            // SerialConnectViewModel.SelectPack, not by BmsInstance.SelectPack,
                            // which the other cases use. Both counters go back to 0 for that pack
                            // when a valid count arrives.
                            LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Analysed tells TaskManager that a pack-count reply has been decoded.
                            LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.TaskManager>().Analysed = true;
                            LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.TaskManager>().TimeOutTimes[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                // Live analog frame. It is parsed by PACKAnalog, sanity-checked against the pack
                // total voltage, and copied into the MonitoringData slot of the selected pack. The
                // cell and temperature collections are then rebuilt on the UI thread.
                case 0X42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when the first PACKCOMMAND byte is
                            // 0xFF. adr and InfoLen are passed through so PACKAnalog can locate
                            // the pack data. Only packs[0] is used afterwards.
                            PACKAnalog analograw = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                            // A null packs[0] goes to the else branch, which logs (when enabled)
                            // and counts the frame in errIndex.
                            if (analograw != null && analograw.packs[0] != null)
                            {
                                // checksum collects the sum of the cell voltages, to compare with
                                // the total voltage the frame itself reports.
                                var checksum = 0d;
                                // CurrentAdr is updated before the voltage check, so a frame
                                // rejected there still changes it.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // Every element of SingleBatteryVoltages is summed, not only the
                                // first BatteryNum entries.
                                foreach (var item in analograw.packs[0].SingleBatteryVoltages)
                                {
                                    checksum += item;
                                }
                                // The frame is accepted only when the cell sum is within ±20% of
                                // PackAllVoltage, both in raw units. Example: total 52000 accepts
                                // sums from 41600 to 62400, so 16 cells of 3300 (sum 52800) pass.
                                // A sum of 0 against a total of 52000 is rejected.
                                if (checksum < analograw.packs[0].PackAllVoltage * 0.8 || checksum > analograw.packs[0].PackAllVoltage * 1.2)
                                {
                                    // Logging depends on SysConfig.Log being true. The error
                                    // counter below is incremented either way.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // The return skips every MonitoringData update and
                                    // RestoreStatus, so the screen keeps showing the previous
                                    // accepted frame.
                                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex += 1;
                                    return;
                                }
                                // MonitoringData is indexed by SelectPack - 1, so SelectPack is
                                // 1-based, and a SelectPack of 0 would index -1 and throw. The
                                // total is divided by 1000: raw 52000 becomes 52.0.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analograw.packs[0].PackAllVoltage / 1000d;
                                // The current is divided by 100: raw 1250 becomes 12.5. Its sign
                                // later drives the charge/discharge flags in 0x44.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analograw.packs[0].PackCurrent / 100d;
                                // SOH, SOC, cycle count and both capacities are copied unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analograw.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analograw.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analograw.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analograw.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analograw.packs[0].PackFullyCapacity;
                                // The cell list and the min/max statistics are refreshed only when
                                // the frame reports at least one cell. With BatteryNum 0, the
                                // previous list and statistics stay as they were.
                                if (analograw.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an ObservableCollection that the views
                                    // bind to, so it is rebuilt through CheckBeginInvokeOnUI. Off
                                    // the UI thread the work is queued, not run at once, so the
                                    // statistics below can be written before the list is rebuilt.
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {

                                        // When a list already exists, the Alarm and IsBalanced
                                        // values of each cell are saved first. Those values come
                                        // from 0x44 frames, and without this step every 0x42
                                        // refresh would blank them until the next 0x44.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarmOlds = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balancedOlds = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarmOlds.Add(item.Alarm);
                                                balancedOlds.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analograw.packs[0].BatteryNum; i++)
                                            {
                                                // The saved states are reused only when the old list
                                                // had at least BatteryNum entries; otherwise every
                                                // cell starts with alarm 0 and not balanced.
                                                // Example: old 16 and new 16 keeps all states, while
                                                // old 15 and new 16 resets all 16. Cell numbers are
                                                // 1-based (i + 1).
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analograw.packs[0].SingleBatteryVoltages[i], analograw.packs[0].BatteryNum <= alarmOlds.Count ? alarmOlds[i] : 0, analograw.packs[0].BatteryNum <= balancedOlds.Count ? balancedOlds[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill, with no earlier states: the shorter
                                            // constructor is used, so alarm and balancing take
                                            // that constructor's defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analograw.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analograw.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Max and Min scan the whole voltage array. Example: [3300,
                                    // 3350, 3350] gives max 3350 and min 3300.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analograw.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analograw.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, and + 1 makes it
                                    // 1-based, so ties go to the lowest cell. With [3300, 3350,
                                    // 3350], MaxSingleIndex is 2 and MinSingleIndex is 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analograw.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analograw.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The spread is max minus min in raw units: 3350 - 3300 = 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // The temperature list is rebuilt only when the frame reports at
                                // least one sensor; otherwise the previous list stays.
                                if (analograw.packs[0].TemperatureNum > 0)
                                {
                                    // Temperatures is rebuilt on the UI thread for the same
                                    // binding reason as the cell list, and it is queued in the
                                    // same way.
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Alarm states are kept by position whenever the old list
                                        // had that position, unlike the cells, which are
                                        // all-or-nothing. Example: old 4 sensors and new 6 keeps
                                        // the first 4 alarms and gives the last 2 alarm 0.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Only alarms are saved for temperatures; there is no
                                            // balancing state here.
                                            ObservableCollection<PACKData.AlarmEnum> alarmOlds = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarmOlds.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // Sensor layout: every entry except the last two is a
                                            // numbered sensor, the second-to-last gets the MOS
                                            // label and the last gets the ENV label. With
                                            // TemperatureNum 6 this gives four numbered sensors
                                            // (1..4), then MOS, then ENV. With TemperatureNum 1,
                                            // only the ENV entry is produced.
                                            for (int i = 0; i < analograw.packs[0].TemperatureNum; i++)
                                            {
                                                // Numbered sensors use the localized
                                                // TemperatureHeader text with the 1-based index
                                                // appended.
                                                if (i < analograw.packs[0].TemperatureNum - 2)
                                                {
                                                    // Display value = (raw - 2730) × 0.1, rounded to one
                                                    // decimal: raw 2981 gives 25.1 and raw 2700 gives
                                                    // -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analograw.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarmOlds.Count() ? alarmOlds[i] : 0));
                                                }
                                                else if (i == analograw.packs[0].TemperatureNum - 2)
                                                {
                                                    // The second-to-last raw value is labelled with the
                                                    // MOSTemperatureHeader resource and uses the same
                                                    // conversion.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analograw.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarmOlds.Count() ? alarmOlds[i] : 0));
                                                }
                                                else if (i == analograw.packs[0].TemperatureNum - 1)
                                                {
                                                    // The last raw value is labelled with the
                                                    // ENVTemperatureHeader resource.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analograw.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarmOlds.Count() ? alarmOlds[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill with no earlier alarms: the two-argument
                                            // constructor is used, with the same labels and
                                            // conversion as above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analograw.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < analograw.packs[0].TemperatureNum - 2)
                                                {
                                                    // Same numbered-sensor label and (raw - 2730) × 0.1
                                                    // conversion as the branch that keeps alarms.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analograw.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                                }
                                                else if (i == analograw.packs[0].TemperatureNum - 2)
                                                {
                                                    // Second-to-last sensor, MOS label.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analograw.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analograw.packs[0].TemperatureNum - 1)
                                                {
                                                    // Last sensor, ENV label.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analograw.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData points at the selected slot object itself.
                                // Its collections may still be waiting on the UI-thread rebuild
                                // queued above.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus runs only for frames that passed both the null
                                // check and the voltage check.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAnalog produced no first pack.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                // errIndex counts every 0x42 frame that is thrown away, for either
                                // reason.
                                BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex += 1;
                            }
                        }
                    }
                    break;
                // Alarm/status frame. PACKAlarms is decoded and its per-cell and per-temperature
                // alarms are laid over the lists built by 0x42. Status bits are mapped to
                // PackStates flags, and the fault, protection and warning texts are stored for the
                // selected pack. Any exception is logged when enabled and counted in errIndex.
                case 0X44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The 0xFF test on the first PACKCOMMAND byte is the same as in
                                // 0x42. Only packs[0] is used.
                                PACKAlarms alarmraw = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                                if (alarmraw != null && alarmraw.packs[0] != null)
                                {
                                    // The pack-voltage alarm value is stored unchanged.
                                    BmsInstance.VAlarm = alarmraw.packs[0].PACKAllVoltage;
                                    // The two equalisation bytes become one flag per cell, read by
                                    // cell index below. An array shorter than the cell list throws
                                    // there and ends in the catch block.
                                    bool[] bleans = BalancedStatus2Array(new byte[] { alarmraw.packs[0].EqualisationStates1, alarmraw.packs[0].EqualisationStates2 });
                                    //报警分析
                                    if (alarmraw.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmraw.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        // Alarms are applied only when the cell list already has
                                        // exactly as many entries as the alarm array. Before the
                                        // first 0x42 frame, or after the cell count changes, this
                                        // block is skipped. Items are changed in place from the
                                        // current thread; the collection itself is not modified.
                                        for (int i = 0; i < alarmraw.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // Each cell gets its alarm code and balancing flag at
                                            // the same index. A 0x42 rebuild carries them over as
                                            // shown above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmraw.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bleans[i];
                                        }
                                    }
                                    // Temperature alarms follow the same rule: they are written
                                    // only when the counts match exactly.
                                    if (alarmraw.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmraw.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarmraw.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmraw.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    //状态分析

                                    //电池满电
                                    BmsInstance.PackStates.FullyCharge = (alarmraw.packs[0].ProtectStates2 & (0x80)) == (0x80);
                                    //充电MOS
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarmraw.packs[0].InstructionsStates & (0x02)) == (0x02));
                                    //放电MOS
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarmraw.packs[0].InstructionsStates & (0x04)) == (0x04));
                                    //加热
                                    BmsInstance.PackStates.UpdateHeaterEnable((alarmraw.packs[0].InstructionsStates & (0x80)) == (0x80));
                                    //交直流
                                    BmsInstance.PackStates.ACin = (alarmraw.packs[0].InstructionsStates & (0x20)) == (0x20);
                                    //限流
                                    BmsInstance.PackStates.Limit = (alarmraw.packs[0].InstructionsStates & (0x01)) == (0x01);
                                    // The charge and discharge flags come from the sign of the
                                    // current stored by the latest 0x42 frame, not from this
                                    // frame. Example: 12.5 sets only the charge flag, -3.2 sets
                                    // only the discharge flag, and 0 clears both.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // The LED and current-limit enables are inverted (a set bit
                                    // means disabled), while the beeper bit is direct. Example:
                                    // ControlStates 0x21 leaves limit enabled, disables the LED
                                    // and enables the beeper.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarmraw.packs[0].ControlStates & (0x20)) == (0x20)));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarmraw.packs[0].ControlStates & (0x10)) == (0x10)));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmraw.packs[0].ControlStates & (0x01)) == (0x01));

                                    // The texts are stored per pack at SelectPack - 1. The
                                    // protection text also takes InstructionsStates as its third
                                    // input, the same slot that byte 39 fills for history records.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmraw.packs[0].ErrStates);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmraw.packs[0].ProtectStates1, alarmraw.packs[0].ProtectStates2, alarmraw.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmraw.packs[0].AlarmStates1, alarmraw.packs[0].AlarmStates2);

                                    // The Current* properties mirror the selected pack's entries
                                    // just written.
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus makes this a one-shot. Only the first
                                    // successful frame after the flag is set writes config
                                    // "0x99_0809", from the inverted ControlStates bit 0x08, and
                                    // then clears the flag, so later frames do not overwrite that
                                    // setting.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmraw.packs[0].ControlStates & (0x08)) == (0x08));
                                        DefaultStatus = false;
                                    }

                                    // RestoreStatus runs only on the success path; the else and
                                    // catch paths skip it.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // packs[0] was null: the frame is logged when enabled and
                                    // counted in errIndex, and no state is changed.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                                }

                            }
                            catch (Exception ex)
                            {
                                // Any exception in decoding or in the index-based updates above
                                // ends here. Updates made before the failure stay in place.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                // Software-version reply: the first 20 payload bytes are read as ASCII, and NULs
                // and spaces are stripped. A payload shorter than 20 bytes makes GetString throw,
                // and this case does not catch it.
                case 0XC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // RestoreStatus is called before decoding, so it runs even if the
                            // decode then throws.
                            GlobalMaster.RestoreStatus();
                            string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = str;
                        }
                    }
                    break;
                // Info reply split into two strings: the first 20 characters go to BMSInfo and the
                // rest to PACKInfo. Half of InfoLen is taken as the character count. Example:
                // InfoLen 80 gives 40 characters, 20 for BMSInfo and 20 for PACKInfo. InfoLen 30
                // gives 15 characters, all for BMSInfo.
                case 0XC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = _rpack.InfoLen / 2;
                            bool over = false;
                            // Math.Max keeps the size at 0 when fewer than 20 characters are
                            // present, because a negative array length would throw.
                            int packsLen = Math.Max(index - 20, 0);
                            byte[] packlist = new byte[packsLen];
                            string bmsinfo = string.Empty;
                            string packinfo = string.Empty;
                            // The loop reads positions 0..index-1, so the payload must have at
                            // least index bytes or Substring throws.
                            for (int i = 0; i < index; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole payload is decoded again on each pass, and
                                    // character i is taken from it.
                                    string tmp = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsinfo += tmp;
                                }
                                else
                                {
                                    // over records that at least one character beyond the first 20
                                    // exists; it is the only trigger for updating PACKInfo.
                                    over = true;
                                    if (i - 20 < packsLen)
                                    {
                                        string tmp = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packinfo += tmp;
                                    }
                                }
                            }
                            // NULs and spaces are stripped only after both strings are assembled.
                            bmsinfo = bmsinfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when the reply had more than 20
                            // characters; a shorter reply leaves its previous value.
                            if (over)
                            {
                                packinfo = packinfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packinfo;
                            }
                            // BMSInfo is always replaced, even by an empty string when every
                            // character was NUL or space.
                            BmsInstance.BMSInfo = bmsinfo;
                        }
                    }
                    break;
                // History record reply: it adds one SinglePackData row to BoardData for each
                // frame. An empty payload, a null payload or any decode error sets
                // IsReadBoardRecords to false, which ends reading. The record is read sequentially
                // with rawIndex, so the order of the statements below is the order of the fields
                // in the payload.
                case 0XA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload adds no row and only ends reading.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                var rawdata = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                // Every history row gets PackNo 1.
                                data.PackNo = 1;
                                int rawIndex = 0;
                                string time = string.Empty;
                                // Six bytes give year (+2000), month, day, hour, minute and
                                // second. Unlike 0xB1, no zero padding is used, so a month byte of
                                // 3 prints as "3".
                                time += (rawdata[rawIndex++] + 2000).ToString();
                                time += "-";
                                time += rawdata[rawIndex++].ToString();
                                time += "-";
                                time += rawdata[rawIndex++].ToString();
                                time += " ";
                                time += rawdata[rawIndex++].ToString();
                                time += ":";
                                time += rawdata[rawIndex++].ToString();
                                time += ":";
                                time += rawdata[rawIndex++].ToString();
                                data.DataTime = time;
                                // The row number is 1-based, from the count of rows present now.
                                // The Add itself is queued to the UI thread below.
                                data.Index = BmsInstance.BoardData.Count() + 1;

                                // Cell voltages come as a one-byte count followed by that many
                                // 16-bit words.
                                byte singleSumLen = rawdata[rawIndex++];
                                for (int i = 0; i < singleSumLen; i++)
                                {
                                    // C# evaluates the left operand first, so the first rawIndex++
                                    // reads the high byte and the second the low byte. Example:
                                    // 0x0C, 0xE4 gives 3300.
                                    data.SingleBMSVoltages.Add((rawdata[rawIndex++] << 8) + rawdata[rawIndex++]);
                                }

                                // Temperatures come as a one-byte count followed by 16-bit words.
                                byte tempSumLen = rawdata[rawIndex++];
                                for (int i = 0; i < tempSumLen; i++)
                                {
                                    // (raw - 2730) / 10, as in 0x42: 0x0B, 0xA5 = 2981 gives 25.1.
                                    double tmpVal = ((rawdata[rawIndex++] << 8) + rawdata[rawIndex++] - 2730) / 10d;
                                    data.Temperatures.Add(tmpVal);
                                }

                                // The cast to short makes the current signed: 0xFF, 0x9C gives
                                // -100, which is -1.00 after dividing by 100.
                                data.Current = (short)((rawdata[rawIndex++] << 8) + rawdata[rawIndex++]) / 100d;
                                // The total is divided by 1000: 0xCB, 0x20 = 52000 gives 52.0.
                                data.TotalVoltage = ((rawdata[rawIndex++] << 8) + rawdata[rawIndex++]) / 1000d;
                                // Both capacities are multiplied by 10: a raw 1000 is stored as
                                // 10000.
                                data.RemainingCapacity = ((rawdata[rawIndex++] << 8) + rawdata[rawIndex++]) * 10;
                                data.FullCapacity = ((rawdata[rawIndex++] << 8) + rawdata[rawIndex++]) * 10;
                                // Remaining ÷ full × 100, rounded to a whole number and clamped to
                                // 0..100, is stored as SOC. Example: 8000 / 10000 gives 80. With a
                                // full capacity of 0 the double division gives infinity, which
                                // clamps to 100, and 0 / 0 gives NaN, which passes both checks
                                // unchanged.
                                double cSOH = Math.Round((double)data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (cSOH > 100)
                                {
                                    cSOH = 100;
                                }
                                else if (cSOH < 0)
                                {
                                    cSOH = 0;
                                }
                                data.SOC = cSOH;

                                // Five status bytes follow: 34 and 35 feed the protection text, 36
                                // the fault text, 37 and 38 the warning text.
                                byte byte_34 = rawdata[rawIndex++];
                                byte byte_35 = rawdata[rawIndex++];
                                byte byte_36 = rawdata[rawIndex++];
                                byte byte_37 = rawdata[rawIndex++];
                                byte byte_38 = rawdata[rawIndex++];
                                byte byte_39 = 0;
                                // A sixth status byte is read only when at least one byte remains;
                                // otherwise byte_39 stays 0. It becomes the third input of
                                // GetProtectStr.
                                if (rawdata.Count() >= rawIndex + 1)
                                {
                                    byte_39 = rawdata[rawIndex++];
                                }
                                // Max and Min throw on an empty list, so a record with a cell
                                // count of 0 ends in the catch block and stops reading.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(byte_36);
                                data.ProtectMsg = GetProtectStr(byte_34, byte_35, byte_39);
                                data.WarnningMsg = GetAlarmStr(byte_37, byte_38);
                                // The GenBoardColumn message carries this record's cell and
                                // temperature counts. This case only reads
                                // isGenedSaveRecordsCloumn and does not set it.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is bound to the UI, so the Add and the ScrollLast1
                                // message both run on the UI thread, in that order.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception ex)
                            {
                                // A payload shorter than its own counts lands here: no row is
                                // added and reading stops. Nothing is logged.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also stops history reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;
                // Clock reply: six bytes give year (+2000), then month, day, hour, minute and
                // second, each zero-padded to two digits, into BMSTime. A success flag is then
                // pulsed for one second.
                case 0XB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var rawdata = _rpack.Bytes;
                            string time = string.Empty;
                            time += (rawdata[0] + 2000).ToString();
                            time += "-";
                            time += (rawdata[1]).ToString("D2");
                            time += "-";
                            time += (rawdata[2]).ToString("D2");
                            time += " ";
                            time += (rawdata[3]).ToString("D2");
                            time += ":";
                            time += (rawdata[4]).ToString("D2");
                            time += ":";
                            time += (rawdata[5]).ToString("D2");
                            BmsInstance.BMSTime = time;
                            // The pulse runs on a pool thread: ShowSuccess goes true, the thread
                            // sleeps for 1000 ms, then it goes false. The flag is set from that
                            // background thread.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Write acknowledgement for step 1 of 16 of the parameter pages. A nonzero num
                // shows the error flag for two seconds; the progress label is set whether or not
                // num is nonzero.
                case 0XD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // In these acknowledgement cases, num 0 means success. Any other value
                            // clears ShowExecuting and pulses ShowErr on a pool thread for 2000
                            // ms.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The label is the localized "Writing" resource plus the step, such as
                            // "(1/16)".
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/16)";
                        }
                    }
                    break;
                // Read reply for step 1 of 16, decoded into FormCfg1[0]. The layout is one enable
                // byte, three 16-bit words (warning, protect, recovery) divided by 1000 and shown
                // with three decimals, then one delay byte multiplied by 100. That is eight bytes
                // in all.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            // Any nonzero enable byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            // Example: 0x0E, 0x74 = 3700 gives "3.700".
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warn1 / 1000.0, 3).ToString("F3"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(pr1 / 1000.0, 3).ToString("F3"));
                            var ti1 = rdata[index++];
                            // Example: a delay byte of 10 gives "1000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((ti1 * 100).ToString());
                        }
                    }
                    break;
                // Write acknowledgement for step 2 of 16; same num handling as 0xD0.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/16)";
                        }
                    }
                    break;
                // Read reply for step 2 of 16 into FormCfg1[1]; same eight-byte layout and scaling
                // as 0xD1.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            // Enable byte: nonzero means enabled.
                            BmsInstance.FormCfg1[1].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            // Warning, protect and recovery are each divided by 1000 and shown
                            // with three decimals.
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warn1 / 1000.0, 3).ToString("F3"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(pr1 / 1000.0, 3).ToString("F3"));
                            var ti1 = rdata[index++];
                            // The delay byte is multiplied by 100.
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((ti1 * 100).ToString());
                        }
                    }
                    break;
                // Write acknowledgement labelled as step 4 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/16)";
                        }
                    }
                    break;
                // Read reply labelled as step 4 of 16, into FormCfg1[2]; same layout as 0xD1.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warn1 / 1000.0, 3).ToString("F3"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(pr1 / 1000.0, 3).ToString("F3"));
                            var ti1 = rdata[index++];
                            // The delay byte is multiplied by 100, as in the other FormCfg1 pages.
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((ti1 * 100).ToString());
                        }
                    }
                    break;
                // Write acknowledgement labelled as step 3 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/16)";
                        }
                    }
                    break;
                // Read reply labelled as step 3 of 16, into FormCfg1[3]; same layout as 0xD1.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warn1 / 1000.0, 3).ToString("F3"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(pr1 / 1000.0, 3).ToString("F3"));
                            var ti1 = rdata[index++];
                            // The delay byte is multiplied by 100.
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((ti1 * 100).ToString());
                        }
                    }
                    break;
                // Write acknowledgement for step 5 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/16)";
                        }
                    }
                    break;
                // Read reply for step 5 of 16 into BmsCfgs[0]: an enable byte, two unscaled
                // unsigned 16-bit words, then a delay byte multiplied by 100. Six bytes in all.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = rdata[index++] != 0;
                            var val = (rdata[index++] << 8) + rdata[index++];
                            // Words are passed through unscaled, so 0x01, 0xF4 gives 500.
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(val1);
                            var val2 = rdata[index++];
                            // Example: a delay byte of 5 gives 500.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(val2 * 100);
                        }
                    }
                    break;
                // Write acknowledgement for step 6 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/16)";
                        }
                    }
                    break;
                // Read reply for step 6 of 16 into BmsCfgs[2]. The two words are read as signed
                // and stored as magnitudes, so 0xFF, 0x38 (-200) is stored as 200.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = rdata[index++] != 0;
                            // Math.Abs on a short throws OverflowException for 0x8000 (-32768),
                            // and this case does not catch it.
                            var val = (short)((rdata[index++] << 8) + rdata[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val));
                            var val1 = (short)((rdata[index++] << 8) + rdata[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val1));
                            var val2 = rdata[index++];
                            // The delay byte is multiplied by 100, as in 0xD9.
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(val2 * 100);
                        }
                    }
                    break;
                // Write acknowledgement for step 9 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/16)";
                        }
                    }
                    break;
                // Read reply for step 9 of 16. It fills two entries with one enable byte:
                // FormCfg2[0] from the first three words and FormCfg2[2] from the next three. That
                // is thirteen bytes.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            // Display value = raw / 10 - 273 with two decimals, which matches (raw
                            // - 2730) / 10 in 0x42. Example: 3181 gives 318.1 - 273, shown as
                            // "45.10".
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warn1 / 10.0, 2) - 273).ToString("F2"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(pr1 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own; it copies the one just
                            // read.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            // The next three words belong to FormCfg2[2], in the same order:
                            // warning, protect, recovery.
                            var warn = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                            var val = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                            var p1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Write acknowledgement for step 10 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/16)";
                        }
                    }
                    break;
                // Read reply for step 10 of 16: FormCfg2[1] and FormCfg2[3] share one enable byte,
                // with the same thirteen-byte layout and conversion as 0xDD.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warn1 / 10.0, 2) - 273).ToString("F2"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(pr1 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[3] takes its enable state from FormCfg2[1].
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var warn = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                            var val = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                            var p1 = (rdata[index++] << 8) + rdata[index++];
                            // Same raw / 10 - 273 conversion for the recovery value.
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Write acknowledgement for step 7 of 16.
                case 0XE2:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/16)";
                        }
                    }
                    break;
                // Read reply for step 7 of 16, three bytes: a signed word stored as its magnitude
                // in BmsCfgs[2].Configs[3], then one byte multiplied by 25 into Configs[4].
                case 0XE3:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var val1 = (short)((rdata[index++] << 8) + rdata[index++]);
                            // Math.Abs turns a signed -150 into 150. A raw 0x8000 makes Math.Abs
                            // throw.
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val1));
                            var val2 = rdata[index++];
                            // Example: a byte of 4 gives 100.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(val2 * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 11 of 16.
                case 0XE4:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/16)";
                        }
                    }
                    break;
                // Read reply for step 11 of 16: a single byte, multiplied by 25, into
                // BmsCfgs[2].Configs[5].
                case 0XE5:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var val2 = rdata[index++];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(val2 * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 13 of 16.
                case 0XA8:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/16)";
                        }
                    }
                    break;
                // Read reply for step 13 of 16: the first word divided by 1000 goes to
                // BmsCfgs[3].Configs[2], and the second, unscaled, to Configs[3].
                case 0XA0:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            // Example: 0x0B, 0xB8 = 3000 gives 3.0.
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(val1 / 1000.0);
                            var val2 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
                        }
                    }
                    break;
                // Write acknowledgement for step 12 of 16.
                case 0XB5:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/16)";
                        }
                    }
                    break;
                // Read reply for step 12 of 16: the same two-word layout as 0xA0, into
                // BmsCfgs[3].Configs[0] (divided by 1000) and Configs[1] (raw).
                case 0XB6:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(val1 / 1000.0);
                            var val2 = (rdata[index++] << 8) + rdata[index++];
                            // The second word is stored without scaling.
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
                        }
                    }
                    break;
                // Write acknowledgement for step 8 of 16.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/16)";
                        }
                    }
                    break;
                // Read reply for step 8 of 16 into BmsCfgs[1]: a word divided by 1000, a raw word,
                // then a raw byte. Five bytes in all.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(val1 / 1000.0);
                            var val2 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                            var val3 = rdata[index++];
                            // The last byte is stored unscaled, unlike the delay bytes in other
                            // pages.
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(val3);
                        }
                    }
                    break;
                // Write acknowledgement for step 14 of 16.
                case 0XE0:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/16)";
                        }
                    }
                    break;
                // Read reply for step 14 of 16 into FormCfg2[4]: an enable byte and three words,
                // converted as raw / 10 - 273. Seven bytes.
                case 0XE1:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warn1 / 10.0, 2) - 273).ToString("F2"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            // Example: recovery raw 3131 gives 313.1 - 273, shown as "40.10".
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(pr1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Write acknowledgement for step 15 of 16. From here on, ShowExecuting is cleared
                // whether the step succeeded or not, not only on error as in the earlier steps.
                case 0XE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(15/16)";
                        }
                    }
                    break;
                // Read reply for step 15 of 16. It shares one enable byte between FormCfg2[6],
                // filled first, and FormCfg2[5], filled from the next three words. Same conversion
                // as 0xDD.
                case 0XE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(15/16)";
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[6].IsEnable = rdata[index++] == 0 ? false : true;
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warn1 / 10.0, 2) - 273).ToString("F2"));
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                            var pr1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(pr1 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[5] copies FormCfg2[6]'s enable state, the reverse of the
                            // order used in 0xDD and 0xDF.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var warn = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                            var val = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                            var p1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Last write acknowledgement: ShowExecuting is cleared and the progress label
                // emptied, which ends the "(n/16)" sequence.
                case 0XE8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                // Last read reply: it also empties the progress label. Thirteen 16-bit words (26
                // bytes) fill the warning-recovery values and two BmsCfgs entries, in the fixed
                // order the statements below follow.
                case 0XE9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;

                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            // The voltage recoveries come in the order FormCfg1[0], [2], [1], [3],
                            // each divided by 1000.
                            var warn1 = (rdata[index++] << 8) + rdata[index++];
                            // Default formatting drops trailing zeros here, so 3650 shows as
                            // "3.65". Only FormCfg1[1] below uses "F3".
                            BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(warn1 / 1000.0, 3).ToString());
                            var warn = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(warn / 1000.0, 3).ToString());
                            var val1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                            var val = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(val / 1000.0, 3).ToString());
                            var val3 = (rdata[index++] << 8) + rdata[index++];
                            // Two raw words are stored unscaled, into BmsCfgs[0].Configs[3] and
                            // BmsCfgs[2].Configs[6].
                            BmsInstance.BmsCfgs[0].Configs[3].SetValue(val3);
                            var val2 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.BmsCfgs[2].Configs[6].SetValue(val2);
                            // The temperature recoveries come in the order FormCfg2[4], [0], [2],
                            // [1], [3], [5], [6], each converted as raw / 10 - 273 with default
                            // formatting.
                            var w4 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[4].SetWarnningRecoveryValue((Math.Round(w4 / 10.0, 2) - 273).ToString());
                            var w1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[0].SetWarnningRecoveryValue((Math.Round(w1 / 10.0, 2) - 273).ToString());
                            var w = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[2].SetWarnningRecoveryValue((Math.Round(w / 10.0, 2) - 273).ToString());
                            var i1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[1].SetWarnningRecoveryValue((Math.Round(i1 / 10.0, 2) - 273).ToString());
                            var i = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[3].SetWarnningRecoveryValue((Math.Round(i / 10.0, 2) - 273).ToString());
                            var v1 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[5].SetWarnningRecoveryValue((Math.Round(v1 / 10.0, 2) - 273).ToString());
                            var v = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.FormCfg2[6].SetWarnningRecoveryValue((Math.Round(v / 10.0, 2) - 273).ToString());
                        }
                    }
                    break;
                // Reply with three words, each multiplied by 10, assigned to the SetValue
                // properties of SystemCfgs[5].Configs[0..2]. A one-second success pulse follows.
                // num is not checked here.
                case 0XA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var w1 = (rdata[index++] << 8) + rdata[index++];
                            // Example: 0x01, 0xF4 = 500 is stored as 5000.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = w1 * 10;
                            var w2 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = w2 * 10;
                            var w3 = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = w3 * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Reply with one raw word for SystemCfgs[3].Configs[0], followed by a one-second
                // success pulse. num is not checked.
                case 0XED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            var val = (rdata[index++] << 8) + rdata[index++];
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = val;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Protocol-setting reply. Exactly three bytes are expected: a CAN code, an RS485
                // code and a mode. Any other length sets all three settings to -1.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var rdata = _rpack.Bytes;
                            int index = 0;
                            if (rdata.Length == 3)
                            {
                                // The first byte is a code, not an index; the loops below turn
                                // codes into positions in the code tables.
                                var can = rdata[index++];
                                var _485 = rdata[index++];
                                BmsInstance.ProtocolSetting.Mode = rdata[index++];
                                // Each matching entry overwrites CanProtocol, so with duplicate
                                // codes the last match wins. With no match, the previous value
                                // stays.
                                for (int i = 0; i < CANProtocolCodes.Count(); i++)
                                {
                                    if (CANProtocolCodes[i].Code == can)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                    }
                                }
                                // The RS485 code is looked up in the same way, and again the last
                                // match wins.
                                for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == _485)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    }
                                }
                            }
                            else
                            {
                                // -1 stands for "no valid setting" in all three properties.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                // Any command not listed above still gets feedback. A nonzero num shows the error
                // flag for 2000 ms; otherwise the success flag shows for 1000 ms. ShowExecuting is
                // not changed here.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num!=0)
                            {
                                // RestoreStatus is called on both paths before the flag pulse
                                // starts.
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else 
                            {
                                GlobalMaster.RestoreStatus();
                                // The success pulse runs on a pool thread: true, a 1000 ms sleep,
                                // then false.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }


                        }
                    }
                    break;

            }
        }
    }
}
