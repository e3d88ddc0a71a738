/*
 * Decodes each reply frame received over the serial link from a battery management board and
 * writes its values into the shared BmsInstance model. AnalyseData switches on the frame's command
 * byte. Identity and version replies set text properties, 0x42 and 0x44 refresh the live readings
 * and alarm states of the selected pack, and 0xA1 appends one stored board record. The 0xD0–0xE7,
 * 0xA0/0xA8, 0xAE/0xAF and 0xB5/0xB6 replies acknowledge or return protection settings while a
 * "Writing/Reading (n/15)" progress text advances. Failures either increment TaskManager.errIndex
 * or flash ShowErr for two seconds, and successes flash ShowSuccess for one second.
 */
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static LorlaTec.Common.GlobalMaster;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BM100标准版-PC板协议V1.0
    /// </summary>
    public partial class BS_PACE_232_PC_V10 : Abstract.RS232Protocal
    {

        /// <summary>
        /// The base initialisation runs first, and then the passive current-limit option is made
        /// visible for this board. Each 0x44 reply keeps that option's on/off state in step through
        /// bit 0x40 of ControlStates.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
        }

        /// <summary>
        /// 解包
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Dispatches on the command byte of the decoded frame. In almost every branch a null
            // Bytes does nothing. Any command not listed here falls through to default, which only
            // reports success or failure from num.
            byte cmd = _rpack.cmd; switch (cmd)
            {
                // Identification reply: only payloads of at least 20 bytes are used. The whole
                // payload is read as ASCII, and NUL and space characters are removed, so "AB 12"
                // followed by NULs becomes "AB12". A shorter payload leaves OldProtocol and the
                // status untouched.
                case 0X00:
                    if (_rpack.Bytes != null)
                    {
                        // 指令长度
                        if (_rpack.Bytes.Length >= 20)
                        {
                            RestoreStatus();
                            BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0X90:   //主机下达读地址命令0x90
                    // A non-empty payload is required because its first byte is passed to
                    // InitPACKS.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Resets the communication counter and the timeout count for the pack and
                        // marks the frame as analysed for TaskManager. The index here comes from
                        // SerialConnectViewModel.SelectPack, not from BmsInstance.SelectPack as in
                        // the other branches, so it must be a valid key for both collections.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    }

                    break;
                case 0X42:   //主机下达单指令获取模拟量数据0x42
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the raw payload. The second argument is true when the
                        // first PACKCOMMAND byte is 0xFF, and the address and InfoLen are passed
                        // through unchanged. Only packs[0] of the result is read below.
                        Interface.PACKAnalog analogFromByte = new Interface.PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        // The test that can fail is packs[0] being null, because a constructed
                        // object is never null. A null first pack sends control to the else
                        // branch, which logs a length error.
                        if (analogFromByte != null && analogFromByte.packs[0] != null)
                        {
                            // Plausibility check: the sum of all cell voltages must lie within
                            // 80%–120% of the reported pack voltage, in the frame's raw units.
                            // Example: a pack voltage of 52000 gives a window of 41600 to 62400.
                            // Sixteen cells of 3250 sum to 52000 and pass, while cells summing to
                            // 30000 fail.
                            double SingleVol = 0;
                            // CurrentAdr is set before the check, so even a frame dropped below
                            // updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var i in analogFromByte.packs[0].SingleBatteryVoltages)
                            {
                                SingleVol += i;
                            }
                            if (SingleVol < analogFromByte.packs[0].PackAllVoltage * 0.8 || SingleVol > analogFromByte.packs[0].PackAllVoltage * 1.2)
                            {
                                // A rejected frame is written to the log only when logging is
                                // enabled in SysConfig, but errIndex is incremented either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    Common.LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // Returning here skips both the MonitoringData update and
                                // RestoreStatus, so nothing about the selected pack changes for a
                                // rejected frame.
                                return;
                            }
                            // Raw values are scaled as they are stored. Total and independent
                            // voltages are divided by 1000 and currents by 100, so a raw current
                            // of -1250 becomes -12.5. SOH, SOC, cycle count and both capacities
                            // are copied unscaled. Every write targets MonitoringData[SelectPack -
                            // 1], so SelectPack must be at least 1.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogFromByte.packs[0].PackAllVoltage / 1000d; //总电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogFromByte.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogFromByte.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogFromByte.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogFromByte.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogFromByte.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogFromByte.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogFromByte.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogFromByte.packs[0].IndependentCurrent / 100d;

                            // CheckBeginInvokeOnUI runs the rebuild at once when already on the UI
                            // thread; otherwise it queues the rebuild on the dispatcher. In the
                            // queued case, the max/min fields set after this block are written
                            // before the cell list itself has been rebuilt.
                            if (analogFromByte.packs[0].BatteryNum > 0)  //如果有单体电池电压数据
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, the alarm and balancing flags from
                                    // earlier 0x44 replies are saved before the list is cleared
                                    // and are then reapplied by position. They are reused only if
                                    // the old list had at least BatteryNum entries; otherwise each
                                    // new cell starts with alarm 0 and not balanced. Example: 16
                                    // old cells and a new count of 16 keep their flags, while a
                                    // new count of 18 resets all 18.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)  //已创建数组
                                    {
                                        ObservableCollection<Interface.PACKData.AlarmEnum> Alarms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        ObservableCollection<bool> IsBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            Alarms.Add(item.Alarm);
                                            IsBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogFromByte.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1, and the voltage is passed
                                            // in the frame's raw units; the constructor receives
                                            // the saved alarm cast to AlarmEnum.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogFromByte.packs[0].SingleBatteryVoltages[i],
                                                                                      (AlarmEnum)(analogFromByte.packs[0].BatteryNum <= Alarms.Count ? Alarms[i] : 0) ,
                                                                                      analogFromByte.packs[0].BatteryNum <= IsBalanced.Count ? IsBalanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // First filling of the list for this pack: each cell is
                                        // created with its 1-based number and voltage only, so
                                        // alarms and balancing stay at whatever
                                        // SingleBatteryVoltage sets by default until a 0x44 reply
                                        // arrives.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogFromByte.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogFromByte.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min are taken over the whole SingleBatteryVoltages
                                // array. Their 1-based positions come from Array.IndexOf, which
                                // returns the first match, so voltages [3300, 3350, 3350] give a
                                // max index of 2. VoltageDifference is max minus min, still in raw
                                // units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogFromByte.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogFromByte.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogFromByte.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogFromByte.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature probes follow the same save-and-reapply pattern. Each
                            // raw reading has 2730 subtracted, is multiplied by 0.1 and is rounded
                            // to one decimal, so 2981 becomes 25.1. The last two entries are
                            // labelled as MOS and environment temperature and the rest as numbered
                            // probes.
                            if (analogFromByte.packs[0].TemperatureNum > 0) //如果有温度数据
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, each saved alarm is reused whenever
                                    // its index existed in the old list, whatever the new count
                                    // is.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)//如果有创建了数组
                                    {
                                        ObservableCollection<AlarmEnum> Alarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            Alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogFromByte.packs[0].TemperatureNum; i++)
                                        {
                                            // Labels come from the index. An index below
                                            // TemperatureNum - 2 is a numbered probe,
                                            // TemperatureNum - 2 is MOS, and TemperatureNum - 1 is
                                            // environment. With TemperatureNum 6 this gives four
                                            // numbered probes, then MOS, then environment. With
                                            // TemperatureNum 1 the single entry is labelled
                                            // environment, and with 2 they are MOS and
                                            // environment.
                                            if (i < analogFromByte.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogFromByte.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                       (AlarmEnum)(i < Alarms.Count() ? Alarms[i] : 0)));
                                            else if (i == analogFromByte.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogFromByte.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                       (AlarmEnum)(i < Alarms.Count() ? Alarms[i] : 0)));
                                            else if (i == analogFromByte.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogFromByte.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                                       (AlarmEnum)(i < Alarms.Count() ? Alarms[i] : 0)));
                                        }
                                    }
                                    else
                                    {
                                        // No previous list: entries are created without an alarm
                                        // argument, using the same labels and the same conversion.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogFromByte.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogFromByte.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogFromByte.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analogFromByte.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogFromByte.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analogFromByte.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogFromByte.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is set to the selected pack's entry after the
                            // scalar fields are written. The collection rebuilds queued above may
                            // still be pending on the UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            RestoreStatus();  //异常处复原
                        }
                        else
                        {
                            // Reached when packs[0] is null. The message is logged only if
                            // SysConfig.Log is on, but errIndex is incremented regardless.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                Common.LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0X44:   //主机下达单指令获告警状态信息0x44
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm decode runs inside try/catch, so an exception raised
                        // while decoding, for example an index past the end of an array, is logged
                        // and counted in errIndex instead of leaving AnalyseData.
                        try
                        {
                            Interface.PACKAlarms commandAlarmInfoFromByte = new Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // packAdr is fixed at 0, so only the first pack in the reply is
                            // applied; the DefaultStatus block below indexes packs[0] directly
                            // with the same effect.
                            int packAdr = 0;
                            if (commandAlarmInfoFromByte != null && commandAlarmInfoFromByte.packs[packAdr] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // VAlarm takes the pack total-voltage alarm value unconverted.
                                BmsInstance.VAlarm = commandAlarmInfoFromByte.packs[packAdr].PACKAllVoltage;
                                // The two equalisation status bytes are expanded by
                                // BalancedStatus2Array into per-cell flags, indexed in the same
                                // order as SingleBatteries.
                                var isBalanced = BalancedStatus2Array(new byte[] { commandAlarmInfoFromByte.packs[packAdr].EqualisationStates1, commandAlarmInfoFromByte.packs[packAdr].EqualisationStates2 });

                                // Per-cell alarms and balancing are applied only when the reply's
                                // alarm count equals the current cell count, and that list is
                                // filled by the 0x42 branch. On a mismatch, for example before the
                                // first 0x42 reply when the list is empty, the cell flags stay as
                                // they were. isBalanced must then hold at least that many entries.
                                if (commandAlarmInfoFromByte.packs[packAdr].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == commandAlarmInfoFromByte.packs[packAdr].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < commandAlarmInfoFromByte.packs[packAdr].SingleBatteryAlarms.Length; i++)
                                    {
                                        // These writes go straight into existing list items from
                                        // the receiving thread, unlike the 0x42 branch, which
                                        // rebuilds the list on the UI dispatcher.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = commandAlarmInfoFromByte.packs[packAdr].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanced[i];
                                    }
                                }
                                // Temperature alarms follow the same equal-count rule, checked
                                // against the Temperatures list built by 0x42.
                                if (commandAlarmInfoFromByte.packs[packAdr].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == commandAlarmInfoFromByte.packs[packAdr].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < commandAlarmInfoFromByte.packs[packAdr].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = commandAlarmInfoFromByte.packs[packAdr].TemperatureAlarms[i];
                                    }
                                }

                                // Bit 0x80 of ProtectStates2 sets FullyCharge. In
                                // InstructionsStates, 0x01 is Limit, 0x02 the charge MOS, 0x04 the
                                // discharge MOS, 0x20 ACin and 0x80 the heater. Example:
                                // InstructionsStates 0x26 marks both MOS on and ACin set, with
                                // Limit and heater off.
                                BmsInstance.PackStates.FullyCharge = (commandAlarmInfoFromByte.packs[packAdr].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((commandAlarmInfoFromByte.packs[packAdr].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((commandAlarmInfoFromByte.packs[packAdr].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((commandAlarmInfoFromByte.packs[packAdr].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (commandAlarmInfoFromByte.packs[packAdr].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (commandAlarmInfoFromByte.packs[packAdr].InstructionsStates & 0x01) == 0x01;
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last 0x42 reply, not from this frame. A current of
                                // exactly 0 clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates, bits 0x20 and 0x10 are inverted, so a set bit
                                // turns the LED alarm or the limit option off. Bits 0x40 (passive
                                // current limit) and 0x01 (beep) mean on when set. Example:
                                // ControlStates 0x41 enables passive limit and beep and leaves LED
                                // alarm and limit enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((commandAlarmInfoFromByte.packs[packAdr].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((commandAlarmInfoFromByte.packs[packAdr].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((commandAlarmInfoFromByte.packs[packAdr].ControlStates & 0x40) == 0x40);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((commandAlarmInfoFromByte.packs[packAdr].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are stored per pack at index
                                // SelectPack - 1 and then copied to the Current* properties.
                                // ProtectStates1 and ProtectStates2 are cast to byte for
                                // GetProtectStr, which also receives InstructionsStates.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(commandAlarmInfoFromByte.packs[packAdr].ErrStates, commandAlarmInfoFromByte.packs[packAdr].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr((byte)commandAlarmInfoFromByte.packs[packAdr].ProtectStates1, (byte)commandAlarmInfoFromByte.packs[packAdr].ProtectStates2, commandAlarmInfoFromByte.packs[packAdr].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(commandAlarmInfoFromByte.packs[packAdr].AlarmStates1, commandAlarmInfoFromByte.packs[packAdr].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //首次读取电器开关状态
                                if (DefaultStatus)
                                {
                                    // Bit 0x08 of ControlStates, inverted, seeds the "0x99_0809"
                                    // system setting. DefaultStatus is then cleared, so later 0x44
                                    // replies leave that setting alone until DefaultStatus is set
                                    // again.
                                    Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((commandAlarmInfoFromByte.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                RestoreStatus();  //异常处复原
                            }
                            else
                            {
                                // A null first pack is logged and counted exactly like a parse
                                // failure.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    Common.LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is included in the log line, but only when
                            // logging is enabled.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                Common.LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0XC1:  //上传软件版本0XC1
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        // At most the first 20 bytes are read as ASCII, with NUL and space
                        // characters removed. Anything past byte 20 is ignored.
                        var str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                case 0XC2:  //上传硬件版本0XC2
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        // Hardware version reply: infoLen is half of InfoLen, capped at the
                        // payload length. The first 20 characters form the board description and
                        // any characters beyond them form the pack name. Example: InfoLen 60 with
                        // 40 payload bytes gives infoLen 30, a 20-character description and a
                        // 10-character pack name. With InfoLen 40 there is no pack name, and
                        // PACKInfo keeps its previous value.
                        int infoLen = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] displayWordByte = new byte[20];
                        bool hasPackName = false;
                        int hasPackNamelen = Math.Max(infoLen - 20, 0);
                        byte[] packNameByte = new byte[hasPackNamelen];
                        string displayWord = string.Empty;
                        string packName = String.Empty;
                        for (int i = 0; i < infoLen; i++)
                        {
                            // Positions 0 to 19 go to the description. Each character is taken by
                            // decoding the whole payload as ASCII and picking position i. This
                            // lines up with the byte position because ASCII decoding yields one
                            // character per byte.
                            if (i<=19)
                            {
                                var per=Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                displayWord += per;
                            }
                            else
                            {
                                hasPackName = true;
                                // hasPackNamelen equals infoLen - 20 whenever infoLen exceeds 20,
                                // so this test holds for every position past 19 that the loop
                                // reaches.
                                if (i - 20 < hasPackNamelen)
                                {
                                    var per = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packName += per;
                                }
                            }
                            
                        }
                        displayWord = displayWord.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when characters past the 20th were present,
                        // while BMSInfo is replaced on every reply that reaches here.
                        if (hasPackName)
                        {
                            packName = packName.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packName;
                        }
                        BmsInstance.BMSInfo = displayWord;
                    }
                    break;
                case 0XC6:  //PACE软件版本
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        // The last 10 bytes are the hardware version and everything before them is
                        // the software version. Example: a 30-byte payload gives a 20-byte
                        // software string and a 10-byte hardware string. A payload shorter than 10
                        // bytes is skipped, but only after RestoreStatus has run.
                        if (_rpack.Bytes.Length < 10)
                            break;
                        int len = _rpack.Bytes.Length - 10;
                        var str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, len) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = str;
                        var str2 = (Encoding.ASCII.GetString(_rpack.Bytes, len, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = str2;
                    }
                    break;
                // Each frame carries one stored board record, which is appended to BoardData. An
                // empty payload, a null payload or any decode error ends record reading by
                // clearing IsReadBoardRecords.
                case 0XA1: //读板子记录0XA1
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] data = _rpack.Bytes;
                            int len = 0;
                            string DataTime = string.Empty;
                            var res = new SinglePackData();
                            res.PackNo = 1;
                            // Layout from offset 0: year as an offset from 2000, then month, day,
                            // hour, minute and second, one byte each. The text is built without
                            // zero padding, so a month byte of 3 appears as "3", unlike the
                            // two-digit fields of the 0xB1 clock reply.
                            DataTime += data[len++] + 2000;
                            DataTime += "-";
                            DataTime += data[len++];
                            DataTime += "-";
                            DataTime += data[len++];
                            DataTime += " ";
                            DataTime += data[len++];
                            DataTime += ":";
                            DataTime += data[len++];
                            DataTime += ":";
                            DataTime += data[len++];
                            res.DataTime = DataTime;
                            // Index is one more than the number of records already in BoardData
                            // when this frame is decoded.
                            res.Index = BmsInstance.BoardData.Count() + 1;

                            // A cell count N follows, then N big-endian 16-bit voltages kept in
                            // raw units. C# evaluates the two data[len++] reads left to right, so
                            // the first byte is the high byte.
                            var NumberSingle = data[len++];
                            for (int i = 0; i < NumberSingle; i++)
                            {
                                res.SingleBMSVoltages.Add((((data[len++] << 8) + data[len++])));
                            }

                            // A probe count M follows, then M 16-bit temperatures converted by
                            // subtracting 2730 and dividing by 10, so 2981 gives 25.1.
                            var NumberTem = data[len++];
                            for (int i = 0; i < NumberTem; i++)
                            {
                                var tem = (((data[len++] << 8) + data[len++]) - 2730) / 10d;
                                res.Temperatures.Add(tem);
                            }
                            // Current is reinterpreted as a signed 16-bit value before dividing by
                            // 100, so bytes FF 38 give -200 and then -2.0. Total voltage is
                            // divided by 1000, and both capacities are multiplied by 10.
                            res.Current = (short)((data[len++] << 8) + data[len++]) / 100d;
                            res.TotalVoltage = ((data[len++] << 8) + data[len++]) / 1000d;
                            res.RemainingCapacity = ((data[len++] << 8) + data[len++]) * 10;
                            res.FullCapacity = ((data[len++] << 8) + data[len++]) * 10;
                            // SOC is RemainingCapacity divided by FullCapacity times 100, rounded
                            // to a whole number and then clamped to the range 0 to 100.
                            var soc = Math.Round((res.RemainingCapacity / res.FullCapacity) * 100d, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            res.SOC = soc;

                            // Five status bytes follow: two protection bytes, one fault byte and
                            // two warning bytes. Reading past the end of a short payload throws
                            // IndexOutOfRangeException, which the catch below turns into the end
                            // of record reading.
                            var ProtectStates1 = data[len++];
                            var ProtectStates2 = data[len++];
                            var ErrStates1 = data[len++];
                            var AlarmStates1 = data[len++];
                            var AlarmStates2 = data[len++];

                            // An optional sixth status byte is read into A5 only if the payload
                            // extends past the five before it; without it, 0 is passed to
                            // GetProtectStr.
                            byte A5 = 0;
                            if (data.Count() >= (len + 1))
                            {
                                A5 = data[len++];
                            }

                            res.SingleMaxVoltage = res.SingleBMSVoltages.Max();
                            res.SingleMinVoltage = res.SingleBMSVoltages.Min();
                            res.SingleVoltageDiff = res.SingleMaxVoltage - res.SingleMinVoltage;
                            // A record carries a single fault byte, so 0 stands in for the second
                            // fault argument of GetFaultStr.
                            res.ErrMsg = GetFaultStr(ErrStates1, 0);
                            res.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, A5);
                            res.WarnningMsg = GetAlarmStr(AlarmStates1, AlarmStates2);

                            // While isGenedSaveRecordsCloumn is false, each record sends a
                            // "GenBoardColumn" message carrying its cell and probe counts. This
                            // branch does not set that flag itself.
                            if(!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(res.SingleBMSVoltages.Count(), res.Temperatures.Count()), "GenBoardColumn");
                            }                           

                            // The record is added and "ScrollLast1" is sent on the UI dispatcher,
                            // because BoardData is changed there.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(res);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decode error stops the record reading, and the partly decoded
                            // record is not added.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, and AnalyseData returns at
                        // once.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    break;
                case 0XB1:  //实时时钟1
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        byte[] data = _rpack.Bytes;
                        // Clock reply: the year is an offset from 2000, followed by month, day,
                        // hour, minute and second, each formatted with D2 to two digits. A payload
                        // shorter than 6 bytes is ignored after RestoreStatus.
                        if (data.Length < 6)
                            break;
                        string DataTime = string.Empty;
                        DataTime += data[0] + 2000;
                        DataTime += "-";
                        DataTime += data[1].ToString("D2");
                        DataTime += "-";
                        DataTime += data[2].ToString("D2");
                        DataTime += " ";
                        DataTime += data[3].ToString("D2");
                        DataTime += ":";
                        DataTime += data[4].ToString("D2");
                        DataTime += ":";
                        DataTime += data[5].ToString("D2");
                        BmsInstance.BMSTime = DataTime;
                        // A background task turns ShowSuccess on and then off after about a
                        // second, without blocking the thread that calls AnalyseData. The same
                        // pattern with two seconds is used for ShowErr.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement for step 1 of the 15-step parameter sequence. In this and
                // the other write replies, a non-zero num hides the executing indicator and
                // flashes ShowErr for two seconds. ReadStatu is updated with the "Writing" text
                // and step number even when num is non-zero.
                case 0XD0:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read replies share the same num handling before decoding the payload. 0xD1 fills
                // FormCfg1[0] from an enable byte, then three 16-bit values (warning, protection,
                // recovery), then a delay byte. That makes 8 bytes, which is why shorter payloads
                // are skipped.
                case 0XD1:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 8)
                            break;
                        int len = 0;
                        BmsInstance.FormCfg1[0].IsEnable = data[len++] != 0;

                        ushort CellVProtect = (ushort)((data[len++] << 8) + data[len++]);
                        // Voltage thresholds are divided by 1000 and shown with three decimals, so
                        // bytes 0D 48 give 3400 and "3.400".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(CellVProtect / 1000d, 3).ToString("F3"));

                        ushort CellVProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(CellVProtect2 / 1000d, 3).ToString("F3"));

                        ushort CellVRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(CellVRecovery / 1000d, 3).ToString("F3"));

                        byte TimeVProtect = data[len++];
                        // The delay byte is multiplied by 100, so a byte of 20 is shown as "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((TimeVProtect * 100).ToString());
                    }
                    break;
                // Write acknowledgement numbered step 2.
                case 0XD2:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Same 8-byte layout and scaling as 0xD1, written to FormCfg1[1].
                case 0XD3:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 8)
                            break;
                        int len = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[len++] != 0;

                        ushort CellVProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(CellVProtect / 1000d, 3).ToString("F3"));

                        ushort CellVProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(CellVProtect2 / 1000d, 3).ToString("F3"));

                        ushort CellVRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(CellVRecovery / 1000d, 3).ToString("F3"));

                        byte TimeVProtect = data[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((TimeVProtect * 100).ToString());
                    }
                    break;
                // Write acknowledgement numbered step 4, although it comes before 0xD6 (step 3) in
                // this switch. The progress text follows the number, not the order of the cases.
                case 0XD4:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Same 8-byte layout as 0xD1, written to FormCfg1[2] as step 4 of reading.
                case 0XD5:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 8)
                            break;
                        int len = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[len++] != 0;

                        ushort CellVProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(CellVProtect / 1000d, 3).ToString("F3"));

                        ushort CellVProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(CellVProtect2 / 1000d, 3).ToString("F3"));

                        ushort CellVRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(CellVRecovery / 1000d, 3).ToString("F3"));

                        byte TimeVProtect = data[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((TimeVProtect * 100).ToString());
                    }
                    break;
                // Write acknowledgement numbered step 3.
                case 0XD6:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Same 8-byte layout as 0xD1, written to FormCfg1[3] as step 3 of reading.
                case 0XD7:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 8)
                            break;
                        int len = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[len++] != 0;

                        ushort CellVProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(CellVProtect / 1000d, 3).ToString("F3"));

                        ushort CellVProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(CellVProtect2 / 1000d, 3).ToString("F3"));

                        ushort CellVRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(CellVRecovery / 1000d, 3).ToString("F3"));

                        byte TimeVProtect = data[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((TimeVProtect * 100).ToString());
                    }
                    break;
                // Write acknowledgement numbered step 5.
                case 0XD8:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Pack voltage limits for BmsCfgs[0] are 6 bytes: an enable byte, over-voltage and
                // under-voltage as raw 16-bit values passed to SetValue unscaled, then a delay
                // byte multiplied by 100. Example: bytes 1F 40 store 8000.
                case 0XD9:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 6)
                            break;
                        int len = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[len++] != 0;
                        ushort PackOverVolt = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(PackOverVolt);
                        ushort PackBelowVolt = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(PackBelowVolt);
                        byte VolProtectDelay = data[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(VolProtectDelay * 100);
                    }
                    break;
                // Write acknowledgement numbered step 6.
                case 0XDA:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Current limits for BmsCfgs[2]. The 16-bit values are reinterpreted as signed and
                // stored as absolute values, so a limit sent as FF 38 (-200) is stored as 200. The
                // delay byte is multiplied by 100.
                case 0XDB:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 6)
                            break;
                        int len = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[len++] != 0;

                        short ChargeOverCurr = (short)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(ChargeOverCurr));
                        short DisObverCurr = (short)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(DisObverCurr));
                        byte ObverCurrProtectDelay = data[len++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(ObverCurrProtectDelay * 100);
                    }
                    break;
                // Write acknowledgement numbered step 9.
                case 0XDC:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Charge temperature limits are 13 bytes: an enable byte, three over-temperature
                // values, then three low-temperature values, all 16-bit. Each value is divided by
                // 10, rounded to two decimals and reduced by 273, so 3230 gives "50.00".
                case 0XDD:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 13)
                            break;
                        int len = 0;
                        //充电
                        BmsInstance.FormCfg2[0].IsEnable = data[len++] != 0;
                        ushort ChargeOverTemperProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(ChargeOverTemperProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort ChargeOverTemperProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(ChargeOverTemperProtect2 / 10d, 2) - 273d).ToString("F2"));

                        ushort ChargeOverTemperRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(ChargeOverTemperRecovery / 10d, 2) - 273d).ToString("F2"));

                        // The single enable byte drives both FormCfg2[0] (over-temperature) and
                        // FormCfg2[2] (low temperature).
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort ChargeLowTemperProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(ChargeLowTemperProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort ChargeLowTemperProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(ChargeLowTemperProtect2 / 10d, 2) - 273d).ToString("F2"));

                        ushort ChargeLowTemperRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(ChargeLowTemperRecovery / 10d, 2) - 273d).ToString("F2"));

                    }
                    break;
                // Write acknowledgement numbered step 10.
                case 0XDE:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Discharge temperature limits use the same 13-byte layout and conversion as 0xDD.
                // The over-temperature values go to FormCfg2[1] and the low-temperature values to
                // FormCfg2[3], both sharing one enable byte.
                case 0XDF:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 13)
                            break;
                        int len = 0;
                        //放电
                        BmsInstance.FormCfg2[1].IsEnable = data[len++] != 0;
                        ushort DisChargeOverTemperProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(DisChargeOverTemperProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort DisChargeOverTemperProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(DisChargeOverTemperProtect2 / 10d, 2) - 273d).ToString("F2"));

                        ushort DisChargeOverTemperRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(DisChargeOverTemperRecovery / 10d, 2) - 273d).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort DisChargeLowTemperProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(DisChargeLowTemperProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort DisChargeLowTemperProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(DisChargeLowTemperProtect2 / 10d, 2) - 273d).ToString("F2"));

                        ushort DisChargeLowTemperRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(DisChargeLowTemperRecovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                // Write acknowledgement numbered step 7.
                case 0XE2:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Current recovery settings for BmsCfgs[2]. A signed 16-bit value is stored as its
                // absolute value in Configs[3], and a byte multiplied by 25 goes to Configs[4], so
                // a byte of 4 gives 100.
                case 0XE3:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 3)
                            break;
                        int len = 0;
                        short ChargeOverCurrRecovery = (short)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ChargeOverCurrRecovery));
                        byte Recovery = data[len++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Recovery * 25);
                    }
                    break;
                // Write acknowledgement numbered step 11.
                case 0XE4:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // A single byte multiplied by 25 goes to BmsCfgs[2].Configs[5], completing the six
                // current settings that 0xDB and 0xE3 begin.
                case 0XE5:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 1)
                            break;
                        int len = 0;
                        byte Recovery = data[len];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Recovery * 25);
                    }
                    break;
                // Write acknowledgement numbered step 13.
                case 0XA8:  //设置板均衡开启
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Balancing settings for BmsCfgs[3] slots 2 and 3: a 16-bit value divided by 1000,
                // then a raw 16-bit value. Example: bytes 00 32 give 0.05.
                case 0XA0: //读取均衡开启
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 4)
                            break;
                        int len = 0;
                        ushort single = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(single / 1000d);
                        ushort max = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(max);
                    }
                    break;
                // Write acknowledgement numbered step 12.
                case 0XB5:   //设置板开启
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Fills BmsCfgs[3] slots 0 and 1 with the same scaling as 0xA0. Together the two
                // replies fill all four slots.
                case 0XB6:  //读取设置板开
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 4)
                            break;
                        int len = 0;
                        ushort start = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(start / 1000d));
                        ushort holding = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(holding);
                    }
                    break;
                // Write acknowledgement numbered step 8.
                case 0XAE:   //设置板
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // BmsCfgs[1] is filled from 5 bytes: a 16-bit start value divided by 1000, a raw
                // 16-bit holding value, and a raw opening byte.
                case 0XAF:  //读取设置板
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 5)
                            break;
                        int len = 0;
                        ushort start = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(start / 1000d));
                        ushort holding = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(holding);
                        byte opening = data[len++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(opening);
                    }
                    break;
                // Write acknowledgement numbered step 14.
                case 0XE0:  //设置板环境温度
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                // Environment temperature limits for FormCfg2[4] are 7 bytes: an enable byte and
                // three 16-bit values with the same divide-by-10-minus-273 conversion as 0xDD.
                case 0XE1:  //读取设置板环境温度
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 7)
                            break;
                        int len = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[len++] != 0;
                        ushort ENVTemperProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(ENVTemperProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort ENVTemperProtect2 = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(ENVTemperProtect2 / 10d, 2) - 273d).ToString("F2"));

                        ushort ENVTemperRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(ENVTemperRecovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;
                // Final write step. ShowExecuting is cleared whatever num reports, and ReadStatu
                // is emptied, which ends the progress text.
                case 0XE6:   //设置板MOS
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                    }
                    break;
                // Final read step, also clearing ShowExecuting and ReadStatu. MOS over-temperature
                // goes to FormCfg2[6] and MOS low temperature to FormCfg2[5], both driven by the
                // first byte. Here the over-temperature slot has the higher index, the reverse of
                // the 0xDD/0xDF pairs.
                case 0XE7:  //读取设置板MOS
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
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
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 13)
                            break;
                        int len = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[len++] != 0;
                        ushort MOSOverTempSet = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(MOSOverTempSet / 10d, 2) - 273d).ToString("F2"));

                        ushort MOSOverTempProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(MOSOverTempProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort MOSOverTempRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(MOSOverTempRecovery / 10d, 2) - 273d).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort MOSLowTempSet = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(MOSLowTempSet / 10d, 2) - 273d).ToString("F2"));

                        ushort MOSLowTempProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(MOSLowTempProtect / 10d, 2) - 273d).ToString("F2"));

                        ushort MOSLowTempRecovery = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(MOSLowTempRecovery / 10d, 2) - 273d).ToString("F2"));
                    }
                    break;

                // Three 16-bit values multiplied by 10 are assigned to SystemCfgs[5] slots 0 to 2
                // through the assignable SetValue member. Example: bytes 00 64 give 1000.
                // ShowSuccess flashes for a second once all three are stored.
                case 0XA6:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 6)
                            break;
                        int len = 0;
                        ushort CellProtect = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = CellProtect * 10;
                        ushort CellSte = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = CellSte * 10;
                        ushort CellDif = (ushort)((data[len++] << 8) + data[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = CellDif * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One 16-bit value is stored unscaled in SystemCfgs[3].Configs[0], followed by a
                // one-second success flash. Payloads shorter than 2 bytes are ignored.
                case 0XED:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        byte[] data = _rpack.Bytes;
                        if (data.Length < 2)
                            break;
                        int pkgIndex = 0;
                        ushort Value3E = (ushort)((data[pkgIndex++] << 8) + data[pkgIndex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Value3E;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol setting reply. Only a payload of exactly 3 bytes (CAN code, RS485 code,
                // mode) is decoded; any other length sets all three ProtocolSetting values to -1.
                case 0XEB:
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        byte[] data = _rpack.Bytes;
                        int pkgIndex = 0;

                        if (data.Length == 3)
                        {
                            byte can = data[pkgIndex++];
                            byte rs485 = data[pkgIndex++];
                            BmsInstance.ProtocolSetting.Mode = data[pkgIndex++];

                            // The position in the code list is stored, not the code itself. The
                            // loops don't stop at a match, so with duplicate codes the last
                            // position wins. A code that isn't found leaves the previous index in
                            // place.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // A new-address reply is handled only when num is 0, the payload is longer than 25
                // bytes and its first byte is 0xE5. Otherwise nothing is shown.
                case 0XFF:  //设置新地址数据返回
                    if (_rpack.Bytes != null)
                    {
                        RestoreStatus();  //异常处复原
                        if (_rpack.num == 0)
                        {
                            var data = _rpack.Bytes;
                            if ((data.Length > 25) && (data[0] == 0xe5))
                            {
                                // s is a fixed 25-byte reference sequence. An exact match of the
                                // payload's first 25 bytes flashes ShowSuccess, and any difference
                                // flashes ShowErr.
                                var s = new Byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf,0x3a };
                                if (data.Take(25).SequenceEqual(s))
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
                // Any other command is treated as a plain acknowledgement. A non-zero num flashes
                // ShowErr for two seconds, and zero flashes ShowSuccess for one second.
                // RestoreStatus runs in both cases, but a null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            RestoreStatus();  //异常处复原
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            RestoreStatus();  //异常处复原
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
