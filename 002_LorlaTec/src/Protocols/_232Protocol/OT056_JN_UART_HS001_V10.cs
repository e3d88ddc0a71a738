/*
 * Decodes replies from a battery management board that arrive over a serial link. AnalyseData
 * switches on the command byte of a received pack and writes the payload into the shared
 * BmsInstance model, its configuration lists and its status strings. Multi-byte numbers are read
 * big-endian with a running index and then scaled into display units, and strings are ASCII found
 * by fixed offsets or length prefixes. Live data from 0x42 rebuilds the cell and temperature
 * lists, and 0x44 later adds alarm and balance flags to them, so 0x44 alarms only take effect
 * after a 0x42 frame has sized those lists. Outcomes are shown by raising ShowSuccess, ShowErr or
 * ShowUnSup on a background task and clearing it after one or two seconds.
 */
using Aspose.Cells;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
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
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT056_JN_UART_HS001_V10 : RS232Protocal
    {


        /// <summary>
        /// Handles one received pack per call and returns nothing. The command byte picks the case,
        /// and each case decides for itself whether the pack is usable, mostly by checking only
        /// that Bytes is not null. A payload shorter than a case expects is not checked against its
        /// layout, so the indexer throws. Only the 0x44 and 0xA1 cases catch that exception. In
        /// 0x68 the catch rethrows, and in every other case the exception leaves AnalyseData.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Unknown command codes are not ignored. They fall to the default case, which treats
            // the pack as a plain acknowledgement and reads its num field as the result code.
            byte CMD = _rpack.cmd;

            switch (CMD)
            {
                // In the 0x63 reply, num equal to 9 is the one value that produces the warning
                // notice. Any other num, including other non-zero codes, takes the success branch
                // and pulses ShowSuccess.
                case 0x63:
                    //解析T63帧
                    if (_rpack.num == 9)
                    {

                        // GlobalMaster.RestoreStatus runs on both outcomes of this case, so the
                        // status restore does not depend on the result code.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is UI work. CheckBeginInvokeOnUI runs it directly when
                        // already on the dispatcher thread and otherwise queues it there, so
                        // AnalyseData does not wait for the notice to appear.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show($"{GlobalMaster.GetStringResourceByKey("Toggle", "Fault")}",
                                                         $"{ResourceManager.Current.GetStringResourceByKey("SoftwareSetting")}",
                                                         3, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the feedback pulse used throughout the method. A thread-pool
                        // task sets the flag, sleeps for 1000 ms and clears it again, so the
                        // calling receive thread is never blocked by the Sleep.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The version string from 0x00 is accepted only when the payload has at least 20
                // bytes. Shorter payloads leave OldProtocol unchanged, and RestoreStatus is not
                // called for them.
                case 0x00:
                    //解析T00帧
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and then NUL padding and spaces
                        // are stripped. For example, the bytes of "V1 .2" followed by three zero
                        // bytes become "V1.2".
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // 0x90 hands the first payload byte to InitPACKS. Only null is checked, so an
                // empty array throws at Bytes[0] before RestoreStatus runs.
                case 0x90:
                    //解析T90帧
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // 0x42 carries the live analog data. PACKAnalog parses the payload with the pack
                // address and InfoLen, and only the first parsed entry, packs[0], is used for the
                // selected pack.
                case 0x42:
                    //解析T42帧
                    if (_rpack.Bytes != null)
                    {
                        // If packs[0] is null the else branch logs the failure and counts it, so a
                        // malformed frame never reaches MonitoringData.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // The sum of the cell voltages is checked against the reported pack
                            // voltage before anything is stored. This keeps a frame whose cell
                            // list and total disagree from overwriting good data.
                            var sum = 0.0;
                            // CurrentAdr is set before the voltage check, so it also changes for a
                            // frame that is rejected just below.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // Both sides are in the same raw units, and the sum must lie within
                            // 80% to 120% of PackAllVoltage. For example, 16 cells of 3300 sum to
                            // 52800, and with PackAllVoltage at 53000 the accepted range is 42400
                            // to 63600, so the frame passes. A sum of 40000 would be rejected.
                            if (sum < packAnalog.packs[0].PackAllVoltage * 0.8 || sum > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames for the TaskManager. The early
                                // return skips RestoreStatus and leaves every MonitoringData field
                                // as it was.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            else
                            {
                                // SelectPack is treated as 1-based, so entry SelectPack-1 is
                                // written, and a SelectPack of 0 throws. Raw voltages are divided
                                // by 1000 and currents by 100, so 53000 becomes 53.0 and a current
                                // of -1250 becomes -12.5.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and the capacity fields below are copied
                                // without scaling, in whatever units PACKAnalog produced.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectSOH = packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectSOC = packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Cycles = packAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;
                            }

                            // The cell list and the max/min statistics are refreshed only when the
                            // frame reports at least one cell. With BatteryNum 0 they keep their
                            // previous contents.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection, and its change
                                // notifications are raised on the thread that edits it. Rebuilding
                                // it inside the dispatcher callback keeps Clear and Add on the UI
                                // thread, after AnalyseData has already moved on.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and IsBalanced on each cell come from 0x44 frames, not
                                    // from 0x42. They are copied out before Clear so that the
                                    // rebuilt entries can carry them over, which stops the flags
                                    // from blinking off on every refresh.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> olds = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries)
                                        {
                                            olds.Add(item.Alarm);
                                            isBalanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only if the old list was at
                                            // least as long as the new one, and then they are
                                            // reused position by position. For example, 16 old and
                                            // 16 new cells keep all their flags, while 8 old and
                                            // 16 new cells start every entry at alarm 0 and not
                                            // balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], packAnalog.packs[0].BatteryNum <= olds.Count ? olds[i] : 0, packAnalog.packs[0].BatteryNum <= isBalanceds.Count ? isBalanceds[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous entries, the two-argument constructor
                                        // is used, so alarm and balance take that constructor's
                                        // defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // The statistics are computed here from the raw array, not from
                                // the collection that the dispatcher rebuilds later, so they do
                                // not wait for the UI update.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf finds the first matching cell, and adding 1 makes
                                // the number 1-based. For voltages [3300, 3350, 3290] the max is
                                // 3350 at cell 2, the min is 3290 at cell 3, and the difference is
                                // 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage;
                            }
                            // The temperature list is rebuilt with the same carry-over of old
                            // alarms. The last two readings are labelled MOS and environment, and
                            // all earlier ones are numbered probes.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> olds = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures)
                                        {
                                            olds.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // With TemperatureNum 6, indexes 0 to 3 become probes
                                            // 1 to 4, index 4 is MOS and index 5 is environment.
                                            // With TemperatureNum 1, neither of the first two
                                            // tests holds, so the only reading is labelled
                                            // environment.
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw values are tenths of a degree offset by 2730,
                                                // so 2980 gives (2980-2730)*0.1 = 25.0. Unlike the
                                                // cell list, old alarms are reused per entry
                                                // whenever index i exists in olds, even if the new
                                                // list is longer.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round(((int)packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < olds.Count() ? olds[i] : 0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round(((int)packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < olds.Count() ? olds[i] : 0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round(((int)packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < olds.Count() ? olds[i] : 0));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // First fill: there are no old alarms to carry, so each
                                        // TemperatureInfo takes its constructor's default alarm.
                                        // The labelling and conversion match the branch above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round(((int)packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round(((int)packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round(((int)packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry only
                            // after its scalar fields are written. The cell and temperature
                            // collections inside that entry may still be waiting on the dispatcher
                            // at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack-1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // A null first pack entry is counted as a discarded frame in the same
                            // way as a voltage mismatch, and it is logged only when logging is
                            // enabled in SysConfig.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                // 0x44 carries alarms, protections and switch states. Everything is inside a try,
                // so any exception from parsing or from the index lookups below is logged and
                // counted in errIndex instead of propagating.
                case 0x44:
                    //解析T44帧
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                // VAlarm takes the pack-level voltage alarm value directly from
                                // the parsed frame.
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes become one bool per cell through
                                // BalancedStatus2Array. states is indexed by cell in the loop
                                // below, so an index past its end throws and lands in the catch.
                                bool[] states = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms are applied only when the frame's alarm count
                                // equals the current SingleBatteries count. Before a 0x42 frame
                                // has built that list, or while a rebuild is still queued, the
                                // cell alarms are skipped.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries[i].IsBalanced = states[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are written only
                                // when the count matches the list that 0x42 built.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Each state is one bit test. For example, InstructionsStates 0x06
                                // sets both the charge and discharge MOS states, while heater,
                                // ACin and Limit stay false.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                // The current direction comes from SelectCurrent, the value stored
                                // by the last accepted 0x42 frame, not from this 0x44 frame. A
                                // current of exactly zero leaves both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent < 0;
                                // The LED alarm and limit bits are inverted, so a set bit means
                                // disabled. For example, ControlStates 0x21 gives LED alarm
                                // disabled, beep enabled and limit enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);


                                // The fault, protection and warning texts are stored per pack at
                                // SelectPack-1 and then copied into the Current properties.
                                // GetProtectStr receives ProtectStates3 here, while the
                                // board-record case passes null in that position.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack-1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack-1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack-1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack-1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack-1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack-1];
                                //开关提取ID 0x0809
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // This branch runs when the parsed alarm pack has no first entry.
                                // The frame is counted as discarded, and RestoreStatus is not
                                // called.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }

                    }
                    break;
                // 0xC1 reads exactly the first 20 bytes as the software version. A payload shorter
                // than 20 bytes makes GetString throw.
                case 0xc1:
                    //解析TC1帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var protocolVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = protocolVersion;
                    }
                    break;
                // In 0xC6 the last 10 bytes hold the hardware version and everything before them
                // holds the software version. For a 30-byte payload, bytes 0 to 19 are software
                // and bytes 20 to 29 are hardware. Fewer than 10 bytes gives a negative length,
                // and GetString throws.
                case 0xc6:
                    //解析TC6帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var length = _rpack.Bytes.Length - 10;
                        var protocolVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, length) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = protocolVersion;
                        var hard = (Encoding.ASCII.GetString(_rpack.Bytes, length, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hard;
                    }
                    break;
                // 0xC2 treats InfoLen / 2 as the number of characters to read. The first 20
                // characters form the BMS name and the rest form the pack name. For example,
                // InfoLen 80 gives 40 characters, split into two names of 20.
                case 0xc2:
                    //解析TC2帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var length = _rpack.InfoLen / 2;
                        _ = new byte[20];
                        var isPackAdr = false;
                        var nameLength = length - 20;
                        _ = new byte[Math.Max(nameLength, 0)];
                        var bmsName = string.Empty;
                        var packName = string.Empty;
                        // For a length of 20 or less the loop never reaches the pack part, so
                        // isPackAdr stays false and PACKInfo keeps its old value. BMSInfo is still
                        // replaced.
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on each pass, and then a single
                                // character is taken. Substring throws if the payload decodes to
                                // fewer characters than the length derived from InfoLen.
                                string bmsNameStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsName += bmsNameStr;
                            }
                            else
                            {
                                isPackAdr = true;
                                if ((i - 20) < nameLength)
                                {
                                    string packNameStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packName += packNameStr;
                                }
                            }
                        }
                        bmsName = bmsName.Replace("\0", "").Replace(" ", "");
                        // Padding and spaces are stripped from the pack name only when characters
                        // were read past position 20, and only then is PACKInfo assigned.
                        if (isPackAdr)
                        {
                            packName = packName.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packName;
                        }
                        BmsInstance.BMSInfo = bmsName;
                    }
                    break;
                // Each non-empty 0xA1 frame adds one stored history record to BoardData. An empty
                // payload marks the end of the history and clears IsReadBoardRecords, which stops
                // the reading sequence.
                case 0xa1:
                    //解析TA1帧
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
                            // The record is parsed with one running index in a fixed order:
                            // timestamp, cell count, cells, temperature count, temperatures,
                            // current, total voltage, capacities, status bytes and optional
                            // trailing bytes. Moving any field shifts all the fields after it.
                            byte[] b = _rpack.Bytes;
                            SinglePackData tmpData = new SinglePackData();
                            // PackNo is always 1 for records parsed here, whatever pack is
                            // selected.
                            tmpData.PackNo = 1;
                            int index = 0;
                            string dt = string.Empty;
                            // The year byte is an offset from 2000, and the other parts are
                            // written without zero padding, unlike 0xB1. For example, bytes
                            // 24,3,5,9,7,2 give "2024-3-5 9:7:2".
                            dt += (b[index++] + 2000).ToString();
                            dt += "-";
                            dt += b[index++].ToString();
                            dt += "-";
                            dt += b[index++].ToString();
                            dt += " ";
                            dt += b[index++].ToString();
                            dt += ":";
                            dt += b[index++].ToString();
                            dt += ":";
                            dt += b[index++].ToString();
                            tmpData.DataTime = dt;
                            // Index numbers records from 1 in arrival order, using the BoardData
                            // count at parse time. BoardData itself grows later, on the UI thread.
                            tmpData.Index = BmsInstance.BoardData.Count() + 1;
                            // Each cell is a big-endian 16-bit value stored unscaled. For example,
                            // 0x0C,0xE4 gives 3300.
                            int cCnt1 = b[index++];
                            for (int i = 0; i < cCnt1; i++)
                            {
                                tmpData.SingleBMSVoltages.Add((((b[index++] << 8) + b[index++]) / 1.0));
                            }
                            int cCnt2 = b[index++];
                            for (int i = 0; i < cCnt2; i++)
                            {
                                // Temperatures are tenths of a degree offset by 2730, so 0x0B,0xA4
                                // (2980) becomes 25.0.
                                double v = (((b[index++] << 8) + b[index++]) - 2730.0) / 10.0;
                                tmpData.Temperatures.Add(v);
                            }
                            //工作电流
                            tmpData.Current = (short)((b[index++] << 8) + b[index++]) / 100.0;
                            //总压
                            tmpData.TotalVoltage = ((b[index++] << 8) + b[index++]) / 1000.0;
                            //剩余容量
                            tmpData.RemainingCapacity = ((b[index++] << 8) + b[index++]) * 10;
                            //满充容量
                            tmpData.FullCapacity = ((b[index++] << 8) + b[index++]) * 10;
                            // SOC is the remaining capacity as a percentage of full capacity,
                            // rounded to a whole number and then clamped into 0 to 100. A computed
                            // 103 is stored as 100.
                            double soc = Math.Round((tmpData.RemainingCapacity / tmpData.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            tmpData.SOC = soc;
                            //Address
                            byte adr = b[index++];
                            //CAP
                            byte cap = b[index++];
                            //BMS
                            byte bms = b[index++];
                            //CAN
                            byte can = b[index++];
                            //CHK
                            byte chk = b[index++];
                            //CMD
                            byte cmd = 0;
                            // From here on each byte is optional. It is read only if at least one
                            // more byte remains, and a missing byte stays 0, so shorter records
                            // still parse.
                            if (b.Count() >= index + 1)
                            {
                                cmd = b[index++];
                            }
                            // Two positions are stepped over without being read. If this moves
                            // index past the end of the array, the checks that follow all fail and
                            // the remaining optional bytes stay 0.
                            index++;
                            index++;
                            //END
                            byte end = 0;
                            if (b.Count() >= index + 1)
                            {
                                end = b[index++];
                            }
                            //FAN
                            byte fan = 0;
                            if (b.Count() >= index + 1)
                            {
                                fan = b[index++];
                            }
                            //CST ARC
                            byte cst = 0;
                            if (b.Count() >= index + 1)
                            {
                                cst = b[index++];
                            }
                            //下载原因byte
                            byte reson = 0;
                            if (b.Count() >= index + 1)
                            {
                                reson = b[index++];
                            }
                            //汇总下来
                            tmpData.SingleMaxVoltage = tmpData.SingleBMSVoltages.Max();
                            tmpData.SingleMinVoltage = tmpData.SingleBMSVoltages.Min();
                            tmpData.SingleVoltageDiff = tmpData.SingleMaxVoltage - tmpData.SingleMinVoltage;
                            tmpData.ErrMsg = GetFaultStr(bms, end, fan);
                            tmpData.ProtectMsg = GetProtectStr(adr, cap, cmd, null);
                            tmpData.WarnningMsg = GetAlarmStr(can, chk);
                            tmpData.RecordReason = GetStatusStr(cst, reson);
                            // Column generation is requested from the first record's cell and
                            // temperature counts only while isGenedSaveRecordsCloumn is false.
                            // This case never changes that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(tmpData.SingleBMSVoltages.Count(), tmpData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is added to on the dispatcher, and ScrollLast1 is sent
                            // after the add in the same callback, so the scroll sees the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(tmpData);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any parse failure in a record stops the history read, in the same
                            // way an empty payload does, and the partly built record is dropped.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the history read, so the sequence cannot keep
                        // waiting on a pack with no data.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xb1:
                    //解析TB1帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xB1 reads the device clock. Unlike board records, each part after the
                        // year is zero-padded to two digits, so bytes 24,3,5,9,7,2 give
                        // "2024-03-05 09:07:02". Fewer than 6 bytes throws.
                        byte[] dt = _rpack.Bytes;
                        string time = string.Empty;
                        time += (dt[0] + 2000).ToString();
                        time += "-";
                        time += dt[1].ToString("D2");
                        time += "-";
                        time += dt[2].ToString("D2");
                        time += " ";
                        time += dt[3].ToString("D2");
                        time += ":";
                        time += dt[4].ToString("D2");
                        time += ":";
                        time += dt[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // This begins the fifteen-step parameter exchange. Each write acknowledgement,
                // such as 0xD0, sets "Writing (n/15)", and its paired read reply, such as 0xD1,
                // sets "Reading (n/15)" and stores the values. The step numbers do not follow the
                // command codes: D6/D7 are step 3 and D4/D5 are step 4.
                case 0xd0:
                    //解析TD0帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num pulses ShowErr for 2000 ms and clears ShowExecuting, but
                        // ReadStatu still advances below. A failed step therefore does not stop
                        // the progress text.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                case 0xd1:
                    //解析TD1帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        // The 0xD1 layout is an enable byte, then warning, protection and recovery
                        // thresholds as big-endian 16-bit values in thousandths, then a delay byte
                        // in hundreds. The payload must be at least 8 bytes.
                        byte[] b = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = b[index++] != 0;
                        var u16temp = (UInt16)((b[index++] << 8) + b[index++]);
                        // The value is shown with three decimals. For example, 0x0E,0x74 (3700)
                        // becomes "3.700".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(u16temp / 1000.0, 3).ToString("F3"));
                        var u16temp1 = (UInt16)((b[index++] << 8) + b[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(u16temp1 / 1000.0, 3).ToString("F3"));
                        var u16temp2 = (UInt16)((b[index++] << 8) + b[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(u16temp2 / 1000.0, 3).ToString("F3"));
                        byte tmp = b[index++];
                        // The delay byte is multiplied by 100, so 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp * 100).ToString());
                    }
                    break;
                case 0xd2:
                    //解析TD2帧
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
                        // Step 2 write acknowledgement. Its stored values arrive in the 0xD3
                        // reply, which fills FormCfg1[1].
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                case 0xd3:
                    //解析TD3帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        // 0xD3 has the same 8-byte layout and scaling as 0xD1 but fills FormCfg1
                        // entry 1.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = tmp[index++] != 0;
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(u16temp1 / 1000.0, 3).ToString("F3"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(u16temp2 / 1000.0, 3).ToString("F3"));
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(u16temp3 / 1000.0, 3).ToString("F3"));
                        byte tmpb = tmp[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((tmpb * 100).ToString());
                    }
                    break;
                case 0xd4:
                    //解析TD4帧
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
                        // 0xD4 is step 4, not step 3. 0xD6 below is step 3, so the pairs arrive
                        // out of code order.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";

                    }
                    break;
                case 0xd5:
                    //解析TD5帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        // 0xD5 has the same layout and scaling as 0xD1 and fills FormCfg1 entry 2.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = tmp[index++] != 0;
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(u16temp1 / 1000.0, 3).ToString("F3"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(u16temp2 / 1000.0, 3).ToString("F3"));
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(u16temp3 / 1000.0, 3).ToString("F3"));
                        byte tmpb = tmp[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmpb * 100).ToString());
                    }
                    break;
                case 0xd6:
                    //解析TD6帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                case 0xd7:
                    //解析TD7帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        // 0xD7 has the same layout and scaling as 0xD1 and fills FormCfg1 entry 3,
                        // completing the four FormCfg1 groups.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = tmp[index++] != 0;
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(u16temp1 / 1000.0, 3).ToString("F3"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(u16temp2 / 1000.0, 3).ToString("F3"));
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(u16temp3 / 1000.0, 3).ToString("F3"));
                        byte tmpb = tmp[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmpb * 100).ToString());
                    }
                    break;
                case 0xd8:
                    //解析TD8帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                case 0xd9:
                    //解析TD9帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        // 0xD9 fills BmsCfgs[0]: an enable byte, then two big-endian 16-bit values
                        // stored unscaled, then a third value multiplied by 100.0. For example, 5
                        // becomes 500.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = tmp[index++] != 0;
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(u16temp2);
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(u16temp3);
                        var u16temp4 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        // Only this third value is scaled. The first two go to SetValue as raw
                        // counts.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(u16temp4 * 100.0);
                    }
                    break;
                case 0xda:
                    //解析TDA帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                case 0xdb:
                    //解析TDB帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        // 0xDB fills BmsCfgs[2]. The two currents are signed big-endian 16-bit
                        // values, and only their magnitude is kept.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = tmp[index++] != 0;
                        //充电电流
                        Int16 s16temp2 = (short)((tmp[index++] << 8) + tmp[index++]);
                        // Math.Abs drops the sign, so 0xFF,0x9C (-100) is stored as 100. A charge
                        // and a discharge limit with opposite signs therefore end up with the same
                        // sign.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(s16temp2));

                        //放电电流
                        Int16 s16temp3 = (short)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(s16temp3));
                        var u16temp4 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        // The third value is scaled by 100.0 in the same way as in 0xD9.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(u16temp4 * 100.0);
                    }
                    break;
                case 0xdc:
                    //解析TDC帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                case 0xdd:
                    //解析TDD帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        // 0xDD carries two threshold groups that share one enable byte: the first
                        // three values fill FormCfg2[0] and the next three fill FormCfg2[2]. The
                        // payload must be at least 13 bytes.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = tmp[index++] != 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        // Temperatures are tenths of a kelvin, shown as Celsius with two decimals.
                        // For example, 3230 becomes 323.0 minus 273, which is "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(u16temp / 10.0, 2) - 273).ToString("F2"));
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(u16temp1 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(u16temp2 / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies FormCfg2[0]'s, so
                        // the two entries are always switched together.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(u16temp3 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp4 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(u16temp4 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp5 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(u16temp5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde:
                    //解析TDE帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                case 0xdf:
                    //解析TDF帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        // 0xDF mirrors 0xDD for the second pair: FormCfg2[1] gets the first three
                        // thresholds, and FormCfg2[3] gets the next three and shares its enable
                        // flag.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[1].IsEnable = tmp[index++] != 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(u16temp / 10.0, 2) - 273).ToString("F2"));
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(u16temp1 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(u16temp2 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(u16temp3 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp4 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(u16temp4 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp5 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(u16temp5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2:
                    //解析TE2帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                case 0xe3:
                    //解析TE3帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        // 0xE3 has no enable byte. It holds one signed value, kept as a magnitude,
                        // for BmsCfgs[2] entry 3, and one unsigned value scaled by 25 for entry 4.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        Int16 s16temp = (short)((tmp[index++] << 8) + tmp[index++]);
                        //放电电流
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(s16temp));
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        // This value is multiplied by 25.0, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(u16temp * 25.0);
                    }
                    break;
                case 0xe4:
                    //解析TE4帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                case 0xe5:
                    //解析TE5帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        // 0xE5 carries a single byte scaled by 25 for BmsCfgs[2] entry 5. A 6 is
                        // stored as 150.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        byte tmpb = tmp[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmpb * 25);
                    }
                    break;
                case 0xa8:
                    //解析TA8帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                case 0xa0:
                    //解析TA0帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        // 0xA0 stores two big-endian 16-bit values in BmsCfgs[3]: entry 2 is
                        // divided by 1000 and entry 3 is stored raw.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((u16temp / 1000.0));
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(u16temp1);
                    }
                    break;
                case 0xb5:
                    //解析TB5帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                case 0xb6:
                    //解析TB6帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        // 0xB6 uses the same two-value layout as 0xA0 but fills entries 0 and 1 of
                        // BmsCfgs[3]. Together the two frames fill four BmsCfgs[3] entries in two
                        // steps.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((u16temp / 1000.0));
                        var u16temp01 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(u16temp01);
                    }
                    break;
                case 0xae:
                    //解析TAE帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                case 0xaf:
                    //解析TAF帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        // 0xAF fills BmsCfgs[1]: a value divided by 1000, a raw 16-bit value, and
                        // a single byte. The payload is 5 bytes.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((u16temp / 1000.0));
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(u16temp1);
                        byte ssb = tmp[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(ssb);
                    }
                    break;
                case 0xe0:
                    //解析TE0帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                case 0xe1:
                    //解析TE1帧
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        // 0xE1 is a single FormCfg2 group (entry 4) with the same enable byte and
                        // kelvin-tenths thresholds as 0xDD.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = tmp[index++] != 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(u16temp / 10.0, 2) - 273).ToString("F2"));
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(u16temp1 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(u16temp2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6:
                    //解析TE6帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE6 and 0xE7 end the fifteen-step exchange. ShowExecuting is cleared
                        // whatever the result, and ReadStatu is emptied instead of showing a
                        // counter.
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
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xe7:
                    //解析TE7帧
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
                        // 0xE7 writes its first threshold group to FormCfg2[6] and its second to
                        // FormCfg2[5], which is the reverse of the order in 0xDD and 0xDF. Entry 5
                        // copies entry 6's enable flag.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = tmp[index++] != 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(u16temp / 10.0, 2) - 273).ToString("F2"));
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(u16temp1 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(u16temp2 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var u16temp3 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(u16temp3 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp4 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(u16temp4 / 10.0, 2) - 273).ToString("F2"));
                        var u16temp5 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(u16temp5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6:
                    //解析TA6帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xA6 fills three SystemCfgs[5] entries, each a big-endian 16-bit value
                        // multiplied by 10, so 100 becomes 1000. Success is pulsed without looking
                        // at num.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = u16temp * 10;
                        var u16temp1 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = u16temp1 * 10;
                        var u16temp2 = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = u16temp2 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xed:
                    //解析TED帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xED stores one raw 16-bit value in SystemCfgs[3] and always pulses
                        // success.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        var u16temp = (UInt16)((tmp[index++] << 8) + tmp[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = u16temp;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb:
                    //解析TEB帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] b = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are read as CAN protocol, RS485 protocol and mode.
                        // Any other length sets all three to -1.
                        if (b.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = b[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = b[index++];
                            BmsInstance.ProtocolSetting.Mode = b[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0x60:
                    //解析T60帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE60 carries a count followed by that many protocol serials for CAN,
                        // then a second count and serials for RS485. The items are added to the
                        // existing lists, which are not cleared here, so a repeated 0x60 frame
                        // adds them again.
                        byte[] tmp = _rpack.Bytes;
                        int index = 0;
                        byte listCount = tmp[index++];
                        BmsInstance.CANProtocolNumber = listCount;
                        for (int i = 0; i < listCount; i++)
                        {
                            // Only the serials are set here. The display names are filled in later
                            // by 0x61 frames, which look the items up by serial.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(tmp[index++]));
                        }
                        byte listCount2 = tmp[index++];
                        BmsInstance.RS485ProtocolNumber = listCount2;
                        for (int i = 0; i < listCount2; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(tmp[index++]));
                        }
                    }
                    break;
                case 0x61:
                    //解析T61帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] b = _rpack.Bytes;
                        int index = 0;
                        string protocolName = string.Empty;
                        byte itemCount = b[index++];
                        // PACKCOMMAND holds the request that this reply answers. Element 0 chooses
                        // ASCII names when it is 0, element 1 equal to 1 picks the RS485 list over
                        // the CAN list, and element 2 is the item count expected.
                        var isLanguage = _rpack.PACKCOMMAND[0] == 0;
                        // The frame is used only if its item count matches the requested count. On
                        // a mismatch it is dropped and no names change.
                        if (itemCount == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < itemCount; i++)
                            {
                                // Each item is a serial byte followed by a name that ends at a
                                // zero byte. The end of the payload also ends a name, so a last
                                // name without a terminator is still read.
                                byte protocolNumber = b[index++];
                                string currentProtocolName = "";
                                if (isLanguage == true)
                                {
                                    // 使用ASCII编码，读取直到终止符'\0'（0x00）
                                    while (index < b.Length)
                                    {
                                        // ASCII mode decodes one byte at a time, and a zero byte
                                        // decodes to "\0", which ends the name.
                                        string hexSection = Encoding.ASCII.GetString(b, index++, 1);
                                        if (hexSection == "\0")
                                        {
                                            break; // 遇到终止符，提前退出循环
                                        }
                                        currentProtocolName += hexSection;
                                    }
                                }
                                else
                                {
                                    // 收集字节直到终止符'\0'（0x00）
                                    List<byte> bytesTemp = new List<byte>();
                                    while (index < b.Length)
                                    {
                                        byte currentByte = b[index++];
                                        if (currentByte == 0x00)
                                        {
                                            break; // 遇到终止符，提前退出循环
                                        }
                                        bytesTemp.Add(currentByte);
                                    }

                                    // 根据字节序列特征检测编码格式
                                    // 将字节数组转换为十六进制字符串用于编码检测
                                    string hexString = BitConverter.ToString(bytesTemp.ToArray()).Replace("-", "");

                                    // 检测是否为UTF-8编码：十六进制字符串以'E'开头
                                    if (hexString.StartsWith("E", StringComparison.OrdinalIgnoreCase))
                                    {
                                        currentProtocolName = Encoding.UTF8.GetString(bytesTemp.ToArray());
                                    }
                                    else
                                    {
                                        // 使用GB2312编码转换（覆盖GBK字符集）
                                        Encoding gb2312 = Encoding.GetEncoding("GB2312");
                                        currentProtocolName = gb2312.GetString(bytesTemp.ToArray());
                                    }
                                }



                                // Names are matched by serial, not by position. A serial that is
                                // missing from the list is skipped without adding anything.
                                var tmp = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (tmp != null)
                                {
                                    tmp.ProtocolName = currentProtocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    //解析T62帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] b = _rpack.Bytes;
                        int index = 0;
                        // 0x62 carries the selected CAN and RS485 serials, and each is turned into
                        // its position in the matching list. For example, with CAN serials [3, 7,
                        // 9] and can = 7, CanProtocol becomes 1. A serial not found leaves that
                        // setting unchanged.
                        if (b.Length == 2)
                        {


                            byte can = b[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485 = b[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode -2 is set on both branches, so any 0x62 reply marks the mode as
                            // not reported. This differs from the -1 that 0xEB uses for a bad
                            // length.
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
                case 0x64:
                    //解析T64帧
                    if (_rpack.Bytes != null)
                    {
                        // The communication counter and Analysed are updated before num is
                        // checked, so even a failed 0x64 reply counts as an answer. This case does
                        // not call RestoreStatus, and it indexes by
                        // SerialConnectViewModel.SelectPack rather than BmsInstance.SelectPack.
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
                            byte[] b = _rpack.Bytes;
                            int index = 0;
                            // The first byte decides the outcome: 1 means data follows, 0 means
                            // the feature is unsupported (ShowUnSup), and any other value pulses
                            // the error flag.
                            byte linkQuality = b[index++];
                            if (linkQuality == 1)
                            {
                                //链接状态
                                byte linkStatus = b[index++];
                                switch (linkStatus)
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
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = $"Unknown";
                                        break;
                                }

                                // The device ID is 6 raw bytes shown as uppercase hex without
                                // separators, so 01 A2 3B 4C 5D 6E becomes "01A23B4C5D6E". It
                                // starts at index 2, after the quality and status bytes.
                                byte[] devID = new byte[6];
                                Array.Copy(_rpack.Bytes, index, devID, 0, 6);
                                string mqttClientId = BitConverter.ToString(devID).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mqttClientId;
                                index += 6;
                                // From here the fields are length-prefixed ASCII: a length byte
                                // followed by that many bytes, in the order bind code, ICCID, then
                                // a one-byte format, version and AT string. A length that runs
                                // past the payload makes GetString throw.
                                byte bindCodeLen = b[index++];
                                string bindCodeStr = (Encoding.ASCII.GetString(_rpack.Bytes, index, bindCodeLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = bindCodeStr;
                                index += bindCodeLen;

                                //ccid链接
                                byte ccidLen = b[index++];
                                string ccidStr = (Encoding.ASCII.GetString(_rpack.Bytes, index, ccidLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ccidStr;
                                index += ccidLen;

                                //ccid格式
                                byte ccidFormat = b[index++];
                                // The ICCID format is a single byte shown as its decimal number,
                                // not as text.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = ccidFormat.ToString();

                                //version
                                byte versionLen = b[index++];
                                string versionStr = (Encoding.ASCII.GetString(_rpack.Bytes, index, versionLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = versionStr;
                                index += versionLen;

                                //at
                                byte atLen = b[index++];
                                string atStr = (Encoding.ASCII.GetString(_rpack.Bytes, index, atLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = atStr;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (linkQuality == 0)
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
                    break;
                case 0x66:
                    //解析T66帧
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
                            // 0x66 uses the same quality byte as 0x64, followed by one
                            // length-prefixed ASCII string for SystemCfgs[9].
                            byte[] b = _rpack.Bytes;
                            int index = 0;
                            byte linkQuality = b[index++];
                            if (linkQuality == 1)
                            {
                                byte readLen = b[index++];
                                string readStr = (Encoding.ASCII.GetString(_rpack.Bytes, index, readLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = readStr;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (linkQuality == 0)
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
                    break;
                case 0x67:
                    //解析T67帧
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
                            byte[] b = _rpack.Bytes;
                            // In 0x67, byte 5 is the result code (0 success, 1 unsupported, any
                            // other value error), and bytes 3 and 4 form the big-endian
                            // sub-command. Only 0x0F03, 0x0F04 and 0x0F05 count as success, and
                            // any other sub-command pulses the error flag.
                            if (b[5] == 0)
                            {
                                var cmd = (b[3] << 8) + b[4];
                                if (cmd == 0x0f03)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else if (cmd == 0x0f04)
                                {
                                    // For 0x0F04 and 0x0F05, byte 8 holds the signal magnitude
                                    // with the sign left off. For example, 65 is shown as "65
                                    // dbm*(-1)". A 0 is shown as an error text and pulses ShowErr.
                                    if (b[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = b[8] + " dbm*(-1)";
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
                                }
                                else if (cmd == 0x0f05)
                                {
                                    if (b[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = b[8] + " dbm*(-1)";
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
                            else if (b[5] == 1)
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
                    break;
                case 0x68:
                    //解析T68帧
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // A 0x68 pass-through reply also sets IsPassThrough and clears the
                            // timeout counter for the selected pack, before any payload is read.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] b = _rpack.Bytes;
                            // The layout is: bytes 2 and 3 hold the big-endian command, byte 4 the
                            // result code, bytes 5 and 6 the big-endian data length, and the data
                            // starts at byte 7. For example, 0x00,0x14 in bytes 5 and 6 means 20
                            // data bytes are read from offset 7.
                            byte linkQuality = b[4];
                            string info = "";
                            int readLen = (b[5] << 8) | b[6];
                            var cmd = (b[2] << 8) + b[3];
                            switch (cmd)
                            {
                                // Each status byte maps to a localized word, where 1 means the
                                // positive state and any other value means the other. Byte 8 is
                                // shown as a number, and byte 13 is not read.
                                case 0x500:
                                    BmsInstance.DMParameter.GpsSignal = (b[7] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = b[8].ToString();
                                    BmsInstance.DMParameter.SimCard = (b[9] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = (b[10] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = (b[11] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = (b[12] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = (b[14] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = (b[15] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = (b[16] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = (b[17] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = (b[18] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");

                                    break;
                                case 0x502:
                                    // The address is a fixed 40-byte ASCII field followed by a
                                    // 6-byte port, joined with ":". NUL padding is not stripped
                                    // here, unlike in the other string fields.
                                    var ip = Encoding.ASCII.GetString(b, 7, 40) ?? "";
                                    var port = Encoding.ASCII.GetString(b, 47, 6) ?? "";

                                    BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                    break;
                                case 0x503:
                                    // The satellite count and, below, the mileage are single
                                    // big-endian 16-bit values.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (b[7] << 8 | b[8]);
                                    break;
                                case 0x505:

                                    BmsInstance.DMParameter.ReadMileage = (b[7] << 8 | b[8]);
                                    break;
                                case 0x506:
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(b, 7, readLen) ?? "";
                                    break;
                                case 0x507:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(b, 7, readLen) ?? "";

                                    break;
                                case 0x509:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(b, 7, readLen) ?? "";
                                    break;
                                case 0x50B:
                                    BmsInstance.DMParameter.ReadLoggingTime = b[7];
                                    break;
                                case 0x50C:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(b, 7, readLen) ?? "";

                                    break;
                                case 0x50F:
                                    var ip1 = Encoding.ASCII.GetString(b, 7, 40) ?? "";
                                    var port1 = Encoding.ASCII.GetString(b, 47, 6) ?? "";

                                    BmsInstance.DMParameter.ReadOtherIp = ip1 + ":" + port1;

                                    break;
                                case 0x511:
                                    // Both frequencies are big-endian 32-bit values. For example,
                                    // 00 00 01 2C gives 300.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = b[7] << 24 | b[8] << 16 | b[9] << 8 | b[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = b[11] << 24 | b[12] << 16 | b[13] << 8 | b[14];
                                    break;
                                case 0x513:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(b, 7, readLen) ?? "";
                                    break;
                                case 0x580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(b, 7, readLen) ?? "";
                                    break;
                                case 0x581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(b, 7, readLen) ?? "";
                                    // Only command 0x581 turns the result code into detail text.
                                    // For other commands, a non-zero code shows the failure notice
                                    // with no detail.
                                    switch (linkQuality)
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
                                        default:
                                            break;
                                    }
                                    break;

                                // These listed commands are known but carry nothing to store, so
                                // they only reach the notice below.
                                case 0x501:
                                case 0x504:
                                case 0x508:
                                case 0x50A:
                                case 0x50D:
                                case 0x50E:
                                case 0x510:
                                case 0x512:
                                default:
                                    break;
                            }

                            // Every 0x68 reply, whatever the command, ends with a three-second
                            // notice. A result code of 0 shows the success notice, and any other
                            // value shows the warning with the detail text.
                            if (linkQuality == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess")}",
                                                                    $"{ResourceManager.Current.GetStringResourceByKey("Execute")}",
                                                                    3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ExecutionFailed")} {info}",
                                                                   $"{ResourceManager.Current.GetStringResourceByKey("Execute")}",
                                                                   3, MessageBoxIcon.Warning);
                                });
                            }
                            // ShowExecuting is cleared only after a pass-through reply has been
                            // fully handled.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                    break;
                case 0x80:
                    //解析T80帧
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
                            byte[] b = _rpack.Bytes;
                            int index = 0;
                            // 0x80 reads two flag bytes, where 0 means external clock and normal
                            // state, followed by a big-endian 16-bit operating time shown as a
                            // plain number.
                            BmsInstance.MCUFreqClockType = b[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = b[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            var temp = (ushort)((b[index++] << 8) + b[index++]);
                            BmsInstance.InternalMCUOperatingTime = temp.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xff:
                    //解析TFF帧
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] b = _rpack.Bytes;
                            // 0xFF succeeds only when num is 0, the payload is longer than 25
                            // bytes and its first 25 bytes equal the fixed table. A payload of 25
                            // bytes or fewer, or one whose first byte is not 0xE5, gets no
                            // feedback at all, and neither does a non-zero num.
                            if (b.Length > 25 && b[0] == 0xE5)
                            {
                                byte[] checkArray = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };

                                // Take(25) compares exactly the first 25 bytes. A payload that
                                // starts with 0xE5 but differs later pulses the error flag.
                                if (checkArray.SequenceEqual(b.Take(25).ToArray()))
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
                            }
                        }
                    }
                    break;
                default:
                    //解析指令接收成功答复帧
                    if (_rpack.Bytes != null)
                    {
                        // The catch-all acknowledgement always calls RestoreStatus and then
                        // reports num: 0 gives a one-second success pulse and any other value
                        // gives a two-second error pulse. A null payload gives no feedback.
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
                    break;
            }
        }
    }
}
