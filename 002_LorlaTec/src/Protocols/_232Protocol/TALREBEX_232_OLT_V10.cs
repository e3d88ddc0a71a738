/*
 * Decodes reply frames from a battery management device over serial and writes the results into
 * the BmsInstance model. AnalyseData switches on the command byte: live pack data (0x42), alarm
 * and state bits (0x44), version and information strings, stored board records, device time, a run
 * of threshold write and read replies numbered out of 15, and protocol lists and names. Many
 * branches reset the TaskManager counters for the pack chosen in SerialConnectViewModel and set
 * Analysed. Many also flash ShowSuccess or ShowErr from a background task. View-bound collections
 * change on the UI dispatcher, and 0x44 alarms attach to the lists that 0x42 builds.
 */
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
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_OLT_V10 : RS232Protocal
    {
        /// <summary>
        /// Runs the base initialization first and then turns ShowSoldershts on, so this value
        /// stands after any setting made by the base. The pack-state view then exposes the
        /// Soldershts flags that the 0x44 branch fills in.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowSoldershts = true;
        }

        /// <summary>
        /// 协议解析
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Dispatches on the reply's command byte. Every case except 0x63 does nothing when
            // Bytes is null. Cases that read fixed offsets require the payload to hold every field
            // they read, and only 0x44 and 0xA1 wrap their parsing in try/catch. TaskManager
            // arrays are indexed by SerialConnectViewModel.SelectPack as it stands, while
            // MonitoringData and the per-pack state arrays use BmsInstance.SelectPack - 1.
            switch (_rpack.cmd)
            {
                // 0x63 reply: num carries the device's result and Bytes is not read. A value of 9
                // raises an error notice. Any other value, including 0, is treated as success and
                // flashes ShowSuccess for one second. RestoreStatus runs in both branches before
                // the feedback.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice creates UI, so it goes through the dispatcher.
                        // CheckBeginInvokeOnUI runs the action inline when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The message joins the Toggle and Fault resource strings, and the
                            // caption uses the SoftwareSetting string.
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised, held for one second and lowered on a thread-pool
                        // task, so the Sleep does not block the thread that parses frames. Every
                        // success flash below works this way, and error flashes use the same
                        // pattern with a two-second hold.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0x00 reply: accepted only when the payload is exactly 20 bytes. Any other length
                // is ignored without logging, counting an error or calling RestoreStatus.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The 20 bytes are read as ASCII, and every NUL and space is removed, not
                        // just trailing padding. "AB 12\0\0" therefore becomes "AB12".
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // 0x90 reply: the payload must hold at least one byte, because its first byte is
                // passed to InitPACKS.
                case 0x90://分包数据
                    if (_rpack.Bytes != null)
                    {
                        //PackNum
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // This clears only the communication counter and sets Analysed.
                        // TimeOutTimes for the pack keeps its value, unlike most other replies.
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                // 0x42 reply: live analog data for one pack. PACKAnalog parses Bytes with the
                // address and InfoLen. Only packs[0] is used afterwards, and its values are stored
                // in the MonitoringData slot of BmsInstance.SelectPack.
                case 0x42://42指令分包数据
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, (ushort)_rpack.InfoLen);
                        //数据解析如果不成功则丢包
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // CurrentAdr is set before the plausibility check, so a frame rejected
                            // below still updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;//当前解析包的地址
                            //通过总压和单体数求和判断合理性
                            double cellVoltageSum = 0;
                            // Sums the cell voltages in the same raw units as PackAllVoltage so
                            // the two can be compared.
                            foreach (var voltage in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                cellVoltageSum += voltage;
                            }
                            // Rejects the frame when the cell sum falls outside ±20% of the
                            // reported total. With PackAllVoltage 52000, the sum must lie in
                            // 41600..62400, so a sum of 40000 is dropped. A reported total of 0
                            // passes only when the cells also sum to 0.
                            if (cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                // The log line is written only when SysConfig.Log is on, but
                                // errIndex is incremented either way. The return skips every later
                                // update, including the TaskManager counters, so a rejected frame
                                // does not count as an answer.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            #region 统一更新数据显示
                            // Raw values are scaled for display: the total voltage is divided by
                            // 1000 (52000 becomes 52.0) and the current by 100 (1250 becomes
                            // 12.5). SOH, SOC, cycle count and both capacities are copied
                            // unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack total and the pack current.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                            // Cell-level data is rebuilt only when the reply reports cells. With
                            // BatteryNum 0, the previous list, extremes and voltage difference all
                            // stay as they were.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is bound to the view, so it is cleared and
                                // refilled on the UI thread. The extremes below are computed at
                                // once from packAnalog, so they can be set before the queued list
                                // refresh has run.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's Alarm and IsBalanced
                                    // values are copied out first. Those values come from 0x44
                                    // replies, so this stops the rebuild from blanking them until
                                    // the next 0x44 arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var oldBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                            oldBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Exactly BatteryNum entries are added, numbered from 1.
                                        // The voltage array must therefore hold at least
                                        // BatteryNum values.
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused by position only when the new
                                            // cell count is not larger than the old list. With 16
                                            // old entries, 16 or 12 new cells keep their flags,
                                            // but 18 new cells all reset to alarm 0 and not
                                            // balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(packAnalog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0), packAnalog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // First build: each cell gets only its number and
                                            // voltage, so Alarm and IsBalanced take the
                                            // SingleBatteryVoltage defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min run over every element of SingleBatteryVoltages, not
                                // just the first BatteryNum entries that were added to the list.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // IndexOf finds the first cell holding the extreme, and +1 makes
                                // the result 1-based. For voltages {3300, 3350, 3350}, the max of
                                // 3350 is reported at cell 2, so ties report the lowest cell
                                // number.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference is taken from the stored properties: 3350 and
                                // 3300 give 50 in raw cell units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // The temperature list is rebuilt in the same way, with the last two
                            // probes given special labels. For TemperatureNum 6, entries 0–3
                            // become TemperatureHeader1..4, entry 4 uses MOSTemperatureHeader and
                            // entry 5 uses ENVTemperatureHeader. With TemperatureNum 1, the only
                            // probe is labelled ENV.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {

                                        // Unlike the cell list, old temperature alarms are kept
                                        // for every index that existed before. Growing from 4 to 6
                                        // probes keeps the first four alarms and gives the two new
                                        // entries 0.
                                        var oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // Indexes below TemperatureNum - 2 are numbered
                                            // probes, and the two remaining indexes are matched
                                            // exactly, so every index in the loop gets one entry.
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw reading has 2730 subtracted, is scaled by
                                                // 0.1 and rounded to one decimal. 2980 becomes 25.0
                                                // and 2700 becomes -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // The second-to-last probe uses the MOS label
                                                // without a number, with the same conversion and
                                                // alarm carry-over.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                // The last probe uses the ENV label, with the same
                                                // conversion and alarm carry-over.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First build: same labelling and conversion, but alarms
                                        // are left at the TemperatureInfo default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });

                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry only
                            // after its fields have been updated.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Only a frame that passes both checks clears the pack's communication
                            // and timeout counters and sets Analysed. Rejected frames leave these
                            // untouched and raise errIndex instead.
                            BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                            #endregion
                        }
                        else
                        {
                            // Reached when the parser leaves packs[0] null. The frame is dropped
                            // and errIndex is incremented, and the log line is written only when
                            // SysConfig.Log is on.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;

                        }
                    }
                    break;
                // 0x44 reply: alarms, balance flags and state bits for the selected pack. Any
                // exception raised while parsing or applying is caught, logged if logging is
                // enabled and counted in errIndex, so it does not leave AnalyseData.
                case 0x44://44指令分包数据
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, (ushort)(_rpack.InfoLen));
                            // VAlarm takes the pack total-voltage alarm. BalancedStatus2Array
                            // unpacks the two equalisation bytes into one flag per cell, indexed
                            // like SingleBatteries.
                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                //解析电压总告警
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                //解析电压均衡状态
                                var balances = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms and balance flags are applied only when the
                                // alarm array length equals the current cell list count, which
                                // 0x42 builds. Before the first 0x42, or while the counts differ,
                                // this step is skipped. The balance array must have at least as
                                // many entries as there are cells.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                    }
                                // Temperature alarms follow the same count-matching rule against
                                // the Temperatures list. Alarm order must therefore match the
                                // order 0x42 builds: numbered probes, then MOS, then ENV.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                //protect state
                                BmsInstance.PackStates.FullyCharge = ((packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80);
                                // Each state is a single-bit test. With InstructionsStates 0x86,
                                // charge MOS (0x02), discharge MOS (0x04) and heater (0x80) read
                                // true, while Limit (0x01) and ACin (0x20) read false. FullyCharge
                                // above comes from bit 0x80 of ProtectStates2.
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                //指令状态
                                BmsInstance.PackStates.ACin = ((packAlarms.packs[0].InstructionsStates & 0x20) == 0x20);
                                BmsInstance.PackStates.Limit = ((packAlarms.packs[0].InstructionsStates & 0x01) == 0x01);

                                // The Soldershts bits are inverted, so a set bit means false.
                                // ProtectStates3 0x05 gives Soldershts1 false, Soldershts2 true,
                                // the Soldershts1 enable false and the Soldershts2 enable true.
                                BmsInstance.PackStates.Soldershts2 = !((packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02);
                                BmsInstance.PackStates.Soldershts1 = !((packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01);
                                BmsInstance.PackStates.UpdateSoldershts2Enable(!((packAlarms.packs[0].ProtectStates3 & 0x08) == 0x08));
                                BmsInstance.PackStates.UpdateSoldershts1Enable(!((packAlarms.packs[0].ProtectStates3 & 0x04) == 0x04));
                                // Charge and discharge direction come from the sign of
                                // SelectCurrent stored by the latest 0x42 reply, not from this
                                // frame. A current of exactly 0 sets both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                //控制状态
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                // The LED alarm (0x20) and limit (0x10) enables are inverted bits
                                // of ControlStates, while the beep enable (0x01) is read directly.
                                // ControlStates 0x30 therefore disables LED alarm and limit, and
                                // beep is off because bit 0x01 is clear.
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                //更新告警字符
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                // Fault, protection and warning texts are stored per pack at
                                // SelectPack - 1, and the protection text also uses
                                // InstructionsStates. The Current* properties are then set to the
                                // selected pack's texts.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus acts as a one-shot latch. The first 0x44 after it
                                // is set writes the inverted ControlStates bit 0x08 into the
                                // 0x99_0809 system config entry and clears the latch. Later
                                // replies leave that entry alone until DefaultStatus is set again.
                                if (DefaultStatus == true)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only after a successful parse. This branch
                                // does not reset the TaskManager communication or timeout
                                // counters.
                                GlobalMaster.RestoreStatus();

                            }
                            else
                            {
                                // Reached when the parser yields no first pack. The frame is
                                // dropped and counted in errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log line, which is written
                            // only when logging is on.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;

                        }
                    }
                    break;
                // 0xC1 reply: the software version string.
                case 0xC1://软件版本
                    if (_rpack.Bytes != null)
                    {
                        // Counters are reset before the string is read. The payload must hold at
                        // least 20 bytes, and anything beyond byte 20 is ignored.
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // NULs and spaces anywhere in the 20 bytes are stripped, as in the 0x00
                        // reply.
                        string SoftwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = SoftwareVersion;

                    }
                    break;
                case 0xC6://PACE软件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // 0xC6 layout: the last 10 bytes are the hardware version and everything
                        // before them is the software version. A 30-byte payload splits into bytes
                        // 0–19 and 20–29. The payload must hold at least 10 bytes.
                        int versionLen = _rpack.Bytes.Length - 10;
                        string PACESoftwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = PACESoftwareVersion;
                        string hardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, versionLen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;

                    }
                    break;
                case 0xC2://系统信息-BMS信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // len = InfoLen / 2 characters are taken from the payload. InfoLen 80
                        // gives 40, so characters 0–19 form bmsInfo and 20–39 form packInfo. With
                        // len of 20 or less, no pack part exists and PACKInfo keeps its previous
                        // value.
                        int len = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packInfoLength = len - 20;
                        string packInfo = string.Empty;
                        string bmsInfo = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken from the ASCII decoding of the whole
                                // payload, so len must not exceed the payload length.
                                string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                // packInfoLength is len - 20, so every index from 20 up to len - 1
                                // is collected.
                                if (i - 20<packInfoLength)
                                {
                                    string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }


                            }
                        }

                        // NULs and spaces are removed only after collection, so a name with inner
                        // spaces is stored without them.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo == true)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // 0xA1 reply: one stored board record per frame. A null payload clears
                // IsReadBoardRecords, which ends reading, and so does an exception during parsing.
                case 0xA1://读取板载记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // An empty payload marks the end of the records. Reading stops and the
                        // method returns after the counters have been reset.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // PackNo is fixed at 1, and Index is one more than the number of rows
                            // in BoardData when this frame is parsed.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int offset = 0;
                            string strDT = string.Empty;
                            // Date and time take six bytes, and the year is stored as an offset
                            // from 2000. No field is zero-padded, unlike the 0xB1 reply, so a
                            // month byte of 3 yields "3", not "03".
                            strDT += (_rpack.Bytes[offset++] + 2000).ToString();
                            strDT += "-";
                            strDT += _rpack.Bytes[offset++].ToString();
                            strDT += "-";
                            strDT += _rpack.Bytes[offset++].ToString();
                            strDT += " ";
                            strDT += _rpack.Bytes[offset++].ToString();
                            strDT += ":";
                            strDT += _rpack.Bytes[offset++].ToString();
                            strDT += ":";
                            strDT += _rpack.Bytes[offset++].ToString();
                            data.DataTime = strDT;
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体电压
                            int cellNum = _rpack.Bytes[offset++];
                            for (int i = 0; i < cellNum; i++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                            }
                            //温度
                            int tempNum = _rpack.Bytes[offset++];
                            for (int i = 0; i < tempNum; i++)
                            {
                                double temperature = ((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / 10.0;
                                data.Temperatures.Add(temperature);
                            }
                            // The current is read as a signed 16-bit value and divided by 100, so
                            // 0xFF 0x38 (-200) gives -2.0. The total voltage is unsigned and
                            // divided by 1000, and both capacities are multiplied by 10.
                            data.Current = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
                            data.TotalVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
                            data.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            data.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            // SOC is remaining capacity over full capacity as a percentage,
                            // rounded to a whole number and then clamped to 0..100.
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow in fixed order. The instructions byte is
                            // optional and stays 0 when the payload ends after the fifth. A record
                            // with n cells and m probes needs 21 + 2n + 2m bytes, or one more with
                            // the instructions byte.
                            byte protectStates1 = _rpack.Bytes[offset++];
                            byte protectStates2 = _rpack.Bytes[offset++];
                            byte errStates = _rpack.Bytes[offset++];
                            byte alarmStates1 = _rpack.Bytes[offset++];
                            byte alarmStates2 = _rpack.Bytes[offset++];
                            byte instructionsStates = 0;
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                instructionsStates = _rpack.Bytes[offset++];
                            }
                            // With zero cells, Max on the empty list throws, and the catch below
                            // then ends reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // A record holds only one fault byte, so 0 is passed as the second
                            // fault byte.
                            data.ErrMsg = GetFaultStr(errStates, 0);
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                            // Columns are requested with this record's cell and probe counts while
                            // isGenedSaveRecordsCloumn is false. This method does not set that
                            // flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is view-bound, so the row is added and ScrollLast1 is sent
                            // on the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception, including a payload shorter than its own counts
                            // require, stops further reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // 0xB1 reply: the device clock.
                case 0xB1://校准时间
                    if (_rpack.Bytes != null)
                    {
                        
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        string strDT = string.Empty;
                        // Six bytes are read: the year byte plus 2000, then month, day, hour,
                        // minute and second, each zero-padded to two digits. The payload must hold
                        // six bytes, and a success flash follows.
                        strDT += (_rpack.Bytes[0] + 2000).ToString();
                        strDT += "-";
                        strDT += _rpack.Bytes[1].ToString("D2");
                        strDT += "-";
                        strDT += _rpack.Bytes[2].ToString("D2");
                        strDT += " ";
                        strDT += _rpack.Bytes[3].ToString("D2");
                        strDT += ":";
                        strDT += _rpack.Bytes[4].ToString("D2");
                        strDT += ":";
                        strDT += _rpack.Bytes[5].ToString("D2");
                        //更新
                        BmsInstance.BMSTime = strDT;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Threshold write acknowledgement.
                case 0xD0://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        // Counters for the selected pack are reset before num is checked, so an
                        // error reply still counts as an answer.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A nonzero num clears ShowExecuting and flashes ShowErr for two seconds.
                        // ReadStatu still advances below either way.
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
                        // Threshold replies come in write/read pairs, and each pair sets a
                        // progress step out of 15. The steps are D0/D1 1, D2/D3 2, D6/D7 3, D4/D5
                        // 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11,
                        // B5/B6 12, A8/A0 13 and E0/E1 14. E6 and E7 clear the text.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // 0xD1 layout, eight bytes: an enable byte (nonzero means enabled), then
                        // warning, protect and recovery as 16-bit values divided by 1000 and shown
                        // with three decimals, then a delay byte multiplied by 100. Bytes 01 0E10
                        // 0ED8 0E42 14 give enabled, 3.600, 3.800, 3.650 and 2000.
                        int offset = 0;
                        BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        // C# evaluates operands left to right, so the first offset++ reads the
                        // high byte and the second reads the low byte.
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xD3://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xD3 uses the same eight-byte layout for FormCfg1 entry 1.
                        BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xD5://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xD5 uses the same eight-byte layout for FormCfg1 entry 2.
                        BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xD7://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xD7 uses the same eight-byte layout for FormCfg1 entry 3.
                        BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xD9://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xD9 layout, six bytes: an enable byte, then warning and protect passed
                        // raw to BmsCfgs[0] entries 0 and 1, then the delay byte multiplied by 100
                        // into entry 2. Unlike FormCfg1, nothing is divided by 1000 here.
                        BmsInstance.BmsCfgs[0].IsEnable= (_rpack.Bytes[offset++] != 0x00);
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDA://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xDB://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xDB reinterprets both 16-bit values as signed and makes them positive
                        // before storing them in BmsCfgs[2]. Both 0xFF38 (-200) and 0x00C8 (200)
                        // store 200.
                        BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs((short)warning));
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs((short)protect));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDC://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xDD://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xDD layout: an enable byte, then six 16-bit temperatures. Each is
                        // divided by 10, rounded to two places and has 273 subtracted, so 0x0BA4
                        // (2980) gives 25.00. The first three fill FormCfg2 entry 0 and the next
                        // three fill entry 2, which copies entry 0's enable flag.
                        BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort chargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(((double)chargeHighWarning / 10), 2) - 273).ToString("F2"));
                        ushort chargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(((double)chargeHighProtect / 10), 2) - 273).ToString("F2"));
                        ushort chargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(((double)chargeHighRecovery / 10), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort dischargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(((double)dischargeHighWarning / 10), 2) - 273).ToString("F2"));
                        ushort dischargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(((double)dischargeHighProtect / 10), 2) - 273).ToString("F2"));
                        ushort dischargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(((double)dischargeHighRecovery / 10), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xDF://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xDF mirrors 0xDD for FormCfg2 entries 1 and 3, with entry 3 taking
                        // entry 1's enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort chargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(((double)chargeLowWarning / 10), 2) - 273).ToString("F2"));
                        ushort chargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(((double)chargeLowProtect / 10), 2) - 273).ToString("F2"));
                        ushort chargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(((double)chargeLowRecovery / 10), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort dischargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(((double)dischargeLowWarning / 10), 2) - 273).ToString("F2"));
                        ushort dischargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(((double)dischargeLowProtect / 10), 2) - 273).ToString("F2"));
                        ushort dischargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(((double)dischargeLowRecovery / 10), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xE3://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xE3: a signed 16-bit value, made positive, goes to BmsCfgs[2] entry 3.
                        // A delay byte scaled by 25, not 100, goes to entry 4, so a byte of 4
                        // gives 100.
                        ushort dischargeCurrentProtect2 = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs((short)dischargeCurrentProtect2));
                        byte dischargeCurrentDelay2 = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
                    }
                    break;
                case 0xE4://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xE5://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xE5 carries a single delay byte, also scaled by 25, into BmsCfgs[2]
                        // entry 5. offset is not advanced because nothing follows.
                        byte shortCircuitDelay = _rpack.Bytes[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                case 0xA8://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xA0://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xA0: two 16-bit values. The first is divided by 1000 as a double (3000
                        // becomes 3.0) into BmsCfgs[3] entry 2, and the second is stored raw in
                        // entry 3.
                        ushort sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)sleepVoltage / 1000);
                        ushort sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                case 0xB5://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xB6://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xB6 has the same two-value layout as 0xA0. The first value is divided
                        // by 1000 into BmsCfgs[3] entry 0, and the second is stored raw in entry
                        // 1.
                        ushort balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceVoltage / 1000);
                        ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                case 0xAE://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                case 0xAF://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        int offset = 0;
                        // 0xAF, five bytes: a 16-bit value divided by 1000, a raw 16-bit value and
                        // one raw byte fill BmsCfgs[1] entries 0 to 2.
                        ushort cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)cutOffVoltage / 1000);
                        ushort cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue  (cutOffCurrent);
                        byte lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                case 0xE0://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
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
                case 0xE1://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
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
                        int offset = 0;
                        // 0xE1: an enable byte and three temperatures in the 0xDD format for
                        // FormCfg2 entry 4.
                        BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(((double)warning / 10), 2) - 273).ToString("F2"));
                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(((double)protect / 10), 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(((double)recovery / 10), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // 0xE6 closes the write sequence: ShowExecuting is cleared at once
                        // whatever num holds, and ReadStatu is emptied.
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
                        break;
                    }
                    break;
                case 0xE7://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // 0xE7 closes the read sequence and clears the progress text. FormCfg2
                        // entries 6 and 5 are then filled in the 0xDD temperature format, with
                        // entry 5 taking entry 6's enable flag. The payload carries the set for
                        // entry 6 first.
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
                        int offset = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[offset++] != 0x00);
                        ushort highWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(((double)highWarning / 10), 2) - 273).ToString("F2"));
                        ushort highProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(((double)highProtect / 10), 2) - 273).ToString("F2"));
                        ushort highRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(((double)highRecovery / 10), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort lowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(((double)lowWarning / 10), 2) - 273).ToString("F2"));
                        ushort lowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(((double)lowProtect / 10), 2) - 273).ToString("F2"));
                        ushort lowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(((double)lowRecovery / 10), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // 0xA6: three 16-bit capacities, each multiplied by 10 (0x01F4 = 500 gives
                        // 5000), fill SystemCfgs[5] entries 0 to 2. They are assigned through a
                        // SetValue property rather than the SetValue method used for BmsCfgs. A
                        // success flash follows.
                        int offset = 0;
                        ushort remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        ushort fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        ushort designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // 0xED: one raw 16-bit value goes to SystemCfgs[3] entry 0, followed by a
                        // success flash.
                        int offset = 0;
                        ushort startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB://保护阈值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        int offset = 0;
                        // 0xEB: exactly three bytes set the CAN protocol, the RS485 protocol and
                        // the mode. Any other length sets all three to -1.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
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
                    //读取CAN协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        // 0x60 layout: a CAN count byte and that many serial bytes, then an RS485
                        // count byte and its serials. Bytes 02 05 07 01 09 give CAN serials 5 and
                        // 7 and RS485 serial 9. Items are appended to the existing lists, and 0x61
                        // fills their names later.
                        int offset = 0;
                        byte canProtocolCount = _rpack.Bytes[offset++];
                        BmsInstance.CANProtocolNumber = canProtocolCount;
                        for (int i = 0; i < canProtocolCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        byte rs485ProtocolCount = _rpack.Bytes[offset++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                        for (int i = 0; i < rs485ProtocolCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                    }
                    break;
                case 0x61:
                    //读取协议名字
                    if (_rpack.Bytes != null)
                    {
                        // 0x61: names for the protocols listed by 0x60. PACKCOMMAND holds the
                        // request behind this reply. Byte 0 picks the encoding (0 means ASCII),
                        // byte 1 picks the RS485 list when 1 and the CAN list otherwise, and byte
                        // 2 is the expected count. A count that differs from the first payload
                        // byte makes the whole reply ignored.
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        byte protocolCount = _rpack.Bytes[offset++];
                        var isAscii = _rpack.PACKCOMMAND[0] == 0x00;
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            var list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protocolCount; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name. A
                                // name that runs to the end of the payload ends there without a
                                // terminator.
                                byte protocolNumber = _rpack.Bytes[offset++];
                                string protocolName = "";
                                if (isAscii)//ASCII编码
                                {
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolName += character;
                                        }
                                    }
                                }
                                else//UTF8编码
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[offset++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            nameBytes.Add(nameByte);
                                        }
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the first byte's
                                    // high nibble is E (0xE0–0xEF, a three-byte UTF-8 lead byte)
                                    // and as GB2312 otherwise. An empty name gives an empty hex
                                    // string and so takes the GB2312 path, which yields an empty
                                    // name.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = System.Text.Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are matched by serial, not by position. A serial missing
                                // from the list is skipped, and when serials repeat, the first
                                // matching item takes the name.
                                var protocol = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    //发送通信协议编号
                    if (_rpack.Bytes != null)
                    {
                        //更新状态
                        BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                        int offset = 0;
                        // 0x62: two bytes carry the active CAN and RS485 serials, which are turned
                        // into their indexes in the lists from 0x60. A serial not found leaves
                        // that index unchanged. Mode becomes -2 in both branches, and any other
                        // payload length sets both indexes to -1.
                        if (_rpack.Bytes.Length == 2)
                        {
                            byte canSerial = _rpack.Bytes[offset++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count; i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = _rpack.Bytes[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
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
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            // 0xFF with num 0: a payload longer than 25 bytes that starts with
                            // 0xE5 has its first 25 bytes compared with a fixed table. A match
                            // flashes success and a mismatch flashes error. Shorter payloads, a
                            // different first byte or a nonzero num get no feedback beyond
                            // RestoreStatus.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xe5)
                            {
                                byte[] expected = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                if (_rpack.Bytes.Take(25).SequenceEqual(expected))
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
                    // Any other command with a payload: a nonzero num restores status and flashes
                    // an error without touching the TaskManager counters. num 0 resets those
                    // counters for the selected pack and flashes success. A null payload is
                    // ignored.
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
                            BootStrapper.Resolve<TaskManager>().communication[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[(BootStrapper.Resolve<SerialConnectViewModel>().SelectPack)] = 0;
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
