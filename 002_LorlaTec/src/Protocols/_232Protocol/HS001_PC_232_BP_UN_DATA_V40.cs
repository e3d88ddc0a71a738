/*
 * Decodes reply packets from a battery management board that arrive over the serial link, and
 * writes the decoded values into the shared BmsInstance model that the views bind to. AnalyseData
 * switches on the command byte of each RecivePack. Each case checks for a payload, reads its
 * fields in big-endian order with a running index, scales them, and stores them in live monitoring
 * data, configuration entries, protocol lists or record tables. Many cases call
 * GlobalMaster.RestoreStatus on success; others instead clear the TaskManager communication
 * counter and set Analysed directly, and rejected live-data frames increase TaskManager.errIndex.
 * Changes to observable collections are posted to the UI dispatcher, and short success, error or
 * unsupported indicators are raised and lowered on background tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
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

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V40 : LorlaTec.Abstract.RS232Protocal
    {
        /// <summary>
        /// AnalyseData reads the board's special records (0xFD) into SpecialBoardData: the special
        /// record page shows.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.ShowSpecialHistory = true;
        }

        /// <summary>
        /// 重写解析方法
        /// </summary>
        /// <param name="_rpack">数据包</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte picks the handler below. A code with no case of its own falls to
            // default, which only reports success or failure based on num.
            byte cmd = _rpack.cmd;
            // sum is used only by the 0x42 telemetry check. command and cindex are scratch
            // variables that several configuration cases reuse as their payload and read position,
            // so each case sets cindex to 0 before reading.
            double sum = 0;      
            byte[] command;
            int cindex;
            switch (cmd)
            {
                // 0x63 reply: a num of 9 is handled as a refusal that the user must act on. Any
                // other num counts as success.
                case 0x63:
                    if (_rpack.num==9)
                    {
                        // In this branch these three lines take the place of RestoreStatus. They
                        // zero the communication counter and the timeout count for the pack
                        // selected in SerialConnectViewModel, and they set Analysed.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Notice.Show goes through CheckBeginInvokeOnUI because AnalyseData can
                        // run off the UI thread. The helper runs the action directly when it is
                        // already on that thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0") , ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        // On success the status is restored first, so the success flash that
                        // follows is the only visible result of this reply.
                        GlobalMaster.RestoreStatus();
                        // ShowSuccess is raised for about one second on a pool task, so the parser
                        // returns without waiting while the indicator is visible. The same
                        // pattern, with two seconds, is used below for ShowErr and ShowUnSup.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }                  
                    break;
                case 0x00://BMS版本
                    // Version text is accepted only when the payload has at least 20 bytes. A
                    // shorter or null payload leaves OldProtocol unchanged and skips
                    // RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and every space is
                        // removed. Both padding and inner spaces disappear, so 'V1.0 \0\0' becomes
                        // 'V1.0'.
                        string str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = str;
                    }
                    break;
                case 0x90://BMS串并联信息
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed to InitPACKS, so this case relies
                        // on the payload holding at least one byte.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42://BMS遥测
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the telemetry using the packet address and InfoLen.
                        // Only the first pack entry, packs[0], is used by the rest of this case.
                        PACKAnalog packanalog = this.PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null result, or a missing first pack, is handled by the else branch
                        // below as a length error: it is counted in errIndex and nothing is
                        // stored.
                        if (packanalog != null && packanalog.packs[0] != null)
                        {
                            sum = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The cell voltages are summed so they can be checked against the
                            // reported pack total before anything is stored.
                            foreach (var item in packanalog.packs[0].SingleBatteryVoltages)
                            {
                                sum = sum + item;
                            }
                            // The frame is dropped unless the cell sum lies between 80% and 120%
                            // of PackAllVoltage. Example: a pack total of 52000 allows sums from
                            // 41600 to 62400. Sixteen cells of 3300 (sum 52800) pass; a frame
                            // whose cells sum to 30000 is dropped.
                            if (sum < packanalog.packs[0].PackAllVoltage * 0.8 || sum > packanalog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging is optional and follows SysConfig.Log, but the error
                                // count increases either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log==true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // Returning here skips RestoreStatus and leaves the displayed
                                // values from the last accepted frame in place.
                                return;
                            }
                            // MonitoringData is zero-based while SelectPack counts from 1, hence
                            // SelectPack - 1 throughout. Voltages are divided by 1000 and currents
                            // by 100, so a total of 52840 becomes 52.84 and a current of -1250
                            // becomes -12.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packanalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packanalog.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, cycle count and the capacity fields are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packanalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packanalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packanalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packanalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packanalog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packanalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packanalog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packanalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packanalog.packs[0].AllRemainingCapacity;
                            // The cell list is rebuilt only when the frame reports at least one
                            // cell. With zero cells, the previous list and the max/min figures
                            // stay as they were.
                            if (packanalog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection shown by the view, so
                                // it is changed on the UI thread. The rebuild is queued and may
                                // run after the max/min lines below have already stored their
                                // values.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // which the 0x44 handler writes, are saved by position.
                                    // Without this, rebuilding the list would wipe them until the
                                    // next alarm frame arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            isBalances.Add(item.IsBalanced);
                                        }
                                        // The list is cleared and refilled, not updated in place,
                                        // so its length always matches the new BatteryNum.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int W = 0; W < packanalog.packs[0].BatteryNum; W++)
                                        {
                                            // Saved flags are reused only when the old list had at
                                            // least as many entries as the new cell count;
                                            // otherwise every new cell starts with alarm 0 and not
                                            // balanced. Example: 16 old entries and 16 new cells
                                            // keep their flags by position. 15 old entries and 16
                                            // new cells reset all of them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(W + 1, packanalog.packs[0].SingleBatteryVoltages[W], (packanalog.packs[0].BatteryNum <= alarms.Count) ? alarms[W] : 0, (packanalog.packs[0].BatteryNum <= isBalances.Count) ? isBalances[W] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill there are no saved flags, so cells are
                                        // created with the short constructor and numbered from 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int W = 0; W < packanalog.packs[0].BatteryNum; W++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(W + 1, packanalog.packs[0].SingleBatteryVoltages[W]));
                                        }
                                    }
                                });
                                // The extremes are taken from the decoded array, not from the
                                // collection, so they do not wait for the queued rebuild. IndexOf
                                // returns the first match, and +1 turns it into a 1-based cell
                                // number. Example: voltages 3300, 3350, 3290 give max 3350 at cell
                                // 2, min 3290 at cell 3, and a difference of 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packanalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packanalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = packanalog.packs[0].SingleBatteryVoltages.ToList().IndexOf(BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = packanalog.packs[0].SingleBatteryVoltages.ToList().IndexOf(BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt the same way. Only the saved Alarm values
                            // are carried over, by position, and only for positions the old list
                            // had (W < alarms.Count).
                            if (packanalog.packs[0].TemperatureNum > 0)
                            {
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
                                        for (int W = 0; W < packanalog.packs[0].TemperatureNum; W++)
                                        {
                                            // All probes except the last two are numbered sensors;
                                            // the second-to-last gets the MOSTemperatureHeader
                                            // label and the last gets ENVTemperatureHeader.
                                            // Example: TemperatureNum 6 gives sensors 1 to 4, then
                                            // MOS, then ENV. With TemperatureNum 2 there are no
                                            // numbered sensors, and with 1 the single probe is
                                            // labelled ENV.
                                            if (W < packanalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings become (raw - 2730) * 0.1, rounded to
                                                // one decimal. Example: raw 2980 gives 25.0 and raw
                                                // 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (W + 1).ToString(), Math.Round((packanalog.packs[0].Temperatures[W] - 2730) * 0.1, 1), (W < alarms.Count()) ? alarms[W] : 0));
                                            }
                                            else if (W == packanalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[W] - 2730) * 0.1, 1), (W < alarms.Count()) ? alarms[W] : 0));
                                            }
                                            else if (W == packanalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[W] - 2730) * 0.1, 1), (W < alarms.Count()) ? alarms[W] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When no list exists yet, entries are created without an
                                        // alarm argument, using the same labelling and conversion
                                        // as above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int W = 0; W < packanalog.packs[0].TemperatureNum; W++)
                                        {
                                            if (W < packanalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (W + 1).ToString(), Math.Round((packanalog.packs[0].Temperatures[W] - 2730) * 0.1, 1)));
                                            }
                                            else if (W == packanalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[W] - 2730) * 0.1, 1)));
                                            }
                                            else if (W == packanalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[W] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry. Its
                            // collections may still be waiting for their queued rebuilds.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is reached only after an accepted frame has been
                            // stored; the rejection path above returns before it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog returns null or has no first pack. The frame
                            // is counted in errIndex and nothing is stored.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44://BMS告警
                    if (_rpack.Bytes != null) 
                    {
                        // Any exception thrown while decoding or applying the alarm frame is
                        // caught below, logged if logging is enabled, and counted in errIndex, so
                        // it does not escape AnalyseData.
                        try
                        {
                            // PACKAlarms decodes the alarm frame from the payload, address and
                            // InfoLen. As in 0x42, only packs[0] is applied.
                            PACKAlarms packalarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packalarms != null && packalarms.packs[0] != null)
                            {
                                // VAlarm takes the pack total-voltage alarm state directly from
                                // the decoded frame.
                                BmsInstance.VAlarm = packalarms.packs[0].PACKAllVoltage;
                                bool[] booleans = new bool[] { };
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into a flag array that is indexed in step with the cell alarms
                                // below.
                                booleans = this.BalancedStatus2Array(new byte[2] { packalarms.packs[0].EqualisationStates1, packalarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the alarm frame has exactly as
                                // many entries as the cell list built by 0x42. On a count
                                // mismatch, for example before the first telemetry frame, they are
                                // skipped entirely rather than partly applied.
                                if (packalarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packalarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packalarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packalarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = booleans[i];
                                    }
                                }
                                // Temperature alarms follow the same exact-count rule against the
                                // temperature list built by 0x42.
                                if (packalarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packalarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packalarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packalarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // ProtectStates2 bit 0x80 sets FullyCharge. ProtectStates3 bits
                                // 0x01 and 0x02 set BTStatus and WIFIStatus, so ProtectStates3 =
                                // 0x03 sets both.
                                BmsInstance.PackStates.FullyCharge = ((packalarms.packs[0].ProtectStates2 & 0x80) == 0x80) ? true : false;
                                BmsInstance.PackStates.BTStatus = ((packalarms.packs[0].ProtectStates3 & 0x01) == 0x01) ? true : false; ;
                                BmsInstance.PackStates.WIFIStatus = ((packalarms.packs[0].ProtectStates3 & 0x02) == 0x02) ? true : false; ;
                                // InstructionsStates bits: 0x02 is the charge MOS state, 0x04 the
                                // discharge MOS state, 0x80 heater enable, 0x20 ACin, and 0x01
                                // Limit. Example: 0x26 gives both MOS states on and ACin true,
                                // with heater and Limit false.
                                BmsInstance.PackStates.UpdateChargeMOSState(((packalarms.packs[0].InstructionsStates & 0x02) == 0x02) ? true : false);
                                BmsInstance.PackStates.UpdateDisChargeMOSState(((packalarms.packs[0].InstructionsStates & 0x04) == 0x04) ? true : false);
                                BmsInstance.PackStates.UpdateHeaterEnable(((packalarms.packs[0].InstructionsStates & 0x80) == 0x80) ? true : false);
                                BmsInstance.PackStates.ACin = ((packalarms.packs[0].InstructionsStates & 0x20) == 0x20) ? true : false;
                                BmsInstance.PackStates.Limit = ((packalarms.packs[0].InstructionsStates & 0x01) == 0x01) ? true : false;
                                // ControlStates bit 64 sets the system lock and bit 1 the beep
                                // alarm. Bits 32 and 16 are inverted, so LED alarm and limit are
                                // enabled when their bit is clear. Example: 0x31 gives lock off,
                                // LED alarm off, limit off, beep on.
                                BmsInstance.PackStates.UpdateSystemLockEnable(((packalarms.packs[0].ControlStates & 64) == 64) ? true : false);                             
                                // Charge and discharge direction come from the sign of
                                // SelectCurrent stored by the last 0x42 frame, not from this
                                // packet. A current of exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!(((packalarms.packs[0].ControlStates & 32) == 32) ? true : false));
                                BmsInstance.PackStates.UpdateLimitEnable(!(((packalarms.packs[0].ControlStates & 16) == 16) ? true : false));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(((packalarms.packs[0].ControlStates & 1) == 1) ? true : false);
                                // Fault, protection and warning texts are kept per pack, then
                                // copied into the Current* properties that show the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packalarms.packs[0].ErrStates, packalarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packalarms.packs[0].ProtectStates1, packalarms.packs[0].ProtectStates2, packalarms.packs[0].InstructionsStates, packalarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packalarms.packs[0].AlarmStates1, packalarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // While DefaultStatus is true, the inverted bit 8 of ControlStates
                                // sets the 0x99_0809 system configuration value. Clearing
                                // DefaultStatus stops later alarm frames from overwriting that
                                // value.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !(((packalarms.packs[0].ControlStates & 8) == 8) ? true : false);
                                    DefaultStatus = false;
                                }

                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAlarms gives no first pack. The frame is
                                // counted like a failed telemetry frame and nothing is applied.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch(Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }                        
                    }
                    break;
                case 0xc1: //读取软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The software version always reads exactly the first 20 bytes, so the
                        // payload must hold at least 20 and anything after them is ignored.
                        string softwareversion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareversion;
                    }
                    break;
                case 0xc6: //读取硬件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // the software version. Example: a 30-byte payload splits into bytes 0-19
                        // and bytes 20-29.
                        int hardlen = _rpack.Bytes.Length - 10;
                        string soft = (Encoding.ASCII.GetString(_rpack.Bytes, 0, hardlen) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = soft;
                        string hard = (Encoding.ASCII.GetString(_rpack.Bytes, hardlen, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hard;
                    }
                    break;
                case 0xc2: //读取板子版本等
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen minus 4, halved, gives the character count, and the first 2
                        // payload bytes are skipped. Positions 0-19 form the board string and
                        // later positions the extension. Example: InfoLen 52 gives 24 characters,
                        // 20 for the board and 4 for the extension.
                        int infolen = (_rpack.InfoLen - 4) / 2;
                        bool dump = false;
                        int dumplen = infolen - 20;
                        string boardstr = string.Empty;
                        string dumpstr = string.Empty;                  
                        byte[] bytes = _rpack.Bytes.Skip(2).ToArray();
                        for (int i = 0; i < infolen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by position from the ASCII text of the
                                // bytes that follow the two skipped ones.
                                string tmp = Encoding.ASCII.GetString(bytes).Substring(i, 1);
                                boardstr += tmp;
                            }
                            else//扩展信息
                            {
                                dump = true;
                                if (i<=dumplen+20)
                                {
                                    string tmp = Encoding.ASCII.GetString(bytes).Substring(i, 1);
                                    dumpstr += tmp;
                                }
                            }

                        }
                        boardstr = boardstr.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the reply is long enough to carry an
                        // extension; otherwise it keeps its previous value. BMSInfo is always
                        // replaced.
                        if (dump == true)
                        {
                            dumpstr = dumpstr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = dumpstr;
                        }

                        BmsInstance.BMSInfo = boardstr;
                    }
                    break;
                case 0xa1:  //读取单板记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        try
                        {
                            // An empty payload marks the end of the board records, so reading
                            // stops without adding a row.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            byte[] data = _rpack.Bytes;
                            SinglePackData onlinedata = new SinglePackData();
                            // Board records are always attributed to pack 1.
                            onlinedata.PackNo = 1;
                            int _indedata = 0;
                            string strdate = string.Empty;
                            // The first six bytes are year (offset by 2000), month, day, hour,
                            // minute and second, written without zero padding, so a month of 3
                            // appears as '3'.
                            strdate += ((data[_indedata++]) + 2000).ToString();
                            strdate += "-";
                            strdate += (data[_indedata++]).ToString();
                            strdate += "-";
                            strdate += (data[_indedata++]).ToString();
                            strdate += " ";
                            strdate += (data[_indedata++]).ToString();
                            strdate += ":";
                            strdate += (data[_indedata++]).ToString();
                            strdate += ":";
                            strdate += (data[_indedata++]).ToString();
                            onlinedata.DataTime = strdate;
                            // Index numbers rows from 1, using the count of BoardData at parse
                            // time; the row itself is added later through the dispatcher.
                            onlinedata.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte comes before the cell voltages. Each voltage is a
                            // big-endian 16-bit value kept raw, so 0x0C 0xE4 gives 3300.
                            int baubmscount = data[_indedata++];
                            for (int i = 0; i < baubmscount; i++)
                            {
                                onlinedata.SingleBMSVoltages.Add(((data[_indedata++] << 8) + data[_indedata++]));
                            }
                            // A second count byte comes before the temperatures, converted as (raw
                            // - 2730) / 10. Example: 0x0B 0xA4 (2980) gives 25.0.
                            int baubmscount1 = data[_indedata++];
                            for (int i = 0; i < baubmscount1; i++)
                            {
                                double tmp = (((data[_indedata++] << 8) + data[_indedata++])-2730)/10.0;
                                onlinedata.Temperatures.Add(tmp);
                            }
                            // Current is a big-endian 32-bit value divided by 100. Because the
                            // shifts produce an int, a set top bit gives a negative number: FF FF
                            // FF 9C becomes -100 and then -1.00.
                            onlinedata.Current = ((data[_indedata++] << 24 | data[_indedata++] << 16 | data[_indedata++] << 8 | data[_indedata++]) / 100.0);
                            // Total voltage is divided by 1000, while both capacity fields are
                            // multiplied by 10, so 0x01 0xF4 (500) becomes 5000.
                            onlinedata.TotalVoltage = (((data[_indedata++] << 8) + data[_indedata++])) / 1000.0;
                            onlinedata.RemainingCapacity = ((data[_indedata++] << 8) + data[_indedata++])*10;
                            onlinedata.FullCapacity = ((data[_indedata++] << 8) + data[_indedata++])*10;
                            // SOC is remaining capacity over full capacity as a percentage,
                            // rounded to a whole number and clamped to 0-100. Example: 4500 of
                            // 5000 gives 90.
                            double soc= Math.Round(onlinedata.RemainingCapacity / onlinedata.FullCapacity * 100,0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            onlinedata.SOC = soc;
                            ////状态
                            byte protecttate1 = data[_indedata++];
                            byte protecttate2 = data[_indedata++];
                            byte faultstate = data[_indedata++];
                            byte alarmstate1 = data[_indedata++];
                            byte alarmstate2 = data[_indedata++];
                            byte instructionsstates = 0;
                            // From here on each field is optional: a byte is read only if data
                            // still holds one. A missing field keeps its default of 0.
                            if (data.Count() >= _indedata + 1)
                            {
                                instructionsstates = data[_indedata++];
                            }
                            // Two positions after the instruction state are passed over without
                            // being read.
                            _indedata++;
                            _indedata++;                           
                            byte errstates = 0;
                            if (data.Count() >= _indedata + 1)
                            {
                                errstates = data[_indedata++];
                            }
                            byte errstates2 = 0;
                            if (data.Count() >= _indedata + 1)
                            {
                                errstates2 = data[_indedata++];
                            }
                            byte state_address = 0;
                            if (data.Count() >= _indedata + 1)
                            {
                                state_address = data[_indedata++];
                            }
                            byte on_type = 0;
                            if (data.Count() >= _indedata + 1)
                            {
                                on_type = data[_indedata++];
                            }

                            // Max and Min throw on an empty voltage list. The catch below then
                            // ends record reading.
                            onlinedata.SingleMaxVoltage = onlinedata.SingleBMSVoltages.Max();
                            onlinedata.SingleMinVoltage = onlinedata.SingleBMSVoltages.Min();
                            onlinedata.SingleVoltageDiff = onlinedata.SingleMaxVoltage - onlinedata.SingleMinVoltage;
                            // The record's status bytes are turned into text by the same helpers
                            // the live alarm frame uses. Records have no third protection byte, so
                            // null is passed for it.
                            onlinedata.ErrMsg = GetFaultStr(faultstate, errstates, errstates2);
                            onlinedata.ProtectMsg = GetProtectStr(protecttate1, protecttate2, instructionsstates, null);
                            onlinedata.WarnningMsg = GetAlarmStr(alarmstate1, alarmstate2);
                            // RecordReason comes from the address and type bytes. Both are 0 when
                            // the record is too short to contain them.
                            onlinedata.RecordReason = GetStatusStr(state_address, on_type);
                            // While the column flag is false, a GenBoardColumn message carries
                            // this record's cell and temperature counts, so the record table's
                            // columns can be built to match.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(onlinedata.SingleBMSVoltages.Count(), onlinedata.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is fully built before it is queued. Adding it to BoardData
                            // and sending ScrollLast1 then happen on the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(onlinedata);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse error, such as a payload shorter than its count bytes
                            // claim, ends board-record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends board-record reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xfd://读取单板特殊记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends special-record reading without adding a row.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardSpecialRecords = false;
                            return;
                        }

                        try
                        {
                            byte[] data = _rpack.Bytes;
                            SingleSpecialPackData specialdata = new SingleSpecialPackData();
                            int _indedata = 0;
                            string strdate = string.Empty;
                            // The record starts with the same six-byte timestamp as 0xA1.
                            // Fixed-size fields follow, with no count bytes.
                            strdate += ((data[_indedata++]) + 2000).ToString();
                            strdate += "-";
                            strdate += (data[_indedata++]).ToString();
                            strdate += "-";
                            strdate += (data[_indedata++]).ToString();
                            strdate += " ";
                            strdate += (data[_indedata++]).ToString();
                            strdate += ":";
                            strdate += (data[_indedata++]).ToString();
                            strdate += ":";
                            strdate += (data[_indedata++]).ToString();
                            specialdata.DataTime = strdate;
                            // Index numbers special rows from 1, using the count of
                            // SpecialBoardData at parse time.
                            specialdata.Index = BmsInstance.SpecialBoardData.Count + 1;
                            // Current, total voltage and capacities use the 0xA1 scaling: /100,
                            // /1000, and *10.
                            specialdata.Current = ((data[_indedata++] << 24 | data[_indedata++] << 16 | data[_indedata++] << 8 | data[_indedata++]) / 100.0);
                            specialdata.TotalVoltage = (((data[_indedata++] << 8) + data[_indedata++])) / 1000.0;
                            specialdata.RemainingCapacity = ((data[_indedata++] << 8) + data[_indedata++]) * 10;
                            specialdata.FullCapacity = ((data[_indedata++] << 8) + data[_indedata++]) * 10;
                            // Cell max and min are raw 16-bit values. The four temperatures that
                            // follow use (raw - 2730) / 10.
                            specialdata.SingleMaxVoltage = ((data[_indedata++] << 8) + data[_indedata++]);
                            specialdata.SingleMinVoltage = ((data[_indedata++] << 8) + data[_indedata++]);
                            specialdata.SingleMaxTemp = (((data[_indedata++] << 8) + data[_indedata++]) - 2730) / 10.0;
                            specialdata.SingleMinTemp = (((data[_indedata++] << 8) + data[_indedata++]) - 2730) / 10.0;
                            specialdata.MOSTemp = (((data[_indedata++] << 8) + data[_indedata++]) - 2730) / 10.0;
                            specialdata.EnvTemp = (((data[_indedata++] << 8) + data[_indedata++]) - 2730) / 10.0;

                            // EventType keeps its raw byte. The ten event bytes become hex text,
                            // so 10 becomes '0x0A'.
                            specialdata.EventType = data[_indedata++];
                            specialdata.Event1 ="0x"+ (data[_indedata++]).ToString("X2");
                            specialdata.Event2 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event3 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event4 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event5 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event6 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event7 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event8 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event9 = "0x" + (data[_indedata++]).ToString("X2");
                            specialdata.Event10 = "0x" + (data[_indedata++]).ToString("X2");

                            // While the special column flag is false, a GenSpecialBoardColumn
                            // message is sent; unlike 0xA1, it carries no counts because the
                            // layout is fixed.
                            if (BmsInstance.isGenedSpecialSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<object>(new object(), "GenSpecialBoardColumn");
                            }
                            // SpecialBoardData changes and the SpecialScrollLast message are
                            // posted to the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.SpecialBoardData.Add(specialdata);
                                Messenger.Default.Send<object>(new object(), "SpecialScrollLast");
                            });
                            
                        }
                        catch (Exception)
                        {
                            // Any parse error, such as a record shorter than the fixed layout,
                            // ends special-record reading.
                            BmsInstance.IsReadBoardSpecialRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardSpecialRecords = false;
                    }
                    break;
                case 0xb1: //0xB1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        string time = string.Empty;
                        // Unlike the record timestamps, each field after the year is zero-padded
                        // to two digits, so month 3 and minute 7 appear as '03' and '07'.
                        time += (bytes[0] + 2000).ToString();
                        time += "-" + bytes[1].ToString("D2");
                        time += "-" + bytes[2].ToString("D2");
                        time += " " + bytes[3].ToString("D2");
                        time += ":" + bytes[4].ToString("D2");
                        time += ":" + bytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // The board time is shown with a success flash and without checking num.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xd0: //0xD0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num means the board reported failure. The executing indicator
                        // is dropped and ShowErr shows for two seconds; the progress text is
                        // updated either way.
                        if (_rpack.num!=0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // ReadStatu shows progress through 15 steps. Step numbers belong to the
                        // parameter group, not to the command order: 0xD4 and 0xD5 are step 4,
                        // while 0xD6 and 0xD7 are step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xd1: //0xD1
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
                        // Read reply for the first group. The payload supplies the values for
                        // FormCfg1[0].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        command = _rpack.Bytes;
                        cindex = 0;
                        // Layout: an enable byte, three big-endian 16-bit values divided by 1000
                        // and shown with three decimals, then a delay byte multiplied by 100.
                        // Example: 0x0E 0x10 (3600) becomes '3.600' and a delay byte of 20 becomes
                        // '2000'.
                        BmsInstance.FormCfg1[0].IsEnable = command[cindex++] != 0;
                        ushort u16value1 = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((u16value1) / 1000.0, 3).ToString("F3"));
                        ushort u16value = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((u16value) / 1000.0, 3).ToString("F3"));
                        ushort u16value2 = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((u16value2) / 1000.0, 3).ToString("F3"));
                        byte u8value = command[cindex++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((u8value * 100).ToString());
                    }
                    break;
                case 0xd2: // 0xD2 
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
                case 0xd3: //0xD3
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
                        // Read reply for step 2.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        command = _rpack.Bytes;
                        cindex = 0;
                        // Same layout as 0xD1, stored in FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = command[cindex++] != 0;
                        ushort u16value = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((u16value) / 1000.0, 3).ToString("F3"));
                        ushort u16value1 = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((u16value1) / 1000.0, 3).ToString("F3"));
                        ushort u16value2 = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((u16value2) / 1000.0, 3).ToString("F3"));
                        byte u8value = command[cindex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((u8value * 100).ToString());
                    }
                    break;
                case 0xd4: // 0xD4 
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
                case 0xd5: //0xD5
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // Same layout again, stored in FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = readvalue[indedata++] != 0;
                        ushort tempTimeout = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((tempTimeout) / 1000.0, 3).ToString("F3"));
                        ushort hardTimeout1 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((hardTimeout1) / 1000.0, 3).ToString("F3"));
                        ushort reportTimeout1 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((reportTimeout1) / 1000.0, 3).ToString("F3"));
                        byte shutTimeout1 = readvalue[indedata++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((shutTimeout1 * 100).ToString());
                    }
                    break;

                case 0xd6: // 0xD6 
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
                case 0xd7: //0xD7 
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // Same layout again, stored in FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = readvalue[indedata++] != 0;
                        ushort tempTimeout = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((tempTimeout) / 1000.0, 3).ToString("F3"));
                        ushort reportTimeout = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((reportTimeout) / 1000.0, 3).ToString("F3"));
                        ushort shutTimeout = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((shutTimeout) / 1000.0, 3).ToString("F3"));
                        byte shutTimeout1 = readvalue[indedata++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((shutTimeout1 * 100).ToString());
                    }
                    break;
                case 0xd8://0xD8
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
                case 0xd9://0xD9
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // An enable byte, two raw 16-bit values and a delay byte times 100 go into
                        // BmsCfgs[0].Configs[0..2], with no division.
                        BmsInstance.BmsCfgs[0].IsEnable = readvalue[indedata++] != 0;
                        ushort hignTempTime = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(hignTempTime);
                        ushort hignTempT = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(hignTempT);
                        byte hignTempDe = readvalue[indedata++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(hignTempDe * 100);
                    }
                    break;
                case 0xda: // 0xDA 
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
                case 0xdb: //0xDB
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // Same enable-byte layout, stored in BmsCfgs[2].
                        BmsInstance.BmsCfgs[2].IsEnable = readvalue[indedata++] != 0;
                        // These two values are cast to signed 16-bit and made positive, so a
                        // negative encoding is shown as its size: 0xFF 0x38 (-200) becomes 200.
                        short hiDischargecurrentTime = (short)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(hiDischargecurrentTime));
                        short hiDischargecurrentT = (short)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(hiDischargecurrentT));
                        byte hiDischargecurrentDe = readvalue[indedata++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(hiDischargecurrentDe * 100);
                    }
                    break;
                case 0xdc: // 0xDC 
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
                case 0xdd: // 0xDD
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // Each 16-bit value is divided by 10, then 273 is subtracted, and the
                        // result is shown with two decimals: 3000 becomes '27.00'. The first three
                        // values go to FormCfg2[0] and the next three to FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = readvalue[indedata++] != 0;
                        ushort tempDifferenceDiffTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((tempDifferenceDiffTemp) / 10.0, 2)) - 273).ToString("F2"));
                        ushort tempDifferenceDelayTime = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((tempDifferenceDelayTime) / 10.0, 2)) - 273).ToString("F2"));
                        ushort tempDifferenceDeterTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((tempDifferenceDeterTemp) / 10.0, 2)) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies the one from
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort highMOSTempDiffTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round((highMOSTempDiffTemp) / 10.0, 2)) - 273).ToString("F2"));
                        ushort highMOSTempDelayTime = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round((highMOSTempDelayTime) / 10.0, 2)) - 273).ToString("F2"));
                        ushort highMOSTempDeterTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round((highMOSTempDeterTemp) / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xde: // 0xDE 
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
                case 0xdf: // 0xDF 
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // Same temperature conversion: FormCfg2[1] takes the enable byte and the
                        // first three values, and FormCfg2[3] takes the next three.
                        BmsInstance.FormCfg2[1].IsEnable = readvalue[indedata++] != 0;
                        ushort envTempDifferenceDiffTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((envTempDifferenceDiffTemp) / 10.0, 2)) - 273).ToString("F2"));
                        ushort envTempDifferenceDelayTime = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((envTempDifferenceDelayTime) / 10.0, 2)) - 273).ToString("F2"));
                        ushort envTempDifferenceDeterTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((envTempDifferenceDeterTemp) / 10.0, 2)) - 273).ToString("F2"));
                        // FormCfg2[3] copies the enable flag of FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort envMOSTempDifferentialTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round((envMOSTempDifferentialTemp) / 10.0, 2)) - 273).ToString("F2"));
                        ushort envMOSTempDiffDelayTime = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round((envMOSTempDiffDelayTime) / 10.0, 2)) - 273).ToString("F2"));
                        ushort envMOSTempDeterTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round((envMOSTempDeterTemp) / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2: //0xE2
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
                case 0xe3: //0xE3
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
                        command = _rpack.Bytes;
                        cindex = 0;

                        // There is no enable byte here. A signed 16-bit value made positive, then
                        // a byte times 25, go to BmsCfgs[2] Configs[3] and [4]. The same pair
                        // follows for BmsCfgs[0]. Example: a byte of 8 becomes 200.
                        short hiCurrentDeterTemp = (short)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(hiCurrentDeterTemp));
                        byte hiCurrentDeterTemp1 = command[cindex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(hiCurrentDeterTemp1 * 25);

                        //充电
                        short hiCurrentDeterTemp3 = (short)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(hiCurrentDeterTemp3));
                        byte hiCurrentDeterTemp4 = command[cindex++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(hiCurrentDeterTemp4 * 25);
                    }
                    break;
                case 0xe4: //0xE4                  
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
                case 0xe5: //0xE5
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
                        command = _rpack.Bytes;
                        cindex = 0;
                        // Only the first byte is read, multiplied by 25, so 4 becomes 100.
                        byte sholdStop = command[cindex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(sholdStop * 25);
                    }
                    break;
                case 0xa8: //0xA8 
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
                case 0xa0: //0xA0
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // The first value is divided by 1000.0 and the second is kept raw: 0x0D
                        // 0x48 (3400) gives 3.4. They go into BmsCfgs[3].Configs[2] and [3].
                        ushort hiChargeparameters = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(hiChargeparameters / 1000.0);
                        ushort balanceStartvField = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(balanceStartvField);
                    }
                    break;
                case 0xb5: //0xB5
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
                case 0xb6: //0xB6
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // Same two-value layout as 0xA0, written to BmsCfgs[3].Configs[0] and [1].
                        ushort hiChargeparameters = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((hiChargeparameters / 1000.0));
                        ushort balanceStartvField = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceStartvField);
                    }
                    break;
                case 0xae: //0xAE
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
                case 0xaf: //0xAF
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // The same two values go to BmsCfgs[1], plus a third raw byte in
                        // Configs[2].
                        ushort hiChargeparameters = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((hiChargeparameters / 1000.0));
                        ushort balanceStartvField = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(balanceStartvField);
                        byte startBalanceS = readvalue[indedata++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(startBalanceS);
                    }
                    break;
                case 0xe0: //0xE0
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
                case 0xe1: //0xE1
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;
                        // One enable byte and three temperatures, converted as in 0xDD, for
                        // FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = readvalue[indedata++] != 0;
                        ushort batwarningTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((batwarningTemp) / 10.0, 2)) - 273).ToString("F2"));
                        ushort protectTempDelayTime = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((protectTempDelayTime) / 10.0, 2)) - 273).ToString("F2"));
                        ushort protectTempDeterTemp = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((protectTempDeterTemp) / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6: //0xE6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last step of the sequence. ShowExecuting is cleared at once, whatever
                        // num is, and ReadStatu is emptied to end the progress text.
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
                    }
                    break;
                case 0xe7: //0xE7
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
                        byte[] readvalue = _rpack.Bytes;
                        int indedata = 0;


                        // FormCfg2[6] is filled first from the enable byte and three temperatures.
                        // FormCfg2[5] then takes the next three values and the enable flag of [6].
                        BmsInstance.FormCfg2[6].IsEnable = readvalue[indedata++] != 0;
                        ushort batwarningTemp33 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((batwarningTemp33) / 10.0, 2)) - 273).ToString("F2"));
                        ushort protectTempDelayTime33 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((protectTempDelayTime33) / 10.0, 2)) - 273).ToString("F2"));
                        ushort protectTempDeterTemp33 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((protectTempDeterTemp33) / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort protectTempDeterTemp22 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round((protectTempDeterTemp22) / 10.0, 2)) - 273).ToString("F2"));
                        ushort protectTempDelayTime22 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round((protectTempDelayTime22) / 10.0, 2)) - 273).ToString("F2"));
                        ushort protectTempDeterTemp1 = (ushort)((readvalue[indedata++] << 8) + readvalue[indedata++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round((protectTempDeterTemp1) / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Three big-endian 16-bit values, each multiplied by 10, fill
                        // SystemCfgs[5].Configs[0..2]; 0x00 0x32 (50) becomes 500. ShowSuccess
                        // flashes without checking num.
                        command = _rpack.Bytes;
                        cindex = 0;                       
                        //短路保护
                        ushort u16value = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = u16value*10;
                        //soc
                        ushort u16value3 = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = u16value3 * 10;
                        //电量均衡
                        ushort u16value11 = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = u16value11 * 10;
                        //提示是否设置成功
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        command = _rpack.Bytes;
                        cindex = 0;
                        //并机延时时间
                        ushort u16value = (ushort)((command[cindex++] << 8) + command[cindex++]);
                        // A single raw 16-bit value goes into SystemCfgs[3].Configs[0], followed
                        // by the same success flash.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = u16value;                       
                        //提示是否设置成功
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        command = _rpack.Bytes;
                        cindex = 0;
                        // Only a payload of exactly three bytes is read as the CAN, RS485 and mode
                        // values. Any other length sets all three to -1.
                        if (command.Length == 3)
                        {
                            //CAN波特率内置协议
                            BmsInstance.ProtocolSetting.CanProtocol = command[cindex++];
                            //485波特率内置协议
                            BmsInstance.ProtocolSetting.RS485Protocol = command[cindex++];
                            //工作模式内置协议
                            BmsInstance.ProtocolSetting.Mode = command[cindex++];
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
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        command = _rpack.Bytes;
                        cindex = 0;
                        // Each list is a count byte followed by that many protocol numbers.
                        // Example: 02 05 07 01 03 adds CAN 5 and 7, then RS485 3. Entries are
                        // appended to the existing lists, which are not cleared here first.
                        byte cannum = command[cindex++];
                        BmsInstance.CANProtocolNumber = cannum;
                        for (int i = 0; i < cannum; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(command[cindex++]));
                        }
                        byte rs485num = command[cindex++];
                        BmsInstance.RS485ProtocolNumber = rs485num;
                        for (int i = 0; i < rs485num; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(command[cindex++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        command = _rpack.Bytes;
                        cindex = 0;
                        byte num = command[cindex++];
                        // PACKCOMMAND holds the request details: [0] = 0 means the names are
                        // ASCII, [1] = 1 selects the RS485 list (otherwise CAN), and [2] is the
                        // expected count. A reply whose count differs is ignored.
                        bool ascii = _rpack.PACKCOMMAND[0] == 0;
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num; i++)
                            {
                                // Each entry is a protocol number followed by a name that ends at
                                // a zero byte or at the end of the payload.
                                byte protocolNumber = command[cindex++];
                                string protocolName = "";
                                if (ascii)
                                {
                                    while (cindex < command.Length)
                                    {
                                        string c = Encoding.ASCII.GetString(command, cindex++, 1);
                                        if (c == "\0")
                                            break;
                                        protocolName += c;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (cindex < command.Length)
                                    {
                                        byte b = command[cindex++];
                                        if (b == 0)
                                            break;
                                        bytes.Add(b);
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the first byte
                                    // lies in 0xE0-0xEF, because its hex text then starts with E;
                                    // otherwise they are decoded as GB2312. Example: a name
                                    // starting with 0xE4 goes to UTF-8, one starting with 0xC4 to
                                    // GB2312.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }
                                // Names are matched to existing list entries by ProtocolSerial, so
                                // 0x60 must have filled the list first. A number with no entry is
                                // skipped.
                                var targetProtocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (targetProtocol != null)
                                {
                                    targetProtocol.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        command = _rpack.Bytes;
                        cindex = 0;
                        // A two-byte reply holds the active CAN and RS485 protocol numbers, which
                        // are turned into positions in the lists. A number not found leaves that
                        // setting unchanged. Mode is set to -2 in both branches, and any other
                        // length sets both protocols to -1.
                        if (command.Length == 2)
                        {
                            byte cunit = command[cindex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cunit)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte cunitss = command[cindex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == cunitss)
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
                case 0x64: //读取通信模块信息
                    if (_rpack.Bytes != null)
                    {
                        // These module replies do not call RestoreStatus. They clear the pack's
                        // communication counter and set Analysed directly, then use num to choose
                        // between error and parsing.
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
                            byte[] bytes = _rpack.Bytes;
                            cindex = 0;
                            byte code = bytes[cindex++];
                            // A code of 1 means a module is present. Otherwise a code of 0 means
                            // unsupported and anything else means an error.
                            if (code == 1)
                            {
                                // The state byte selects a status text. Values above 0x04 show the
                                // literal 'Unknown'.
                                byte state = bytes[cindex++];
                                switch (state)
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
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                // Six bytes follow, shown as hex without separators: A1 B2 C3 D4
                                // E5 F6 gives 'A1B2C3D4E5F6'.
                                byte[] macBytes = new byte[6];
                                Array.Copy(_rpack.Bytes, cindex, macBytes, 0, 6);
                                string buletooth = BitConverter.ToString(macBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = buletooth;
                                cindex += 6;
                                // Next come length-prefixed ASCII strings. Each length byte says
                                // how many characters to take, and cindex then moves past them. A
                                // length of 0 gives an empty string.
                                byte length = bytes[cindex++];
                                string wifiName = (Encoding.ASCII.GetString(_rpack.Bytes, cindex, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiName;
                                cindex += length;
                                length = bytes[cindex++];
                                string wifiPassword = (Encoding.ASCII.GetString(_rpack.Bytes, cindex, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifiPassword;
                                cindex += length;
                                // This byte is shown as a number in Configs[4] and is not used as
                                // a length.
                                length = bytes[cindex++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = length.ToString();
                                length = bytes[cindex++];
                                string upData = (Encoding.ASCII.GetString(_rpack.Bytes, cindex, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = upData;
                                cindex += length;
                                length = bytes[cindex++];
                                string downData = (Encoding.ASCII.GetString(_rpack.Bytes, cindex, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = downData;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (code == 0)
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
                    }
                    break;
                case 0x66: //读取服务器地址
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
                            byte[] bytes = _rpack.Bytes;
                            cindex = 0;
                            byte code = bytes[cindex++];
                            if (code == 1)
                            {
                                // For code 1, a length byte and that many ASCII characters form
                                // the address text. Code 0 shows the unsupported indicator and any
                                // other code the error indicator.
                                byte length = bytes[cindex++];
                                string url = (Encoding.ASCII.GetString(_rpack.Bytes, cindex, length) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = url;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (code == 0)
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
                    }
                    break;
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
                            byte[] bytes = _rpack.Bytes;
                            // bytes[5] is the result: 0 means the item code in bytes[3..4] decides
                            // the outcome, 1 means unsupported, and anything else is an error.
                            switch (bytes[5])
                            {
                                case 0:
                                    // cindex is reused here to hold the item code, not a read
                                    // position.
                                    cindex = (bytes[3] << 8) + bytes[4];
                                    switch (cindex)
                                    {
                                        case 0x0F03:
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        case 0x0F04:
                                            // bytes[8] holds the signal reading. A positive value
                                            // is shown with the ' dbm*(-1)' suffix, so 65 gives
                                            // '65 dbm*(-1)'; 0 shows the BlueToothName error text
                                            // and the error indicator.
                                            if (bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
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
                                        case 0x0F05:
                                            // Same handling for SystemCfgs[11]; a zero reading
                                            // shows the SSID error text.
                                            if (bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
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
                                        default:
                                            // Any other item code with result 0 is still shown as
                                            // an error.
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                            break;
                                    }
                                    break;
                                case 1:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                    break;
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
                    }
                    break;
                case 0x68://DM透传
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // As well as clearing the counters, this reply sets IsPassThrough on
                            // the TaskManager.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] data = _rpack.Bytes;
                            // Reply layout: item code in bytes 2-3, result in byte 4, payload
                            // length in bytes 5-6, and the payload from byte 7.
                            byte result = data[4];
                            string info = "";

                            int length = (data[5] << 8) | data[6];
                            int itemcode = (data[2] << 8) | data[3];
                            switch (itemcode)
                            {
                                case 0x0500:
                                    // Each status byte is compared with 1 to pick a resource text.
                                    // Byte 13 is not read.
                                    BmsInstance.DMParameter.GpsSignal = data[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = data[8].ToString();
                                    BmsInstance.DMParameter.SimCard = data[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = data[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = data[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = data[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = data[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = data[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = data[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = data[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = data[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // Address replies hold 40 ASCII bytes of host followed by 6
                                    // bytes of port, joined with a colon.
                                    string serverip = Encoding.ASCII.GetString(data, 7, 40) ?? "";
                                    string serverport = Encoding.ASCII.GetString(data, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = serverip + ":" + serverport;
                                    break;
                                case 0x0503:
                                    // Two-byte big-endian numbers: 0x01 0x2C gives 300.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = data[7] << 8 | data[8];
                                    break;
                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = data[7] << 8 | data[8];
                                    break;
                                case 0x0506:
                                    // Text items read as many ASCII characters as the length in
                                    // bytes 5-6 gives.
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    break;
                                case 0x050B:
                                    // The logging time is a single raw byte.
                                    BmsInstance.DMParameter.ReadLoggingTime = data[7];
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    break;
                                case 0x050F:
                                    string otherip = Encoding.ASCII.GetString(data, 7, 40) ?? "";
                                    string otherport = Encoding.ASCII.GetString(data, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = otherip + ":" + otherport;
                                    break;
                                case 0x0511:
                                    // Two big-endian 32-bit values, read from bytes 7-10 and
                                    // 11-14.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (data[7] << 24) + (data[8] << 16) + (data[9] << 8) + data[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (data[11] << 24) + (data[12] << 16) + (data[13] << 8) + data[14];
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    break;
                                case 0x0581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(data, 7, length) ?? "";
                                    // Only this item turns the result code into detail text for
                                    // the failure notice. For other items the failure notice
                                    // carries no detail.
                                    switch (result)
                                    {
                                        case 0:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 1:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 2:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 3:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 4:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 5:
                                            info = "OTHER ERROR";
                                            break;
                                    }

                                    break;
                            }
                            // A result of 0 shows a success notice and any other value a warning
                            // with whatever detail text was set. Both are posted to the UI thread,
                            // and the executing indicator is then cleared.
                            if (result == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                });
                            }
                            BmsInstance.ShowExecuting = false;
                        }

                    }
                    catch (Exception)
                    {
                        // The catch rethrows, so an exception from a short or malformed reply
                        // reaches the caller of AnalyseData.
                        throw;
                    }
                    break;
                case 0x69://DM XC-002透传
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] data = _rpack.Bytes;
                            // Byte 0 selects the item, and the payload taken from byte 3 onward is
                            // interpreted per item below.
                            byte type = data[0];
                            int length = data[1] | data[2];
                            byte[] bytes = data.Skip(3).Take(length).ToArray();
                            string info = null;
                            switch (type)
                            {
                                // These items need no decoding beyond the counters already set
                                // above.
                                case 0x01:// XC_READ_ONLINE = (byte)1,    //读是否在线
                                case 0x06:// XC_READ_NETWORK_SWITCH = 6,    //读网络连接开关
                                case 0x08:// XC_READ_RSSI = 8,    //读wifi信号强度
                                    break;
                                case 0X02:// XC_READ_DID = 0X02,    //读DID(车机识别号所有者名字)
                                    // Text items have carriage returns, line feeds, NULs and
                                    // spaces stripped.
                                    BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(bytes).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0X03:// XC_READ_NETWORK_STATUS = 0X03,    //读网络状态
                                    // Network status: payload byte 0 selects a resource text, and
                                    // values outside 0x00-0x05 leave info null. Byte 1 is the MAC
                                    // text length, with the text after it, then a length byte and
                                    // the serial number.
                                    switch (bytes[0])
                                    {
                                        case 0x00:
                                            info = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                            break;

                                        case 0x01:
                                            info = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                            break;

                                        case 0x02:
                                            info = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                            break;

                                        case 0x03:
                                            info = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                            break;

                                        case 0x04:
                                            info = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                            break;

                                        case 0x05:
                                            info = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadNetWorkStatus = info;
                                    string hex = Encoding.ASCII.GetString(bytes.Skip(2).Take(bytes[1]).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    // The MAC text is split into two-character groups joined by
                                    // colons, so 'A1B2C3' becomes 'A1:B2:C3'. A last unpaired
                                    // character is dropped.
                                    string mac = string.Join(":", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));
                                    BmsInstance.DMParameter.XcReadMac = mac;
                                    // The serial number's length byte sits right after the MAC
                                    // text, at 2 + MAC length, and its characters start at 3 + MAC
                                    // length. Example: a MAC length of 12 puts the length byte at
                                    // 14 and the text from 15.
                                    BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(bytes.Skip(3 + bytes[1]).Take(bytes[2 + bytes[1]]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x04:// XC_READ_SOFTWARE_VERSION = 0x04,    //读软件版本号
                                    BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(bytes).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x05:// XC_READ_ACCOUNT_PASSWORD = 0x05,    //读wifi账号密码
                                    // The SSID length is byte 0 with the SSID after it. The
                                    // password length comes next, at 1 + SSID length, with the
                                    // password after that. Example: an SSID length of 4 puts the
                                    // password length at byte 5 and its text from byte 6.
                                    BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(bytes.Skip(1).Take(bytes[0]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(bytes.Skip(1 + bytes[0] + 1).Take(bytes[1 + bytes[0]]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x07:// XC_READ_LICENSE = 0x07,    //读license
                                    BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(bytes).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x30:// XC_READ_PRODUCTION_TEST_STATUS = 0x30,    //读生产测试状态
                                    // Production test status comes from payload byte 2, and values
                                    // outside 0x01-0x07 store null. The text goes into XcReadRssi,
                                    // which 0x31 also writes.
                                    switch (bytes[2])
                                    {
                                        case 0x01:
                                            info = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                            break;
                                        case 0x02:
                                            info = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                            break;
                                        case 0x03:
                                            info = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                            break;
                                        case 0x04:
                                            info = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                            break;
                                        case 0x05:
                                            info = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                            break;
                                        case 0x06:
                                            info = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                            break;
                                        case 0x07:
                                            info = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadRssi = info;
                                    break;
                                case 0x31: // XC_READ_SET_UP_NETWORK = 0x31, //读设置网络
                                    // Reversing on a little-endian host makes ToInt32 read a
                                    // four-byte payload as big-endian: 00 00 00 2A gives 42.
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        Array.Reverse(bytes);
                                    }
                                    int number = BitConverter.ToInt32(bytes, 0);
                                    BmsInstance.DMParameter.XcReadRssi = number.ToString();
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                case 0x80://读取MCU频率
                    if (_rpack.Bytes != null)
                    {
                        // MCU reply, handled like the module replies above without RestoreStatus.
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
                            byte[] bytes = _rpack.Bytes;
                            cindex = 0;
                            // Byte 0 picks the external (0) or internal clock text and byte 1
                            // normal (0) or abnormal. Bytes 2-3 are a big-endian runtime, so 0x01
                            // 0x00 gives '256'.
                            BmsInstance.MCUFreqClockType = bytes[cindex++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytes[cindex++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 runtime = (ushort)((bytes[cindex++] << 8) + bytes[cindex++]);
                            BmsInstance.InternalMCUOperatingTime = runtime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    break;

                case 0xff:// 远程升级命令
                    // Upgrade replies are handled only when num is non-zero; with num 0, nothing
                    // happens for this command.
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        cindex = 0;
                        // A first byte other than 0xE5 shows the error indicator.
                        if (bytes[cindex++] == 0xe5)
                        {
                            // Longer replies are compared with a fixed 25-byte prefix: a match
                            // shows success and a mismatch an error. A reply that starts with 0xE5
                            // but is no longer than 25 bytes shows neither.
                            if (bytes.Length > 25)
                            {
                                byte[] headesr = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                if (bytes.Take(25).SequenceEqual(headesr))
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
                    break;

                default:
                    if (_rpack.Bytes != null)
                    {
                        // Commands without their own case report only through num: 0 shows success
                        // and anything else the error indicator. RestoreStatus runs in both
                        // branches.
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
