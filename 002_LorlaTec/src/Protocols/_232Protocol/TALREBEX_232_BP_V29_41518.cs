/*
 * Decodes each reply frame received over the RS-232 link and writes its contents into the shared
 * BmsInstance model, picking the branch by the frame's command byte in one switch. Most branches
 * first call GlobalMaster.RestoreStatus. They then either parse a big-endian payload or only
 * report the outcome. Payloads carry monitoring values, version strings, history records,
 * protection parameters or module settings. Outcomes are shown through the ShowSuccess, ShowErr
 * and ShowUnSup flags, which thread-pool tasks raise for one or two seconds. Monitoring values go
 * to the MonitoringData slot of the selected pack, and changes to bound collections are queued
 * onto the UI dispatcher. A parameter exchange is tracked through ReadStatu labels counted out of
 * 15, and the 0x90 and module-query branches reset the TaskManager counters of the connected pack.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Panuon.UI.Silver;
using LorlaTec.Model;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver.Core;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Common;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29_41518 : LorlaTec.Abstract.RS232Protocal
    {
        /// <summary>
        /// Handles one decoded frame. _rpack.cmd picks the branch, _rpack.num is a return code
        /// where the parameter branches treat any nonzero value as failure, and _rpack.Bytes is the
        /// payload. Nearly every branch does nothing when Bytes is null. Only the 0x44 and 0xA1
        /// branches catch exceptions. In the other branches, a payload shorter than the offsets a
        /// branch reads raises an index exception that leaves this method.
        /// </summary>
        public override void AnalyseData(LorlaTec.Interface.RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // 0x63 reply: a return code of 9 is reported as an error notice, and any other
                // code is reported as success.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates UI content, so the call is marshalled to the
                        // dispatcher; CheckBeginInvokeOnUI runs it directly when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Success is signalled by raising ShowSuccess for one second on a
                        // thread-pool task, so the Sleep never blocks the receive path. The same
                        // pattern, with ShowErr or ShowUnSup and two seconds, recurs in most
                        // branches below.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0x00 reply: payloads of at least 20 bytes are decoded whole as one ASCII string.
                // Shorter payloads are ignored and leave OldProtocol as it was.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // NUL padding and every space are stripped, including spaces inside the
                        // text, so "AB 12" followed by NULs becomes "AB12".
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = str;
                    }
                    break;
                // 0x90 reply: sets up the pack structures and marks the exchange as answered,
                // without calling RestoreStatus.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed to InitPACKS; the rest of the
                        // payload is not read.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These counters are indexed by SerialConnectViewModel.SelectPack, not by
                        // the BmsInstance.SelectPack used by the monitoring branches. The
                        // communication and TimeOutTimes entries for that index are zeroed and
                        // Analysed is set. The 0x64, 0x66, 0x67 and 0x80 branches reset the same
                        // communication entry.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // 0x42 reply: analog monitoring data for one pack, checked for plausibility before
                // anything is stored.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // Analog turns the payload, address and InfoLen into a PACKAnalog. A null
                        // result or a null first pack sends the frame to the rejection path in the
                        // outer else.
                        LorlaTec.Interface.PACKAnalog _packAnalog = Analog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (_packAnalog != null && _packAnalog.packs[0] != null)
                        {
                            Double s = 0.0;

                            // CurrentAdr is updated before the voltage check, so it changes even
                            // when this frame is rejected a few lines later.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // Cell voltages are summed in the same raw unit as PackAllVoltage, so
                            // the comparison below needs no scaling.
                            foreach (double i in _packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                s += i;
                            }
                            // Plausibility check: the summed cells must lie within 80% to 120% of
                            // the reported pack voltage. For a pack value of 52000 the accepted
                            // range is 41600 to 62400, so a sum of 51900 passes and a sum of 40000
                            // is rejected.
                            if (s < _packAnalog.packs[0].PackAllVoltage * 0.8 || s > _packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                //故障，丢弃
                                if ((BootStrapper.Resolve<ConfigManager>()).SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog(@"解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame only increments errIndex and returns.
                                // RestoreStatus is not called on this path, and nothing in
                                // MonitoringData changes.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            else
                            {
                                // Writes go to MonitoringData[SelectPack - 1], so SelectPack is
                                // treated as 1-based. Voltages are divided by 1000 and currents by
                                // 100. A raw 52000 becomes 52.0, and a raw current of -1234
                                // becomes -12.34 with its sign kept.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _packAnalog.packs[0].PackAllVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _packAnalog.packs[0].PackCurrent / 100d;
                                // SOH, SOC, cycle count and the capacity fields are stored as
                                // delivered, without any scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _packAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _packAnalog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same scaling as the
                                // pack values above: /1000 for voltage and /100 for current.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _packAnalog.packs[0].IndependentVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _packAnalog.packs[0].IndependentCurrent / 100d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = _packAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = _packAnalog.packs[0].AllRemainingCapacity;
                                // The cell list and its statistics are refreshed only when at
                                // least one cell is reported. With zero cells, the previous list,
                                // extremes and difference keep their old values.
                                if (_packAnalog.packs[0].BatteryNum > 0)
                                {
                                    // The collection is changed through the dispatcher. The lambda
                                    // reads BmsInstance.SelectPack when it runs on the UI thread,
                                    // not when it is queued, and it indexes SingleBatteryVoltages
                                    // up to BatteryNum, so the array must hold that many values.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When a list already exists, the alarm and balance flags
                                        // of the old entries are saved first. This frame carries
                                        // only voltages; the 0x44 branch is what sets those flags.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> tmp0 = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                            ObservableCollection<bool> tmp0b = new ObservableCollection<bool>();
                                            foreach (LorlaTec.Model.Monitoring.SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                tmp0.Add(item.Alarm);
                                                tmp0b.Add(item.IsBalanced);
                                            }
                                            // The list is cleared and rebuilt rather than updated
                                            // in place, so its length follows BatteryNum exactly.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // Old flags are reused by position only when the new
                                                // cell count does not exceed the old count. For
                                                // example, 16 old entries and 16 new cells keep
                                                // every flag, while 18 new cells after 16 old
                                                // entries reset all flags to the default enum value
                                                // and false. Cell numbers are 1-based (i + 1).
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new LorlaTec.Model.Monitoring.SingleBatteryVoltage(i + 1, _packAnalog.packs[0].SingleBatteryVoltages[i], _packAnalog.packs[0].BatteryNum <= tmp0.Count ? tmp0[i] : default(LorlaTec.Interface.PACKData.AlarmEnum), _packAnalog.packs[0].BatteryNum <= tmp0b.Count ? tmp0b[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill there are no flags to keep, so
                                            // cells are created from number and voltage alone.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new LorlaTec.Model.Monitoring.SingleBatteryVoltage(i + 1, _packAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // The extremes are computed at once on this thread from the
                                    // decoded array, not from the collection. They are therefore
                                    // current even while the UI rebuild is still queued.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _packAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _packAnalog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, and 1 is added to
                                    // give a 1-based cell number. For voltages 3300, 3350, 3350,
                                    // the maximum is cell 2 and the minimum is cell 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The difference stays in the raw unit of the cell values; in
                                    // the example above it is 3350 - 3300 = 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature entries are rebuilt only when at least one sensor is
                                // reported; otherwise the previous list stays.
                                if (_packAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Old alarms are preserved per position: any index below
                                        // the old count reuses its alarm. With 4 old sensors and 6
                                        // new ones, the first 4 keep their alarms and the last 2
                                        // get the default value.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> tmp0 = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                            foreach (LorlaTec.Model.Monitoring.TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                tmp0.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two readings are the MOS and the
                                                // environment sensors; the others are named with a
                                                // header and a 1-based number. With TemperatureNum
                                                // 6, indices 0 to 3 become header 1 to 4, index 4 is
                                                // MOS and index 5 is environment. With
                                                // TemperatureNum 1, the single reading is labelled
                                                // environment.
                                                if (i < _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Each reading is converted as (raw - 2730) * 0.1
                                                    // and rounded to one decimal, so a raw 2980 gives
                                                    // 25.0 and a raw 2700 gives -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((float)_packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp0.Count() ? tmp0[i] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((float)_packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp0.Count() ? tmp0[i] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((float)_packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp0.Count() ? tmp0[i] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill, entries are created without
                                            // alarms, using the same labelling and conversion as
                                            // above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((float)_packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((float)_packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((float)_packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // once the scalar fields are set. The list rebuilds queued above
                                // may still be pending on the dispatcher at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus is reached only by frames that pass the voltage
                                // check.
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        else
                        {
                            //故障，丢弃
                            if ((BootStrapper.Resolve<ConfigManager>()).SysConfig.Log == true)
                            {
                                // Reached when Analog yields no usable first pack. The frame is
                                // logged only when SysConfig.Log is true, and it is counted like
                                // the voltage rejection above.
                                LogHelper.WriteLog(@"解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                // 0x44 reply: alarm, protection and control bits for the selected pack.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Decoding is wrapped in try, so an exception from the PACKAlarms
                            // constructor or from the indexing below is logged (when logging is
                            // on) and counted in errIndex instead of leaving the method.
                            LorlaTec.Interface.PACKAlarms _packAlarms = new LorlaTec.Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_packAlarms != null && _packAlarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = _packAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one bool per cell
                                // by BalancedStatus2Array. EquStatus[i] is read for every alarm
                                // index, so the array must be at least as long as the alarm list.
                                bool[] EquStatus = BalancedStatus2Array(new byte[] { _packAlarms.packs[0].EqualisationStates1, _packAlarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when their count equals the current
                                // cell count, so they rely on a list built earlier by 0x42. A
                                // frame whose count differs leaves the previous flags untouched.
                                if (_packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < _packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = EquStatus[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are written only
                                // when their count matches the current temperature list.
                                if (_packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < _packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // ProtectStates2 bit 0x80 sets FullyCharge; ProtectStates3 bit
                                // 0x01 sets the Bluetooth status and bit 0x02 the WiFi status.
                                BmsInstance.PackStates.FullyCharge = (_packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (_packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (_packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                // InstructionsStates bits are 0x01 Limit, 0x02 charge MOS, 0x04
                                // discharge MOS, 0x20 ACin and 0x80 heater. For 0x26, the charge
                                // MOS, discharge MOS and ACin are set, while the heater and Limit
                                // are clear.
                                BmsInstance.PackStates.UpdateChargeMOSState((_packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((_packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((_packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (_packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (_packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // ControlStates bit 0x40 enables the system lock.
                                BmsInstance.PackStates.UpdateSystemLockEnable((_packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge states come from the sign of the current
                                // last stored by 0x42, not from this frame. A current of exactly
                                // zero sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // For the LED alarm (0x20) and the limit (0x10), a set bit means
                                // disabled, hence the negation. For the beep (0x01) and the system
                                // lock (0x40), a set bit means enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((_packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((_packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                // Per-pack texts are built by GetFaultStr, GetProtectStr and
                                // GetAlarmStr and stored at SelectPack - 1. The three Current*
                                // properties below are then copied from those same slots.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_packAlarms.packs[0].ErrStates, _packAlarms.packs[0].ErrStates2);
                                // ProtectStates3 is passed as the fourth argument here; the 0xA1
                                // branch passes null in that position.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_packAlarms.packs[0].ProtectStates1, _packAlarms.packs[0].ProtectStates2,_packAlarms.packs[0].InstructionsStates, _packAlarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_packAlarms.packs[0].AlarmStates1, _packAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                //是否需要verify
                                if (DefaultStatus == true)
                                {
                                    // This runs only while DefaultStatus is true. ControlStates
                                    // bit 0x08 is read as calibration-ok, and system config
                                    // 0x99_0809 is set to its inverse, so a clear bit makes BValue
                                    // true. DefaultStatus is then cleared, so later 0x44 frames
                                    // leave that config alone.
                                    bool CaliStateOk = (_packAlarms.packs[0].ControlStates & 0x08) == 0x08;
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !CaliStateOk;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                //故障，丢弃
                                if ((BootStrapper.Resolve<ConfigManager>()).SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog(@"解析44命令失败,丢弃");
                                }
                                // A null result or a null first pack is counted as a failed frame;
                                // RestoreStatus is not called on this path.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log line only when
                            // SysConfig.Log is true; errIndex is incremented either way.
                            if ((BootStrapper.Resolve<ConfigManager>()).SysConfig.Log == true)
                            {
                                LogHelper.WriteLog(@"解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // 0xC1 reply: software version text.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded; bytes beyond them are ignored,
                        // and NULs and spaces are removed.
                        string Version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = Version;
                    }
                    break;
                // 0xC6 reply: the payload is a software string followed by a fixed 10-byte
                // hardware string at the end.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // With 30 bytes, _length is 20: bytes 0 to 19 give PACESoftWareVersion and
                        // bytes 20 to 29 give HardwareVersion.
                        int _length = _rpack.Bytes.Length - 10;
                        string Version = Encoding.ASCII.GetString(_rpack.Bytes, 0, _length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = Version;
                        string HardWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, _length, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = HardWareVersion;
                    }
                    break;
                // 0xC2 reply: the first 20 characters form BMSInfo and any further characters form
                // PACKInfo.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. For InfoLen 80, _length is 40
                        // and _packInfoLength is 20.
                        int _length = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        // Math.Max keeps the array length at zero when _length is below 20, so a
                        // short frame never produces a negative size.
                        int _packInfoLength = _length - 20;
                        byte[] _PackInfo = new byte[Math.Max(_packInfoLength, 0)];
                        string _VersionTemp1 = string.Empty;
                        string _VersionTemp2 = string.Empty;
                        // Each pass decodes the whole buffer as ASCII and takes the character at
                        // i, so the decoded text must hold at least _length characters.
                        for (int i = 0; i < _length; i++)
                        {
                            if (i <= 19)
                            {
                                string tmpA = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _VersionTemp1 += tmpA;
                            }
                            else
                            {
                                // hasPackInfo becomes true once an index past 19 is reached. When
                                // _length is 20 or less, PACKInfo keeps its old value while
                                // BMSInfo is still written.
                                hasPackInfo = true;
                                if (i - 20 < _packInfoLength)
                                {
                                    string tmpB = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _VersionTemp2 += tmpB;
                                }
                            }
                        }
                        _VersionTemp1 = _VersionTemp1.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo == true)
                        {
                            _VersionTemp2 = _VersionTemp2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _VersionTemp2;
                        }
                        // BMSInfo is assigned after PACKInfo and has the same NULs and spaces
                        // removed.
                        BmsInstance.BMSInfo = _VersionTemp1;
                    }
                    break;
                // 0xA1 reply: one stored history record, appended to BoardData.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends the record read by clearing IsReadBoardRecords; a
                        // null payload does the same in the outer else.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] buffer = _rpack.Bytes;
                            var _data = new LorlaTec.Model.SinglePackData();
                            _data.PackNo = 1;

                            int offset = 0;

                            string dateTime = string.Empty;
                            // Six bytes give year, month, day, hour, minute and second. The year
                            // byte is offset by 2000, and no field is zero-padded, unlike the 0xB1
                            // branch. Adding an int to the string appends its decimal text.
                            dateTime += buffer[offset++] + 2000;
                            dateTime += "-";
                            dateTime += buffer[offset++];
                            dateTime += "-";
                            dateTime += buffer[offset++];
                            dateTime += " ";
                            dateTime += buffer[offset++];
                            dateTime += ":";
                            dateTime += buffer[offset++];
                            dateTime += ":";
                            dateTime += buffer[offset++];
                            _data.DataTime = dateTime;
                            // Index is one more than the number of records already in BoardData.
                            // It is counted here on the receiving thread, before the new record is
                            // added on the UI thread.
                            _data.Index = BmsInstance.BoardData.Count() + 1;

                            // Each block is a count byte followed by that many big-endian 16-bit
                            // values. Cell voltages are stored raw.
                            int count1 = buffer[offset++];
                            for (int i = 0; i < count1; i++)
                            {
                                _data.SingleBMSVoltages.Add((buffer[offset] << 8) + buffer[offset + 1]);
                                offset += 2;
                            }

                            int count2 = buffer[offset++];
                            for (int i = 0; i < count2; i++)
                            {
                                // Temperatures use (raw - 2730) / 10.0; bytes 0B D7 are 3031 and
                                // give 30.1.
                                double temperature = ((((buffer[offset] << 8) + buffer[offset + 1]) - 2730) / 10.0);
                                offset += 2;
                                _data.Temperatures.Add(temperature);
                            }

                            // Current is a signed 16-bit value: bytes FF 38 give -200, which is
                            // stored as -2.00. The cast to short is what keeps the sign.
                            _data.Current = (short)((buffer[offset] << 8) + buffer[offset + 1]) / 100.0;
                            offset += 2;
                            // Total voltage is in thousandths; bytes CB 20 are 52000 and give
                            // 52.0.
                            _data.TotalVoltage = ((buffer[offset] << 8) + buffer[offset + 1]) / 1000.0;
                            offset += 2;
                            // Capacities are big-endian 32-bit values multiplied by 10. The shifts
                            // are done in int, so a top byte of 0x80 or more gives a negative sum.
                            _data.RemainingCapacity = ((buffer[offset] << 24) + (buffer[offset + 1] << 16) + (buffer[offset + 2] << 8) + buffer[offset + 3]) * 10.0;
                            offset += 4;
                            _data.FullCapacity = ((buffer[offset] << 24) + (buffer[offset + 1] << 16) + (buffer[offset + 2] << 8) + buffer[offset + 3]) * 10.0;
                            offset += 4;
                            // SOC is derived here rather than read: a remaining capacity of 50000
                            // and a full capacity of 100000 give 50. The result is clamped to
                            // 0..100, so a full capacity of zero with a positive remaining
                            // capacity gives infinity, which the clamp turns into 100.
                            var soc = Math.Round(_data.RemainingCapacity / _data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            _data.SOC = soc;

                            // Five status bytes follow in a fixed order. Their local names do not
                            // match how they are used below.
                            byte MOSStatus = buffer[offset++];
                            byte _port1 = buffer[offset++];
                            byte _port2 = buffer[offset++];
                            byte _port3 = buffer[offset++];
                            byte _checksum = buffer[offset++];
                            byte _end = 0;
                            // The trailing byte is read only when the buffer holds one more byte;
                            // without it, _end stays 0.
                            if (buffer.Count() >= (offset + 1))
                            {
                                _end = buffer[offset++];
                            }
                            _data.SingleMaxVoltage = _data.SingleBMSVoltages.Max();
                            _data.SingleMinVoltage = _data.SingleBMSVoltages.Min();
                            _data.SingleVoltageDiff = _data.SingleMaxVoltage - _data.SingleMinVoltage;
                            // The status bytes feed the same text builders as 0x44, but in other
                            // slots. _port2 alone is the fault input, MOSStatus, _port1 and _end
                            // are the protection input, and _port3 and _checksum are the alarm
                            // input.
                            _data.ErrMsg = GetFaultStr(_port2, 0);
                            _data.ProtectMsg = GetProtectStr(MOSStatus, _port1, _end, null);
                            _data.WarnningMsg = GetAlarmStr(_port3, _checksum);
                            // Columns are requested through the GenBoardColumn message, sized by
                            // this record's cell and temperature counts. The flag is not set in
                            // this branch.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new LorlaTec.Model.DynamicBMSTEM(_data.SingleBMSVoltages.Count(), _data.Temperatures.Count), "GenBoardColumn");
                            }
                            // The record is added on the UI thread and then ScrollLast1 is sent,
                            // so the listeners run after the new row exists.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(_data);

                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception while parsing, such as reading past the buffer, stops
                            // the record read by clearing IsReadBoardRecords. The partly built
                            // record is dropped.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read; unlike the other branches,
                        // RestoreStatus is not called.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                // 0xB1 reply: the BMS clock, using the same six-field layout as the 0xA1 records.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;

                        string dateTime = string.Empty;
                        // Month through second are zero-padded with D2, so a month byte of 3 is
                        // written as 03.
                        dateTime += _data[0] + 2000;
                        dateTime += "-";
                        dateTime += _data[1].ToString("D2");
                        dateTime += "-";
                        dateTime += _data[2].ToString("D2");
                        dateTime += " ";
                        dateTime += _data[3].ToString("D2");
                        dateTime += ":";
                        dateTime += _data[4].ToString("D2");
                        dateTime += ":";
                        dateTime += _data[5].ToString("D2");
                        BmsInstance.BMSTime = dateTime;
                        // The clock read is confirmed with a one-second ShowSuccess.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement for parameter step 1. ReadStatu advances to the Writing
                // label whatever the return code is.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {

                            Task.Factory.StartNew(() =>
                            {
                                // ShowExecuting is cleared inside the task before ShowErr is
                                // raised, so the busy state ends when an error is shown. On
                                // success, these step branches leave ShowExecuting as it is.
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step labels belong to the command code, not to the order in which codes
                        // appear here; 0xD4 shows 4/15 while 0xD6 shows 3/15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read reply for step 1, decoded into FormCfg1[0]. 0xD3, 0xD5 and 0xD7 share this
                // layout: enable byte, then warning, protection and recovery values as big-endian
                // 16-bit numbers, then a delay byte. Values are parsed even when the return code
                // is nonzero.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // Any nonzero enable byte means enabled.
                        BmsInstance.FormCfg1[0].IsEnable = _data[_off++] != 0x00;

                        // Thousandths become a three-decimal string: bytes 0E 10 are 3600 and give
                        // the text 3.600.
                        ushort _SOV_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)_SOV_Warn / 1000, 3).ToString("F3"));
                        ushort _SOV_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)_SOV_Protect / 1000, 3).ToString("F3"));
                        ushort _SOV_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)_SOV_Recovery / 1000, 3).ToString("F3"));
                        byte _delay = _data[_off++];
                        // The delay byte is multiplied by 100 and passed as text, so 30 becomes
                        // "3000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2, handled like 0xD0.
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
                    }
                    break;
                // Read reply for step 2, decoded into FormCfg1[1] with the same layout and scaling
                // as 0xD1.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // The same offsets as in 0xD1 are used here; only the target index
                        // differs.
                        BmsInstance.FormCfg1[1].IsEnable = _data[_off++] != 0x00;

                        ushort _SOV_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)_SOV_Warn / 1000, 3).ToString("F3"));
                        ushort _SOV_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)_SOV_Protect / 1000, 3).ToString("F3"));
                        ushort _SOV_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)_SOV_Recovery / 1000, 3).ToString("F3"));
                        byte _delay = _data[_off++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 4.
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
                    }
                    break;
                // Read reply labelled step 4, decoded into FormCfg1[2] with the 0xD1 layout.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // Enable, three thousandths values and a delay times 100, exactly as in
                        // 0xD1.
                        BmsInstance.FormCfg1[2].IsEnable = _data[_off++] != 0x00;

                        ushort _SOV_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)_SOV_Warn / 1000, 3).ToString("F3"));
                        ushort _SOV_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)_SOV_Protect / 1000, 3).ToString("F3"));
                        ushort _SOV_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)_SOV_Recovery / 1000, 3).ToString("F3"));
                        byte _delay = _data[_off++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 3.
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
                    }
                    break;
                // Read reply labelled step 3, decoded into FormCfg1[3] with the 0xD1 layout.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // FormCfg1[3] is the last of the four slots filled by the 0xD1-style
                        // replies.
                        BmsInstance.FormCfg1[3].IsEnable = _data[_off++] != 0x00;

                        ushort _SOV_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)_SOV_Warn / 1000, 3).ToString("F3"));
                        ushort _SOV_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)_SOV_Protect / 1000, 3).ToString("F3"));
                        ushort _SOV_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)_SOV_Recovery / 1000, 3).ToString("F3"));
                        byte _delay = _data[_off++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_delay * 100).ToString());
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
                    }
                    break;
                // Read reply for step 5, decoded into BmsCfgs[0].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // BmsCfgs[0] takes an enable byte, then protection and recovery as raw
                        // 16-bit values passed to SetValue without scaling.
                        BmsInstance.BmsCfgs[0].IsEnable = _data[_off++] != 0x00;
                        ushort TOV_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(TOV_Protect);
                        ushort TOV_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(TOV_Recovery);
                        byte _off1 = _data[_off++];
                        // The delay byte is multiplied by 100, so 5 gives 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(_off1 * 100);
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
                    }
                    break;
                // Read reply for step 6, decoded into BmsCfgs[2], Configs[0] to Configs[2].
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
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _data[_off++] != 0x00;
                        // Both values are read as signed 16-bit and stored as magnitudes: FF 38 is
                        // -200 and is stored as 200.
                        short _OCD_DIS = (short)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(_OCD_DIS));
                        short _OCD_SHORT_DIS = (short)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(_OCD_SHORT_DIS));
                        byte _delay = _data[_off++];
                        // The delay byte is multiplied by 100, as in 0xD9.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_delay * 100);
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
                    }
                    break;
                // Read reply for step 9: two temperature groups in one frame, filling FormCfg2[0]
                // and FormCfg2[2].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        BmsInstance.FormCfg2[0].IsEnable = _data[_off++] != 0x00;

                        ushort _DOT_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        // Temperatures are computed as raw / 10, rounded to two decimals, minus
                        // 273, and formatted with two decimals; a raw 3231 gives 323.1 - 273 =
                        // 50.10.
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((double)_DOT_Warn / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((double)_DOT_Protect / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((double)_DOT_Recovery / 10, 2) - 273)).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own: it copies the flag just read
                        // for FormCfg2[0], and its three values follow immediately.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        ushort _DOT_Warn1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((((Math.Round((double)_DOT_Warn1 / 10, 2)) - 273)).ToString("F2"));
                        ushort _DOT_Protect1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((((Math.Round((double)_DOT_Protect1 / 10, 2)) - 273)).ToString("F2"));
                        ushort _DOT_Recovery1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((((Math.Round((double)_DOT_Recovery1 / 10, 2)) - 273)).ToString("F2"));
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
                    }
                    break;
                // Read reply for step 10, with the same two-group layout as 0xDD, filling
                // FormCfg2[1] and FormCfg2[3].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // The single enable byte applies to both groups of this frame.
                        BmsInstance.FormCfg2[1].IsEnable = _data[_off++] != 0x00;

                        ushort _DOT_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((double)_DOT_Warn / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((double)_DOT_Protect / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((double)_DOT_Recovery / 10, 2) - 273)).ToString("F2"));

                        // FormCfg2[3] takes its enable flag from FormCfg2[1], just as FormCfg2[2]
                        // does from FormCfg2[0] in 0xDD.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        ushort _DOT_Warn1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((((Math.Round((double)_DOT_Warn1 / 10, 2)) - 273)).ToString("F2"));
                        ushort _DOT_Protect1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((((Math.Round((double)_DOT_Protect1 / 10, 2)) - 273)).ToString("F2"));
                        ushort _DOT_Recovery1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((((Math.Round((double)_DOT_Recovery1 / 10, 2)) - 273)).ToString("F2"));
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
                    }
                    break;
                // Read reply for step 7. It has no enable byte and continues BmsCfgs[2] after the
                // three values set by 0xDB.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;

                        // The signed 16-bit value is stored as a magnitude in Configs[3], as in
                        // 0xDB.
                        short OCD_SHORT_DIS_Delay = (short)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(OCD_SHORT_DIS_Delay));
                        byte _off2 = _data[_off++];
                        // This byte is multiplied by 25, so 8 gives 200.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_off2 * 25);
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
                    }
                    break;
                // Read reply for step 11: one byte times 25 goes to BmsCfgs[2].Configs[5].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // Only the first byte is read; any further payload bytes are ignored.
                        byte _delay = _data[_off];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_delay * 25);
                    }
                    break;
                // Write acknowledgement for step 13.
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
                    }
                    break;
                // Read reply for step 13, decoded into BmsCfgs[3], Configs[2] and Configs[3].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // The first value is in thousandths: 3450 gives 3.45.
                        ushort SOV_Charge_Equal = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(SOV_Charge_Equal / 1000.0);
                        ushort SOV_Bleeding_Threshold = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        // The second value is passed raw, without the /1000 applied to the first.
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(SOV_Bleeding_Threshold);
                    }
                    break;
                // Write acknowledgement for step 12.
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
                // Read reply for step 12, decoded into BmsCfgs[3], Configs[0] and Configs[1].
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
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // As in 0xA0, the first value is scaled by /1000 and the second is stored
                        // raw.
                        ushort SOV_BOV_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)SOV_BOV_Protect / 1000.0);
                        ushort SOV_BOV_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(SOV_BOV_Recovery);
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
                    }
                    break;
                // Read reply for step 8, decoded into BmsCfgs[1]: a value in thousandths, a raw
                // value and a delay byte.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        ushort SOV_MOS_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)SOV_MOS_Protect / 1000.0);
                        ushort SOV_MOS_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(SOV_MOS_Recovery);
                        byte _delay = _data[_off++];
                        // This delay byte is stored unscaled, unlike the ×100 and ×25 delays in
                        // the other read replies.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(_delay);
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
                    }
                    break;
                // Read reply for step 14: a single temperature group in the 0xDD format, filling
                // FormCfg2[4].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // An enable byte followed by warning, protection and recovery values, each
                        // converted with /10 - 273.
                        BmsInstance.FormCfg2[4].IsEnable = _data[_off++] != 0x00;

                        ushort _DOT_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((double)_DOT_Warn / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((double)_DOT_Protect / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((double)_DOT_Recovery / 10, 2) - 273)).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. ShowExecuting is cleared whatever the return code,
                // and ReadStatu is emptied instead of getting a step label.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Clearing the busy state here, outside the task, ends the exchange even
                        // on success.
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
                    break;
                // Final read reply: two temperature groups, filling FormCfg2[6] first and then
                // FormCfg2[5].
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is cleared before the code is checked, so the error task
                        // below only has to raise ShowErr.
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
                        byte[] _data = _rpack.Bytes;

                        int _off = 0;

                        // The enable byte is stored on FormCfg2[6], and FormCfg2[5] then copies
                        // it.
                        BmsInstance.FormCfg2[6].IsEnable = _data[_off++] != 0x00;

                        ushort _DOT_Warn = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((double)_DOT_Warn / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Protect = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((double)_DOT_Protect / 10, 2) - 273)).ToString("F2"));
                        ushort _DOT_Recovery = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((double)_DOT_Recovery / 10, 2) - 273)).ToString("F2"));

                        // FormCfg2[5] shares the enable flag, and its three values follow those of
                        // FormCfg2[6] in the payload.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        ushort _DOT_Warn1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((((Math.Round((double)_DOT_Warn1 / 10, 2)) - 273)).ToString("F2"));
                        ushort _DOT_Protect1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((((Math.Round((double)_DOT_Protect1 / 10, 2)) - 273)).ToString("F2"));
                        ushort _DOT_Recovery1 = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((((Math.Round((double)_DOT_Recovery1 / 10, 2)) - 273)).ToString("F2"));
                    }
                    break;
                // 0xA6 reply: three big-endian 32-bit values, each multiplied by 10, go to
                // SystemCfgs[5]. SetValue is assigned here as a property rather than called as a
                // method.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // The shifts are done in int, so a top byte of 0x80 or more makes the
                        // value negative before it is widened to double.
                        double value1 = ((_data[_off++] << 24) + (_data[_off++] << 16) + (_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value1 * 10.0;
                        double value2 = ((_data[_off++] << 24) + (_data[_off++] << 16) + (_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10.0;
                        double value3 = ((_data[_off++] << 24) + (_data[_off++] << 16) + (_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10.0;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xED reply: one big-endian 16-bit value goes to SystemCfgs[3].Configs[0],
                // confirmed with ShowSuccess and no check of the return code.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // Bytes 01 F4 give 500.
                        ushort value = (ushort)((_data[_off++] << 8) + _data[_off++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xEB reply: the current CAN protocol, RS485 protocol and mode.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        // Only a payload of exactly three bytes is accepted, in the order CAN,
                        // RS485, mode.
                        if (_data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _data[_off++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _data[_off++];
                            BmsInstance.ProtocolSetting.Mode = _data[_off++];
                        }
                        else
                        {
                            // Any other length sets all three to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // 0x60 reply: the protocol catalogue. It holds a count byte and that many serial
                // bytes for CAN, then the same for RS485. For 2, 5, 7, 1, 3, the CAN list gets 5
                // and 7 and the RS485 list gets 3.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        byte cancount = _data[_off++];
                        BmsInstance.CANProtocolNumber = cancount;
                        for(var i = 0; i < cancount; i++)
                        {
                            // Entries are appended and the lists are not cleared here, so a
                            // repeated 0x60 reply adds the same serials again.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_data[_off++]));
                        }
                        byte rscount = _data[_off++];
                        BmsInstance.RS485ProtocolNumber = rscount;

                        for (var i = 0; i < rscount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_data[_off++]));
                        }
                    }
                    break;
                // 0x61 reply: display names for entries already listed by 0x60.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;
                        int _off = 0;
                        byte mode = _data[_off++];
                        // The PACKCOMMAND bytes steer decoding. Byte 0 equal to 0x00 selects ASCII
                        // names. Byte 1 equal to 0x01 selects the RS485 list, and any other value
                        // selects the CAN list. Byte 2 is the entry count the reply must carry.
                        var isAscii = _rpack.PACKCOMMAND[0] == 0x00;
                        // When the count byte differs from PACKCOMMAND[2], the reply is ignored
                        // and no name changes.
                        if (mode == _rpack.PACKCOMMAND[2])
                        {
                            var target = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (var i = 0; i < mode; i++)
                            {
                                // Each entry is a key byte followed by a NUL-terminated name. The
                                // NUL is consumed, and a name that runs to the end of the payload
                                // simply ends there. For 5, 'A', 'B', 0, 7, 'C', 0 with a count of
                                // 2, serial 5 becomes "AB" and serial 7 becomes "C".
                                var keyID = _data[_off++];
                                var value = "";
                                if (isAscii)
                                {
                                    // ASCII names are built one character at a time until a NUL or
                                    // the end of the payload.
                                    while (_off < _data.Length)
                                    {
                                        string tmp = System.Text.Encoding.ASCII.GetString(_data, _off++, 1);
                                        if (tmp == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            value += tmp;
                                        }
                                    }
                                }
                                else
                                {
                                    var tmpLst = new List<byte>();
                                    while (_off < _data.Length)
                                    {
                                        var tmp = _data[_off++];
                                        if (tmp == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            tmpLst.Add(tmp);
                                        }
                                    }
                                    // Non-ASCII names are sniffed by their first byte. A hex form
                                    // that starts with E means the first byte lies in 0xE0 to
                                    // 0xEF, and the name is decoded as UTF-8. Anything else is
                                    // decoded as GB2312.
                                    var str = BitConverter.ToString(tmpLst.ToArray()).Replace("-", "");
                                    if (str.StartsWith("E"))
                                    {
                                        value = Encoding.UTF8.GetString(tmpLst.ToArray());
                                    }
                                    else
                                    {
                                        value = Encoding.GetEncoding("GB2312").GetString(tmpLst.ToArray());
                                    }
                                }

                                // Names are matched by serial. A key with no entry from 0x60 is
                                // skipped, and a key repeated within one reply keeps the last
                                // name.
                                var protocolUpdate = target.FirstOrDefault(n => n.ProtocolSerial == keyID);
                                if (protocolUpdate != null)
                                {
                                    protocolUpdate.ProtocolName = value;
                                }
                                
                            }

                        }
                    }
                    break;
                // 0x62 reply: the default CAN and RS485 protocols, given as serials and turned
                // into list positions.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] _data = _rpack.Bytes;
                        // Exactly two bytes are expected, CAN first. For a CAN list of 5, 7, a
                        // default of 7 sets CanProtocol to 1. A serial that is not in the list
                        // leaves that setting unchanged.
                        if (_data.Length == 2)
                        {
                            int _off = 0;
                            var candefault = _data[_off++];
                            for(var i = 0; i < (BmsInstance.CANProtocolList).Count(); i++)
                            {
                                if(BmsInstance.CANProtocolList[i].ProtocolSerial == candefault)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            var rs485default = _data[_off++];
                            for (var i = 0; i < (BmsInstance.RS485ProtocolList).Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485default)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths of this reply, while 0xEB sets it
                            // from the payload or to -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any other length marks both protocol positions as -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                // 0x64 reply: the communication module's status and names. Like 0x66, 0x67 and
                // 0x80, it resets the TaskManager counters instead of calling RestoreStatus.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The counter index comes from SerialConnectViewModel.SelectPack, as in
                        // 0x90.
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
                            byte[] _data = _rpack.Bytes;
                            int _off = 0;
                            // A first byte of 1 means the module data follows. The else-if
                            // tests the same first byte for the unsupported value.
                            if (_data[_off++] == 0x01)
                            {
                                // Status codes 0 to 4 map to resource strings; any other value
                                // shows the literal text Unknown.
                                byte status = _data[_off++];
                                switch ((int)status)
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

                                // Six bytes are shown as twelve uppercase hex digits, with the
                                // dashes that BitConverter inserts removed.
                                byte[] Macdata = new byte[6];
                                Array.Copy(_rpack.Bytes, _off, Macdata, 0, 6);
                                string MACAddress = BitConverter.ToString(Macdata).Replace("-","");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = MACAddress;
                                _off += 6;
                                // The names that follow are length-prefixed: a length byte, then
                                // that many ASCII bytes, with NULs removed and the ends trimmed. A
                                // length of 0 gives an empty name.
                                var _BLUECfg = _data[_off++];
                                var _bluename = Encoding.ASCII.GetString(_rpack.Bytes, _off, _BLUECfg).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = _bluename;
                                _off += _BLUECfg;
                                var _WIFICfg = _data[_off++];
                                var _wifiname = Encoding.ASCII.GetString(_rpack.Bytes, _off, _WIFICfg).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = _wifiname;
                                _off += _WIFICfg;
                                // This field is a single byte shown as its decimal value, not a
                                // length-prefixed string.
                                var _UUIDCfg = _data[_off++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = _UUIDCfg.ToString();
                                var COMCfg = _data[_off++];
                                var _comname = Encoding.ASCII.GetString(_rpack.Bytes, _off, COMCfg).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = _comname;
                                _off += COMCfg;
                                var CANCfg = _data[_off++];
                                // The CAN name drops every space, whereas the other names only
                                // have their ends trimmed.
                                var _canname = Encoding.ASCII.GetString(_rpack.Bytes, _off, CANCfg).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = _canname;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_data[0] == 0x00)
                            {
                                // A first byte of 0 shows ShowUnSup for two seconds instead of an
                                // error.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                // Any first byte other than 0 or 1 flashes ShowErr.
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
                // 0x66 reply: it uses the same header as 0x64. A first byte of 1 is followed by
                // one length-prefixed ASCII string, which is written to SystemCfgs[9].Configs[0]
                // with NULs and spaces removed.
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
                            byte[] _data = _rpack.Bytes;
                            int _off = 0;
                            // As in 0x64, 0 means unsupported and any value other than 0 or 1
                            // means error.
                            if (_data[_off++] == 0x01)
                            {
                                var _UUIDCfg = _data[_off++];
                                var _contact = Encoding.ASCII.GetString(_rpack.Bytes, _off, _UUIDCfg).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = _contact;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_data[0] == 0x00)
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
                // 0x67 reply: fields are read at fixed positions, with no length checks.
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
                            byte[] _data = _rpack.Bytes;
                            // Byte 5 is the status: 0 success, 1 unsupported, anything else error.
                            // Bytes 3 and 4 form a big-endian type code, so 0F 04 gives 0xF04.
                            if (_data[5] == 0x00)
                            {
                                var type = (_data[3] << 8) + _data[4];
                                switch (type)
                                {
                                    case 0xF03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0xF04:
                                        // A positive byte 8 is shown with the suffix " dbm*(-1)",
                                        // so 65 becomes "65 dbm*(-1)". Zero writes an error text
                                        // built from two resource strings and flashes ShowErr.
                                        if (_data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _data[8].ToString() + " dbm*(-1)";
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
                                    // Type 0xF05 is handled like 0xF04 but writes to
                                    // SystemCfgs[11] and uses the SSID resource in its error text.
                                    case 0xF05:
                                        if (_data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _data[8].ToString() + " dbm*(-1)";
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
                                    // An unknown type code with a success status is still reported
                                    // as an error.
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
                            else if (_data[5] == 0x01)
                            {
                                // Status 1 shows ShowUnSup for two seconds.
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
                // 0x80 reply: microcontroller clock source, health and operating time.
                case 0x80:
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
                            byte[] _data = _rpack.Bytes;
                            int _off = 0;
                            // Byte 0 selects the clock text (0 external, otherwise internal), and
                            // byte 1 selects the health text (0 normal, otherwise abnormal).
                            BmsInstance.MCUFreqClockType = (_data[_off++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = (_data[_off++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            // Bytes 2 and 3 form a big-endian 16-bit operating time shown as a
                            // decimal string; 01 2C gives "300".
                            ushort InternalMCUOperatingTime= (ushort)((_data[_off++] << 8) + _data[_off++]);
                            BmsInstance.InternalMCUOperatingTime = (InternalMCUOperatingTime).ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // 0xFF reply: it is judged only when the return code is zero. Every other case
                // calls RestoreStatus and shows nothing.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] _data = _rpack.Bytes;
                            // Only payloads longer than 25 bytes whose first byte is 0xE5 are
                            // checked. Shorter or differently starting payloads show neither
                            // success nor error.
                            if (_data.Length > 25 && _data[0] == 0xE5)
                            {
                                byte[] expectedPrefix = new byte[]
                                    {
                                        0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5,
                                        0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80,
                                        0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                    };
                                // Take(25) with SequenceEqual compares byte by byte over exactly
                                // the prefix length. A match flashes ShowSuccess, anything else
                                // flashes ShowErr, and bytes after the 25th are not checked.
                                bool startsWithExpected = _data.Take(25).SequenceEqual(expectedPrefix);
                                if (startsWithExpected)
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
                // Any other command is treated as a plain acknowledgement. A nonzero return code
                // flashes ShowErr for two seconds and zero flashes ShowSuccess for one second.
                // RestoreStatus is called on both paths, and a null payload shows nothing.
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
