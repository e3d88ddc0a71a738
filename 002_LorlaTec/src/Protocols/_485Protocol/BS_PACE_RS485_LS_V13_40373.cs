/*
 * Turns reply frames from a battery management system on an RS-485 link into application state for
 * one protocol variant. AnalyseData switches on the reply's cmd byte. Live analog (0x42) and
 * alarm/status (0x44) replies fill the monitoring record of the pack at BmsInstance.SelectPack,
 * version and info replies fill text fields, and 0xA1 appends history records. Paired
 * write-acknowledge and read replies step a parameter transfer whose progress label, with a stage
 * out of 15, lives in ReadStatu. Most branches first call GlobalMaster.RestoreStatus and report
 * the outcome by raising ShowSuccess or ShowErr for one or two seconds from a background task,
 * while observable collections are rebuilt later on the UI thread through DispatcherHelper.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_RS485_LS_V13_40373 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：以太网服务端、客户端两页（SystemCfgs[8]、[9]，应答 0xF3 填）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base page list is passed through WithEthernetPages before being returned. The
            // 0xF3 branch of AnalyseData writes SystemCfgs[8] and [9] by fixed index, so those
            // positions must exist by the time that reply arrives.
            return WithEthernetPages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// 解析数据包
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The cmd byte selects a branch, and bytes with no matching case fall to default,
            // which only reports success or failure from num. Branches that guard on a null
            // payload do nothing at all for one, not even the RestoreStatus call, so whatever
            // state RestoreStatus would reset stays as it was until another reply arrives.
            switch (_rpack.cmd)
            {
                case (byte)CMD._0x00:
                    {
                        // A 0x00 reply is accepted only with at least 20 payload bytes, and a
                        // shorter or missing payload leaves OldProtocol unchanged. The whole
                        // payload, not just the first 20 bytes, is decoded as ASCII, and every NUL
                        // and space is removed, so padding anywhere in the text disappears.
                        if (_rpack.Bytes == null || _rpack.Bytes.Length < 20) break;
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        break;
                    }
                case (byte)CMD._0x90:
                    if (_rpack.Bytes == null || _rpack.Bytes.Length == 0) break;
                    // Only the first payload byte is passed to InitPACKS and the rest of the 0x90
                    // payload is ignored. An empty payload is dropped by the check above, before
                    // this index is read.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // These counters are indexed by SerialConnectViewModel.SelectPack, which is a
                    // different property from the BmsInstance.SelectPack used for the monitoring
                    // arrays. The three writes reset that pack's communication and timeout
                    // counters and set Analysed, and a successful 0x44 reply ends with the same
                    // three writes.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    break;
                case (byte)CMD._0x42:
                    if (_rpack.Bytes == null) break;
                    // SumPackAnalog parses the analog payload. Its second argument is true when
                    // the first PACKCOMMAND byte is 0xFF, and InfoLen is passed on unchanged. Only
                    // packs[0] is used below, and a null packs[0] sends control to the else
                    // branch, which logs and counts an error.
                    PACKAnalog co = SumPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.InfoLen);
                    if (co.packs[0] != null)
                    {
                        // Cell voltages are summed as a cross-check against the reported pack
                        // voltage before anything is stored.
                        double tempVoltage = 0;
                        // CurrentAdr is written before the plausibility check, so it changes even
                        // when the frame is then rejected.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (var item in co.packs[0].SingleBatteryVoltages)
                        {
                            tempVoltage += item;
                        }
                        // The frame is kept only when the cell sum lies within 80% to 120% of
                        // PackAllVoltage, both taken in the same raw unit. Example: PackAllVoltage
                        // 52000 allows sums from 41600 to 62400, so a sum of 40000 is logged,
                        // counted in errIndex, and nothing below is written.
                        if (tempVoltage < co.packs[0].PackAllVoltage * 0.8 || tempVoltage > co.packs[0].PackAllVoltage * 1.2)//监控数据包有可能会读到充电机通讯数据，导致大量告警出现，此时需要过滤掉。
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            break;
                        }
                        // MonitoringData is indexed with SelectPack - 1, so SelectPack is 1-based
                        // and must be between 1 and the array length. Raw voltage is divided by
                        // 1000 and current by 100: a voltage of 52340 becomes 52.34 and a current
                        // of -1250 becomes -12.5.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = co.packs[0].PackAllVoltage / 1000d;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = co.packs[0].PackCurrent / 100d;
                        // Cycles, SOH, SOC and both capacities are stored exactly as parsed, with
                        // no scaling.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = co.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = co.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = co.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = co.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = co.packs[0].PackFullyCapacity;

                        // The independent voltage and current use the same divisors as the pack
                        // values above, 1000 and 100.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = co.packs[0].IndependentVoltage / 1000d;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = co.packs[0].IndependentCurrent / 100d;

                        // The four lifetime totals are scaled by 0.001, so a raw 123456 is stored
                        // as 123.456.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = co.packs[0].TotalDischargeCapacity * 0.001;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeElectronic = co.packs[0].TotalDischargeElectronic * 0.001;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = co.packs[0].TotalChargeCapacity * 0.001;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeElectronic = co.packs[0].TotalChargeElectronic * 0.001;

                        // The cell list and the cell statistics are updated only when the frame
                        // reports at least one cell. With BatteryNum 0, the previous cells and
                        // min/max values remain in place.
                        if (co.packs[0].BatteryNum > 0)
                        {
                            // The list rebuild is posted to the UI dispatcher, so it can run after
                            // the statistics below and after CurrentMonitoringData is assigned.
                            // The lambda reads BmsInstance.SelectPack when it runs, not when it is
                            // queued.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                             {
                                 // Alarm and balance flags arrive with 0x44, so before the list is
                                 // cleared the current flags are copied by position and handed to
                                 // the new entries. This keeps the flags from the last alarm reply
                                 // across each analog refresh.
                                 if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                 {
                                     ObservableCollection<PACKData.AlarmEnum> ala = new ObservableCollection<PACKData.AlarmEnum>();
                                     ObservableCollection<bool> bala = new ObservableCollection<bool>();
                                     foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                     {
                                         ala.Add(battery.Alarm);
                                         bala.Add(battery.IsBalanced);
                                     }
                                     BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                     for (int i = 0; i < co.packs[0].BatteryNum; i++)
                                     {
                                         // Old flags are reused only when the previous list had at
                                         // least BatteryNum entries. Otherwise every new cell gets
                                         // Normal and not balanced. Example: 16 old entries and 16
                                         // new cells keep their flags, while 15 old entries and 16
                                         // new cells reset all of them. Cell numbers passed to the
                                         // constructor are 1-based.
                                         BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, co.packs[0].SingleBatteryVoltages[i], co.packs[0].BatteryNum <= ala.Count ? ala[i] : PACKData.AlarmEnum.Normal, co.packs[0].BatteryNum <= bala.Count ? bala[i] : false));
                                     }
                                 }
                                 else
                                 {
                                     // With an empty list there are no flags to keep, so cells are
                                     // created with the constructor's defaults.
                                     BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                     for (int i = 0; i < co.packs[0].BatteryNum; i++)
                                     {
                                         BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, co.packs[0].SingleBatteryVoltages[i]));
                                     }
                                 }
                             });
                            // Max and Min run over the whole parsed voltage array, independently
                            // of the UI rebuild above. Array.IndexOf returns the first match, and
                            // adding 1 gives a 1-based cell number. For [3300, 3350, 3350] the
                            // maximum is reported at cell 2 and the minimum at cell 1, with a
                            // difference of 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = co.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = co.packs[0].SingleBatteryVoltages.Min();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(co.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(co.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }

                        // Temperatures are rebuilt only when the frame reports at least one
                        // sensor.
                        if (co.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                               {
                                   // Unlike the cell list, which resets every flag when its old
                                   // count is too small, each sensor index here keeps its old
                                   // alarm if the previous list reached that index. The MOS,
                                   // environment and average entries are created without a
                                   // carried-over alarm.
                                   if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                   {
                                       ObservableCollection<PACKData.AlarmEnum> ala = new ObservableCollection<PACKData.AlarmEnum>();
                                       foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                       {
                                           ala.Add(item.Alarm);
                                       }
                                       BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                       //最后2位是mos和环温
                                       for (int i = 0; i < co.packs[0].TemperatureNum; i++)
                                       {
                                           // (raw - 2730) * 0.1, rounded to one decimal, turns
                                           // tenths of a kelvin into degrees Celsius: raw 2980
                                           // becomes 25.0 and raw 2630 becomes -10.0. With
                                           // TemperatureNum 6, indexes 0 to 3 become numbered
                                           // sensors 1 to 4, index 4 the MOS entry and index 5 the
                                           // environment entry. With TemperatureNum 1, the single
                                           // reading becomes the environment entry.
                                           if (i < co.packs[0].TemperatureNum - 2)
                                               BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((co.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ala.Count() ? ala[i] : PACKData.AlarmEnum.Normal));
                                           else if (i == co.packs[0].TemperatureNum - 2)
                                               BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((co.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                           else if (i == co.packs[0].TemperatureNum - 1)
                                               BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((co.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                       }
                                       // An average entry is appended after the sensors, so
                                       // Temperatures ends with TemperatureNum + 1 entries. The
                                       // 0x44 branch applies temperature alarms only when its
                                       // alarm array has that same length.
                                       BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round((co.packs[0].AverageCellTemp - 2730) * 0.1, 1)));
                                   }
                                   else
                                   {
                                       // The empty-list path builds the same entries as the path
                                       // above, only without carried-over alarm flags.
                                       BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                       for (int i = 0; i < co.packs[0].TemperatureNum; i++)
                                       {
                                           if (i < co.packs[0].TemperatureNum - 2)
                                               BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((co.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                           else if (i == co.packs[0].TemperatureNum - 2)
                                               BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((co.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                           else if (i == co.packs[0].TemperatureNum - 1)
                                               BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((co.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                       }
                                       // The appended average uses the same 2730 offset and 0.1
                                       // scale as the sensor readings.
                                       BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round((co.packs[0].AverageCellTemp - 2730) * 0.1, 1)));
                                   }
                               });
                        }

                        //当前监控页面
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                        // RestoreStatus is reached only after a frame has passed the checks and
                        // been stored. A rejected 0x42 frame never calls it.
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        // A null packs[0] is treated as a length error: it is logged when logging
                        // is on and counted in errIndex, and no stored value changes.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                    break;
                case (byte)CMD._0x44:
                    if (_rpack.Bytes == null) break;
                    try
                    {
                        // PACKAlarms construction and every step below sit inside the try, so any
                        // exception thrown while parsing or applying the alarms is logged and
                        // counted in errIndex instead of leaving AnalyseData.
                        PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (alarm == null || alarm.packs[0] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                        BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                        // BalancedStatus2Array expands the two equalisation bytes into one flag
                        // per cell. Those flags are then read by cell index alongside
                        // SingleBatteryAlarms.
                        bool[] bala = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                        // Cell alarms are applied only when the alarm array matches the length of
                        // the cell list rebuilt by 0x42. If the counts differ, including when that
                        // UI rebuild has not run yet, the cell flags are left unchanged for this
                        // frame.
                        if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                        {
                            for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bala[i];
                            }
                        }
                        // The count must match the Temperatures list, which includes the average
                        // entry appended by 0x42. Any other length skips the temperature alarms.
                        if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length) //3.LCD显示 2.SINGLE
                        {
                            for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                            }
                        }
                        // Bit 7 of ProtectStates2 means fully charged. In InstructionsStates, 0x02
                        // and 0x04 are the charge and discharge MOS states, 0x80 the heater, 0x20
                        // ACin and 0x01 Limit. Example: InstructionsStates 0x86 sets charge MOS,
                        // discharge MOS and heater, and clears ACin and Limit.
                        BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                        BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x2) == 0x2);
                        BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x4) == 0x4);
                        BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                        BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                        BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                        // These two flags come from the sign of SelectCurrent stored by the last
                        // accepted 0x42 frame, not from this reply. A current of exactly 0 clears
                        // both.
                        BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                        BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                        // In ControlStates, bits 0x20 and 0x10 are inverted, so a set bit turns
                        // the LED alarm or the limit off, while bit 0x01 enables the beep
                        // directly. Example: ControlStates 0x21 disables the LED alarm, enables
                        // the limit and enables the beep.
                        BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                        BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                        BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                        // The fault, protection and warning texts are stored per pack at
                        // SelectPack - 1 and then copied into the Current fields. The protection
                        // text is built from both protect bytes together with InstructionsStates.
                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                        // DefaultStatus makes this a one-time copy. The first alarm reply after
                        // the flag is set writes config 0x99_0809 from the inverted 0x08 bit of
                        // ControlStates, then clears the flag so that later replies leave that
                        // config alone.
                        if (DefaultStatus)
                        {
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                            DefaultStatus = false;
                        }
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    catch (Exception ex)
                    {
                        // The logged text includes the whole exception, and errIndex counts it
                        // like the other rejected frames.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                    break;
                case (byte)CMD._0xC1:
                    if (_rpack.Bytes == null) break;
                    GlobalMaster.RestoreStatus();
                    // Only the first 20 payload bytes are decoded. NUL and space characters are
                    // then dropped, so padded text is stored without gaps.
                    string s = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = s;
                    break;
                case (byte)CMD._0xC2:
                    if (_rpack.Bytes == null) break;
                    GlobalMaster.RestoreStatus();
                    // InfoLen counts hex characters, so it is halved to get a byte count. The
                    // first 20 bytes are the BMS info and the rest are the pack info.
                    int packlen = _rpack.InfoLen / 2;
                    var bmsarr = new byte[20];
                    bool hasPackArr = false;
                    int packarrlen = packlen - 20;
                    var packarr = new byte[Math.Max(packarrlen, 0)];
                    System.String sbms = string.Empty;
                    System.String spack = string.Empty;
                    // Characters are taken one at a time from the ASCII decoding of the whole
                    // payload. Positions 0 to 19 go to the BMS text, and positions 20 up to
                    // packlen - 1 go to the pack text. Example: InfoLen 80 gives packlen 40, so
                    // each text gets 20 characters. With packlen 20 or less, hasPackArr stays
                    // false.
                    for (int i = 0; i < packlen; i++)
                    {
                        if (i <= 19)
                        {
                            var tmpstr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            sbms += tmpstr;
                        }
                        else
                        {
                            hasPackArr = true;
                            if ((i - 20) < packarrlen)
                            {
                                var tmpstr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                spack += tmpstr;
                            }
                        }
                    }
                    sbms = sbms.Replace("\0", "").Replace(" ", "");

                    // PACKInfo is replaced only when the reply ran past 20 bytes, so a short reply
                    // keeps the previous pack text. BMSInfo is overwritten every time.
                    if (hasPackArr)
                    {
                        spack = spack.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = spack;
                    }
                    BmsInstance.BMSInfo = sbms;
                    break;
                case (byte)CMD._0xA1:
                    //t=10s 被动查询历史事件
                    //按记录编号，返回记录内容。Eg:一条事件记录[记录编号2字节-记录年(1字节)-月(1字节)-日(1字节)-时(1字节)-分(1字节)-秒(1字节)-数据字节数1字节-数据内容]
                    if (_rpack.Bytes != null)
                    {
                        // RestoreStatus runs for any non-null history reply, including the empty
                        // one that ends the listing.
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the board records and clears
                        // IsReadBoardRecords. A null payload and any parse failure below do the
                        // same.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // The record is read with a running index. It holds six time bytes,
                            // then a cell count and that many big-endian cell voltages, then a
                            // temperature count and that many temperatures. After those come
                            // current, total voltage, remaining capacity and full capacity as
                            // 16-bit words, then five status bytes and an optional sixth.
                            byte[] bytes = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            String strTime = String.Empty;
                            // The year byte is offset by 2000, and the other fields are appended
                            // as plain numbers without zero padding, unlike the 0xB1 time. A month
                            // byte of 3 therefore appears as 3, not 03.
                            strTime += bytes[index++] + 2000;
                            strTime += "-";
                            strTime += bytes[index++];
                            strTime += "-";
                            strTime += bytes[index++];
                            strTime += " ";
                            strTime += bytes[index++];
                            strTime += ":";
                            strTime += bytes[index++];
                            strTime += ":";
                            strTime += bytes[index++];
                            data.DataTime = strTime;
                            // Index continues from the number of records already in BoardData. The
                            // new record is added to that list later, on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            int singlevoltnum, tempnum;
                            {
                                singlevoltnum = bytes[index]; index++;
                                for (int i = 0; i < singlevoltnum; i++)
                                {
                                    // Each voltage is read high byte first, and the two increments
                                    // move past both bytes. Example: 0x0C 0xE4 gives 3300.
                                    data.SingleBMSVoltages.Add((ushort)((bytes[index] << 8) + bytes[index + 1]));
                                    index++;
                                    index++;
                                }
                            }
                            {
                                tempnum = bytes[index]; index++;
                                // Each temperature is (raw - 2730) / 10, so a raw 2980 is stored
                                // as 25.0.
                                for (int i = 0; i < tempnum; i++)
                                {
                                    //单体温度 2730 
                                    var template = ((ushort)((bytes[index] << 8) + bytes[index + 1]) - 2730) / 10d;
                                    data.Temperatures.Add(template);
                                    index++;
                                    index++;
                                }
                            }
                            // The average uses only the first four temperatures. Average throws on
                            // an empty sequence, so a record with no temperatures ends in the
                            // catch below.
                            data.AverageCellTemp = data.Temperatures.Take(4).Average();
                            // Current is a signed 16-bit value divided by 100, so bytes 0xFB 0x1E
                            // are -1250, stored as -12.5. Total voltage is unsigned and divided by
                            // 1000.
                            data.Current = (short)((bytes[index] << 8) + bytes[index + 1]) / 100.00;
                            index++;
                            index++;
                            data.TotalVoltage = ((ushort)((bytes[index] << 8) + bytes[index + 1]) / 1000.00);
                            index++;
                            index++;
                            // Both capacities are raw words multiplied by 10.
                            data.RemainingCapacity = ((ushort)((bytes[index] << 8) + bytes[index + 1]) * 10);
                            index++;
                            index++;
                            data.FullCapacity = ((ushort)((bytes[index] << 8) + bytes[index + 1]) * 10);
                            index++;
                            index++;
                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number and clamped to the range 0 to 100.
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
                            // Five status bytes follow in a fixed order. The local names only
                            // carry them to the message builders below.
                            var prot = bytes[index];
                            index++;
                            var ins = bytes[index];
                            index++;
                            var add = bytes[index];//异常代码
                            index++;
                            var adr = bytes[index];
                            index++;
                            var and = bytes[index];
                            index++;
                            byte bms = 0;
                            // A sixth status byte is read only when the payload still has one.
                            // Without it, bms stays 0 and is passed to GetProtectStr as 0.
                            if (bytes.Count() >= index + 1)
                            {
                                bms = bytes[index];//兼容老板协议
                                index++;
                            }

                            // Max and Min need at least one cell, so a record with a cell count of
                            // 0 throws and the catch stops the record read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The messages reuse the live-status builders with a different
                            // argument layout: the fault byte with a zero second byte, the two
                            // protection bytes plus the optional byte, and the two alarm bytes.
                            data.ErrMsg = GetFaultStr(add, 0);
                            data.ProtectMsg = GetProtectStr(prot, ins, bms);
                            data.WarnningMsg = GetAlarmStr(adr, and);

                            //生成DataTable动态列名
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread and ScrollLast1 is sent from
                            // the same callback, so the scroll request always follows the
                            // addition.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any exception while reading the record, such as reading past the end
                            // of a short payload, clears IsReadBoardRecords. The partly built
                            // record is not added.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case (byte)CMD._0xB1:  //时间读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The six bytes are the year offset by 2000, then month, day, hour, minute
                        // and second. Every field after the year is padded to two digits, so a day
                        // byte of 5 becomes 05.
                        byte[] BCDbytes = _rpack.Bytes;
                        string timeStr = string.Empty;
                        timeStr += BCDbytes[0] + 2000;
                        timeStr += "-";
                        timeStr += BCDbytes[1].ToString("D2");
                        timeStr += "-";
                        timeStr += BCDbytes[2].ToString("D2");
                        timeStr += " ";
                        timeStr += BCDbytes[3].ToString("D2");
                        timeStr += ":";
                        timeStr += BCDbytes[4].ToString("D2");
                        timeStr += ":";
                        timeStr += BCDbytes[5].ToString("D2");
                        BmsInstance.BMSTime = timeStr;
                        // The success flag is raised, held for one second on a background task
                        // with Thread.Sleep, and lowered again. The failure paths below follow the
                        // same pattern with ShowErr and two seconds, and each reply starts its own
                        // task.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                #region 读取系统配置命令
                // Each parameter block has a write acknowledgement and a read reply, and both set
                // ReadStatu to a Writing or Reading label with a stage number. The stage order is
                // D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9,
                // DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14, and E6/E7 last, which clears
                // the label.
                case (byte)CMD._0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num marks the reply as failed, so ShowExecuting is cleared
                        // and ShowErr is shown for two seconds. The progress label is still
                        // advanced afterwards because that assignment sits outside the if.
                        if (_rpack.num != 0) //失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write acknowledgements carry no values to read, so only the progress
                        // label changes.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case (byte)CMD._0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Read replies for this block fill FormCfg1[0]. D3, D5 and D7 fill
                        // FormCfg1[1] to [3] with the same nine-byte layout: an enable byte,
                        // warning, protect and recovery words, and one delay byte.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        //cell overvoltage
                        byte[] bytes = _rpack.Bytes;
                        // Fields are read with ind++ inside a single expression. C# evaluates
                        // operands left to right, so the first byte read is the high byte. Each
                        // read reply starts at offset 0 and expects the full block to be present.
                        int ind = 0;
                        //overvoltage  enable
                        BmsInstance.FormCfg1[0].IsEnable = bytes[ind++] != 0 ? true : false;
                        //overvoltage  warnning
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        // Any non-zero enable byte counts as enabled. The three threshold words
                        // are divided by 1000 and shown with three decimals, so 0x0E 0x74 is 3700
                        // and is shown as 3.700.
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //overvoltage protect
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //overvoltage recovery
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //protection delay
                        byte curVal = bytes[ind++];
                        // The delay byte is multiplied by 100 before display, so 20 is shown as
                        // 2000.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((curVal * 100).ToString());

                    }
                    break;

                case (byte)CMD._0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        // Same nine-byte layout and scaling as the D1 reply, stored in
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = bytes[ind++] != 0 ? true : false;
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //protection delay
                        byte curVal = bytes[ind++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((curVal * 100).ToString());

                    }
                    break;

                case (byte)CMD._0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        // Same layout and scaling again, stored in FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = bytes[ind++] != 0 ? true : false;
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //protection delay
                        byte curVal = bytes[ind++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((curVal * 100).ToString());

                    }
                    break;
                case (byte)CMD._0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        // Same layout and scaling again, stored in FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = bytes[ind++] != 0 ? true : false;
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //protection delay
                        byte curVal = bytes[ind++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((curVal * 100).ToString());

                    }
                    break;

                case (byte)CMD._0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        // BmsCfgs[0] receives the two words unscaled through SetValue, whereas the
                        // FormCfg1 blocks are divided by 1000 and formatted. The delay byte is
                        // again multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[ind++] != 0 ? true : false;
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val);
                        //protection delay
                        byte curVal = bytes[ind++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(curVal * 100);

                    }
                    break;

                case (byte)CMD._0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        // This read fills BmsCfgs[2] entries 0 to 2, and the E3 and E5 replies
                        // fill entries 3 to 5 of the same group.
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[ind++] != 0 ? true : false;
                        // These words are read as signed 16-bit values and stored as their
                        // absolute value, so 0xFF 0x38 (-200) and 0x00 0xC8 both become 200.
                        short val = (short)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val));
                        val = (short)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val));
                        //protection delay
                        byte curVal = bytes[ind++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(curVal * 100);

                    }
                    break;

                //discharge overtemperature
                case (byte)CMD._0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //discharge overtemperature
                        byte[] bytes = _rpack.Bytes;
                        // The block is one enable byte followed by six words, 13 bytes in all. The
                        // first three words fill FormCfg2[0] and the next three fill FormCfg2[2],
                        // and both entries get the same enable value.
                        int ind = 0;
                        //Discharge temperature  enable
                        BmsInstance.FormCfg2[0].IsEnable = bytes[ind++] != 0 ? true : false;
                        //Discharge temperature  warnning
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        // Temperature words are divided by 10, have 273 subtracted, and are shown
                        // with two decimals. A word of 3330 becomes 60.00 and 2530 becomes -20.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //Discharge temperature protect
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //Discharge temperature recovery
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //Discharge temperature enable 1
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //Discharge temperature warnning 1
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //Discharge temperature protect 1
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //Discharge temperature recovery 1
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;

                //undertemperature
                case (byte)CMD._0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //undertemperature
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //under temperature  enable
                        BmsInstance.FormCfg2[1].IsEnable = bytes[ind++] != 0 ? true : false;
                        // Same layout and conversion as the DD reply: the first three words go to
                        // FormCfg2[1] and the next three to FormCfg2[3], which share one enable
                        // byte.
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));

                        //under temperature enable 1
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));


                    }
                    break;

                //balance protection
                case (byte)CMD._0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //balance protection
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //pack balance  protection voltage
                        short val = (short)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val));
                        //pack balance  protection  protection delay
                        byte delay = bytes[ind++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);

                    }
                    break;

                //balance protection
                case (byte)CMD._0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //balance protection
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //pack balance  protection cell delay
                        byte delay = bytes[ind];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);

                    }
                    break;
                case (byte)CMD._0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //balance protection
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //Balance open voltage
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val / 1000.0);
                        //Balance Turn on temperature
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val);

                    }
                    break;
                case (byte)CMD._0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //balance protection
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //Balance the turn on pack maximum cell spacing voltage
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(val / 1000.0);
                        //Balance the turn on pack maximum  temperature difference
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val);

                    }
                    break;

                //balance protection
                case (byte)CMD._0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        //balance 
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //Balance start voltage
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(val / 1000.0);
                        //Balance cell compensation
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val);
                        //Balance closing voltage
                        byte voltage = bytes[ind++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(voltage);
                    }
                    break;
                case (byte)CMD._0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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
                case (byte)CMD._0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) //失败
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

                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //high  temperature  enable
                        BmsInstance.FormCfg2[4].IsEnable = bytes[ind++] != 0 ? true : false;
                        //high  temperature  warnning
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //high  temperature protect
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        //high  temperature recovery
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;

                //mosfet over temperature
                case (byte)CMD._0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last stage of the sequence, so ShowExecuting is cleared
                        // whether or not the reply failed, and the progress label is emptied.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) //失败
                        {
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                case (byte)CMD._0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) //失败
                        {
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The label is cleared before the final block is parsed, so it stays empty
                        // even if parsing throws.
                        BmsInstance.ReadStatu = "";
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        // The first three words go to FormCfg2[6] and the next three to
                        // FormCfg2[5], the reverse of the index order used by DD and DF. Both
                        // entries share the one enable byte.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[ind++] != 0 ? true : false;
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;

                //production calibration
                case (byte)CMD._0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        // The three calibration words are multiplied by 10 and assigned through
                        // the SetValue property of SystemCfgs[5] entries 0 to 2, so a raw 1234
                        // becomes 12340. num is not checked in this branch, so success is shown
                        // for any non-null payload.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val * 10;

                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val * 10;

                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case (byte)CMD._0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //Pack latest balance closing voltage
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        // One word is stored unscaled in SystemCfgs[3].Configs[0]. As with A6, num
                        // is not checked before success is shown.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case (byte)CMD._0xF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int ind = 0;
                        //wifi default parameters
                        string devStr = bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = devStr;

                        string macStr = bytes[ind++].ToString("X2") + ":" + bytes[ind++].ToString("X2") + ":" + bytes[ind++].ToString("X2") + ":" + bytes[ind++].ToString("X2") + ":" + bytes[ind++].ToString("X2") + ":" + bytes[ind++].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macStr;

                        string ipStr = bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ipStr;

                        string maskStr = bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = maskStr;

                        string broadcastStr = bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = broadcastStr;

                        // Ports are big-endian words, so 0x1F 0x90 gives 8080.
                        ushort val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = val.ToString();
                        //remote Server and Port
                        string remoteServerStr = bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString() + "." + bytes[ind++].ToString();
                        // The remote server and its port go to the second page, SystemCfgs[9],
                        // entries 0 and 1.
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = remoteServerStr;

                        val = (ushort)((bytes[ind++] << 8) + bytes[ind++]);
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = val.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case (byte)CMD._0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0 is inspected further. A failed one shows no flag
                        // here beyond the RestoreStatus call.
                        if (_rpack.num == 0) //成功
                        {
                            byte[] recivedBytes = _rpack.Bytes;
                            // The reply counts as success when it is longer than 25 bytes and its
                            // first 25 bytes equal this fixed prefix. The first-byte test only
                            // skips the comparison for replies that cannot match. A reply of 25
                            // bytes or less, or one starting with another byte, shows neither
                            // flag.
                            byte[] str = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            if (recivedBytes.Length > 25 && recivedBytes[0] == 0xE5)
                            {
                                if (recivedBytes.Take(25).SequenceEqual(str))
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
                #endregion
                default:
                    // Any other command with a payload is treated as a plain acknowledgement: num
                    // 0 shows success for one second and any other num shows the error for two
                    // seconds. Without a payload nothing happens, not even RestoreStatus.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)//失败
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

        /// <summary>
        /// Reply command codes, each named after its value.
        /// </summary>
        private enum CMD : byte
        {
            /// <summary>
            /// Each member's value must equal the reply byte it names, because AnalyseData matches
            /// its cases by casting the members to byte. A member with no case has no effect, since
            /// unmatched bytes already reach default.
            /// </summary>
            _0x00 = 0x00,
            _0x42 = 0x42,
            _0x44 = 0x44,
            _0x90 = 0x90,
            _0xA0 = 0xA0,
            _0xA1 = 0xA1,
            _0xA6 = 0xA6,
            _0xA8 = 0xA8,
            _0xAE = 0xAE,
            _0xAF = 0xAF,
            _0xB1 = 0xB1,
            _0xB5 = 0xB5,
            _0xB6 = 0xB6,
            _0xC1 = 0xC1,
            _0xC2 = 0xC2,
            _0xD0 = 0xD0,
            _0xD1 = 0xD1,
            _0xD2 = 0xD2,
            _0xD3 = 0xD3,
            _0xD4 = 0xD4,
            _0xD5 = 0xD5,
            _0xD6 = 0xD6,
            _0xD7 = 0xD7,
            _0xD8 = 0xD8,
            _0xD9 = 0xD9,
            _0xDA = 0xDA,
            _0xDB = 0xDB,
            _0xDC = 0xDC,
            _0xDD = 0xDD,
            _0xDE = 0xDE,
            _0xDF = 0xDF,
            _0xE0 = 0xE0,
            _0xE1 = 0xE1,
            _0xE2 = 0xE2,
            _0xE3 = 0xE3,
            _0xE4 = 0xE4,
            _0xE5 = 0xE5,
            _0xE6 = 0xE6,
            _0xE7 = 0xE7,
            _0xED = 0xED,
            _0xF3 = 0xF3,
            _0xFF = 0xFF,
        }
    }
}
