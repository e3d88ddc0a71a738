/*
 * Decodes each reply frame from the RS-485 link and writes its values into the shared BmsInstance
 * model. AnalyseData switches on the reply's command byte. Read replies fill the pack count, cell
 * voltages and temperatures, alarm and state bits, history records and device strings. Paired
 * configuration replies either just advance a numbered progress label or unpack big-endian fields
 * into the FormCfg1, FormCfg2, BmsCfgs and SystemCfgs entries, and any unmatched command is
 * handled as a write acknowledgement. Many branches call GlobalMaster.RestoreStatus first, and a
 * nonzero _rpack.num in the configuration and default branches raises a timed error flag on a
 * background task.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols
{
    public partial class BS_PACE_RS485_LS_V13 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：以太网服务端、客户端两页（SystemCfgs[8]、[9]，应答 0xF3 填）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            return WithEthernetPages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Dispatches on _rpack.cmd. Each case checks that Bytes is not null before using the
        /// payload; a null payload leaves state untouched, except in 0xA1, which clears
        /// IsReadBoardRecords. Multi-byte fields are read big-endian, high byte first, by advancing
        /// a local nIndex cursor, so the order of reads in a case must match the frame layout
        /// exactly. Per-pack data is indexed by BmsInstance.SelectPack - 1, so that value is
        /// treated as 1-based and must be at least 1.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                #region  读命令
                case 0x00://协议版本
                    // Replies shorter than 20 bytes are ignored. The whole payload, not just its
                    // first 20 bytes, is decoded as ASCII, and every NUL and space is stripped, so
                    // padding anywhere in the text disappears: "V1 3\0\0" would be stored as
                    // "V13".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://CAN连接数量
                    // An empty payload skips the update, so the counters below keep their values.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // Only the first payload byte is used, as the count passed to InitPACKS;
                        // any later bytes are ignored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // After a decoded reply, the communication and timeout counters for the
                        // connection's SelectPack are reset to 0 and Analysed is set. That
                        // SelectPack index is used as is, without the -1 applied to
                        // MonitoringData. A successful 0x44 reply ends with the same three steps.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量
                    // A null payload does nothing here, not even an errIndex increment, whereas a
                    // payload that fails to decode is counted below.
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true when the first PACKCOMMAND byte is 0xFF.
                        // Only packs[0] of the result is read afterwards, so only the first pack
                        // in the reply reaches MonitoringData.
                        PACKAnalog analog = SumPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // The cell voltages are summed to check the frame before anything is
                            // stored.
                            double voltageSum = 0;
                            // CurrentAdr is recorded before the plausibility check, so it changes
                            // even when the frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                voltageSum += item;
                            }
                            // The sum must fall within 80% to 120% of the reported pack voltage.
                            // For example, PackAllVoltage 52000 accepts sums from 41600 to 62400,
                            // so 16 cells of 3250 (sum 52000) pass. With no cells the sum is 0,
                            // which passes only when the pack voltage is also 0.
                            if (voltageSum < (analog.packs[0].PackAllVoltage * 0.8) || voltageSum > (analog.packs[0].PackAllVoltage * 1.2))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame increments errIndex and returns early, skipping
                                // MonitoringData, CurrentMonitoringData and RestoreStatus.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Raw fields are scaled here: voltages are divided by 1000 and
                            // currents by 100. For example, 52340 becomes 52.34 and -1250 becomes
                            // -12.5. Cycles, SOH, SOC and the two capacities are copied unscaled.
                            // The sign of SelectCurrent is read again in 0x44 to set the charge
                            // and discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (analog.packs[0].PackAllVoltage / 1000d);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (analog.packs[0].PackCurrent / 100d);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = (analog.packs[0].Cycles);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = (analog.packs[0].PackRemainingCapacity);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = (analog.packs[0].PackFullyCapacity);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (analog.packs[0].IndependentVoltage / 1000d);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (analog.packs[0].IndependentCurrent / 100d);
                            // The cumulative charge and discharge totals are multiplied by 0.001,
                            // so 123456 becomes 123.456.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = (analog.packs[0].TotalDischargeCapacity * 0.001);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeElectronic = (analog.packs[0].TotalDischargeElectronic * 0.001);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = (analog.packs[0].TotalChargeCapacity * 0.001);
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeElectronic = (analog.packs[0].TotalChargeElectronic * 0.001);
                            //单体资料数量
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt through CheckBeginInvokeOnUI, so the
                                // collection is changed on the UI thread. That work may run after
                                // this handler has already set the max, min and difference fields
                                // below, and those fields do not read the list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // (written by 0x44) are saved first and carried over by
                                    // position, because this reply holds voltages only.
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
                                        // Saved flags are reused only when BatteryNum does not
                                        // exceed the saved count; otherwise every new cell gets
                                        // alarm 0 and not balanced. For example, 16 saved and 16
                                        // new keeps the flags, while 16 saved and 20 new resets
                                        // them all. Cells are numbered from 1.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(
                                                    i + 1,
                                                    analog.packs[0].SingleBatteryVoltages[i],
                                                    (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0),
                                                    analog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false
                                                ));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill, cells are created from their voltages
                                        // alone, numbered from 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(
                                                    i + 1,
                                                    analog.packs[0].SingleBatteryVoltages[i]
                                                ));
                                        }
                                    }
                                });
                                // Max and Min run over the whole decoded voltage array.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = (analog.packs[0].SingleBatteryVoltages.Max());
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = (analog.packs[0].SingleBatteryVoltages.Min());
                                // The indexes are the 1-based position of the first matching cell.
                                // With voltages {3300, 3350, 3350}, the max is 3350 at index 2 and
                                // the min is 3300 at index 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = (Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1);
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = (Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1);
                                // The difference stays in raw voltage units; in the example above
                                // it is 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage);
                            }
                            // The temperature list is rebuilt on the UI thread in the same way as
                            // the cell list.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // The last two readings are labelled as the MOS and environment
                                // sensors, and all earlier readings are numbered probes starting
                                // at 1. A raw value minus 2730, times 0.1, gives the displayed
                                // value: 2980 gives 25.0.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Previous alarms are carried over only to numbered
                                        // probes, matched by position i while i is below the saved
                                        // count. The MOS and environment entries are recreated
                                        // without an alarm argument.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // After the loop, one extra entry is appended with the
                                            // average of the first four raw readings. For example,
                                            // 2980, 2990, 3000 and 3010 average 2995, giving (2995
                                            // - 2730) * 0.1 = 26.5. The list therefore holds
                                            // TemperatureNum + 1 entries, which 0x44 compares
                                            // against its alarm array length.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0))
                                                    );
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                   new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                   );
                                        }
                                        //平均电池温度
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round(((analog.packs[0].Temperatures.Take(4).Select(x => (int)x).Average() - 2730)) * 0.1, 1))
                                            );
                                    }
                                    else
                                    {
                                        // This is the same layout without saved alarms, and it
                                        // also ends with the appended average entry.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))
                                                    );
                                        }
                                        //平均电池温度
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round(((analog.packs[0].Temperatures.Take(4).Select(x => (int)x).Average() - 2730)) * 0.1, 1))
                                            );
                                    }
                                });
                            }
                            // CurrentMonitoringData points at the selected pack's entry once the
                            // scalar fields are written. The UI-thread list rebuilds may still be
                            // pending, and RestoreStatus runs only for accepted frames.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when SumPackAnalog returns null or no first pack. It is
                            // counted in errIndex like the voltage check.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44://报警信息查询
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The reply address and info length are passed to PACKAlarms along
                            // with the payload. Any exception while parsing or applying the result
                            // goes to the catch below, which logs it when logging is on and
                            // increments errIndex.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarm != null && alarm.packs[0] != null)
                            { 
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are converted into flags indexed by
                                // cell position, which set IsBalanced below.
                                bool[] toBalanced = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the alarm array length equals
                                // the current cell count, so a reply that arrives before 0x42 has
                                // built the list, or with a different count, leaves cells
                                // unchanged. toBalanced must have at least that many entries, or
                                // indexing throws into the catch.
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = toBalanced[i];
                                    }
                                }
                                // The temperature list includes the average entry appended by
                                // 0x42, so the alarm array must match that full count for any
                                // temperature alarm to be applied.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Bit tests on the status bytes: ProtectStates2 0x80 sets
                                // FullyCharge. InstructionsStates 0x02 sets the charge MOS state,
                                // 0x04 the discharge MOS state, 0x80 the heater, 0x20 ACin and
                                // 0x01 Limit. For example, InstructionsStates 0x06 turns both MOS
                                // states on and the other flags off.
                                BmsInstance.PackStates.FullyCharge = ((alarm.packs[0].ProtectStates2 & 0x80) == 0x80);
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = ((alarm.packs[0].InstructionsStates & 0x20) == 0x20);
                                BmsInstance.PackStates.Limit = ((alarm.packs[0].InstructionsStates & 0x01) == 0x01);
                                // These two flags come from the current stored by the last
                                // accepted 0x42 reply, not from this frame. A current of exactly
                                // zero sets neither.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // ControlStates bits 0x20 and 0x10 are inverted, so a set bit
                                // disables the LED alarm or the limit, while bit 0x01 enables the
                                // beep directly. For example, 0x21 gives LED alarm off, limit on
                                // and beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarm.packs[0].ControlStates & 0x01) == 0x01));

                                // The fault, protection and warning texts are stored per pack and
                                // then copied to the Current* properties. The protection text also
                                // takes InstructionsStates as a third input.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                //软件开机默认状态
                                if (DefaultStatus)
                                {
                                    // Only on the first decoded 0x44 while DefaultStatus is true,
                                    // the "0x99_0809" setting takes the inverse of ControlStates
                                    // bit 0x08. Clearing DefaultStatus stops later replies from
                                    // overwriting that setting.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // These are the same resets as in 0x90, marking this exchange as
                                // decoded.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // Reached when PACKAlarms yields null or has no first pack.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are swallowed here: the frame is dropped and counted, and
                            // no state is partly rolled back.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析44命令失败,丢弃，" + ex); }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1://软件信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded, so the payload must hold at
                        // least 20 bytes or GetString throws. NULs and spaces are then stripped.
                        var softinfo = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softinfo;
                    }
                    break;
                case 0xC2://厂家信息 信息1 bms  信息2 pack
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // nLen = InfoLen / 2 characters are read. The first 20 form the BMS text
                        // and any beyond that form the pack text. For example, InfoLen 80 gives
                        // nLen 40, with characters 0..19 going to BMSInfo and 20..39 to PACKInfo.
                        // InfoLen 40 gives nLen 20, which sets only BMSInfo and leaves PACKInfo at
                        // its old value.
                        int nLen = _rpack.InfoLen / 2;
                        byte[] Byte1 = new byte[20];
                        bool Signal = false;
                        int nLen1 = (nLen - 20);
                        // Math.Max keeps the array size at 0 when nLen is below 20.
                        byte[] Byte2 = new byte[Math.Max(nLen1, 0)];
                        string info1 = string.Empty;
                        string info2 = string.Empty;
                        for (int i = 0; i < nLen; i++)
                        {
                            if (i <= 19)
                            {
                                // The payload is decoded as ASCII, one byte per character, so
                                // character i corresponds to byte i. nLen must not exceed the
                                // payload length, or Substring throws.
                                string Str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                info1 += Str;
                            }
                            else
                            {
                                // Signal records that characters beyond the first 20 exist, so
                                // PACKInfo is overwritten only for a reply that is long enough.
                                Signal = true;
                                if ((i - 20) < nLen1)
                                {
                                    string Str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    info2 += Str;
                                }
                            }
                        }
                        // NULs and spaces are stripped after the text is assembled, so padding
                        // inside the 20-character field is removed as well.
                        info1 = info1.Replace("\0", "").Replace(" ", "");
                        if (Signal)
                        {
                            info2 = info2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = info2;
                        }
                        BmsInstance.BMSInfo = info1;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and returns without adding a
                        // record. A null payload or any decoding exception does the same.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] ends = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int nIndex = 0, nNum;
                            string Time = string.Empty;
                            // The first six bytes are year offset from 2000, month, day, hour,
                            // minute and second, written without zero padding: hour 9 and minute 7
                            // appear as "9:7". 0xB1 pads the same fields to two digits.
                            Time += (ends[nIndex++] + 2000);
                            Time += "-";
                            Time += ends[nIndex++];
                            Time += "-";
                            Time += ends[nIndex++];
                            Time += " ";
                            Time += ends[nIndex++];
                            Time += ":";
                            Time += ends[nIndex++];
                            Time += ":";
                            Time += ends[nIndex++];
                            data.DataTime = Time;


                            // Index is one more than the number of records already in BoardData,
                            // which is read before this record is added on the UI thread.
                            data.Index = BmsInstance.BoardData.Count + 1;


                            // After the time comes a count byte and that many 16-bit cell
                            // voltages, then a count byte and that many 16-bit temperatures. For
                            // example, a count of 2 followed by 0x0C 0xE4 0x0C 0xEE gives 3300 and
                            // 3310.
                            nNum = ends[nIndex++];
                            for (int i = 0; i < nNum; i++)
                            {
                                // C# evaluates operands left to right, so the first nIndex++ reads
                                // the high byte and the second reads the low byte.
                                data.SingleBMSVoltages.Add((ushort)((ends[nIndex++] << 8) + (ends[nIndex++])));
                            }
                            nNum = ends[nIndex++];
                            for (int i = 0; i < nNum; i++)
                            {
                                // Each temperature is the raw value minus 2730, divided by 10;
                                // 2980 gives 25.0.
                                double value = ((ushort)((ends[nIndex++] << 8) + (ends[nIndex++])) - 2730) / 10.0;
                                data.Temperatures.Add(value);
                            }
                            // This is the average of the first four temperatures, matching the
                            // entry that 0x42 appends. With no temperatures, Average throws and
                            // the catch clears IsReadBoardRecords.
                            data.AverageCellTemp = data.Temperatures.Take(4).Average();

                            // Current is read as signed and divided by 100: 0xFB 0x1E is -1250,
                            // giving -12.5. Total voltage is unsigned and divided by 1000. Both
                            // capacities are unsigned and multiplied by 10.
                            data.Current = (short)((ends[nIndex++] << 8) + (ends[nIndex++])) / 100.0;
                            data.TotalVoltage = (ushort)((ends[nIndex++] << 8) + (ends[nIndex++])) / 1000.0;
                            data.RemainingCapacity = (ushort)((ends[nIndex++] << 8) + (ends[nIndex++])) * 10;
                            data.FullCapacity = (ushort)((ends[nIndex++] << 8) + (ends[nIndex++])) * 10;
                            // SOC is the remaining-to-full ratio as a percentage, rounded to a
                            // whole number and clamped to the range 0..100.
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100) { soc = 100; }
                            if (soc < 0) { soc = 0; }
                            data.SOC = soc;
                            // Five status bytes follow. byPF and byQI feed the protection text,
                            // byADD the fault text, and byADR and byAND the warning text.
                            byte byPF = ends[nIndex++];
                            byte byQI = ends[nIndex++];
                            byte byADD = ends[nIndex++];
                            byte byADR = ends[nIndex++];
                            byte byAND = ends[nIndex++];
                            byte byBMS = 0;

                            // A sixth status byte is read only when at least one unread byte
                            // remains; otherwise 0 is passed to the protection text.
                            if (ends.Count() >= nIndex + 1)
                                byBMS = ends[nIndex++];


                            // Max and Min throw on an empty voltage list, and the catch then
                            // clears IsReadBoardRecords without adding the record.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(byADD, 0);
                            data.ProtectMsg = GetProtectStr(byPF, byQI, byBMS);
                            data.WarnningMsg = GetAlarmStr(byADR, byAND);
                            // While isGenedSaveRecordsCloumn is false, a "GenBoardColumn" message
                            // carries this record's cell and temperature counts.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is added and "ScrollLast1" is sent on the UI thread, so
                            // BoardData is changed only there.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any exception, including a read past the end of a short payload,
                            // ends the record read without adding a record.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        // A null payload ends the record read in the same way as an empty one.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1://警报日期与时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Six bytes hold the year offset from 2000, then month, day, hour, minute
                        // and second, each padded to two digits (5 becomes "05"). At least six
                        // bytes are needed.
                        byte[] time = _rpack.Bytes;
                        string str = string.Empty;
                        str += (time[0] + 2000);
                        str += "-";
                        str += (time[1].ToString("D2"));
                        str += "-";
                        str += (time[2].ToString("D2"));
                        str += " ";
                        str += (time[3].ToString("D2"));
                        str += ":";
                        str += (time[4].ToString("D2"));
                        str += ":";
                        str += (time[5].ToString("D2"));
                        BmsInstance.BMSTime = str;

                        // The success flag is raised and cleared one second later on a thread-pool
                        // task, so the handler returns without waiting.
                        Task.Factory.StartNew(() =>
                       {
                           BmsInstance.ShowSuccess = true;
                           Thread.Sleep(1000);
                           BmsInstance.ShowSuccess = false;
                       });
                    }
                    break;
                #endregion
                #region 写配置
                // Write and read replies come in pairs such as D0/D1, D2/D3 and D4/D5. Write
                // replies only set the progress label, and read replies also unpack values. The
                // number in parentheses is the step shown to the user, not the order of the
                // command codes: D6/D7 show 3/15 and D4/D5 show 4/15.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num is handled as a device-side error: ShowExecuting is
                        // cleared and ShowErr is held for two seconds on a background task. The
                        // progress label still advances below.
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
                        // This label is the only other effect of a write reply, and the payload
                        // itself is not read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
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
                        // The read label is set before decoding, so a payload too short for the
                        // reads below throws after the label has already changed.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // D1 layout is an enable byte, then three 16-bit values (warning, protect,
                        // recovery), each divided by 1000 and shown with three decimals. For
                        // example, 0x0E 0x10 is 3600, shown as "3.600".
                        BmsInstance.FormCfg1[0].IsEnable = datas[nIndex++] == 0 ? false : true;

                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        byte val4 = (datas[nIndex++]);
                        // The delay byte is multiplied by 100, so 20 becomes "2000". The read
                        // needs 8 bytes in all.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((val4 * 100).ToString());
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
                        // Write step 2 pairs with the D3 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // This uses the same 8-byte layout as D1, written into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        byte val4 = datas[nIndex++];
                        // The delay byte is multiplied by 100, as in D1.
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((val4*100).ToString());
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
                        // Write step 4 belongs to D4, although D6 below is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // This uses the same 8-byte layout as D1, written into FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        byte val4 = datas[nIndex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((val4*100).ToString());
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
                        // Write step 3 pairs with the D7 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // This uses the same 8-byte layout as D1, written into FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        byte val4 = datas[nIndex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((val4*100).ToString());
                    }
                    break;
                case 0xD8://电流、电压量程系数设置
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
                        // Write step 5 pairs with the D9 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9://电流、电压量程系数设置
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // D9 fills BmsCfgs[0]: an enable byte, two unscaled 16-bit values (0x00
                        // 0x64 gives 100), then a delay byte multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                        byte val4 = (datas[nIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val4*100);
                    }
                    break;
                case 0xDA://外部充电器关机阈值点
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
                        // Write step 6 pairs with the DB read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB://外部充电器关机阈值点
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = datas[nIndex++] == 0 ? false : true;
                        // These two values are read as signed 16-bit and passed through Math.Abs,
                        // so the sign is dropped: 0xFF 0x9C (-100) is stored as 100. A raw value
                        // of 0x80 0x00 (-32768) makes Math.Abs throw OverflowException.
                        short val1 = (short)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val1));
                        short val2 = (short)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val2));
                        byte val4 = (datas[nIndex++]);
                        // The delay byte is multiplied by 100 into BmsCfgs[2].Configs[2]. E3 fills
                        // entries 3 and 4 of the same page.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val4*100);
                    }
                    break;
                case 0xDC://充电器、加热系统设置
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
                        // Write step 9 pairs with the DD read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD://充电器、加热系统设置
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // DD holds one enable byte and two groups of three temperatures. Each raw
                        // value is divided by 10, rounded, reduced by 273 and shown with two
                        // decimals: 3231 gives 323.1 - 273 = "50.10". The read needs 13 bytes.
                        BmsInstance.FormCfg2[0].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own and copies the one read for
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                case 0xDE://充电器、加热系统设置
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
                        // Write step 10 pairs with the DF read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF://充电器、加热系统设置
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // This uses the same 13-byte layout as DD, written into FormCfg2[1] and
                        // then FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));

                        // FormCfg2[3] copies the enable flag of FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                case 0xE2://环境+风扇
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
                        // Write step 7 pairs with the E3 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // One signed 16-bit value has its sign dropped through Math.Abs, as in DB,
                        // and goes to BmsCfgs[2].Configs[3].
                        short val1 = (short)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val1));
                        byte val4 = (datas[nIndex++]);
                        // The last byte is multiplied by 25, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val4*25);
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
                        // Write step 11 pairs with the E5 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;

                       
                        // Only the first byte is read, and nIndex is not advanced because nothing
                        // follows. It is multiplied by 25, so 8 becomes 200, and stored in
                        // BmsCfgs[2].Configs[5].
                        byte val4 = datas[nIndex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(val4*25);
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
                        // Write step 13 pairs with the A0 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // The first value is divided by 1000 and stored in BmsCfgs[3].Configs[2],
                        // and the second is stored raw in Configs[3]. B6 fills entries 0 and 1 of
                        // the same page.
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val1 / 1000.0);
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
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
                        // Write step 12 pairs with the B6 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // The first value is divided by 1000 (3450 gives 3.45) and stored in
                        // BmsCfgs[3].Configs[0], and the second is stored raw in Configs[1].
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)val1 / 1000.0);
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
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
                        // Write step 8 pairs with the AF read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // AF fills BmsCfgs[1] with a 16-bit value divided by 1000 (3450 gives
                        // 3.45), a raw 16-bit value, and then a raw byte.
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)val1 / 1000.0);
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                        byte val3 = (datas[nIndex++]);
                        // Unlike the delay bytes in the D-series reads, this byte is stored
                        // without scaling.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(val3);
                    }
                    break;
                case 0xe0:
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
                        // Write step 14 pairs with the e1 read below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xe1:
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // This is a single group of one enable byte and three temperatures, with
                        // the same 273 offset as DD, written into FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                case 0xE6://写温度参数配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Unlike the earlier pairs, ShowExecuting is cleared whatever num is, and
                        // ReadStatu is emptied instead of showing a step number.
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
                        // An empty ReadStatu clears the progress text that the earlier steps
                        // wrote.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7://读温度参数配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // The enable byte and first group go to FormCfg2[6] and the second group
                        // to FormCfg2[5], in that order. The 273 offset and two-decimal format are
                        // the same as in DD.
                        BmsInstance.FormCfg2[6].IsEnable = datas[nIndex++] == 0 ? false : true;
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));

                        // FormCfg2[5] copies the enable flag of FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(val1 / 10.0, 2) - 273)).ToString("F2"));
                        val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(val2 / 10.0, 2) - 273)).ToString("F2"));
                        val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(val3 / 10.0, 2) - 273)).ToString("F2"));

                    }
                    break;
                case 0xA6://设置均衡参数配置读写
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // There are three unsigned 16-bit values, each multiplied by 10, for
                        // SystemCfgs[5]: 0x00 0x32 is 50, stored as 500. Here SetValue is
                        // assigned, not called.
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
                        ushort val3 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;
                        // This case has no num check, so any A6 reply with a payload shows success
                        // for one second.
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
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;
                        // One raw 16-bit value goes into SystemCfgs[3].Configs[0], with no scaling
                        // and no num check.
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int nIndex = 0;                        
                        // The payload needs 30 bytes, read in order: a dotted group of 4 bytes, a
                        // colon-separated group of 6 bytes, three more dotted groups of 4, and a
                        // 16-bit number for SystemCfgs[8]; then a dotted group of 4 and a 16-bit
                        // number for SystemCfgs[9].
                        string cfg1 = datas[nIndex++].ToString()+"."+ datas[nIndex++].ToString() + "." + datas[nIndex++].ToString() + "." + datas[nIndex++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = cfg1;
                        // Dotted groups print bytes in decimal, while this group prints them as
                        // two-digit uppercase hex: byte 10 appears as "10" in a dotted group but
                        // as "0A" here.
                        string cfg2 = datas[nIndex++].ToString("X2") + ":" + datas[nIndex++].ToString("X2") + ":" + datas[nIndex++].ToString("X2") + ":" + datas[nIndex++].ToString("X2") + ":" + datas[nIndex++].ToString("X2") + ":" + datas[nIndex++].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = cfg2;
                        string cfg3 = datas[nIndex++].ToString() + "." + datas[nIndex++].ToString() + "." + datas[nIndex++].ToString() + "." + datas[nIndex++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = cfg3;
                        string cfg4 = datas[nIndex++].ToString() + "."+ datas[nIndex++].ToString() + "." + datas[nIndex++].ToString() + "." + datas[nIndex++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = cfg4;
                        string cfg5 = datas[nIndex++].ToString() + "."+ datas[nIndex++].ToString() + "." + datas[nIndex++].ToString() + "." + datas[nIndex++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = cfg5;
                        // The 16-bit values are shown in decimal text: 0x1F 0x90 gives "8080".
                        ushort val1 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = val1.ToString();

                        // Page 9 reuses the same cursor, so its fields start right after page 8's
                        // 24 bytes.
                        string cfg6 = datas[nIndex++].ToString() + "."+ datas[nIndex++].ToString() + "." + datas[nIndex++].ToString() + "." + datas[nIndex++].ToString();
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = cfg6;
                        ushort val2 = (ushort)((datas[nIndex++] << 8) + (datas[nIndex++]));
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = val2.ToString();
                        // Success is shown for one second after both pages are filled, with no num
                        // check.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 控制命令
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0 is examined further. Other 0xFF replies reach
                        // break after RestoreStatus with no flag shown.
                        if (_rpack.num == 0)
                        {
                            byte[] PowerOffBytes = _rpack.Bytes;
                            // The reply must be longer than 0x19 (25) bytes, that is at least 26,
                            // and start with 0xE5. Otherwise no flag is shown.
                            if (PowerOffBytes.Length > 0x19)
                            {
                                if (PowerOffBytes[0] == 0xE5)
                                {
                                    // The first 25 bytes are compared with this fixed sequence. A
                                    // match shows success for one second, and a mismatch shows the
                                    // error flag for two seconds.
                                    byte[] res = new byte[] { 0xE5,0xA4,0x8D,0xE4,0xBD,0x8D,0xE5,0xAF,0x84,0xE5,0xAD,0x98,0xE5,0x99,0xA8,0xE7,0x9A,0x84,0xE5,0x80,0xBC,0xE6,0x98,0xAF,0x3A };
                                    if (PowerOffBytes.Take(0x19).SequenceEqual(res))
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
                                    // This returns instead of using break; there is no code after
                                    // the switch, so both have the same effect.
                                    return;
                                }
                            }
                        }
                    }

                    break;
                default:
                    #region 写
                    // Unmatched commands are handled as write acknowledgements. A null payload
                    // does nothing here, not even RestoreStatus.
                    if (_rpack.Bytes != null)
                    {
                        // A nonzero num shows the error flag for two seconds, and zero shows
                        // success for one second. Unlike the paired configuration cases,
                        // ShowExecuting is not cleared here.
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
                    #endregion
                    break;
                    #endregion
            }
        }
    }
}
