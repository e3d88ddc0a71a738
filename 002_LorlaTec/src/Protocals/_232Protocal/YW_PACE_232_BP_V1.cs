/*
 * Turns each decoded serial reply into updates of shared state. That state is the pack monitoring
 * data, status flags, parameter forms and protocol lists held by BMSInstance, plus the per-pack
 * bookkeeping in the TaskManager resolved from BootStrapper. AnalyseData is the single entry point
 * and switches on the reply's cmd byte. The record and parameter cases read the payload big-endian
 * with a running pos index and write straight into BMSInstance. Most accepted replies clear the
 * communication and timeout counters for the selected pack and set Analysed, while rejected
 * live-data frames bump errIndex instead. View-bound collections change through the dispatcher,
 * and success or error banners are flashed from background tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.Protocals._232Protocal
{
    public partial class YW_PACE_232_BP_V1 : RS232Protocal  //PACE串口协议
    {
        /// <summary>
        /// 解析串口数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Of the packet, only cmd, Bytes, adr, InfoLen, num and PACKCOMMAND are read. When
            // Bytes is null every case skips its work, so no counter is reset and Analysed is left
            // as it was. The one exception is 0xA1, which then clears IsReadBoardRecords.
            switch (_rpack.cmd)
            {
                // Serial-number reply: the first payload byte is handed to BMSInstance.InitPACKS
                // before the bookkeeping runs. This case clears the communication counter and sets
                // Analysed, but it does not touch TimeOutTimes, unlike most other cases.
                case 0x90://0X90 读序号
                    {
                        if (_rpack.Bytes != null)
                        {
                            //加载序号相关的参数
                            BMSInstance.InitPACKS(_rpack.Bytes[0]);
                            // The TaskManager arrays are indexed by the SerialConnectViewModel's
                            // SelectPack as it stands. MonitoringData and the per-pack state
                            // arrays further down use BMSInstance.SelectPack - 1, so that selector
                            // is taken to be 1-based. Neither selector is changed by this method.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                        break;
                    }
                // Live analog data: cell voltages, temperatures, current, voltage, capacity, SOC
                // and SOH for the pack. The frame is checked for plausibility before any
                // MonitoringData field is written, so a rejected frame leaves the previous
                // readings intact.
                case 0X42://0X42 读模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the reply address and InfoLen. Only
                        // packs[0] is consumed here, so any further pack entries in the result are
                        // ignored.
                        var analog = new Interface.PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            double totalVoltage = 0;
                            // CurrentAdr is written before the plausibility check, so it follows
                            // the last reply address even when the frame is then discarded.
                            BMSInstance.CurrentAdr = _rpack.adr;
                            //检查单体电压总和与总电压是否匹配，不匹配则丢弃（解决粘包问题）
                            foreach (double dt in analog.packs[0].SingleBatteryVoltages)
                            {
                                // The cell voltages are summed in the same raw units as
                                // PackAllVoltage, with no scaling, so the two can be compared
                                // directly.
                                totalVoltage += dt;
                            }
                            // Accepts the frame only when the cell sum lies within 80% to 120% of
                            // the reported pack voltage. With PackAllVoltage 52000 the window is
                            // 41600 to 62400: a sum of 51900 passes and 30000 is rejected. A pack
                            // voltage of 0 rejects any positive sum.
                            if (totalVoltage < analog.packs[0].PackAllVoltage * 0.8
                                || (totalVoltage) > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage + "单体电压:" + totalVoltage + ",丢弃");
                                }
                                // A rejected frame only increments errIndex and returns. Analysed
                                // and the communication and timeout counters are not touched, so
                                // the request stays unanswered as far as the TaskManager fields
                                // show.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Voltages are divided by 1000 and currents by 100 into doubles. For
                            // example, a raw PackAllVoltage of 52100 becomes 52.1, and a raw
                            // PackCurrent of -1250 becomes -12.5. The sign of the current is kept
                            // and is read again by the 0x44 case.
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            // SOH, SOC, cycle count and both capacities are copied as decoded,
                            // with no scaling.
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            // The independent voltage and current use the same divisors as the
                            // pack values: 1000 and 100.
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;
                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / (100d);

                            // The cell list and the max/min statistics are refreshed only when the
                            // frame reports at least one cell. With BatteryNum 0, the previous
                            // cells and extremes stay as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is a view-bound collection, so it is rebuilt
                                // through CheckBeginInvokeOnUI. That runs the lambda at once on
                                // the UI thread or queues it otherwise. When it is queued, the
                                // rebuild can happen after the max/min fields below have already
                                // been set from the same analog object.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced flags
                                    // (set by 0x44 replies) are carried over to the rebuilt list.
                                    // Without this, every live-data refresh would reset the alarm
                                    // display to Normal.
                                    if (BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // The flags are copied out before Clear, because Clear
                                        // drops the old SingleBatteryVoltage objects that hold
                                        // them.
                                        var alarms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        var isBalanced = new ObservableCollection<bool>();
                                        foreach (var single in (BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries))
                                        {
                                            alarms.Add(single.Alarm);
                                            isBalanced.Add(single.IsBalanced);
                                        }
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Old flags are reused only when the new cell count does
                                        // not exceed the old one. With 16 old cells and 16 new
                                        // cells, each new cell i keeps alarms[i] and
                                        // isBalanced[i]. With 15 old cells and 16 new ones, all 16
                                        // get Normal and false. Cell numbers passed to the
                                        // constructor are 1-based (i + 1).
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                    analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : Interface.PACKData.AlarmEnum.Normal,
                                                    analog.packs[0].BatteryNum <= isBalanced.Count ? isBalanced[i] : false));
                                    }
                                    else
                                    {
                                        // First fill: no previous entries exist, so the
                                        // constructor's own defaults for alarm and balance are
                                        // used.
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                });

                                // Max and Min run over the whole SingleBatteryVoltages array on
                                // the calling thread, not over the rebuilt UI list. The array is
                                // not limited to BatteryNum entries.
                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // IndexOf finds the first matching element, and + 1 turns it into
                                // a 1-based cell number. For voltages [3300, 3350, 3350], the
                                // maximum 3350 gives index 2, so ties resolve to the lowest cell.
                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages
                                     , BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages
                                    , BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread stays in the raw units of the voltage array, with no
                                // divide by 1000. For example, 3350 - 3300 gives 50.
                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].VoltageDifference = BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MaxSingleBatteryVoltage - BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt on the UI thread in the same way as the
                            // cells, and only when the frame reports at least one sensor.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing Alarm values set by 0x44 are snapshotted and
                                    // reapplied by position. A position with no previous entry (i
                                    // >= alarms.Count) gets Normal.
                                    if (BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var single in (BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures))
                                        {
                                            alarms.Add(single.Alarm);
                                        }
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Clear();
                                        // Labels are chosen by position. The last entry is the
                                        // environment sensor, the one before it is the MOS sensor,
                                        // and all earlier ones are numbered from 1. With
                                        // TemperatureNum 6, indices 0 to 3 get the header plus 1
                                        // to 4, index 4 is MOS and index 5 is ENV. With only 1
                                        // sensor, that single entry is labelled ENV.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Raw readings are tenths of a kelvin with a 273.0
                                            // offset: (raw - 2730) / 10, rounded to one decimal.
                                            // For example, 2981 becomes 25.1 and 2630 becomes
                                            // -10.0.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * (1d / 10), 1),
                                            i < alarms.Count() ? alarms[i] : Interface.PACKData.AlarmEnum.Normal));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * (1d / 10), 1),
                                            i < alarms.Count() ? alarms[i] : Interface.PACKData.AlarmEnum.Normal));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * (1d / 10), 1),
                                            i < alarms.Count() ? alarms[i] : Interface.PACKData.AlarmEnum.Normal));
                                        }
                                    }
                                    else
                                    {
                                        // First fill of the temperature list: no earlier alarms
                                        // exist, so TemperatureInfo is built without an alarm
                                        // argument.
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * (1d / 10), 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * (1d / 10), 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * (1d / 10), 1)));
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the same MonitoringData entry
                            // object, so the dispatcher rebuilds that finish later are also
                            // visible through it.
                            BMSInstance.CurrentMonitoringData = BMSInstance.MonitoringData[BMSInstance.SelectPack - 1];

                            // Bookkeeping after an accepted frame: the selected pack's
                            // communication counter and timeout count go back to 0, and Analysed
                            // is set.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Reached when packs[0] is null. The frame is dropped, logged only
                            // when SysConfig.Log is on, and counted in errIndex, exactly like a
                            // failed plausibility check.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Status reply: per-cell and per-sensor alarms, balancing flags, hardware states,
                // and the fault, protection and warning texts. The whole decode runs inside a try
                // block, so any exception counts as a failed frame.
                case 0X44://0X44 遥信状态
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // PACKAlarms decodes the payload with the reply address and InfoLen.
                            // As in the 0x42 case, only packs[0] is used.
                            var analogs = new Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analogs != null && analogs.packs[0] != null)
                            {
                                // VAlarm takes the pack's total-voltage alarm value as decoded.
                                BMSInstance.VAlarm = analogs.packs[0].PACKAllVoltage; //总电压告警值
                                // The two equalisation bytes are passed in order 1, 2 to
                                // BalancedStatus2Array. The result is indexed by cell position in
                                // the loop below.
                                bool[] balanceStatus = BalancedStatus2Array(new byte[] { analogs.packs[0].EqualisationStates1, analogs.packs[0].EqualisationStates2 });//均衡状态
                                //更新单体电压状态
                                if (analogs.packs[0].SingleBatteryAlarms != null && BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Count == analogs.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Flags are applied only when the cell list already has
                                    // exactly as many entries as the alarm array. That list is
                                    // built by the 0x42 case, so a 0x44 reply that arrives before
                                    // any 0x42, or with a different cell count, changes no cell
                                    // flags.
                                    for (int i = 0; i < analogs.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries[i].Alarm = analogs.packs[0].SingleBatteryAlarms[i];
                                        // The balance flag for cell i is taken from the same
                                        // position in balanceStatus. The next 0x42 refresh carries
                                        // both flags over into its rebuilt list.
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceStatus[i];
                                    }
                                }
                                //更新温度状态
                                if (analogs.packs[0].TemperatureAlarms != null && BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Count == analogs.packs[0].TemperatureAlarms.Length)
                                {
                                    // Same rule for temperatures: alarms are written by position
                                    // only when the counts match the list built by 0x42. This
                                    // includes the MOS and environment entries at the end.
                                    for (int i = 0; i < analogs.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures[i].Alarm = analogs.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                //更新硬件PACK状态
                                BMSInstance.PackStates.FullyCharge = ((analogs.packs[0].ProtectStates2 & 0x80) == 0x80);//充满
                                // InstructionsStates is tested bit by bit: 0x01 Limit, 0x02 charge
                                // MOS, 0x04 discharge MOS, 0x20 ACin, 0x80 heater. For example,
                                // 0x86 means charge MOS on, discharge MOS on, heater on, and ACin
                                // and Limit off. FullyCharge, just above, is bit 0x80 of
                                // ProtectStates2.
                                BMSInstance.PackStates.UpdateChargeMOSState((analogs.packs[0].InstructionsStates & 0x02) == 0x02);//充电开启
                                BMSInstance.PackStates.UpdateDisChargeMOSState((analogs.packs[0].InstructionsStates & 0x04) == 0x04);
                                BMSInstance.PackStates.UpdateHeaterEnable((analogs.packs[0].InstructionsStates & 0x80) == 0x80);//加热
                                BMSInstance.PackStates.ACin = (analogs.packs[0].InstructionsStates & 0x20) == 0x20;
                                BMSInstance.PackStates.Limit = (analogs.packs[0].InstructionsStates & 0x01) == 0x01;
                                // The system lock flag comes from bit 0x40 of ErrStates2.
                                BMSInstance.PackStates.UpdateSystemLockEnable((analogs.packs[0].ErrStates2 & 0x40) == 0x40);//锁定
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent as stored by the last accepted 0x42 frame, not
                                // from this payload. A current of exactly 0 clears both.
                                BMSInstance.PackStates.NomalChargeCurrent = (BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectCurrent) > 0  ;
                                BMSInstance.PackStates.NomalDisChargeCurrent =  (BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectCurrent)  < 0;
                                //控制状态
                                BMSInstance.PackStates.UpdateLEDAlarmEnable((analogs.packs[0].ControlStates & 0x20) != 0x20);
                                // Two control bits are inverted: 0x20 and 0x10 mean disabled when
                                // set. 0x01 enables the beep alarm when set. For example,
                                // ControlStates 0x21 gives LED alarm off, limit on and beep on.
                                BMSInstance.PackStates.UpdateLimitEnable((analogs.packs[0].ControlStates & 0x10) != 0x10);
                                BMSInstance.PackStates.UpdateBeepAlarmEnable((analogs.packs[0].ControlStates & 0x01) == 0x01);

                                //更新故障状态
                                BMSInstance.MalfunctionState[BMSInstance.SelectPack - 1] = GetFaultStr(analogs.packs[0].ErrStates, analogs.packs[0].ErrStates2);
                                //更新保护状态
                                BMSInstance.ProtectionState[BMSInstance.SelectPack - 1] = GetProtectStr(analogs.packs[0].ProtectStates1, analogs.packs[0].ProtectStates2, analogs.packs[0].InstructionsStates);
                                //更新警告状态
                                BMSInstance.WarnningState[BMSInstance.SelectPack - 1] = GetAlarmStr(analogs.packs[0].AlarmStates1, analogs.packs[0].AlarmStates2);

                                // The three strings are first stored in the selected pack's slot
                                // (SelectPack - 1) and then copied to the Current fields. Here
                                // GetProtectStr receives InstructionsStates as its third argument;
                                // the 0xA1 case passes a different byte in that position.
                                BMSInstance.CurrentMalfunctionState = BMSInstance.MalfunctionState[BMSInstance.SelectPack - 1];
                                BMSInstance.CurrentProtectionState = BMSInstance.ProtectionState[BMSInstance.SelectPack - 1];
                                BMSInstance.CurrentWarnningState = BMSInstance.WarnningState[BMSInstance.SelectPack - 1];

                                // The bookkeeping is reached only after the whole status decode
                                // has succeeded, so a frame that throws midway does not count as
                                // answered.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // packs[0] was null: the frame is dropped, logged when
                                // SysConfig.Log is on, and errIndex is incremented.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception, for example an index past the end of a short payload,
                            // is treated as a dropped frame. Fields assigned before the throw keep
                            // their new values.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃" + ex.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Software-version reply. The bookkeeping runs before decoding, so the reply
                // counts as answered even if the text step then throws.
                case 0XC1: //0XC1 读软件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        // Exactly the first 20 bytes are read as ASCII, so the payload needs at
                        // least 20 bytes. Every NUL and space is removed, including inner spaces:
                        // bytes spelling "V 1.0" followed by NULs give "V1.0".
                        var version = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                        BMSInstance.SoftWareVersion = version;
                    }
                    break;
                // Host and PACE version reply: one payload holds the software text followed by a
                // fixed 10-byte hardware text.
                case 0XC6://读取主机和PACE版本号
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        // The last 10 bytes are the hardware version, and everything before them
                        // is the software version. A 30-byte payload splits into 20 and 10. The
                        // payload needs at least 10 bytes for both reads.
                        int halfLenth = _rpack.Bytes.Length - 10;
                        var title = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, halfLenth)?.Replace("\0", "").Replace(" ", "");
                        BMSInstance.PACESoftWareVersion = title;
                        var hwTitle = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, halfLenth, 10)?.Replace("\0", "").Replace(" ", "");
                        BMSInstance.HardwareVersion = hwTitle;

                    }
                    break;
                // BMS and pack name reply. The two names come from the first InfoLen / 2 payload
                // bytes, as the comment below describes.
                case 0XC2://0XC2 BMS和PACK名称 
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        // Only the first InfoLen/2 bytes are read. The first 20 hold the BMS name,
                        // and the rest, up to rightLenth, hold the pack name. Example: InfoLen 80
                        // gives 40 bytes, split 20 and 20.
                        int halfLenth = _rpack.InfoLen / 2;
                        byte[] bytes1 = new byte[20];//设备版本，固定20位，从eeprom里面读取
                        bool HasPackInfo = false;
                        int rightLenth = halfLenth - 20;
                        byte[] bytes2 = new byte[Math.Max(rightLenth, 0)];//PACK版本，长度不定
                        string mes = string.Empty;
                        string pack = string.Empty;
                        // Each character is taken by decoding the whole buffer as ASCII and
                        // cutting one character at index i. ASCII maps one byte to one character,
                        // so index i is byte i. Indices 0 to 19 build the BMS name.
                        for (int i = 0; i < halfLenth; i++)
                        {
                            if (i <= 19)
                            {
                                string item = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                mes += item;
                            }
                            else
                            {
                                // HasPackInfo becomes true only when the read span goes past 20
                                // bytes. With InfoLen 40 (20 bytes read), only BMSInfo is replaced
                                // and PACKInfo keeps its previous value.
                                HasPackInfo = true;
                                if (i - 20 < rightLenth)
                                {
                                    string item = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack += item;
                                }
                            }
                        }
                        // Names are stored with every NUL and space removed, as in the version
                        // replies.
                        mes = mes.Replace("\0", "").Replace(" ", "");
                        if (HasPackInfo)
                        {
                            pack = pack.Replace("\0", "").Replace(" ", "");
                            BMSInstance.PACKInfo = pack;
                        }
                        BMSInstance.BMSInfo = mes;
                    }
                    break;
                // Board record reply: each frame holds one stored record, which is decoded into a
                // SinglePackData row and appended to the BoardData table.
                case 0XA1://0XA1 读板卡记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        // An empty payload is treated as the end of the records:
                        // IsReadBoardRecords is cleared. The bookkeeping above has already marked
                        // the reply as answered.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BMSInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Layout: 6 time bytes; a cell count and 2 bytes per cell; a sensor
                            // count and 2 bytes per sensor; current, total voltage, remaining and
                            // full capacity at 2 bytes each; five status bytes; an optional extra
                            // byte; 2 cycle bytes; and a host-type byte. Every pos++ must line up
                            // with this order.
                            byte[] buffer = _rpack.Bytes;
                            SinglePackData singleData = new SinglePackData();
                            singleData.PackNo = BMSInstance.SelectPack;
                            int pos = 0;
                            //时间
                            string yMdHms = string.Empty;
                            // The year byte is an offset from 2000. Unlike the 0xB1 time, no field
                            // here is zero-padded, so single-digit parts appear as one digit.
                            yMdHms += buffer[pos++] + 2000;
                            yMdHms += "-";
                            yMdHms += buffer[pos++];
                            yMdHms += "-";
                            yMdHms += buffer[pos++];
                            yMdHms += " ";
                            yMdHms += buffer[pos++];
                            yMdHms += ":";
                            yMdHms += buffer[pos++];
                            yMdHms += ":";
                            yMdHms += buffer[pos++];
                            singleData.DataTime = yMdHms;
                            // The row index is 1 + the BoardData count at parse time. The row
                            // itself is added later on the UI thread.
                            singleData.Index = BMSInstance.BoardData.Count() + 1;
                            //单体电压
                            int singleCount = buffer[pos++];
                            // Cell voltages are kept as raw integers, with no divide by 1000, and
                            // one entry is added per counted cell.
                            for (int i = 0; i < singleCount; ++i)
                            {
                                // C# evaluates operands left to right, so the first pos++ reads
                                // the high byte. The bytes 0x0C, 0x0E give 3084.
                                singleData.SingleBMSVoltages.Add(((buffer[pos++] << 8) + buffer[pos++]));
                            }
                            //温度
                            int tempCount = buffer[pos++];
                            // Each temperature is two bytes in tenths of a kelvin with a 2730
                            // offset, the same scale as the live data.
                            for (int i = 0; i < tempCount; ++i)
                            {
                                // The bytes 0x0B, 0xA5 give 2981, so (2981 - 2730) / 10.0 = 25.1.
                                double tmp = (((buffer[pos++] << 8) + buffer[pos++]) - 2730) / 10.0;
                                singleData.Temperatures.Add(tmp);
                            }
                            //电流
                            singleData.Current = ((short)((buffer[pos++] << 8) + buffer[pos++])) / 100.0;
                            //总电压
                            singleData.TotalVoltage = ((ushort)((buffer[pos++] << 8) + buffer[pos++])) / 1000.0;
                            //剩余容量
                            singleData.RemainingCapacity = ((ushort)((buffer[pos++] << 8) + buffer[pos++])) * 10;
                            //满充容量
                            singleData.FullCapacity = ((ushort)((buffer[pos++] << 8) + buffer[pos++])) * 10;
                            // Current is read as a signed short over 100, so 0xFF, 0x38 gives
                            // -200, which is -2.0. Total voltage is an unsigned value over 1000.
                            // Both capacities are raw values times 10. SOC is remaining over full
                            // as a whole-number percent: remaining 500 and full 1000 become 5000
                            // and 10000, which gives SOC 50.
                            double soc = Math.Round(((double)singleData.RemainingCapacity / (double)singleData.FullCapacity) * 100.0, 0);
                            // Clamps SOC to 0 to 100. A remaining capacity above full gives 100. A
                            // full capacity of 0 with remaining above 0 gives infinity, which also
                            // becomes 100. With both at 0 the result is NaN, which fails both
                            // tests and is stored as is.
                            if (soc > 100.0)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            singleData.SOC = soc;


                            // The five status bytes are read in fixed order as add, adr, and, bms
                            // and can. They are not interpreted here; they only feed the three
                            // text builders below.
                            byte add = buffer[pos++];//ProtectStates1
                            byte adr = buffer[pos++];
                            byte and = buffer[pos++];
                            byte bms = buffer[pos++];
                            byte can = buffer[pos++];
                            byte chk = 0;
                            // The extra byte is read only when four bytes remain, so that it lies
                            // ahead of the cycle and host-type bytes. Otherwise chk stays 0 and is
                            // passed to GetProtectStr as 0.
                            if (buffer.Count() >= pos + 4)
                            {
                                chk = buffer[pos++];
                            }
                            //循环次数
                            singleData.Cycles = (buffer[pos++] << 8) + buffer[pos++];
                            //主机类型
                            byte cmd = buffer[pos];
                            //最大、最小单体、压差
                            singleData.SingleMaxVoltage = singleData.SingleBMSVoltages.Max();
                            // Max and Min throw on an empty voltage list, so a record with a cell
                            // count of 0 lands in the catch block and ends board reading.
                            singleData.SingleMinVoltage = singleData.SingleBMSVoltages.Min();
                            // The spread stays in raw voltage units, like the voltages themselves.
                            singleData.SingleVoltageDiff = singleData.SingleMaxVoltage - singleData.SingleMinVoltage;
                            //获取所有状态
                            singleData.ErrMsg = GetFaultStr(and, default, cmd);
                            // The status bytes are spread across the three text builders.
                            // GetFaultStr gets and, a default second argument and the host-type
                            // byte cmd. GetProtectStr gets add, adr and chk, where chk is 0 when
                            // no extra byte was present. GetAlarmStr gets bms and can.
                            singleData.ProtectMsg = GetProtectStr(add, adr, chk);
                            singleData.WarnningMsg = GetAlarmStr(bms, can);
                            // The column header message is sent only while
                            // isGenedSaveRecordsCloumn is false. It carries the cell and sensor
                            // counts of this record, so the table columns are sized from the first
                            // record seen.
                            if (!BMSInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singleData.SingleBMSVoltages.Count(), singleData.Temperatures.Count()), "GenBoardColumn");//数据头
                            }
                            // Adding the row and scrolling to the last row both happen on the UI
                            // thread, because BoardData backs the displayed table.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BMSInstance.BoardData.Add(singleData);//插入到表格显示数据源
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");//移动表格到尾行
                            });
                        }
                        catch (Exception e)
                        {
                            // Any decode error, such as a record shorter than its counts imply,
                            // clears IsReadBoardRecords. The partly built row is not added.
                            BMSInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also clears IsReadBoardRecords, so this case stops
                        // reading in every failure path.
                        BMSInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Device clock reply: six bytes give year offset, month, day, hour, minute and
                // second.
                case 0XB1://0XB1 读时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        byte[] buffer = _rpack.Bytes;
                        string yMdHms = string.Empty;
                        // Every field after the year uses D2 formatting, so a byte value of 7
                        // prints as "07". The year is the byte plus 2000.
                        yMdHms += buffer[0] + 2000;
                        yMdHms += "-";
                        yMdHms += buffer[1].ToString("D2");
                        yMdHms += "-";
                        yMdHms += buffer[2].ToString("D2");
                        yMdHms += " ";
                        yMdHms += buffer[3].ToString("D2");
                        yMdHms += ":";
                        yMdHms += buffer[4].ToString("D2");
                        yMdHms += ":";
                        yMdHms += buffer[5].ToString("D2");
                        BMSInstance.BMSTime = yMdHms;
                        // The success banner is shown for one second by a pool task that sleeps.
                        // BMSTime is already set before the task starts.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BMSInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BMSInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement. A nonzero num shows the error banner, but the progress
                // text is still advanced below. The write steps run 1 to 14 out of 15, and their
                // step numbers do not follow the command byte order.
                case 0xD0://0XD0 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            // The error banner task clears ShowExecuting first, then shows ShowErr
                            // for two seconds on a pool thread. ShowErr stays up even while later
                            // replies are being handled.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        // The progress label is a localized prefix plus a fixed step marker. This
                        // reply is step 1 of 15.
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Parameter read. It fills FormCfg1[0] from an 8-byte block: an enable byte, three
                // 2-byte values and a delay byte.
                case 0XD1://0XD1 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        // The progress text is set and the payload decoded even when num is
                        // nonzero. A short payload therefore throws out of this method at the
                        // first missing byte.
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] buffer = _rpack.Bytes;

                        int pos = 0;
                        // Any nonzero first byte counts as enabled.
                        BMSInstance.FormCfg1[0].IsEnable = buffer[pos++] != 0 ? true : false;
                        ushort QTGJTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护预警
                        // Each of the three thresholds is an unsigned value over 1000, shown with
                        // three decimals. The bytes 0x0E, 0x10 give 3600, shown as "3.600".
                        BMSInstance.FormCfg1[0].SetWarnningValue(Math.Round(QTGJTop / 1000.0, 3).ToString("F3"));
                        ushort QTTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护阀值
                        BMSInstance.FormCfg1[0].SetProtectValue(Math.Round(QTTop / 1000.0, 3).ToString("F3"));
                        ushort RecoverykHz = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护恢复值
                        BMSInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(RecoverykHz / 1000.0, 3).ToString("F3"));
                        byte QTGJDly = buffer[pos++];//延时
                        // The delay byte is multiplied by 100, so 25 is shown as "2500".
                        BMSInstance.FormCfg1[0].SetProtectionDelayValue((QTGJDly * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2 of 15. Banner and progress behave as in the
                // 0xD0 case.
                case 0xD2://0XD2 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Read for step 2. It uses the same 8-byte layout and scaling as 0xD1 but fills
                // FormCfg1[1].
                case 0XD3://0XD3 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] buffer = _rpack.Bytes;

                        int pos = 0;
                        BMSInstance.FormCfg1[1].IsEnable = buffer[pos++] != 0 ? true : false;
                        ushort QTGJTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护预警
                        BMSInstance.FormCfg1[1].SetWarnningValue(Math.Round(QTGJTop / 1000.0, 3).ToString("F3"));
                        ushort QTTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护阀值
                        BMSInstance.FormCfg1[1].SetProtectValue(Math.Round(QTTop / 1000.0, 3).ToString("F3"));
                        ushort RecoverykHz = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护恢复值
                        BMSInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(RecoverykHz / 1000.0, 3).ToString("F3"));
                        byte QTGJDly = buffer[pos++];//延时
                        BMSInstance.FormCfg1[1].SetProtectionDelayValue((QTGJDly * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 4 of 15. The step numbers are fixed per command
                // and are not in byte order.
                case 0XD4://0XD4 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read for step 4. It uses the 0xD1 layout and fills FormCfg1[2].
                case 0XD5://0XD5 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] buffer = _rpack.Bytes;

                        int pos = 0;
                        BMSInstance.FormCfg1[2].IsEnable = buffer[pos++] != 0 ? true : false;
                        ushort QTGJTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护预警
                        BMSInstance.FormCfg1[2].SetWarnningValue(Math.Round(QTGJTop / 1000.0, 3).ToString("F3"));
                        ushort QTTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护阀值
                        BMSInstance.FormCfg1[2].SetProtectValue(Math.Round(QTTop / 1000.0, 3).ToString("F3"));
                        ushort RecoverykHz = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护恢复值
                        BMSInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(RecoverykHz / 1000.0, 3).ToString("F3"));
                        byte QTGJDly = buffer[pos++];//延时
                        BMSInstance.FormCfg1[2].SetProtectionDelayValue((QTGJDly * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 3 of 15.
                case 0XD6://0XD6 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Read for step 3. It uses the 0xD1 layout and fills FormCfg1[3].
                case 0XD7://0XD7 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] buffer = _rpack.Bytes;

                        int pos = 0;
                        BMSInstance.FormCfg1[3].IsEnable = buffer[pos++] != 0;
                        ushort QTGJTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护预警
                        BMSInstance.FormCfg1[3].SetWarnningValue(Math.Round(QTGJTop / 1000.0, 3).ToString("F3"));
                        ushort QTTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护阀值
                        BMSInstance.FormCfg1[3].SetProtectValue(Math.Round(QTTop / 1000.0, 3).ToString("F3"));
                        ushort RecoverykHz = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//保护恢复值
                        BMSInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(RecoverykHz / 1000.0, 3).ToString("F3"));
                        byte QTGJDly = buffer[pos++];//延时
                        BMSInstance.FormCfg1[3].SetProtectionDelayValue((QTGJDly * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5 of 15.
                case 0XD8://0XD8 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read for step 5. It fills BmsCfgs[0] from an enable byte, two 2-byte values and
                // a 1-byte value.
                case 0XD9://0XD9 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        BMSInstance.BmsCfgs[0].IsEnable = buffer[pos++] != 0;
                        // The two 2-byte values are passed to SetValue unscaled, unlike the
                        // FormCfg1 thresholds, which are divided by 1000.
                        ushort hyyc = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.BmsCfgs[0].Configs[0].SetValue(hyyc);
                        ushort hy = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.BmsCfgs[0].Configs[1].SetValue(hy);
                        byte DL = buffer[pos++];
                        // The last byte is multiplied by 100 before storing, so 20 becomes 2000.
                        BMSInstance.BmsCfgs[0].Configs[2].SetValue(DL * 100);
                    }
                    break;
                // Write acknowledgement for step 6 of 15.
                case 0XDA://0XDA 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read for step 6. It fills BmsCfgs[2] with two signed 2-byte values and a 1-byte
                // value. The 0xE3 and 0xE5 replies fill further entries of the same BmsCfgs[2].
                case 0XDB://0XDB 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        BMSInstance.BmsCfgs[2].IsEnable = buffer[pos++] != 0;
                        // Each value is read as a signed short and stored as its absolute value:
                        // 0xFF, 0x38 is -200, stored as 200. A raw 0x8000 is short.MinValue, for
                        // which Math.Abs throws OverflowException.
                        short csyc = (short)((buffer[pos++] << 8) + buffer[pos++]);//充电预警
                        BMSInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(csyc));
                        short cs = (short)((buffer[pos++] << 8) + buffer[pos++]);//充电值
                        BMSInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(cs));
                        byte xfDL = buffer[pos++];
                        // The last byte is multiplied by 100, as in the 0xD9 case.
                        BMSInstance.BmsCfgs[2].Configs[2].SetValue(xfDL * 100);
                    }
                    break;
                // Write acknowledgement for step 9 of 15.
                case 0XDC://0XDC 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read for step 9. One enable byte is followed by two temperature triples:
                // high-side into FormCfg2[0] and low-side into FormCfg2[2].
                case 0XDD://0XDD 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        BMSInstance.FormCfg2[0].IsEnable = buffer[pos++] != 0;
                        ushort gzqg = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//过温预警
                        // Temperatures are tenths of a kelvin: divide by 10, round to two places,
                        // subtract 273, and format with two decimals. The bytes 0x0B, 0xA5 give
                        // 2981, then 298.1, shown as "25.10".
                        BMSInstance.FormCfg2[0].SetWarnningValue((Math.Round(gzqg / 10.0, 2) - 273).ToString("F2"));
                        ushort gzadd = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//过温接触器
                        BMSInstance.FormCfg2[0].SetProtectValue((Math.Round(gzadd / 10.0, 2) - 273).ToString("F2"));
                        ushort gzlt = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//过温值
                        BMSInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(gzlt / 10.0, 2) - 273).ToString("F2"));
                        // There is no separate enable byte for the low-side block, so FormCfg2[2]
                        // copies the flag just read for FormCfg2[0].
                        BMSInstance.FormCfg2[2].IsEnable = BMSInstance.FormCfg2[0].IsEnable;
                        ushort dwqg = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//低温预警
                        BMSInstance.FormCfg2[2].SetWarnningValue((Math.Round(dwqg / 10.0, 2) - 273).ToString("F2"));
                        ushort dwadd = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//低温接触器
                        BMSInstance.FormCfg2[2].SetProtectValue((Math.Round(dwadd / 10.0, 2) - 273).ToString("F2"));
                        ushort dwlt = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//低温值
                        BMSInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dwlt / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10 of 15.
                case 0XDE://0XDE 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read for step 10. It uses the same layout as 0xDD but fills FormCfg2[1] and
                // FormCfg2[3], which share one enable byte.
                case 0XDF://0XDF 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        BMSInstance.FormCfg2[1].IsEnable = buffer[pos++] != 0;
                        ushort gzqg = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//过温预警
                        BMSInstance.FormCfg2[1].SetWarnningValue((Math.Round(gzqg / 10.0, 2) - 273).ToString("F2"));
                        ushort gzadd = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//过温接触器
                        BMSInstance.FormCfg2[1].SetProtectValue((Math.Round(gzadd / 10.0, 2) - 273).ToString("F2"));
                        ushort gzlt = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//过温值
                        BMSInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(gzlt / 10.0, 2) - 273).ToString("F2"));
                        BMSInstance.FormCfg2[3].IsEnable = BMSInstance.FormCfg2[1].IsEnable;
                        ushort dwqg = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//低温预警
                        BMSInstance.FormCfg2[3].SetWarnningValue((Math.Round(dwqg / 10.0, 2) - 273).ToString("F2"));
                        ushort dwadd = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//低温接触器
                        BMSInstance.FormCfg2[3].SetProtectValue((Math.Round(dwadd / 10.0, 2) - 273).ToString("F2"));
                        ushort dwlt = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//低温值
                        BMSInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dwlt / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7 of 15.
                case 0XE2://0XE2 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read for step 7. It has no enable byte: a signed 2-byte value and a delay byte
                // go into BmsCfgs[2] entries 3 and 4.
                case 0XE3://0XE3 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        //放电预警
                        short fdyc = ((short)((buffer[pos++] << 8) + buffer[pos++]));
                        // The value is stored as an absolute value, as in the 0xDB case. A raw
                        // 0x8000 makes Math.Abs throw.
                        BMSInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(fdyc));
                        //延时
                        byte fdldly = buffer[pos++];
                        // The delay byte is multiplied by 25, so 8 becomes 200.
                        BMSInstance.BmsCfgs[2].Configs[4].SetValue(fdldly * 25);
                    }
                    break;
                // Write acknowledgement for step 11 of 15.
                case 0XE4://0XE4 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // Read for step 11. Only one byte is read, and pos is not advanced after it.
                case 0XE5://0XE5 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        //均衡启动压差
                        byte Dl1QDY = buffer[pos];
                        // That byte is multiplied by 25 into BmsCfgs[2] entry 5, so 4 becomes 100.
                        BMSInstance.BmsCfgs[2].Configs[5].SetValue(Dl1QDY * 25);
                    }
                    break;
                // Write acknowledgement for step 13 of 15.
                case 0XA8://0XA8 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read for step 13. It fills BmsCfgs[3] entries 2 and 3 from two unsigned 2-byte
                // values, with no enable byte.
                case 0XA0://0XA0 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        ushort yc = ((ushort)((buffer[pos++] << 8) + buffer[pos++]));
                        // The first value is divided by 1000, so 3000 is stored as 3.0. The second
                        // value is stored raw.
                        BMSInstance.BmsCfgs[3].Configs[2].SetValue(yc / 1000.0);
                        ushort dy = ((ushort)((buffer[pos++] << 8) + buffer[pos++]));
                        BMSInstance.BmsCfgs[3].Configs[3].SetValue(dy);
                    }
                    break;
                // Write acknowledgement for step 12 of 15.
                case 0XB5://0XB5 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read for step 12. It fills BmsCfgs[3] entries 0 and 1, the same shape as 0xA0.
                case 0XB6://0XB6 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        ushort wdyc = ((ushort)((buffer[pos++] << 8) + buffer[pos++]));
                        // The first value is divided by 1000 and the second is kept raw. For
                        // example, 0x0C, 0x80 is 3200, which becomes 3.2.
                        BMSInstance.BmsCfgs[3].Configs[0].SetValue((double)wdyc / 1000.0);
                        ushort wdc = ((ushort)((buffer[pos++] << 8) + buffer[pos++]));
                        BMSInstance.BmsCfgs[3].Configs[1].SetValue(wdc);
                    }
                    break;
                // Write acknowledgement for step 8 of 15.
                case 0XAE://0XAE 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read for step 8. It has no enable byte: two unsigned 2-byte values and one byte
                // go into BmsCfgs[1] entries 0 to 2.
                case 0XAF://0XAF 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        ushort cdycu = ((ushort)((buffer[pos++] << 8) + buffer[pos++]));
                        // The first value is divided by 1000; the second value and the trailing
                        // byte are stored unscaled.
                        BMSInstance.BmsCfgs[1].Configs[0].SetValue(cdycu / 1000.0);
                        ushort cdgyu = ((ushort)((buffer[pos++] << 8) + buffer[pos++]));
                        BMSInstance.BmsCfgs[1].Configs[1].SetValue(cdgyu);
                        byte qyc = buffer[pos++];
                        BMSInstance.BmsCfgs[1].Configs[2].SetValue(qyc);
                    }
                    break;
                // Write acknowledgement for step 14 of 15.
                case 0xE0://0XE0 写参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read for step 14. It fills FormCfg2[4] with an enable byte and one temperature
                // triple, using the same kelvin scaling as 0xDD.
                case 0xE1://0XE1 读参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        BMSInstance.FormCfg2[4].IsEnable = buffer[pos++] != 0;
                        ushort gzqg = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//加热预警
                        // For example, a raw 2781 is 278.1, which minus 273 is shown as "5.10".
                        BMSInstance.FormCfg2[4].SetWarnningValue((Math.Round(gzqg / 10.0, 2) - 273).ToString("F2"));
                        ushort gzadd = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//加热接触器
                        BMSInstance.FormCfg2[4].SetProtectValue((Math.Round(gzadd / 10.0, 2) - 273).ToString("F2"));
                        ushort gzlt = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//加热值
                        BMSInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(gzlt / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Closing reply of the sequence. ShowExecuting is cleared immediately whatever num
                // is, and ReadStatu is emptied, which ends the progress display.
                case 0XE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BMSInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowExecuting = false;
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = string.Empty;
                    }
                    break;
                // 0xE0 + 0x07 is 0xE7. It clears ShowExecuting and ReadStatu like 0xE6, and also
                // decodes two temperature triples into FormCfg2[6] and FormCfg2[5].
                case 0xE0 + 0x07:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BMSInstance.ShowExecuting = false;
                        // ShowExecuting was already cleared above, so the error task here only
                        // flashes ShowErr for two seconds.
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                        }
                        BMSInstance.ReadStatu = string.Empty;
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        BMSInstance.FormCfg2[6].IsEnable = buffer[pos++] != 0 ? true : false;
                        ushort QTGJTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        // The same kelvin conversion as the other temperature forms: raw / 10
                        // rounded to two places, minus 273, formatted F2.
                        BMSInstance.FormCfg2[6].SetWarnningValue((Math.Round(QTGJTop / 10.0, 2) - 273).ToString("F2"));
                        ushort QTTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.FormCfg2[6].SetProtectValue((Math.Round(QTTop / 10.0, 2) - 273).ToString("F2"));
                        ushort QTGJRecoveryTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(QTGJRecoveryTop / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[5] has no enable byte of its own and copies the FormCfg2[6]
                        // flag.
                        BMSInstance.FormCfg2[5].IsEnable = BMSInstance.FormCfg2[6].IsEnable;
                        ushort QTDWQ = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.FormCfg2[5].SetWarnningValue((Math.Round(QTDWQ / 10.0, 2) - 273).ToString("F2"));
                        ushort QTDW = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.FormCfg2[5].SetProtectValue((Math.Round(QTDW / 10.0, 2) - 273).ToString("F2"));
                        ushort QTDWRecoveryTop = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(QTDWRecoveryTop / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // 0xA0 + 0x06 is 0xA6. Three unsigned 2-byte values go into SystemCfgs[5]. The
                // success banner is shown without any check of num.
                case 0xA0 + 0x06:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        ushort ProVol = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        // On the Configs of SystemCfgs, SetValue is assigned rather than called.
                        // Each raw value is multiplied by 10, so 0x01, 0x2C (300) becomes 3000.
                        BMSInstance.SystemCfgs[5].Configs[0].SetValue = ProVol * 10;
                        ushort ProUnVol = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.SystemCfgs[5].Configs[1].SetValue = ProUnVol * 10;
                        ushort FauVol = (ushort)((buffer[pos++] << 8) + buffer[pos++]);
                        BMSInstance.SystemCfgs[5].Configs[2].SetValue = FauVol * 10;

                        // The success banner is flashed for one second on a pool thread after the
                        // three values are stored.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BMSInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BMSInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xE0 + 0x0D is 0xED. One unsigned 2-byte value is stored raw into SystemCfgs[3]
                // entry 0, followed by the success banner.
                case 0xE0 + 0x0D:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        ushort ActCapi = (ushort)((buffer[pos++] << 8) + buffer[pos++]);//滤波次数数据
                        BMSInstance.SystemCfgs[3].Configs[0].SetValue = ActCapi;
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BMSInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BMSInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xE0 + 0x0B is 0xEB. It reports the active CAN protocol, RS485 protocol and mode
                // as three single bytes.
                case 0xE0 + 0x0B:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        // Only a payload of exactly 3 bytes is taken. The bytes are stored as
                        // plain numbers, not mapped through the protocol lists, unlike 0x62.
                        if (buffer.Length == 3)
                        {
                            BMSInstance.ProtocolSetting.CanProtocol = buffer[pos++];//CAN   协议编号从0开始
                            BMSInstance.ProtocolSetting.RS485Protocol = buffer[pos++];//485
                            BMSInstance.ProtocolSetting.Mode = buffer[pos++];//模式                                      
                        }
                        else
                        {
                            // Any other length sets all three settings to -1. This value is
                            // distinct from every byte value 0 to 255 that a valid reply can
                            // carry.
                            BMSInstance.ProtocolSetting.CanProtocol = -1;//CAN
                            BMSInstance.ProtocolSetting.RS485Protocol = -1;//485
                            BMSInstance.ProtocolSetting.Mode = -1;//模式    
                        }
                    }
                    break;
                // Protocol catalogue: a count byte with that many serial bytes for CAN, then the
                // same again for RS485. Only serials arrive here; names are filled in later by
                // 0x61.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        //*CAN个数：（1byte）+CAN(X个):(序号,1byte C语言枚举类型,文件Protocal.cs中类型CanProtocolEnum,名称显示，字符描述字符的个数为50个，数组中，ANSI编码)
                        //=RS485个数：（1byte）+RS485(X个):(序号,1byte C语言枚举类型,文件Protocal.cs中类型RS485ProtocolEnum,名称显示，字符描述字符的个数为50个，数组中，ANSI编码)
                        //要求PACK主机能根据这个顺序生成一系列数组显示，供后面主机读取选择，这个顺序作为主机读取显示的唯一顺序。
                        //且主机内部必须预留至少的：50个CAN和50个RS485
                        //CAN协议数量-
                        byte num1 = buffer[pos++];
                        // The reported counts are stored as given, before the serial bytes are
                        // read.
                        BMSInstance.CANProtocolNumber = num1;
                        for (int i = 0; i < num1; i++)
                        {
                            // Entries are appended to the existing lists, and this case does not
                            // clear them first. Each ProtocolItem is built from its serial byte
                            // alone.
                            BMSInstance.CANProtocolList.Add(new ProtocolItem(buffer[pos++]));
                        }
                        byte num2 = buffer[pos++];
                        BMSInstance.RS485ProtocolNumber = num2;
                        for (int i = 0; i < num2; i++)
                        {
                            BMSInstance.RS485ProtocolList.Add(new ProtocolItem(buffer[pos++]));
                        }
                    }
                    break;
                // Protocol names: a count byte, then for each protocol a serial byte and a
                // NUL-terminated name. PACKCOMMAND from the request decides how the reply is read.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        //*CAN个数：（1byte）+CAN(X个):(序号,1byte C语言枚举类型,文件Protocal.cs中类型CanProtocolEnum,名称显示，字符描述字符的个数为50个，数组中，ANSI编码)
                        //=RS485个数：（1byte）+RS485(X个):(序号,1byte C语言枚举类型,文件Protocal.cs中类型RS485ProtocolEnum,名称显示，字符描述字符的个数为50个，数组中，ANSI编码)
                        //要求PACK主机能根据这个顺序生成一系列数组显示，供后面主机读取选择，这个顺序作为主机读取显示的唯一顺序。
                        //且主机内部必须预留至少的：50个CAN和50个RS485
                        //CAN协议数量-
                        byte num1 = buffer[pos++];
                        // PACKCOMMAND[0] == 0 selects plain ASCII names. Any other value selects
                        // the byte-collecting path, which detects UTF-8 or GB2312.
                        bool ASCII = _rpack.PACKCOMMAND[0] == 0;
                        // Nothing is applied unless the reply count equals PACKCOMMAND[2]. A
                        // mismatch leaves every name unchanged, though the bookkeeping above has
                        // already run.
                        if (num1 == _rpack.PACKCOMMAND[2])//PACK返回的协议数量和查询输入的一致
                        {
                            // PACKCOMMAND[1] == 1 targets the RS485 list; any other value targets
                            // the CAN list.
                            ObservableCollection<ProtocolItem> list = _rpack.PACKCOMMAND[1] == 1 ? BMSInstance.RS485ProtocolList : BMSInstance.CANProtocolList;
                            for (int i = 0; i < num1; i++)
                            {
                                byte pNum = buffer[pos++];
                                string nameStr = string.Empty;
                                if (ASCII)
                                {
                                    //逐字节读取，遇到\0结束
                                    while (pos < buffer.Length)
                                    {
                                        // The ASCII path reads one byte per character and stops at
                                        // NUL, which is consumed. It also stops at the end of the
                                        // buffer, so a missing terminator takes the rest of the
                                        // payload.
                                        string str = System.Text.Encoding.ASCII.GetString(buffer, pos++, 1);
                                        if (str == "\0")
                                        {
                                            break;
                                        }
                                        nameStr += str;
                                    }
                                }
                                else
                                {
                                    // Raw name bytes are gathered up to a NUL (also consumed) so
                                    // that the encoding can be chosen from them before decoding.
                                    List<byte> cs = new List<byte>();
                                    while (pos < buffer.Length)
                                    {
                                        byte nbyte = buffer[pos++];
                                        if (nbyte == 0)
                                        {
                                            break;
                                        }
                                        cs.Add(nbyte);
                                    }
                                    // The hex text of the bytes starts with "E" only when the
                                    // first byte is 0xE0 to 0xEF, a UTF-8 lead byte for three-byte
                                    // characters. An empty name gives "", which falls through to
                                    // GB2312 and decodes to "".
                                    if (System.BitConverter.ToString(cs.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        nameStr = System.Text.Encoding.UTF8.GetString(cs.ToArray());//UTF-8
                                    }
                                    else
                                    {
                                        // Names whose first byte is outside 0xE0 to 0xEF are
                                        // decoded as GB2312, including names that are pure ASCII.
                                        nameStr = System.Text.Encoding.GetEncoding("GB2312").GetString(cs.ToArray());//GB2312
                                    }
                                }
                                // Names are matched by ProtocolSerial, not by position. A serial
                                // missing from the list has its name dropped, but pos has still
                                // moved past it, so the following entries stay aligned.
                                var proItem = list.FirstOrDefault(n => n.ProtocolSerial == pNum);
                                if (proItem != null)
                                {
                                    proItem.ProtocolName = nameStr;
                                }
                            }
                        }
                    }
                    break;
                // Active protocol reply: two serial bytes, first CAN then RS485. These are turned
                // into positions in the protocol lists built by 0x60.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        byte[] buffer = _rpack.Bytes;
                        int pos = 0;
                        //*CAN个数：（1byte）+CAN(X个):(序号,1byte C语言枚举类型,文件Protocal.cs中类型CanProtocolEnum,名称显示，字符描述字符的个数为50个，数组中，ANSI编码)
                        //=RS485个数：（1byte）+RS485(X个):(序号,1byte C语言枚举类型,文件Protocal.cs中类型RS485ProtocolEnum,名称显示，字符描述字符的个数为50个，数组中，ANSI编码)
                        //要求PACK主机能根据这个顺序生成一系列数组显示，供后面主机读取选择，这个顺序作为主机读取显示的唯一顺序。
                        //且主机内部必须预留至少的：50个CAN和50个RS485
                        //CAN协议数量-
                        if (buffer.Length == 2)
                        {
                            // The serial is looked up in CANProtocolList and its position is
                            // stored. With serials [3, 7, 9] and a reply of 7, CanProtocol becomes
                            // 1. If no entry matches, CanProtocol keeps its previous value.
                            byte num1 = buffer[pos++];
                            for (int i = 0; i < BMSInstance.CANProtocolList.Count(); i++)
                            {
                                if (BMSInstance.CANProtocolList[i].ProtocolSerial == num1)
                                {
                                    BMSInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            // The second byte is mapped through RS485ProtocolList in the same way,
                            // with the same no-match rule.
                            byte num2 = buffer[pos++];
                            for (int i = 0; i < BMSInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BMSInstance.RS485ProtocolList[i].ProtocolSerial == num2)
                                {
                                    BMSInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 here, while the 0xEB reply stores a real mode
                            // byte.
                            BMSInstance.ProtocolSetting.Mode = -2;//模式             
                        }
                        else
                        {
                            // A payload that is not exactly 2 bytes sets both protocol positions
                            // to -1 and Mode to -2.
                            BMSInstance.ProtocolSetting.CanProtocol = -1;//CAN
                            BMSInstance.ProtocolSetting.RS485Protocol = -1;//485
                            BMSInstance.ProtocolSetting.Mode = -2;//模式                              
                        }
                    }
                    break;
                // Every other command is a plain acknowledgement. It is marked answered either
                // way, and num picks between the error banner and the success banner.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // A nonzero num flashes ShowErr for two seconds. The return here has the
                        // same effect as the break below, because nothing follows the switch.
                        if (_rpack.num != 0)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BMSInstance.ShowErr = false;
                            });
                            return;
                        }
                        else
                        {
                            // num of 0 is treated as success: the bookkeeping is reset and
                            // ShowSuccess is flashed for one second.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BMSInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }
    }
}
