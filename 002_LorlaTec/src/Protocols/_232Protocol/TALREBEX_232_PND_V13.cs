/*
 * Decodes each reply frame from the battery management system and stores its payload in the shared
 * `BmsInstance` state, the setting tables and the status flags that the monitoring and settings
 * views show. `AnalyseData` switches on the command byte of a `RecivePack` and reads `Bytes` by a
 * running index, with 16-bit fields taken high byte first. Most branches call
 * `GlobalMaster.RestoreStatus`, and many flash `ShowSuccess`, `ShowErr` or `ShowUnSup` from a
 * background task. Frames that fail to decode raise `TaskManager.errIndex` or end a board-record
 * read. Some replies depend on earlier ones: the 0x44 per-cell alarms only land once 0x42 has
 * built the cell and temperature lists, and the 0x61 and 0x62 replies look up protocols that 0x60
 * has already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Interface;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Setting;
using PF = LorlaTec.Model.ResourceManager;
using LorlaTec.Abstract;
using System.Windows;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V13 : RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply. `_rpack.cmd` picks the case, `_rpack.num` carries the return
        /// code checked against `CurrentRetCode`, and `_rpack.Bytes` holds the payload. Every value
        /// for the selected pack is written at index `SelectPack - 1`, so `SelectPack` must be at
        /// least 1 when 0x42 or 0x44 arrives. Nothing is returned; a `break` inside a case ends the
        /// whole method for that frame.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            // The switch has no shared error handling. Each case checks payload length on its own,
            // and only 0x44 and 0xA1 catch exceptions, so a short frame reaching any other
            // unguarded read throws out to the caller.
            switch (cmd)
            {
                // Reply to a toggle command. `num` is compared with the `UnknownErr` code (9), not
                // with `success`, so any other return code counts as success here.
                case 0x63: 
                    if (_rpack.num == (byte)CurrentRetCode.UnknownErr)
                    {
                        // The busy state is restored in both branches, so the view is released
                        // whether or not the device accepted the toggle.
                        GlobalMaster.RestoreStatus();
                        // `Notice.Show` builds a WPF element, so it is queued to the UI thread;
                        // this handler may run on the thread that reads the serial port. The
                        // notice stays up for 3 seconds and its text comes from two string
                        // resources.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), PF.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Flash pattern used throughout: a pool task raises `ShowSuccess`, sleeps
                        // one second and lowers it again. This keeps the receiving thread from
                        // blocking for that second.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The payload is read as plain ASCII text only when it has at least 20 bytes.
                // Shorter frames are dropped without restoring the busy state.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Every NUL and every space is removed, including spaces inside the text.
                        // A payload with bytes "AB 1\0\0" gives "AB1".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Only the first payload byte is used. It is passed to `InitPACKS`, which sizes
                // the per-pack state for that many packs.
                case 0x90: //读取pack数量
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The counters are keyed by `SelectPack` of the serial-connection view
                        // model, not by `BmsInstance.SelectPack`. Resetting the communication
                        // counter and timeout count for that key and setting `Analysed` tells
                        // `TaskManager` that the poll got a usable reply. This case does not call
                        // `RestoreStatus`.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
               
                // Analog reply for one pack. `PACKAnalog` parses the payload using the sender
                // address and `InfoLen`. The values are checked, then copied into
                // `MonitoringData[SelectPack - 1]`, which then also becomes
                // `CurrentMonitoringData`.
                case 0x42: //读取设备模拟量信息 接口类型为232时的响应
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog l = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // `packs[0]` is null when `PACKAnalog` could not read a full pack from the
                        // frame. That case goes to the else branch, which logs and counts an
                        // error.
                        if (l != null && l.packs[0] != null)
                        {
                            //判断总电压是否有误,数据帧不完整时
                            double TotalVolost = 0;
                            // The address is stored before the voltage check, so a frame dropped
                            // by that check still changes `CurrentAdr`.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double item in l.packs[0].SingleBatteryVoltages)
                            {
                                TotalVolost += item;
                            }
                            // The sum of the cell voltages must lie within 80% to 120% of the
                            // reported pack voltage, both in the frame's raw units. With a pack
                            // value of 52000 the sum must be between 41600 and 62400, so a frame
                            // cut off after half its cells fails. The `break` then leaves the
                            // switch without restoring the busy state.
                            if (TotalVolost < l.packs[0].PackAllVoltage * 0.8 || TotalVolost > l.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // `errIndex` counts discarded frames for `TaskManager`. It is
                                // raised both here and when the frame has no pack data.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // Raw scales: voltages divide by 1000 and currents by 100, so 52340
                            // gives 52.34 and -1500 gives -15.0. SOH, SOC, cycles and the
                            // capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = l.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = l.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = l.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = l.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = l.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = l.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = l.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = l.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = l.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = l.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = l.packs[0].AllRemainingCapacity;
                            // The cell list and the cell statistics are only touched when the
                            // frame reports at least one cell, so a frame with zero cells leaves
                            // the previous values in place.
                            if (l.packs[0].BatteryNum > 0)
                            {
                                // `SingleBatteries` is an ObservableCollection bound to the view,
                                // so it is rebuilt on the UI thread. The lambda runs later if this
                                // is a worker thread, while the statistics below are set at once.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The list is cleared and rebuilt, not updated in place, but
                                    // the alarm and balance flags set by the last 0x44 reply are
                                    // kept by position. Without this step every analog poll would
                                    // blank the alarm colouring until the next 0x44.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0) //存在值，则更新原列表
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldalarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldalbalance = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldalarms.Add(item.Alarm);
                                            oldalbalance.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < l.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags carry over only when the new cell count is
                                            // no larger than the old list. With 16 old cells and
                                            // 16 new, each cell keeps its alarm. With 16 old and
                                            // 18 new, all 18 start at `None` and not balanced.
                                            // Cell numbers shown are 1-based.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, l.packs[0].SingleBatteryVoltages[i], l.packs[0].BatteryNum <= oldalarms.Count ? (PACKData.AlarmEnum)oldalarms[i] : PACKData.AlarmEnum.None, l.packs[0].BatteryNum <= oldalbalance.Count ? oldalbalance[i] : false));
                                        }

                                    }
                                    else //列表赋值
                                    {
                                        // This branch covers both the first frame and a list
                                        // emptied elsewhere. Cells get the constructor's default
                                        // alarm and balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < l.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, l.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Both extremes come from the raw voltage array, not from the UI
                                // list, so they are ready even while the list rebuild is still
                                // queued.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = l.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = l.packs[0].SingleBatteryVoltages.Min();
                                // `Array.IndexOf` returns the first match, so when two cells share
                                // the highest voltage the lower-numbered cell is reported. The +1
                                // makes the index 1-based, matching the displayed cell numbers.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(l.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(l.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures follow the same pattern as the cells: rebuilt on the UI
                            // thread, skipped when the frame reports none.
                            if (l.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, the carry-over check is made per
                                    // index: each sensor keeps its old alarm if that position
                                    // existed before. With 4 old entries and 6 new sensors, the
                                    // first 4 keep their alarms and the last 2 start at `None`.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0) //存在值，则更新原列表
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldalarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldalarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < l.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are labelled as the MOS and the
                                            // ambient sensor, and all earlier ones get a numbered
                                            // label. With 6 sensors, indexes 0 to 3 become labels
                                            // 1 to 4, index 4 is MOS and index 5 is ambient. With
                                            // a single sensor, index 0 equals count - 1, so it is
                                            // labelled ambient.
                                            if (i < (l.packs[0].TemperatureNum - 2))
                                            {
                                                // Raw values are tenths of a degree offset by 2730,
                                                // and the result is rounded to one decimal: raw 2980
                                                // gives (2980 - 2730) x 0.1 = 25.0, and raw 2700
                                                // gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(PF.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((l.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), i < oldalarms.Count() ? oldalarms[i] : PACKData.AlarmEnum.None));
                                            }
                                            else if (i == (l.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(PF.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((l.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), i < oldalarms.Count() ? oldalarms[i] : PACKData.AlarmEnum.None));
                                            }
                                            else if (i == (l.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(PF.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((l.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), i < oldalarms.Count() ? oldalarms[i] : PACKData.AlarmEnum.None));
                                            }
                                        }
                                    }
                                    else //列表赋值
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < l.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (l.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(PF.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((l.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (i == (l.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(PF.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((l.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (i == (l.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(PF.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((l.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // The view reads the current pack through this reference. Assigning it
                            // after all the scalar fields are written means it points at data
                            // already filled from this frame.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The busy state is released only after a frame passes both checks.
                            // The discard paths above leave it to a later reply or to the caller.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Logging is optional and set by `SysConfig.Log`. The error count is
                            // raised whether logging is on or off.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Alarm and status reply for one pack. It fills the per-cell and per-sensor
                // alarms, the pack state flags and the fault, protection and warning texts. Any
                // exception while parsing or applying it is logged and counted, not rethrown.
                case 0x44:  //读取设备告警状态信息 接口类型为232时的响应
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // `PACKAlarms` parses the frame in the same way as `PACKAnalog`, and a
                            // null `packs[0]` marks a frame it could not read.
                            PACKAlarms l = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            //根据参数个数，判断是不是数据帧出错了
                            if (l == null || l.packs[0] == null)
                            {
                                // A rejected frame raises `errIndex` and leaves every state field
                                // as it was.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // The total-voltage alarm is stored globally, not per pack.
                            BmsInstance.VAlarm = l.packs[0].PACKAllVoltage;
                            // The two balancing bytes are expanded into one flag per cell; the
                            // array is indexed by cell position below.
                            bool[] BalanceS = BalancedStatus2Array(new byte[] { l.packs[0].EqualisationStates1, l.packs[0].EqualisationStates2 });
                            // Alarms are applied only when the alarm count equals the length of
                            // the list built by 0x42. Before the first analog reply, or after a
                            // cell-count change, the per-cell alarms of this frame are dropped, so
                            // 0x42 must be polled before 0x44.
                            if (l.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == l.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < l.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = l.packs[0].SingleBatteryAlarms[i];
                                    // `BalanceS[i]` is read for each cell in the alarm array, so
                                    // the expanded balance array must hold at least as many flags
                                    // as there are cells. A shorter array throws here, and the
                                    // catch below counts the frame as an error.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = BalanceS[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they are written only when
                            // their count matches the sensor list from 0x42.
                            if ((l.packs[0].TemperatureAlarms != null) && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == l.packs[0].TemperatureAlarms.Length))
                            {
                                for (int i = 0; i < l.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = l.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Single bits of the status bytes become flags: bit 0x80 of protection
                            // byte 2 means fully charged, and bits 0x01 and 0x02 of protection
                            // byte 3 give the Bluetooth and Wi-Fi states.
                            BmsInstance.PackStates.FullyCharge = (l.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (l.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (l.packs[0].ProtectStates3 & 0x02) == 0x02;
                            // The instruction byte holds the charge MOS (0x02), discharge MOS
                            // (0x04), heater (0x80), AC input (0x20) and limit (0x01) bits. MOS
                            // and heater states go through update methods, while AC input and
                            // limit are plain properties.
                            BmsInstance.PackStates.UpdateChargeMOSState((l.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((l.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((l.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (l.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (l.packs[0].InstructionsStates & 0x01) == 0x01;
                            // From the control byte, system lock uses bit 0x40 and the buzzer bit
                            // 0x01 as set, while LED alarm (0x20) and current limit (0x10) are
                            // enabled when their bit is clear.
                            BmsInstance.PackStates.UpdateSystemLockEnable((l.packs[0].ControlStates & 0x40) == 0x40);
                            // These two flags come from the current stored by the last 0x42 reply,
                            // not from this frame: positive means charging, negative means
                            // discharging, and exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((l.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((l.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((l.packs[0].ControlStates & 0x01) == 0x01);
                            //构造故障、保护、告警 文本
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(l.packs[0].ErrStates, l.packs[0].ErrStates2);
                            // The texts are stored per pack and then copied to the current-pack
                            // properties, so switching packs can show stored texts without waiting
                            // for a new poll.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(l.packs[0].ProtectStates1, l.packs[0].ProtectStates2, l.packs[0].InstructionsStates, l.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(l.packs[0].AlarmStates1, l.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // `DefaultStatus` makes this a one-time sync. The first 0x44 after it
                            // is set copies bit 0x08 of the control byte, inverted, into setting
                            // `0x99_0809`, and later frames leave that setting alone so a user's
                            // change is not overwritten by each poll.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((l.packs[0].ControlStates & 0x08) == 0x08);

                                DefaultStatus = false;
                            }

                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Catching here keeps a malformed alarm frame from stopping the
                            // receive loop. It counts the frame like a rejected parse, and
                            // `RestoreStatus` is not called on this path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Software version reply. At most the first 20 payload bytes are read as ASCII,
                // with NULs and spaces removed, so an 8-byte payload is read in full without
                // overrun.
                case 0xC1: //Bms软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string Version = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = Version;
                    }
                    break;
                // The payload ends with a fixed 10-byte hardware version, and all bytes before it
                // form the software version. With 30 bytes, bytes 0 to 19 are software and 20 to
                // 29 hardware. With exactly 10 bytes, the software string is empty. Shorter frames
                // are ignored.
                case 0xC6:  //pace设备软件版本  //2507控制器，添加硬件版本信息读取
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
                    {
                        GlobalMaster.RestoreStatus();
                        int len = _rpack.Bytes.Length - 10;
                        string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softWareVersion;
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                // Product information reply with two parts. The first 20 bytes become `BMSInfo`,
                // and any bytes after them become `PACKInfo`.
                case 0xC2: //BMS产品信息  // 2507两个结构体，先读1的内容为40字节，再读5的12字节
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The usable length is capped both by half of `InfoLen` and by the actual
                        // byte count. With `InfoLen` 104 and 60 payload bytes, `len` is 52, so
                        // bytes 0 to 19 feed `bmsInfo` and bytes 20 to 51 feed `packInfo`.
                        int len = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] desBuffer = new byte[20];
                        bool hasPackInfo = false; //判断第二个结构体是否读取到

                        // `Math.Max` keeps the second part's length at zero or more when the frame
                        // holds only the first part.
                        int desLen = Math.Max(len - 20, 0);
                        byte[] desBuffer2 = new byte[desLen];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // 第一个结构体，先读一个字节，放入strPACKInfoT1，这样刷新才是一个字节一个字节显示
                        for (int i = 0; i < len; i++)
                        {
                            // Each character is taken from an ASCII decoding of the whole payload,
                            // one position at a time, and both strings are built up one character
                            // per step.
                            if (i <= 19)
                            {
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo = bmsInfo + character;
                            }
                            else
                            {
                                //有读取第二个结构体，将hasPackInfo变成true
                                hasPackInfo = true;
                                if (i - 20 < desLen)
                                {
                                    // 第二个结构体，先读一个字节，放入strPACKInfoT2，这样刷新才是一个字节一个字节显示
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo = packInfo + character;
                                }
                            }

                        }
                        // As in the other text replies, NULs and spaces are removed from the first
                        // part.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        //如果有读取第二个结构体，修改字符串
                        if (hasPackInfo)
                        {
                            // `PACKInfo` changes only when at least 21 usable bytes arrived. A
                            // reply with only the first part leaves the previous pack info in
                            // place rather than clearing it.
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // Board record reply, one stored record per frame. An empty payload marks the end
                // of the stored records and stops the read by clearing `IsReadBoardRecords`.
                case 0xA1: //电池板信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false; //这种情况，表示读取完了
                            break;
                        }
                        try
                        {
                            // Every record is tagged as pack 1 no matter which pack is selected.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string strDataTime = String.Empty;
                            // The timestamp is built from six bytes: year + 2000, month, day,
                            // hour, minute, second. Unlike 0xB1 the parts are not zero-padded, so
                            // a month byte of 3 appears as "3".
                            strDataTime += (_rpack.Bytes[index++] + 2000).ToString();
                            strDataTime += "-";
                            strDataTime += _rpack.Bytes[index++].ToString();
                            strDataTime += "-";
                            strDataTime += _rpack.Bytes[index++].ToString();
                            strDataTime += " ";
                            strDataTime += _rpack.Bytes[index++].ToString();
                            strDataTime += ":";
                            strDataTime += _rpack.Bytes[index++].ToString();
                            strDataTime += ":";
                            strDataTime += _rpack.Bytes[index++].ToString();
                            data.DataTime = strDataTime;
                            // The row number is the collection size at parse time plus one. The
                            // row itself is added later on the UI thread, so two frames parsed
                            // before either add has run would get the same number.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // After the timestamp comes a cell count N, then N two-byte voltages,
                            // high byte first. With N = 16 that takes 32 bytes.
                            int batteryNum = _rpack.Bytes[index++];
                            for (int i = 0; i < batteryNum; i++)
                            {
                                // `(hi << 8) + lo` forms an unsigned 16-bit value: bytes 0x0C 0xE4
                                // give 3300.
                                data.SingleBMSVoltages.Add((uint)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                            }
                            int temperatureNum = _rpack.Bytes[index++];
                            for (int i = 0; i < temperatureNum; i++)
                            {
                                // A temperature count follows, then two bytes per sensor,
                                // converted with (raw - 2730) / 10. Raw 2980 gives 25.0, the same
                                // scale as the 0x42 temperatures.
                                double temperature = ((double)((uint)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) - 2730) / 10.0;
                                data.Temperatures.Add(temperature);
                            }
                            // Current is signed. Casting the shifted high byte to `short` makes a
                            // high byte of 0xFF negative: 0xFF 0x38 gives -256 + 56 = -200, so
                            // -2.00. Positive values such as 0x01 0xF4 give 5.00.
                            data.Current = (((short)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) / 100.0;
                            double batteryVoltage = ((double)((uint)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++])) / 1000.0;
                            data.TotalVoltage = batteryVoltage;
                            // Both capacities are sent in units of ten and multiplied back: 0x27
                            // 0x10 (10000) becomes 100000.
                            data.RemainingCapacity = ((uint)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                            data.FullCapacity = ((uint)(_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
                            // SOC is remaining over full capacity times 100, rounded to a whole
                            // number and clamped to 0 to 100. Remaining 50000 of full 100000 gives
                            // 50.
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100f, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow in a fixed order: protection 1, protection
                            // 2, instruction states, alarm 1, alarm 2.
                            byte ProtectSta1 = _rpack.Bytes[index++];
                            byte ProtectSta2 = _rpack.Bytes[index++];
                            byte InstructionsStates = _rpack.Bytes[index++];
                            byte AlarmSta1 = _rpack.Bytes[index++];
                            byte AlarmSta2 = _rpack.Bytes[index++];
                            byte commandState = 0x00;
                            // The command-state byte is optional. When the frame ends after the
                            // alarm bytes, it stays 0, so older record layouts still parse.
                            if (_rpack.Bytes.Count() >= index + 1)
                            {
                                commandState = _rpack.Bytes[index++];
                            }
                            // `Max` and `Min` throw on an empty list, so a record with a cell
                            // count of 0 ends in the catch below and stops the record read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The fault text is built from the instruction-state byte with an
                            // empty second byte, and the protection text gets no third status
                            // byte. These fields map onto the same text builders as the live 0x44
                            // reply.
                            data.ErrMsg = GetFaultStr(InstructionsStates, 0);
                            data.ProtectMsg = GetProtectStr(ProtectSta1, ProtectSta2, commandState, null);
                            data.WarnningMsg = GetAlarmStr(AlarmSta1, AlarmSta2);
                            // The column-layout message is sent while the flag is unset, with the
                            // cell and temperature counts of this record, so the grid can be laid
                            // out for that many columns. This method does not set the flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn"); //通知页面生成数据
                            }

                            // Adding to `BoardData` and the scroll-to-last request are both queued
                            // on the UI thread, because the collection is bound to the records
                            // grid.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);

                                Messenger.Default.Send<object>(new object(), "ScrollLast1"); //通知页面更新滚轴到最后一条记录
                            });
                        }
                        catch (Exception)
                        {
                            // Any read past the end of a truncated record lands here. The read is
                            // stopped, not counted as a communication error.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A reply with no payload object also stops the record read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Only the first byte is used; it is stored unscaled as setting 0 of group 12. An
                // empty payload is ignored, though the busy state is already restored.
                case 0x92: //读取电池板工作区
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        if (_rpack.Bytes.Length < 1)
                        {
                            break;
                        }
                        byte year = _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[12].Configs[0].SetValue = year;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Like 0x92, the first byte goes to setting 1 of group 12 unscaled.
                case 0x94:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        if (_rpack.Bytes.Length < 1)
                        {
                            break;
                        }
                        byte len = _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[12].Configs[1].SetValue = len;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Clock reply with six bytes, each shown as two digits: year byte + 2000, month,
                // day, hour, minute, second. A month byte of 3 gives "03". Payloads with fewer
                // than six bytes are ignored.
                case 0xB1:  //读取时钟
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string strTime = string.Empty;
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        strTime += (_rpack.Bytes[0] + 2000).ToString();
                        strTime += "-";
                        strTime += _rpack.Bytes[1].ToString("D2");
                        strTime += "-";
                        strTime += _rpack.Bytes[2].ToString("D2");
                        strTime += " ";
                        strTime += _rpack.Bytes[3].ToString("D2");
                        strTime += ":";
                        strTime += _rpack.Bytes[4].ToString("D2");
                        strTime += ":";
                        strTime += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = strTime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement in the restore-defaults sequence. Each write reply updates
                // `ReadStatu` to "Writing" with the step number out of 15. On a non-success return
                // code it also clears `ShowExecuting` and flashes `ShowErr` for two seconds, yet
                // `ReadStatu` is still set afterwards.
                case 0xD0: //阈值恢复默认值----保护阈值的单体过压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The return code is checked only to show the error; the busy state is
                        // restored and the progress text updated in both cases.
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step numbers belong to pairs of commands, not to code order: D0/D1 is 1,
                        // D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9,
                        // DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14, and E6/E7 ends the
                        // sequence.
                        BmsInstance.ReadStatu = string.Format("{0}(1/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply of the same step. It shows "Reading" with the step number, then fills
                // the threshold form from the payload. A failing return code still flashes the
                // error, but the values are parsed when the payload is long enough.
                case 0xD1: //阈值恢复默认值----保护阈值的单体过压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(1/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        // Eight bytes are needed: an enable byte, three two-byte voltages and a
                        // delay byte. Shorter payloads leave the form unchanged.
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int index = 0;
                        // Any non-zero enable byte switches the threshold on.
                        BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        // Voltages are millivolts, shown with three decimals: 0x0E 0x10 is 3600
                        // and shows as "3.600".
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        // The delay byte counts units of 100, so 30 is shown as "3000".
                        byte delay = (byte)_rpack.Bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2; same handling as 0xD0.
                case 0xD2: //阈值恢复默认值----保护阈值的单体欠压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(2/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 2, parsed exactly like 0xD1 but into threshold form 1.
                case 0xD3://阈值恢复默认值----保护阈值的单体欠压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(2/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = (byte)_rpack.Bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;

                // Write acknowledgement for step 4, same handling as 0xD0.
                case 0xD4: //阈值恢复默认值----均衡压差保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(4/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 4, same layout as 0xD1, into threshold form 2.
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(4/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = (byte)_rpack.Bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 3.
                case 0xD6:  //阈值恢复默认值----保护阈值的总电压过压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(3/15)", PF.Current.GetStringResourceByKey("Writing")); //写入中
                    }
                    break;
                // Read reply for step 3, same layout as 0xD1, into threshold form 3.
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(3/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 8)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = (byte)_rpack.Bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8: //阈值恢复默认值------放电电流保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(5/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 5. The layout is an enable byte, warning current, protection
                // current and a delay byte: exactly 6 bytes, all stored into group 0 of `BmsCfgs`.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(5/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        int index = 0;
                        // Both currents are read unsigned and passed on unscaled; only the delay
                        // is multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warnnigCurrent = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnnigCurrent);
                        UInt16 protectionCurrent = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protectionCurrent);
                        byte delay = (byte)_rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA: //阈值恢复默认值------充电电流保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Format("{0}(6/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 6 with the same 6-byte layout as 0xD9, stored into group 2
                // of `BmsCfgs`.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(6/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        // Here the currents are signed and stored as magnitudes. 0xFF 0x38 is
                        // 65336, which the `Int16` cast turns into -200, and `Math.Abs` stores
                        // 200.
                        Int16 warnnigCurrent = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnnigCurrent));
                        Int16 protectionCurrent = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protectionCurrent));
                        byte delay = (byte)_rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC: //阈值恢复默认值------均衡温度保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(9/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 9. Thirteen bytes are needed: an enable byte and two sets of
                // warning, protection and recovery temperatures, two bytes each.
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(9/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        // One byte shorter and the whole reply is ignored, so neither form is
                        // updated.
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        // Temperatures are tenths of a kelvin: raw 3231 gives 323.1 - 273 = 50.10,
                        // shown with two decimals. The offset here is 273, not the 273.0 used by
                        // the 2730 offset of the live readings.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        // The second set has no enable byte of its own. Form 2 copies the enable
                        // state of form 0, so the two forms switch together.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 secondWarn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 secondProtect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 secondRecovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE: //阈值恢复默认值------充电温度保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(10/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 10, same 13-byte layout as 0xDD, into temperature forms 1
                // and 3.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(10/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        // Form 3 copies form 1's enable flag, just as form 2 does with form 0.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 secondWarn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 secondProtect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 secondRecovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(7/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 7. Three bytes: a signed current and a delay byte, stored
                // into group 2 of `BmsCfgs` after the three values 0xDB fills.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(7/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        // No enable byte here, so the minimum length is 3.
                        if (_rpack.Bytes.Length < 3)
                        {
                            break;
                        }
                        int index = 0;
                        Int16 protectionCurrent = (Int16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protectionCurrent));
                        byte delay = (byte)_rpack.Bytes[index++];
                        // This delay counts units of 25, not 100: a byte of 4 is stored as 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(11/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 11. The single delay byte goes to setting 5 of group 2, also
                // in units of 25.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(11/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 1)
                        {
                            break;
                        }
                        int index = 0;
                        byte delay = _rpack.Bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                // Write acknowledgement for step 13; its read reply arrives as 0xA0.
                case 0xA8: //阈值恢复默认值-----------SOC特定保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(13/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 13. Four bytes: a recovery voltage in millivolts, stored as
                // volts (3300 becomes 3.3), and a recovery SOC stored unscaled.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(13/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        int index = 0;
                        UInt16 recoveryVoltagePoint = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(recoveryVoltagePoint / 1000.0);
                        UInt16 recoveryPointSOC = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(recoveryPointSOC);
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5: //阈值恢复默认值-------- 均衡 电压阈值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(12/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 12. The start voltage is millivolts converted to volts,
                // while the voltage gap is stored raw, so 0x00 0x1E stays 30.
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(12/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        int index = 0;
                        UInt16 balanceBeginVoltage = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceBeginVoltage / 1000.0);
                        UInt16 balanceBeginVoltageGap = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceBeginVoltageGap);
                    }
                    break;

                // Write acknowledgement for step 8.
                case 0xAE: //阈值恢复默认值--------均衡策略（定时）
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(8/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 8. Five bytes: a voltage difference in millivolts converted
                // to volts, a raw current and a one-byte time, all into group 1 of `BmsCfgs`.
                case 0xAF: //阈值恢复默认值--------均衡策略（定时）
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(8/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        if (_rpack.Bytes.Length < 5)
                        {
                            break;
                        }
                        int index = 0;
                        UInt16 balanceVoltageDifference = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(balanceVoltageDifference / 1000.0);
                        UInt16 balanceMaxCurrent = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(balanceMaxCurrent);
                        byte effectiveTime = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(effectiveTime);
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xE0: //阈值恢复默认值--------均衡温度带
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(14/15)", PF.Current.GetStringResourceByKey("Writing"));  //写入中
                    }
                    break;
                // Read reply for step 14. Seven bytes: an enable byte and a single set of three
                // temperatures, into temperature form 4.
                case 0xE1: //阈值恢复默认值--------均衡温度带
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Format("{0}(14/15)", PF.Current.GetStringResourceByKey("Reading")); //读取中
                        // With only one set there is no second form to fill, so seven bytes are
                        // enough, against 13 for the paired replies.
                        if (_rpack.Bytes.Length < 7)
                        {
                            break;
                        }
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for the last step. It ends the sequence for any return
                // code: the executing indicator is cleared at once and the progress text emptied.
                case 0xE6: //阈值恢复默认值--------环境温度保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Cleared before the return code is checked, so the spinner stops even
                        // when the last write succeeds.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != (byte)CurrentRetCode.success)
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
                // Read reply for the last step. It ends the sequence like 0xE6, then fills two
                // temperature forms from a 13-byte payload.
                case 0xE7: //阈值恢复默认值--------环境温度保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The executing flag is already cleared here, so the error lambda below
                        // only flashes `ShowErr`.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        int index = 0;
                        if (_rpack.Bytes.Length < 13)
                        {
                            break;
                        }
                        // The first set fills form 6 and the second fills form 5, the reverse of
                        // the order used by 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[index++] != 0x00);
                        UInt16 warn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        // Form 5 copies form 6's enable flag because the payload holds only one
                        // enable byte.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 secondWarn = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 secondProtect = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 secondRecovery = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Capacity reply. Three two-byte values, each sent in units of ten, fill settings
                // 0 to 2 of group 5. Shorter payloads are ignored.
                case 0xA6: //阈值恢复默认值-----------系统参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        UInt16 remainingCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        // Unlike the `BmsCfgs` settings, these are assigned through the `SetValue`
                        // property: 0x27 0x10 (10000) is stored as 100000.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        UInt16 fullCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        UInt16 designCapacity = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol-configuration reply. One two-byte value is stored raw as setting 0 of
                // group 3, followed by the success flash.
                case 0xED: //阈值恢复默认值----------系统功能 协议配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        if (_rpack.Bytes.Length < 2)
                        {
                            break;
                        }
                        UInt16 value = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Protocol-selection reply with exactly three bytes: CAN protocol, RS485 protocol
                // and mode, each stored as a raw byte.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        // Any other length clears the selection. -1 in all three fields means
                        // nothing valid was received.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                // Protocol list reply: a CAN count, that many one-byte serials, an RS485 count,
                // then that many serials. Bytes 2, 5, 7, 1, 3 give CAN serials 5 and 7 and RS485
                // serial 3.
                case 0x60: //协议列表查询
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;

                        // Each length check runs before the read it protects, so a short frame
                        // stops parsing instead of throwing.
                        if (!HasBytes(_rpack.Bytes, index, 1))
                        {
                            break;
                        }
                        byte canCount = _rpack.Bytes[index++];
                        // canCount + 1 is checked so that the rs485Count byte after the CAN serials is
                        // also present before it is read below.
                        if (!HasBytes(_rpack.Bytes, index, canCount + 1))
                        {
                            break;
                        }
                        // The count is stored and the serials are appended to the existing lists;
                        // nothing here clears them first.
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                        }
                        // The RS485 count byte is known to be present from the `canCount + 1`
                        // check above. If the RS485 serials then turn out short, the CAN part has
                        // already been applied.
                        byte rs485Count = _rpack.Bytes[index++];
                        if (!HasBytes(_rpack.Bytes, index, rs485Count))
                        {
                            break;
                        }
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                        }
                    }
                    break;
                // Protocol name reply. The request sent for it is kept in `PACKCOMMAND`: byte 0
                // picks the text encoding, byte 1 picks the list (0x01 is RS485, anything else
                // CAN), and byte 2 is the name count that was asked for.
                case 0x61: //协议名称查询
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        if (!HasBytes(_rpack.Bytes, index, 1))
                        {
                            break;
                        }
                        byte nameCount = _rpack.Bytes[index++];
                        // A zero first command byte means names are plain ASCII; any other value
                        // takes the byte-based decoding below.
                        var IsAscii = _rpack.PACKCOMMAND[0] == 0; //0-Ascii, 1-utf8
                        // A reply whose count differs from the requested count is ignored as a
                        // whole, so names are never matched against the wrong request.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            // This picks a reference to the live list from 0x60, so names are set
                            // directly on the items that the view shows.
                            ObservableCollection<ProtocolItem> protocolItems = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount; i++)
                            {
                                // A payload that ends early stops the loop; names already read
                                // stay applied.
                                if (index >= _rpack.Bytes.Length)
                                {
                                    break;
                                }
                                byte serial = _rpack.Bytes[index++];
                                string strName = "";
                                if (IsAscii)
                                {
                                    // Each name is the bytes after its serial up to a NUL byte or
                                    // the end of the payload. The NUL is consumed, so the next
                                    // entry starts right after it.
                                    while (index < _rpack.Bytes.Length)
                                    {
                                        string c = Encoding.ASCII.GetString(_rpack.Bytes, index++, 1);
                                        if (c == "\0")
                                        {
                                            break;
                                        }
                                        strName += c;
                                    }
                                }
                                else
                                {
                                    // In byte mode the name bytes are first collected up to the
                                    // NUL and then decoded as one block, because multi-byte
                                    // characters cannot be decoded one byte at a time.
                                    List<byte> eachNameBytes = new List<byte>();
                                    //遍历到 \0 结尾
                                    while (index < _rpack.Bytes.Length)
                                    {
                                        byte b = _rpack.Bytes[index++];
                                        if (b == 0x00)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            eachNameBytes.Add(b);
                                        }
                                    }
                                    // The hex text starts with "E" exactly when the first byte is
                                    // 0xE0 to 0xEF, which starts a three-byte UTF-8 sequence, so
                                    // the name is decoded as UTF-8.
                                    if (BitConverter.ToString(eachNameBytes.ToArray()).Replace("-", "").StartsWith("E")) //说明是utf-8，需要转化
                                    {
                                        strName = Encoding.UTF8.GetString(eachNameBytes.ToArray());
                                    }
                                    else
                                    {
                                        // Every other byte-mode name, including an empty one, is
                                        // decoded as GB2312.
                                        strName = Encoding.GetEncoding("GB2312").GetString(eachNameBytes.ToArray());
                                    }
                                }

                                // 赋值到列表里
                                var protoc = protocolItems.FirstOrDefault(n => n.ProtocolSerial == serial);
                                // A name whose serial is not in the list is skipped, and parsing
                                // goes on with the next entry.
                                if (protoc != null)
                                {
                                    protoc.ProtocolName = strName;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    break;

                // Current-protocol reply with exactly two bytes, a CAN serial and an RS485 serial.
                // Each is turned into its position in the list that 0x60 built.
                case 0x62: //当前协议查询
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int index = 0;
                        if (_rpack.Bytes.Length == 2)
                        {
                            Byte CANSerial = _rpack.Bytes[index++];
                            // The property is only set when a match is found. An unknown serial
                            // leaves the earlier selection in place.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CANSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            Byte RS485Serial = _rpack.Bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches, which tells this reply apart
                            // from 0xEB, which sets a real mode or -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // A payload of any length other than 2 clears both selections to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                // Wi-Fi module status reply. Like 0x90 it resets the poll counters for the
                // selected connection pack rather than calling `RestoreStatus`, so the reply
                // counts as answered even when it reports an error.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // On a failing return code the payload is not read at all.
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        int index = 0;
                        if (_rpack.Bytes.Length < 2)
                        {
                            break;
                        }
                        // Byte 0 equal to 0x01 means a full status follows: a state byte, a
                        // six-byte MAC, length-prefixed SSID and password, an interval byte, a
                        // length-prefixed server address and a length-prefixed firmware version.
                        if (_rpack.Bytes[index++] == 0x01)
                        {
                            var status = _rpack.Bytes[index++];
                            // The state byte maps to a localized text: 0 offline, 1 network setup,
                            // 2 connecting, 3 online, 4 unbound. Any other value shows "Unknown".
                            switch (status)
                            {
                                case 0x00:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = PF.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 0x01:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = PF.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 0x02:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = PF.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 0x03:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = PF.Current.GetStringResourceByKey("Online");
                                    break;
                                case 0x04:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = PF.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            //mac
                            if (!HasBytes(_rpack.Bytes, index, 7))
                            {
                                break;
                            }
                            // The preceding check asked for 7 bytes: the six MAC bytes plus the
                            // SSID length byte read right after them.
                            byte[] macAddressBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, index, macAddressBytes, 0, 6);
                            // The MAC is shown as hex without separators, twelve characters long.
                            string macAddress = BitConverter.ToString(macAddressBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                            index = index + 6;
                            //SSID
                            byte ssidlen = _rpack.Bytes[index++];
                            // Each length check covers the field plus the bytes read right after
                            // it: `ssidlen + 1` includes the password length byte, and `pdlen + 2`
                            // includes the interval and server length bytes.
                            if (!HasBytes(_rpack.Bytes, index, ssidlen + 1))
                            {
                                break;
                            }
                            String ssid = Encoding.ASCII.GetString(_rpack.Bytes, index, ssidlen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid;
                            index = index + ssidlen;
                            //password
                            byte pdlen = _rpack.Bytes[index++];
                            if (!HasBytes(_rpack.Bytes, index, pdlen + 2))
                            {
                                break;
                            }
                            String pd = Encoding.ASCII.GetString(_rpack.Bytes, index, pdlen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = pd;
                            index = index + pdlen;
                            //callbackinterval
                            byte interval = _rpack.Bytes[index++];
                            // The interval byte is shown as its decimal value.
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = interval.ToString();
                            //serveraddress
                            byte servLen = _rpack.Bytes[index++];
                            // `servLen + 1` makes sure the firmware length byte after the server
                            // address is present.
                            if (!HasBytes(_rpack.Bytes, index, servLen + 1))
                            {
                                break;
                            }
                            String serv = Encoding.ASCII.GetString(_rpack.Bytes, index, servLen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = serv;
                            index = index + servLen;
                            //Firmwareversion
                            byte fir = _rpack.Bytes[index++];
                            // A failed check at any field leaves the fields before it already
                            // updated and skips the success flash.
                            if (!HasBytes(_rpack.Bytes, index, fir))
                            {
                                break;
                            }
                            String versionFir = Encoding.ASCII.GetString(_rpack.Bytes, index, fir).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = versionFir;
                            // The success flash runs only after every field, including the
                            // firmware version, was read.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else //不支持此查询命令
                        {
                            // Byte 0 tells unsupported (0x00) from a module error when it is
                            // not 0x01.
                            if (_rpack.Bytes[0] == 0x00)
                            {
                                // Unsupported is flashed as `ShowUnSup`, which the view shows
                                // differently from `ShowErr`.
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
                                break;
                            }
                        }
                    }
                    break;
                // Cloud version reply. The counters and the return-code handling are the same as
                // 0x64, and the payload is a status byte followed by a length-prefixed ASCII
                // version.
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true; //错误
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        int index = 0;
                        if (_rpack.Bytes.Length < 2)
                        {
                            break;
                        }
                        // Byte 0 equal to 0x01 means the version follows as a length byte plus
                        // ASCII text. Otherwise byte 0 tells unsupported (0x00) from error.
                        if (_rpack.Bytes[index++] == 0x01)
                        {

                            //Cloudversion
                            byte fir = _rpack.Bytes[index++];
                            // If the length byte claims more than the payload holds, the version
                            // is left unchanged and no flash is shown.
                            if (!HasBytes(_rpack.Bytes, index, fir))
                            {
                                break;
                            }
                            String versionCloud = Encoding.ASCII.GetString(_rpack.Bytes, index, fir).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = versionCloud;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (_rpack.Bytes[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true; //不支持
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true; //错误
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                        }
                    }
                    break;
                // Reply to a signal-strength query. Byte 5 holds the result, bytes 3 and 4 the
                // queried option, and byte 8 the value.
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true; //错误
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        // Six bytes are enough to reach the result byte; the value at byte 8 is
                        // only read when the length check below also passes.
                        if (_rpack.Bytes.Length < 6)
                        {
                            break;
                        }
                        // Result 0 is success, 1 is unsupported, and any other value is an error.
                        byte result = _rpack.Bytes[5];
                        // A success result with 8 bytes or fewer falls through to the final else
                        // and is shown as an error, not as unsupported.
                        if (result == 0 && _rpack.Bytes.Length > 8)
                        {
                            // Option 0x0f04 writes to setting group 10 and 0x0f05 to group 11. Any
                            // other option is treated as an error.
                            var option = (_rpack.Bytes[3] << 8) + _rpack.Bytes[4];
                            switch (option)
                            {
                                case 0x0f04:
                                    var rssib = _rpack.Bytes[8];
                                    // The value is shown as a positive number with the suffix
                                    // text, so byte 65 shows "65 dbm*(-1)". Zero means the module
                                    // gave no reading, which shows an error text.
                                    if (rssib > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        // The error text joins two resource strings; the Bluetooth
                                        // name resource is used for group 10.
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = PF.Current.GetStringResourceByKey("BlueToothName") + PF.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                // Same handling as 0x0f04, with the SSID resource in the error
                                // text.
                                case 0x0f05:
                                    var rssiw = _rpack.Bytes[8];
                                    if (rssiw > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = PF.Current.GetStringResourceByKey("SSID") + PF.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                // An option other than the two known ones counts as an error even
                                // though the result byte said success.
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
                        else if (result == 1)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true; //不支持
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
                    break;
                // MCU status reply. Four bytes: a clock-source byte, an abnormal flag, and a
                // two-byte operating time shown as a decimal number.
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        int index = 0;
                        if (_rpack.Bytes.Length < 4)
                        {
                            break;
                        }
                        // Zero means external clock and any other value internal; likewise zero is
                        // normal and any other value abnormal.
                        BmsInstance.MCUFreqClockType = _rpack.Bytes[index++] == 0x00 ? PF.Current.GetStringResourceByKey("external") : PF.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[index++] == 0x00 ? PF.Current.GetStringResourceByKey("normal") : PF.Current.GetStringResourceByKey("abnormal");
                        UInt16 operatingTime = (UInt16)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                        BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Listening-mode reply. Only a success return code with a long enough payload gets
                // visible feedback.
                case 0xFF: //命令序列侦听
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-success return code only restores the busy state, without any
                        // flash.
                        if (_rpack.num == (byte)CurrentRetCode.success)
                        {
                            //检测是不是成功侦听返回信息
                            // The length must exceed 25 so that Take(25) always gets the full
                            // signature; checking the first byte first skips the compare for most
                            // wrong replies.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == (byte)0xE5)//确保指令正确
                            {
                                // The expected 25-byte prefix is kept as a fixed table and
                                // compared byte for byte, without decoding it as text.
                                byte[] OrginalTest = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // A match flashes success; a wrong prefix flashes an error.
                                // Payloads of 25 bytes or fewer, or with another first byte, get
                                // no flash.
                                if (_rpack.Bytes.Take(25).SequenceEqual(OrginalTest))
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
                // Any command without its own case is treated as a bare acknowledgement: the busy
                // state is restored, and the return code picks a two-second error flash or a
                // one-second success flash.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // The early `break` skips the success flash; both paths restore the busy
                        // state first.
                        if (_rpack.num != (byte)CurrentRetCode.success)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks that `count` bytes starting at `index` lie within `bytes`. With a 7-byte array,
        /// index 3 and count 4 pass, because 3 + 4 = 7, while count 5 fails. A null array, a
        /// negative index or a negative count all give false.
        /// </summary>
        private static bool HasBytes(byte[] bytes, int index, int count)
        {
            // Because the check is `index + count <= bytes.Length`, a zero count at the very end
            // of the array passes, so an empty length-prefixed field at the end of a frame is
            // accepted.
            return bytes != null && index >= 0 && count >= 0 && index + count <= bytes.Length;
        }

        /// <summary>
        /// Return codes (RTN) of a reply: 0 is success; 9 is the failed toggle that the 0x63 reply of the other PND
        /// versions reports.
        /// </summary>
        public enum CurrentRetCode : byte
        {
            success = 0x00,
            UnknownErr = 0x09
        }
    }
}
