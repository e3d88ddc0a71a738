/*
 * Decodes reply packets that carry battery pack readings, alarm states, stored records, device
 * information and protection settings, and writes the results into the shared BmsInstance model,
 * configuration collections and UI status flags. AnalyseData is the single entry point: it
 * switches on the reply's cmd byte, reads the Bytes payload at fixed offsets with multi-byte
 * numbers taken high byte first, scales the raw numbers and stores them. Most branches call
 * GlobalMaster.RestoreStatus, while the module-related replies instead reset TaskManager counters
 * for the selected pack and set Analysed. Changes to observable collections are posted to the UI
 * thread, and ShowSuccess, ShowErr and ShowUnSup are pulsed from thread-pool tasks so the parse
 * never waits. Some replies depend on earlier ones: 0x44 applies alarms only to the cell and
 * temperature lists that a 0x42 reply built, and 0x61 and 0x62 look up protocol serials that a
 * 0x60 reply listed.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
using Panuon.UI.Silver;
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
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT042_FR_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply. The cmd field picks the payload layout, num carries a result
        /// code that many branches treat as failure when nonzero, and adr and InfoLen are passed on
        /// to the analog and alarm parsers. A null Bytes makes almost every branch do nothing at
        /// all. Apart from the 0x44 and 0xa1 branches, no branch catches exceptions, so a payload
        /// shorter than its layout raises an index or range exception to the caller, and the 0x68
        /// branch catches only to rethrow.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x63:
                    {
                        // A num of 9 is the only value treated as a failure for this reply and
                        // produces a warning notice; every other num is reported as success.
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // CheckBeginInvokeOnUI runs the notice at once when already on the UI
                            // thread and otherwise queues it to the dispatcher, so the parse
                            // returns without waiting for the notice to appear.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // The flag pulse runs on a thread-pool task so that its one-second
                            // Sleep never blocks the parse: ShowSuccess is true for about one
                            // second and then false again. The same pattern recurs throughout this
                            // method with ShowErr and ShowUnSup held for two seconds.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0x00:
                    {
                        // Payloads shorter than 20 bytes are dropped silently, and RestoreStatus
                        // is then not called for this reply.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // removed wherever it occurs, not only at the end, so "AB 12" followed
                            // by NUL padding is stored as "AB12".
                            BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first payload byte is used; it is handed to InitPACKS
                            // before the status is restored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the payload using the packet's address and
                            // InfoLen. Only packs[0] is used below, and its values go into the
                            // MonitoringData entry of the currently selected pack.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // Summing the individual cell voltages gives a plausibility check
                                // against the pack voltage that the same frame reports.
                                var totalVoltage = 0d;
                                // CurrentAdr is written before the plausibility check, so even a
                                // frame that is then rejected updates it.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                {
                                    totalVoltage += item;
                                }
                                // The frame is accepted only when the cell sum lies within 80 to
                                // 120 percent of PackAllVoltage. For PackAllVoltage 52000 the sum
                                // must fall between 41600 and 62400. A frame outside that range is
                                // logged when SysConfig.Log is on and counted in errIndex, and the
                                // break leaves the switch before any monitoring field is written.
                                if (totalVoltage < analog.packs[0].PackAllVoltage * 0.8 || totalVoltage > analog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");//界面显示错误信息
                                    }
                                    // errIndex on the shared TaskManager counts discarded frames;
                                    // the same counter is incremented by the other rejection paths
                                    // of the 0x42 and 0x44 branches.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                                // SelectPack is one-based, so index SelectPack - 1 selects the
                                // pack now shown, and every field below is written into that same
                                // entry. Pack voltage is stored divided by 1000 and current
                                // divided by 100.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same 1000 and 100
                                // divisors as the pack voltage and current above, while the
                                // capacity fields are copied unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                                // The cell list and the max, min and difference values are
                                // refreshed only when the frame reports at least one cell; a count
                                // of zero leaves the previous cell data in place.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an ObservableCollection and is rebuilt
                                    // only inside this dispatcher call. Because the lambda may run
                                    // later, MonitoringData and SelectPack are read again at that
                                    // time rather than captured now.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells are already listed, their alarm and balance
                                        // flags are saved before Clear, so states set by an
                                        // earlier 0x44 reply survive the refresh of voltages.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balanceds = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(item.Alarm);
                                                balanceds.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused by position only when the new
                                            // cell count does not exceed the saved count. With 16
                                            // saved and 16 new cells all flags carry over; with 16
                                            // saved and 20 new every cell starts with alarm 0 and
                                            // not balanced until the next 0x44 reply fills them
                                            // in.
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, 
                                                    analog.packs[0].SingleBatteryVoltages[i],
                                                    analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0,
                                                    analog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // With no cells listed yet, cells are created with
                                            // only their one-based number and voltage, leaving
                                            // alarm and balance at the constructor's defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // The extremes are computed on the calling thread straight
                                    // from the frame's voltage array, not from SingleBatteries, so
                                    // they are current even while the queued list rebuild has not
                                    // run yet.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so when several cells
                                    // share the extreme voltage the lowest-numbered one is
                                    // reported, and adding 1 makes the index one-based. For
                                    // voltages 3300, 3350 and 3350, MaxSingleIndex is 2 and
                                    // MinSingleIndex is 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The spread is max minus min in the units of the voltage
                                    // array; with the voltages above it is 3350 - 3300 = 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures are rebuilt the same way as cells, and only when
                                // the frame reports at least one sensor.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Saved temperature alarms are reused per position
                                        // wherever j is below the saved count, so unlike the cell
                                        // flags a longer new list still keeps the old alarms for
                                        // its first entries and gives 0 to the rest.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                            {
                                                // The last two readings are labelled as the MOS and
                                                // ambient sensors and all earlier ones are numbered
                                                // from 1. With TemperatureNum 6 the labels are the
                                                // header plus 1 to 4, then MOS, then ENV. With
                                                // TemperatureNum 2 the readings are MOS and ENV, and
                                                // with 1 the only reading is labelled ENV.
                                                if (j < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw temperatures are in tenths of a kelvin offset
                                                    // by 2730, converted as (raw - 2730) * 0.1 and
                                                    // rounded to one decimal: raw 2980 gives 25.0 and
                                                    // raw 2700 gives -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(),
                                                        Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                        j < alarms.Count() ? alarms[j] : 0));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                        j < alarms.Count() ? alarms[j] : 0));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                        j < alarms.Count() ? alarms[j] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no temperatures listed yet, entries get the
                                            // same labels and conversion and the constructor's
                                            // default alarm.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                            {
                                                if (j < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(),
                                                        Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the entry just updated; its
                                // scalar fields are already set, while the queued list rebuilds
                                // may still be pending at this moment.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAnalog yields no pack data; the frame is logged
                                // when enabled and counted as an error without touching the
                                // monitoring data.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");//界面显示错误信息
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                    }
                    break;
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Parsing and applying sit inside a try block, so any exception,
                            // including an index error from a short payload, is logged when
                            // SysConfig.Log is on and counted in errIndex instead of leaving this
                            // method.
                            try
                            {
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarms != null && alarms.packs[0] != null)
                                {
                                    // The pack-voltage alarm from this frame is published directly
                                    // on BmsInstance.
                                    BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                    // The two equalisation state bytes are turned into a per-cell
                                    // bool array by BalancedStatus2Array and indexed by cell
                                    // position in the loop below.
                                    bool[] balanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                    // Cell alarms are applied only when the alarm array has
                                    // exactly as many entries as SingleBatteries, which the 0x42
                                    // reply builds. If the counts differ, or the queued 0x42
                                    // rebuild has not yet run, the per-cell alarms and balance
                                    // flags are skipped for this frame.
                                    if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                        }
                                    }
                                    // The same exact-count rule guards the temperature alarms,
                                    // matched one to one with the temperature list that the 0x42
                                    // reply built.
                                    if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80);//满充电保护触发
                                    BmsInstance.PackStates.BTStatus = ((alarms.packs[0].ProtectStates3 & 0x01) == 0x01);//蓝牙连接状态
                                    BmsInstance.PackStates.WIFIStatus = ((alarms.packs[0].ProtectStates3 & 0x02) == 0x02);//WIFI连接状态
                                    // Charge MOS, discharge MOS, heater, AC input and current
                                    // limit come from bits 0x02, 0x04, 0x80, 0x20 and 0x01 of
                                    // InstructionsStates; for example InstructionsStates 0x06
                                    // marks both MOS states on and the rest off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20);
                                    BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01);
                                    // System lock is bit 0x40 of ControlStates.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                    // Charge and discharge direction come from the sign of
                                    // SelectCurrent stored by the latest accepted 0x42 reply, not
                                    // from this frame; a current of exactly zero sets both to
                                    // false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The LED alarm and limit enables are inverted, so a set bit
                                    // means disabled: ControlStates 0x20 disables the LED alarm
                                    // and 0x00 enables it. The beep enable on bit 0x01 is not
                                    // inverted.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                                    // Fault, protection and warning texts are built from the state
                                    // bytes, stored per pack at SelectPack - 1 and then copied to
                                    // the Current properties that describe the selected pack.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                    // ProtectStates3 is passed as the fourth argument here,
                                    // whereas the stored-record branch passes null in that
                                    // position.
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus works as a one-shot: the first successful 0x44
                                    // after it is set copies the inverse of ControlStates bit 0x08
                                    // into system config "0x99_0809" and clears the flag, so later
                                    // frames leave that config alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // Reached when PACKAlarms yields no pack data; the frame is
                                    // logged when enabled and counted, and no state is changed.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;//界面显示错误信息
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0xc1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only the first 20 bytes are decoded, with NULs and spaces removed; a
                            // payload shorter than 20 bytes makes GetString throw
                            // ArgumentOutOfRangeException.
                            string info = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = info;
                        }
                    }
                    break;
                case 0xc6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version; a 30-byte payload gives bytes 0 to 19 as
                            // software and 20 to 29 as hardware. Fewer than 10 bytes give a
                            // negative count and GetString throws.
                            int versionLength = _rpack.Bytes.Length - 10;
                            string info = (Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = info;
                            info = (Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = info;
                        }
                    }
                    break;
                case 0xc2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count is half of InfoLen. The first 20 characters form
                            // the BMS text and any further ones the PACK text: InfoLen 80 gives 40
                            // characters, 0 to 19 for the BMS and 20 to 39 for the PACK. InfoLen
                            // 40 gives exactly 20, so havePACK stays false and PACKInfo keeps its
                            // earlier value.
                            int byteCount = _rpack.InfoLen / 2;
                            byte[] dataM = new byte[20];
                            bool havePACK = false;
                            int packLength = byteCount - 20;
                            byte[] pinfo = new byte[Math.Max(packLength, 0)];
                            string bmsInfo = string.Empty;
                            string packInfo = string.Empty;
                            for (int i = 0; i < byteCount; i++)
                            {
                                if (i <= 19)
                                {
                                    // The payload is decoded as ASCII again for each character and
                                    // one character is cut out by index, so a byteCount larger
                                    // than the decoded length makes Substring throw.
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += character;
                                }
                                else
                                {
                                    havePACK = true;
                                    if (i - 20 < packLength)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += character;
                                    }
                                }
                            }
                            // Both texts are stripped of NULs and spaces just like the other
                            // version strings; BMSInfo is written in every case and PACKInfo only
                            // when a PACK part exists.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            if (havePACK)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                    }
                    break;
                case 0xa1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload is the signal that no more records follow, so
                            // record reading is switched off; a null payload does the same through
                            // the outer else.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                            else
                            {
                                try
                                {
                                    byte[] bytes = _rpack.Bytes;
                                    SinglePackData data = new SinglePackData();
                                    // Each record is a fixed sequence of fields. offset advances
                                    // through them in the order below.
                                    data.PackNo = 1;
                                    int offset = 0;
                                    string dataTime = string.Empty;
                                    // The six leading bytes are the year as an offset from 2000,
                                    // then month, day, hour, minute and second, written without
                                    // zero padding, so a month byte of 5 appears as "5", unlike
                                    // the padded clock text of the 0xb1 reply.
                                    dataTime += (bytes[offset++] + 2000).ToString();
                                    dataTime += "-";
                                    dataTime += bytes[offset++].ToString();
                                    dataTime += "-";
                                    dataTime += bytes[offset++].ToString();
                                    dataTime += " ";
                                    dataTime += bytes[offset++].ToString();
                                    dataTime += ":";
                                    dataTime += bytes[offset++].ToString();
                                    dataTime += ":";
                                    dataTime += bytes[offset++].ToString();
                                    data.DataTime = dataTime;
                                    // Records are numbered from 1 by the count of BoardData at
                                    // parse time, which includes only rows the UI thread has
                                    // already added.
                                    data.Index = BmsInstance.BoardData.Count + 1;

                                    // A count byte is followed by that many 16-bit cell voltages.
                                    // C# evaluates operands left to right, so the first offset++
                                    // reads the high byte.
                                    var cellCount = bytes[offset++];
                                    for (int j = 0; j < cellCount; j++)
                                    {
                                        // Each cell voltage is a raw 16-bit value read high byte
                                        // first: 0x0C then 0xE4 gives 3300.
                                        data.SingleBMSVoltages.Add((ushort)(bytes[offset++] << 8) + bytes[offset++]);
                                    }

                                    var temperatureCount = bytes[offset++];
                                    for (int k = 0; k < temperatureCount; k++)
                                    {
                                        // Temperatures use the same tenth-of-a-kelvin encoding as
                                        // the live readings: raw 2980 gives (2980 - 2730) / 10.0 =
                                        // 25.0.
                                        var temperature = (((ushort)(bytes[offset++] << 8) + bytes[offset++]) - 2730) / 10.0;
                                        data.Temperatures.Add(temperature);
                                    }

                                    // Current is signed: the short cast turns 0xFF 0x9C into -100,
                                    // stored as -1.00, so the sign tells charge from discharge.
                                    data.Current = ((short)((bytes[offset++] << 8) + bytes[offset++])) / 100.0;
                                    // Total voltage is in thousandths: 0xCB 0x20 is 52000 and is
                                    // stored as 52.0.
                                    data.TotalVoltage = ((ushort)(bytes[offset++] << 8) + bytes[offset++]) / 1000.0;
                                    // Both capacities are stored as the raw value times 10, so raw
                                    // 1000 becomes 10000.
                                    data.RemainingCapacity = ((ushort)(bytes[offset++] << 8) + bytes[offset++]) * 10;
                                    data.FullCapacity = ((ushort)(bytes[offset++] << 8) + bytes[offset++]) * 10;
                                    // SOC is remaining over full capacity times 100, rounded to a
                                    // whole number and then clamped to the range 0 to 100.
                                    var soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                                    if (soc > 100)
                                    {
                                        soc = 100;
                                    }
                                    if (soc < 0)
                                    {
                                        soc = 0;
                                    }
                                    data.SOC = soc;

                                    // The next five bytes are, in order, protect state 1 and 2,
                                    // fault state, and alarm state 1 and 2. They only feed the status
                                    // texts below.
                                    byte protectState1 = bytes[offset++];
                                    byte protectState2 = bytes[offset++];

                                    byte errState1 = bytes[offset++];
                                    byte alarmState1 = bytes[offset++];
                                    byte alarmState2 = bytes[offset++];

                                    byte instructionState = 0x00;
                                    // The instruction byte is optional: the check is true only
                                    // when index offset exists, so a record that ends here keeps
                                    // 0x00 and its protection text is built from that default.
                                    if (bytes.Count() >= offset + 1)
                                    {
                                        instructionState = bytes[offset++];
                                    }
                                    // Two bytes are skipped without being read, whether or not
                                    // they exist, so the optional fields below start two bytes
                                    // further on; when the record ends first, each check below
                                    // fails and its default 0x00 remains.
                                    offset++;
                                    offset++;

                                    // The second fault byte, the fan byte and the two reason bytes
                                    // are each read only when present, in this order, and
                                    // otherwise stay 0x00.
                                    byte errState2 = 0x00;
                                    if (bytes.Count() >= offset + 1)
                                    {
                                        errState2 = bytes[offset++];
                                    }
                                    byte fanState = 0x00;
                                    if (bytes.Count() >= offset + 1)
                                    {
                                        fanState = bytes[offset++];
                                    }
                                    byte reasonState1 = 0x00;
                                    if (bytes.Count() >= offset + 1)
                                    {
                                        reasonState1 = bytes[offset++];
                                    }
                                    byte reasonState2 = 0x00;
                                    if (bytes.Count() >= offset + 1)
                                    {
                                        reasonState2 = bytes[offset++];
                                    }

                                    // Max and Min run over the cell list, so a record with zero
                                    // cells throws InvalidOperationException here; the catch below
                                    // then ends record reading.
                                    data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                    data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                    data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                    // The fault text gets three bytes here, including the fan
                                    // byte, while the 0x44 reply passes two; the protection text
                                    // gets null where the 0x44 reply passes its third protect
                                    // byte.
                                    data.ErrMsg = GetFaultStr(errState1, errState2, fanState);
                                    data.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState, null);
                                    data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                                    // The two reason bytes are turned into the text that explains
                                    // why the record was stored.
                                    data.RecordReason = GetStatusStr(reasonState1, reasonState2);

                                    // While isGenedSaveRecordsCloumn is false, each record sends a
                                    // "GenBoardColumn" request carrying its own cell and
                                    // temperature counts so the receiver can lay out the record
                                    // table; this branch never sets that flag itself.
                                    if (!BmsInstance.isGenedSaveRecordsCloumn)
                                    {
                                        Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                    }
                                    // The row is added and the "ScrollLast1" message sent in the
                                    // same UI-thread call, so the scroll request always follows
                                    // the row it should reveal.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(data);
                                        Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                    });
                                }
                                catch (Exception)
                                {
                                    // Any failure while parsing discards the partial record and
                                    // ends record reading, so one malformed record stops the whole
                                    // download.
                                    BmsInstance.IsReadBoardRecords = false;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;
                case 0xb1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            string bmsTime = string.Empty;
                            // The BMS clock uses the same six-byte layout as stored records, but
                            // month through second are padded to two digits, so a byte of 5
                            // appears as "05". A success pulse follows.
                            bmsTime += (bytes[0] + 2000).ToString();
                            bmsTime += "-";
                            bmsTime += bytes[1].ToString("D2");
                            bmsTime += "-";
                            bmsTime += bytes[2].ToString("D2");
                            bmsTime += " ";
                            bmsTime += bytes[3].ToString("D2");
                            bmsTime += ":";
                            bmsTime += bytes[4].ToString("D2");
                            bmsTime += ":";
                            bmsTime += bytes[5].ToString("D2");
                            BmsInstance.BMSTime = bmsTime;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xd0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Write acknowledgement for step 1 of the 15-step settings transfer. A
                            // nonzero num clears ShowExecuting and pulses ShowErr for two seconds,
                            // yet ReadStatu still advances, so the progress text moves on after a
                            // failed step too.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
                case 0xd1:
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
                            // Read reply for step 1. ReadStatu is updated before parsing, and the
                            // payload is parsed even when num reported an error.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            // Layout: an enable byte, then three 16-bit values for warning,
                            // protection and recovery, then a delay byte. The 16-bit values are
                            // shown in thousandths with three decimals, so 3650 becomes "3.650",
                            // and the delay is multiplied by 100, so 10 becomes "1000".
                            BmsInstance.FormCfg1[0].IsEnable = bytes[offset++] != 0x00;
                            // C# evaluates operands left to right, so the first offset++ supplies
                            // the high byte: 0x0E then 0x42 gives 14 * 256 + 66 = 3650.
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                            byte delay = bytes[offset++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xd2:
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
                            // Write acknowledgement for step 2; same error and progress handling
                            // as step 1.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
                case 0xd3:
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
                            // Read reply for step 2, with the same layout and scaling as step 1
                            // but stored in FormCfg1[1].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg1[1].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                            byte delay = bytes[offset++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xd4:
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
                            // Write acknowledgement for step 4. Step numbers do not follow the
                            // command values: 0xd4 and 0xd5 are step 4 while 0xd6 and 0xd7 are
                            // step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
                case 0xd5:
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
                            // Read reply for step 4, with the step-1 layout and scaling, stored in
                            // FormCfg1[2].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg1[2].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                            byte delay = bytes[offset++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xd6:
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
                            // Write acknowledgement for step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                case 0xd7:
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
                            // Read reply for step 3, with the step-1 layout and scaling, stored in
                            // FormCfg1[3].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg1[3].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                            byte delay = bytes[offset++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xd8:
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
                            // Write acknowledgement for step 5.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xd9:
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
                            // Read reply for step 5 into BmsCfgs[0]: an enable byte, two 16-bit
                            // values passed to SetValue unscaled, so 0x1F 0x40 is passed as 8000,
                            // then a delay byte multiplied by 100. Unlike the FormCfg1 steps there
                            // is no recovery value.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                            byte delay = bytes[offset++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        }
                    }
                    break;
                case 0xda:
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
                            // Write acknowledgement for step 6.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xdb:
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
                            // Read reply for step 6 into BmsCfgs[2], not BmsCfgs[1]. Both 16-bit
                            // values are reinterpreted as signed and made positive: 0xEC 0x78 is
                            // 60536, which as a short is -5000 and is stored as 5000, while 0x13
                            // 0x88 stays 5000. The delay byte is multiplied by 100.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs((short)warning));
                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs((short)protection));

                            byte delay = bytes[offset++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        }
                    }
                    break;
                case 0xdc:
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
                            // Write acknowledgement for step 9.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                case 0xdd:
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
                            // Read reply for step 9: an enable byte followed by two groups of
                            // three 16-bit temperature thresholds in tenths of a kelvin, shown in
                            // degrees with two decimals. Raw 3230 becomes 323.0 - 273 = "50.00"
                            // and raw 2630 becomes "-10.00". The first group goes to FormCfg2[0]
                            // and the second to FormCfg2[2].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg2[0].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                            // The second group has no enable byte of its own and takes the enable
                            // state just read for FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort secondWarning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((secondWarning / 10.0), 2) - 273).ToString("F2"));

                            ushort secondProtection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((secondProtection / 10.0), 2) - 273).ToString("F2"));

                            ushort secondRecovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.0), 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xde:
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
                            // Write acknowledgement for step 10.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                case 0xdf:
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
                            // Read reply for step 10, with the step-9 layout and conversion: the
                            // first group goes to FormCfg2[1] and the second, sharing its enable
                            // state, to FormCfg2[3].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg2[1].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort secondWarning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((secondWarning / 10.0), 2) - 273).ToString("F2"));

                            ushort secondProtection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((secondProtection / 10.0), 2) - 273).ToString("F2"));

                            ushort secondRecovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.0), 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xe2:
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
                            // Write acknowledgement for step 7.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xe3:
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
                            // Read reply for step 7, with no enable byte. The 16-bit value gets
                            // the same signed-magnitude treatment as step 6, and the delay byte is
                            // multiplied by 25 instead of 100, so 4 becomes 100. Both go to
                            // BmsCfgs[2], after the three values that step 6 fills.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs((short)protection));
                            byte delay = (byte)(bytes[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                        }
                    }
                    break;
                case 0xe4:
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
                            // Write acknowledgement for step 11.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                case 0xe5:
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
                            // Read reply for step 11: a single byte multiplied by 25 goes into
                            // BmsCfgs[2].Configs[5], so 8 becomes 200.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            byte shortCircuitDelay = (byte)(bytes[offset]);
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                        }
                    }
                    break;
                case 0xa8:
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
                            // Write acknowledgement for step 13.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                case 0xa0:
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
                            // Read reply for step 13 into BmsCfgs[3]: the first 16-bit value is
                            // divided by 1000.0, so 2800 becomes 2.8, and the second is passed
                            // unscaled.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            ushort sleepVoltage = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                            ushort sleepDelay = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                        }
                    }
                    break;
                case 0xb5:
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
                            // Write acknowledgement for step 12.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                case 0xb6:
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
                            // Read reply for step 12 into the first two entries of BmsCfgs[3]: the
                            // start voltage is divided by 1000.0, so 3400 becomes 3.4, and the
                            // voltage difference is passed unscaled.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            ushort balanceStartVoltage = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000.0);
                            ushort balanceVoltageDiff = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                        }
                    }
                    break;
                case 0xae:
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
                            // Write acknowledgement for step 8.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xaf:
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
                            // Read reply for step 8 into BmsCfgs[1]: a 16-bit voltage divided by
                            // 1000.0, a 16-bit current passed unscaled, then a single low-SOC byte
                            // passed as it is.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            ushort cutOffVoltage = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                            ushort cutOffCurrent = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                            byte lowSocWarning = (byte)(bytes[offset++]);
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                        }
                    }
                    break;
                case 0xe0:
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
                            // Write acknowledgement for step 14.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xe1:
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
                            // Read reply for step 14: an enable byte and one group of three
                            // temperature thresholds, converted as in step 9, for FormCfg2[4];
                            // there is no second group.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg2[4].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xe6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Final write acknowledgement: ShowExecuting is cleared straight away
                            // whatever num says, and ReadStatu is emptied to end the progress
                            // text.
                            BmsInstance.ShowExecuting = false;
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
                            BmsInstance.ReadStatu = String.Empty;
                        }
                    }
                    break;
                case 0xe7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Final read reply: ShowExecuting is cleared straight away, so the
                            // error pulse here only touches ShowErr, and ReadStatu is emptied. The
                            // first threshold group goes to FormCfg2[6] and the second to
                            // FormCfg2[5], the reverse of steps 9 and 10, with FormCfg2[5] taking
                            // FormCfg2[6]'s enable state.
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
                            BmsInstance.ReadStatu = String.Empty;
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg2[6].IsEnable = bytes[offset++] != 0x00;
                            ushort warning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((warning / 10.0), 2) - 273).ToString("F2"));

                            ushort protection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((protection / 10.0), 2) - 273).ToString("F2"));

                            ushort recovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((recovery / 10.0), 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort secondWarning = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((secondWarning / 10.0), 2) - 273).ToString("F2"));

                            ushort secondProtection = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((secondProtection / 10.0), 2) - 273).ToString("F2"));

                            ushort secondRecovery = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.0), 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xa6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Three 16-bit capacities are each multiplied by 10 and assigned to
                            // the SetValue property of SystemCfgs[5], so raw 1000 becomes 10000.
                            // num is not checked here, and a success pulse follows in every case.
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            ushort remainingCapacity = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                            ushort fullCapacity = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                            ushort designCapacity = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xed:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            // A single 16-bit value is stored unscaled in SystemCfgs[3], followed
                            // by a success pulse without any check of num.
                            ushort startUpCurrent = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xeb:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            // Only a payload of exactly three bytes is accepted, read as CAN
                            // protocol, RS485 protocol and mode; any other length sets all three
                            // to -1.
                            if (bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = bytes[offset++];
                                BmsInstance.ProtocolSetting.RS485Protocol = bytes[offset++];
                                BmsInstance.ProtocolSetting.Mode = bytes[offset++];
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
                case 0xf2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            // Twelve bytes hold a start time and an end time, each in the six-byte
                            // layout with the year offset from 2000. Both are formatted
                            // day/month/year hour:minute:second without zero padding.
                            int startYear = bytes[offset++] + 2000;
                            int startMonth = bytes[offset++];
                            int startDay = bytes[offset++];
                            int startHour = bytes[offset++];
                            int startMinute = bytes[offset++];
                            int startSecond = bytes[offset++];

                            int endYear = bytes[offset++] + 2000;
                            int endMonth = bytes[offset++];
                            int endDay = bytes[offset++];
                            int endHour = bytes[offset++];
                            int endMinute = bytes[offset++];
                            int endSecond = bytes[offset];
                            BmsInstance.RentalDateStart = $"{startDay}/{startMonth}/{startYear} {startHour}:{startMinute}:{startSecond}";
                            BmsInstance.RentalDateEnd = $"{endDay}/{endMonth}/{endYear} {endHour}:{endMinute}:{endSecond}";
                            // The rental check runs only while IsCheckRental is set and clears it
                            // afterwards, so only the first reply after it is set is checked. A
                            // 10-second notice appears when the end time is at most three days
                            // away, which includes an end time already in the past.
                            if (BmsInstance.IsCheckRental)
                            {
                                if (Convert.ToDateTime(BmsInstance.RentalDateEnd) - DateTime.Now <= TimeSpan.FromDays(3))
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, Panuon.UI.Silver.MessageBoxIcon.Info);
                                }
                                BmsInstance.IsCheckRental = false;
                            }
                        }
                    }
                    break;
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            // Two count-prefixed lists follow each other: a count byte and that
                            // many CAN serials, then a count byte and that many RS485 serials.
                            // Payload 02 0A 0B 01 05 gives CAN serials 10 and 11 and RS485 serial
                            // 5. Entries are appended to whatever the lists already hold.
                            byte canCount = bytes[offset++];
                            BmsInstance.CANProtocolNumber = canCount;
                            for (int i = 0; i < canCount; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[offset++]));
                            }
                            byte rs485Count = bytes[offset++];
                            BmsInstance.RS485ProtocolNumber = rs485Count;
                            for (int i = 0; i < rs485Count; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[offset++]));
                            }
                        }
                    }
                    break;
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            string info = string.Empty;
                            // The first byte is the entry count. PACKCOMMAND[0] equal to zero
                            // selects plain ASCII names, PACKCOMMAND[1] equal to 0x01 selects the
                            // RS485 list and anything else the CAN list, and the reply is ignored
                            // unless the count equals PACKCOMMAND[2].
                            byte count = bytes[offset++];
                            var isAscii = _rpack.PACKCOMMAND[0] == 0;
                            if (count == _rpack.PACKCOMMAND[2])
                            {
                                var protocols = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < count; i++)
                                {
                                    byte protocolNumber = bytes[offset++];
                                    var name = "";
                                    // Each entry is a serial byte followed by a null-terminated
                                    // name. The terminator is consumed, so offset ends on the next
                                    // serial.
                                    if (isAscii)
                                    {
                                        while (offset < bytes.Length)
                                        {
                                            string asciiChar = Encoding.ASCII.GetString(bytes, offset++, 1);
                                            if (asciiChar == "\0") break;
                                            name += asciiChar;
                                        }
                                    }
                                    else
                                    {
                                        var nameBytes = new List<byte>();
                                        while (offset < bytes.Length)
                                        {
                                            byte nameByte = bytes[offset++];
                                            if (nameByte == 0x00) break;
                                            nameBytes.Add(nameByte);
                                        }
                                        // The hex text starts with "E" exactly when the first name
                                        // byte lies in 0xE0 to 0xEF, the lead byte of a three-byte
                                        // UTF-8 sequence. Such names are decoded as UTF-8 and all
                                        // others as GB2312, so a name starting with 0xE4 is read
                                        // as UTF-8 and one starting with 0xD6 as GB2312.
                                        if (BitConverter.ToString(nameBytes.ToArray()).Replace("-","").StartsWith("E"))
                                        {
                                            name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                        }
                                        else
                                        {
                                            name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                        }
                                    }
                                    // The name goes to the first list item with a matching serial;
                                    // an entry whose serial is not listed is parsed past and
                                    // dropped, so offset stays aligned for the next entry.
                                    var item = protocols.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (item != null) item.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int offset = 0;
                            // The two bytes are a CAN serial and an RS485 serial, each turned into
                            // its position in the list built by the 0x60 reply. With CAN serials
                            // 10 and 11 listed, a byte of 11 sets CanProtocol to 1. A serial that
                            // is not listed leaves the previous value in place.
                            if (bytes.Length == 2)
                            {
                                byte canSerial = bytes[offset++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }

                                byte rs485Serial = bytes[offset++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }

                                // Mode is set to -2 whether or not the payload had the expected
                                // length, unlike the -1 that the 0xeb reply uses.
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                    }
                    break;
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Instead of calling RestoreStatus, this reply clears the
                            // communication counter for the pack selected in
                            // SerialConnectViewModel and marks the frame as analysed. That
                            // SelectPack is a different property from the BmsInstance.SelectPack
                            // used by the monitoring branches.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // A nonzero num only pulses ShowErr, and the payload is not parsed.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                int offset = 0;
                                // A first byte of 0x01 means supported and data follows. Any other
                                // value chooses between unsupported (0x00) and
                                // error.
                                if (bytes[offset++] == 0x01)
                                {
                                    // Status codes 0 to 4 map to localized connection texts; any
                                    // other code is shown as the literal "Unknown".
                                    var status = bytes[offset++];
                                    switch (status)
                                    {
                                        case 0:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                            break;
                                        case 1:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                            break;
                                        case 2:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                            break;
                                        case 3:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                            break;
                                        case 4:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                            break;
                                        default:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                            break;
                                    }
                                    byte[] macAddress = new byte[6];
                                    // The six bytes after the status are shown as twelve uppercase
                                    // hex digits with no separators, produced by
                                    // BitConverter.ToString and removing its dashes.
                                    Array.Copy(_rpack.Bytes, offset, macAddress, 0, 6);
                                    string hexString = BitConverter.ToString(macAddress).Replace("-", "");
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = hexString;
                                    offset += 6;
                                    // The strings that follow are length-prefixed: a length byte,
                                    // then that many ASCII bytes. offset is advanced past each one so
                                    // the next field lines up.
                                    byte kljLen = bytes[offset++];
                                    string kljString = (Encoding.ASCII.GetString(_rpack.Bytes, offset, kljLen) ?? "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = kljString;
                                    offset += kljLen;
                                    byte groupNameLen = bytes[offset++];
                                    string groupNameString = (Encoding.ASCII.GetString(_rpack.Bytes, offset, groupNameLen) ?? "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = groupNameString;
                                    offset += groupNameLen;
                                    // A single byte between the length-prefixed strings is shown
                                    // as its decimal value.
                                    byte defaultNumber = bytes[offset++];
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = defaultNumber.ToString();
                                    byte idLen = bytes[offset++];
                                    string idString = (Encoding.ASCII.GetString(_rpack.Bytes, offset, idLen) ?? "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = idString;
                                    offset += idLen;
                                    // The user name is the last field, so offset is not advanced
                                    // past it.
                                    byte userNameLen = bytes[offset++];
                                    string userNameString = (Encoding.ASCII.GetString(_rpack.Bytes, offset, userNameLen) ?? "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = userNameString;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else if (bytes[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                int offset = 0;
                                // Same first-byte convention as the 0x64 reply: 0x01 is followed
                                // by a length byte and that many ASCII bytes of APN, stored with
                                // NULs and spaces removed.
                                if (bytes[offset++] == 0x01)
                                {
                                    var apnLen = bytes[offset++];
                                    string apnString = (Encoding.ASCII.GetString(_rpack.Bytes, offset, apnLen) ?? "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = apnString;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else if (bytes[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                case 0x67:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                // Byte 5 carries the result: 0x00 is success, 0x01 unsupported and
                                // anything else an error. The data type is the 16-bit value at
                                // bytes 3 and 4, high byte first.
                                if (bytes[5] == 0x00)
                                {
                                    var dataType = (bytes[3] << 8) + bytes[4];
                                    switch (dataType)
                                    {
                                        // For data type 0x0f03 success is only signalled; nothing
                                        // is stored.
                                        case 0x0f03:
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        case 0x0f04:
                                            // A positive byte 8 is shown as a magnitude with the
                                            // suffix " dbm*(-1)", so 65 becomes "65 dbm*(-1)".
                                            // Zero instead stores a composed error text and pulses
                                            // ShowErr.
                                            if (bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    System.Threading.Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        case 0x0f05:
                                            // Data type 0x0f05 follows the same rule as 0x0f04 but
                                            // writes into SystemCfgs[11].
                                            if (bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    System.Threading.Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        // Any other data type with a success code is still
                                        // reported as an error.
                                        default:
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                            break;
                                    }
                                }
                                else if (bytes[5] == 0x01)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                case 0x68:
                    {
                        try
                        {
                            if (_rpack.Bytes != null)
                            {
                                // The pass-through flag and the communication and timeout counters
                                // for the selected pack are set before any parsing, so they keep
                                // these values even when the parse below throws.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                // Header layout: data type in bytes 2 and 3, acknowledgement flag
                                // in byte 4, content length in bytes 5 and 6, all high byte first,
                                // and content starting at byte 7. Bytes 00 0A at positions 5 and 6
                                // mean ten content bytes.
                                var ackFlag = _rpack.Bytes[4];
                                var info = "";
                                var contentLength = (_rpack.Bytes[5] << 8) + _rpack.Bytes[6];
                                var dataType = (_rpack.Bytes[2] << 8) + _rpack.Bytes[3];

                                switch (dataType)
                                {
                                    case 0x0500:
                                        // Each status byte from 7 to 18, except byte 13, picks one
                                        // of two localized texts, with 1 selecting the first; the
                                        // signal byte is shown as a plain decimal number.
                                        BmsInstance.DMParameter.GpsSignal = _rpack.Bytes[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.Signal = _rpack.Bytes[8].ToString();
                                        BmsInstance.DMParameter.SimCard = _rpack.Bytes[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.NetworkReg = _rpack.Bytes[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.Tcp = _rpack.Bytes[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.ServerTimeOut = _rpack.Bytes[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.NetWork = _rpack.Bytes[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.ModuleStatus = _rpack.Bytes[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                        BmsInstance.DMParameter.GpsStatus = _rpack.Bytes[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                        BmsInstance.DMParameter.SimStatus = _rpack.Bytes[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        BmsInstance.DMParameter.ModuleSwitch = _rpack.Bytes[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        break;
                                    //0x0502 读取远程通讯域名或IP：PORT
                                    case 0x0502:
                                        // Host and port are fixed fields of 40 and 6 bytes decoded
                                        // without removing NULs, so any padding stays in the
                                        // joined "host:port" text.
                                        string ip = (Encoding.ASCII.GetString(_rpack.Bytes, 7, 40) ?? "");
                                        string port = (Encoding.ASCII.GetString(_rpack.Bytes, 47, 6) ?? "");
                                        BmsInstance.DMParameter.ReadIp = $"{ip}:{port}";
                                        break;
                                    //0x0503 读取GPS搜星数量
                                    case 0x0503:
                                        // The satellite count is a 16-bit value read high byte
                                        // first from bytes 7 and 8.
                                        BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (_rpack.Bytes[7] << 8) + _rpack.Bytes[8];
                                        break;
                                    //0x0505 读取总里程
                                    case 0x0505:
                                        BmsInstance.DMParameter.ReadMileage = (_rpack.Bytes[7] << 8) + _rpack.Bytes[8];
                                        break;
                                    //0x0506 读取远程iccid厂家码
                                    case 0x0506:
                                        // Text fields like this one take exactly contentLength
                                        // bytes from byte 7 and keep any NUL padding.
                                        BmsInstance.DMParameter.ReadICCID = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        break;
                                    //0x0507 查询GPS服务模式(开机GPS是否定位)
                                    case 0x0507:
                                        BmsInstance.DMParameter.ReadGpsService = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        break;
                                    //0x0509 读取配置信息
                                    case 0x0509:
                                        BmsInstance.DMParameter.ReadConfigInfo = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        break;
                                    //0x050B 读取日志保存时长
                                    case 0x050B:
                                        // The logging duration is the single byte at position 7.
                                        BmsInstance.DMParameter.ReadLoggingTime = _rpack.Bytes[7];
                                        break;
                                    //0x050C 读取平台下发的指令数据
                                    case 0x050C:
                                        BmsInstance.DMParameter.ReadCommandData = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        break;
                                    //0x050F 读取其他的嵌入式模块的上位域名或IP
                                    case 0x050F:
                                        string readip = (Encoding.ASCII.GetString(_rpack.Bytes, 7, 40) ?? "");
                                        string readport = (Encoding.ASCII.GetString(_rpack.Bytes, 47, 6) ?? "");
                                        BmsInstance.DMParameter.ReadOtherIp = $"{readip}:{readport}";
                                        break;
                                    //0x0511 读取设置远程的上报时间
                                    case 0x0511:
                                        // Each frequency is a 32-bit value read high byte first
                                        // from four bytes: 00 00 0E 10 gives 3600.
                                        BmsInstance.DMParameter.ReadOverallDataReportingFrequency =
                                        /*保存整包数据上报频率*/(_rpack.Bytes[7] << 24) + (_rpack.Bytes[8] << 16) + (_rpack.Bytes[9] << 8) + _rpack.Bytes[10];
                                        BmsInstance.DMParameter.ReadMonomerDataReportingFrequency =
                                        /*保存单层数据上报频率*/(_rpack.Bytes[11] << 24) + (_rpack.Bytes[12] << 16) + (_rpack.Bytes[13] << 8) + _rpack.Bytes[14];
                                        break;
                                    //0x0513 读取远程通讯模块APN厂家码
                                    case 0x0513:
                                        BmsInstance.DMParameter.ReadAPN = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        break;
                                    //0x0580 平台下发的指令透传数据
                                    case 0x0580:
                                        BmsInstance.DMParameter.ReadBluetoothCommandData = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        break;
                                    //0x0581 平台升级蓝牙内部的模块固件升级
                                    case 0x0581:
                                        BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = (Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLength) ?? "");
                                        // The acknowledgement flag is translated into a result
                                        // text only for data type 0x0581; for other types, and for
                                        // flags above 5, info stays empty.
                                        switch (ackFlag)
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
                                }

                                // A notice follows every reply that reaches this point, including
                                // unmatched data types: success when the flag is 0x00, otherwise
                                // failure with any text chosen above.
                                if (ackFlag == 0x00)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                                    });
                                }
                                else
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                                    });
                                }
                                // ShowExecuting is cleared once the notice has been queued,
                                // whatever the outcome.
                                BmsInstance.ShowExecuting = false;
                            }
                        }
                        catch (Exception)
                        {

                            // The exception is rethrown to the caller, so a malformed pass-through
                            // reply still ends this method with an exception after the counters
                            // above were reset.
                            throw;
                        }
                    }
                    break;
                case 0x80: //读取MCU运行状态等信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Same bookkeeping as the other module replies: the communication
                            // counter for the selected pack is cleared and the frame marked as
                            // analysed instead of calling RestoreStatus.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                int offset = 0;
                                // A first byte of 0x00 means an external clock and any other value
                                // an internal one; a second byte of 0x00 means normal and any
                                // other value abnormal.
                                BmsInstance.MCUFreqClockType = bytes[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                                BmsInstance.AbnormalStatusOfMCU = bytes[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                                // The operating time is a 16-bit value read high byte first and
                                // shown as a decimal string.
                                var operatingTime = (ushort)(bytes[offset++] * 256 + bytes[offset++]);
                                BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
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
                case 0xff: //藍牙透传指令
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] reply = _rpack.Bytes;

                                // Only a successful reply longer than 25 bytes whose first byte is
                                // 0xe5 is checked; anything else ends after the status restore
                                // with no pulse.
                                if (reply.Length > 25 && reply[0] == 0xe5)
                                {
                                    byte[] checkArray = new byte[]{
                                        0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8,
                                            0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    // The first 25 bytes must equal the fixed byte table exactly
                                    // for a success pulse; any mismatch pulses ShowErr.
                                    if (reply.Take(25).SequenceEqual(checkArray))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    // This break leaves the switch from inside the check, skipping
                                    // the break that ends the case.
                                    break;
                                }
                            }
                        }
                    }
                    break;
                default:
                    {
                        if (_rpack.Bytes != null)
                        {

                            // Any command not matched above is treated as a plain acknowledgement:
                            // the payload is ignored and num alone chooses between an error pulse
                            // and a success pulse.
                            if (_rpack.num != 0)
                            {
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
