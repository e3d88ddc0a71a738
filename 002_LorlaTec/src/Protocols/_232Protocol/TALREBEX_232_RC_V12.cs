/*
 * Turns reply frames from a battery management board, received over the serial link, into updates
 * of the shared BmsInstance model, its dispatcher-bound collections and its settings tables.
 * AnalyseData switches on the reply's command byte. Each branch walks the payload with a running
 * offset, joins big-endian byte pairs into 16-bit values, scales them and stores them at fixed
 * indexes of MonitoringData, FormCfg1, FormCfg2, BmsCfgs or SystemCfgs. Live readings from 0x42
 * fill the slot at BmsInstance.Adr - 1 and rebuild its cell and temperature lists on the UI
 * thread; 0x44 then writes alarm and balance flags into those lists when their counts match. Most
 * branches call GlobalMaster.RestoreStatus and report the outcome by raising ShowSuccess, ShowErr
 * or ShowUnSup for one or two seconds from a background task, while discarded frames raise
 * TaskManager.errIndex. IsModuleInfoComplete checks the length-prefixed layout of the 0x64 module
 * reply before that branch reads it.
 */
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RC_V12 : RS232Protocal
    {
        /// <summary>
        /// Handles one received frame. It reads cmd to pick a branch and Bytes as the payload. It
        /// reads num as a result code, which most branches treat as failure when it is nonzero.
        /// adr, InfoLen and PACKCOMMAND are read only in the branches that need them. Nothing
        /// follows the switch, so a return inside a case ends handling exactly as its break would.
        /// Almost every branch does nothing when Bytes is null, so a frame without payload leaves
        /// the model and the status untouched.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte command = _rpack.cmd;//命令
            // Command codes with no case of their own fall through to default, which treats any
            // reply carrying a payload as a plain acknowledgement.
            switch (command)
            {
                case 0x63://设置BMS
                    // A num of 9 is the single value that reports failure here; every other num,
                    // including other nonzero values, takes the success path below.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it is raised through the dispatcher.
                        // CheckBeginInvokeOnUI runs the action at once when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });

                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised, held for one second on a thread-pool thread and then
                        // dropped, so the caller of AnalyseData never waits. Two such flashes
                        // started close together overlap, and the first task to finish clears the
                        // flag for both.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
                case 0x00://协议版本
                    // Replies shorter than 20 bytes are ignored entirely, without RestoreStatus,
                    // so the previously stored protocol string stays.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {

                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded, not just the first 20 bytes. NUL padding
                        // and spaces are removed, so a payload reading "AB 12" followed by NULs is
                        // stored as "AB12".
                        string _smallType = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)??"").Replace("\0","").Replace(" ", "");
                        BmsInstance.OldProtocol = _smallType;
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {

                        // InitPACKS receives the first payload byte, so this branch expects at
                        // least one byte.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These resets are keyed by the pack chosen in the serial view model, not
                        // by the address in the frame. Like 0x64, 0x66, 0x67 and 0x80, this branch
                        // clears the communication counter and marks the frame analysed. It also
                        // zeroes the timeout count, and unlike most branches it does not call
                        // RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量信息
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload for the frame's address; everything below
                        // uses its first pack alone.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A missing first pack goes to the discard path at the end of this branch,
                        // which logs, counts an error and returns.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double allsinglevoltage = 0;
                            // CurrentAdr comes from the frame, but every write below indexes
                            // MonitoringData with BmsInstance.Adr - 1. Adr is therefore treated as
                            // 1-based, and a value of 0 would give index -1.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The cell voltages are summed so that their total can be checked
                            // against the pack voltage reported in the same frame.
                            foreach (double vo in analog.packs[0].SingleBatteryVoltages)
                            {
                                allsinglevoltage += vo;
                            }
                            //无效丢弃
                            if (allsinglevoltage < analog.packs[0].PackAllVoltage * 0.8 || allsinglevoltage > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging happens only when the system config enables it; the
                                // error count below is raised either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts rejected frames. Returning here skips
                                // RestoreStatus and keeps the previous readings in the slot.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            #region 基本电压整理
                            // Raw values are scaled into display units by fixed divisors: a
                            // PackAllVoltage of 52340 becomes 52.34. On the next line a
                            // PackCurrent of 1250 becomes 12.5 through the divide by 100.
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, the cycle count and both capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values above, 1000 and 100.
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            // AllFullCapacity and AllRemainCapacity are copied as parsed, without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            #endregion
                            #region 单体电压的整理
                            // When no cells are reported, the cell list and the max, min and
                            // difference values keep what an earlier frame left.
                            if (analog.packs[0].BatteryNum > 0)
                            {


                                // The cell list is bound to the UI, so it is rebuilt on the
                                // dispatcher. The lambda reads BmsInstance.Adr when it runs, not
                                // when it is queued. Because it captures analog, the voltages come
                                // from this frame even if the rebuild runs later.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their alarm and balance flags,
                                    // which 0x44 writes, are copied out by position before the
                                    // list is cleared. This way a new voltage reading does not
                                    // wipe them.
                                    if (BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balanceds.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Cell numbers start at 1 and flags carry over by
                                            // position. If the old list held 15 cells and this
                                            // frame reports 16, cells 1 to 15 keep their flags and
                                            // cell 16 gets AlarmEnum.NONE and not balanced.
                                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], i < alarms.Count ? alarms[i] : PACKData.AlarmEnum.NONE, i < balanceds.Count && balanceds[i]));
                                        }
                                    }
                                    else
                                    {

                                        // A first reading has no earlier flags, so cells are
                                        // created with the constructor's defaults.
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // These run right away on the calling thread, not inside the
                                // dispatcher action above. They look at the whole
                                // SingleBatteryVoltages array rather than just its first
                                // BatteryNum entries.
                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, and 1 is
                                // added to match the 1-based cell numbers. For voltages 3301,
                                // 3320, 3320 the max is 3320 and MaxSingleIndex is 2.
                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleBatteryVoltage) + 1;
                                // With the same example and a min of 3301 the difference is 19, in
                                // the raw units of the cell array.
                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleBatteryVoltage;
                            }
                            #endregion
                            #region 温度整理
                            // The temperature list is rebuilt on the dispatcher the same way as
                            // the cell list, keeping earlier alarm flags by position.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing entries hand their alarms, set by 0x44, to the new
                                    // entries at the same position; extra new entries get
                                    // AlarmEnum.NONE.
                                    if (BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are labelled MOS and
                                            // environment, and the rest are numbered sensors. With
                                            // TemperatureNum 6, indexes 0 to 3 become sensors 1 to
                                            // 4, index 4 is MOS and index 5 is environment. With
                                            // TemperatureNum 1, the single reading falls to the
                                            // environment label because 0 equals TemperatureNum -
                                            // 1.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value has 2730 subtracted, is multiplied
                                                // by 0.1 and is rounded to one decimal: 2980 gives
                                                // 25.0 and 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), (Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.NONE));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), (Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.NONE));

                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {

                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), (Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.NONE));

                                            }

                                        }
                                    }
                                    else
                                    {
                                       
                                        // Without earlier entries the same labelling and
                                        // conversion are used, and the alarm is left to the
                                        // TemperatureInfo constructor's default.
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), (Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), (Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), (Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1))));
                                                
                                            }
                                        }
                                       
                                    }
                                });
                            }
                            #endregion
                            // The current view is switched to this address's slot. RestoreStatus
                            // runs here, after the frame has passed the voltage check; the discard
                            // paths never reach it.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.Adr - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parsed analog data has no first pack. It is logged
                            // and counted as an error like a voltage-check failure.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }

                    }
                    break;
                case 0x44://告警保护信息
                    // The alarm frame fills in flags and status strings for the slot at
                    // BmsInstance.Adr - 1, whose lists are sized by the latest 0x42 frame.
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while parsing or applying the frame, such as an index past
                        // the end of a list, is caught below, logged if enabled and counted in
                        // errIndex.
                        try
                        {
                            // InfoLen is cast to int for PACKAlarms; as with 0x42, the code below
                            // uses only the first pack.
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, (int)_rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                #region 基本数据
                                // PACKAllVoltage is stored as the overall voltage alarm without
                                // conversion.
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one flag per cell
                                // by BalancedStatus2Array, and flag i is paired with cell i below.
                                bool[] balancedstatus = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the alarm array and the cell
                                // list have the same length. A mismatch, for example before any
                                // 0x42 has built the list, skips them silently and keeps the old
                                // flags.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; ++i)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries[i].IsBalanced = balancedstatus[i];
                                    }
                                }
                                // Temperature alarms follow the same rule and are matched against
                                // the list built from the last 0x42 frame.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                #endregion
                                #region 保护状态指示
                                // Each status is one bit tested with a mask. With ProtectStates2
                                // at 0x80, FullyCharge is true. With InstructionsStates at 0x06,
                                // the charge MOS (0x02) and discharge MOS (0x04) states are both
                                // reported on, while Limit (0x01) is off.
                                BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2) & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = ((alarms.packs[0].ProtectStates3) & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = ((alarms.packs[0].ProtectStates3) & 0x02) == 0x02;
                                // MOS, heater, system lock, LED, limit and beep states go through
                                // Update methods, while the other flags are assigned directly.
                                BmsInstance.PackStates.UpdateChargeMOSState(((alarms.packs[0].InstructionsStates) & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState(((alarms.packs[0].InstructionsStates) & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable(((alarms.packs[0].InstructionsStates) & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates) & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates) & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable(((alarms.packs[0].ControlStates) & 0x40) == 0x40);
                                // The charge and discharge flags come from the current stored by
                                // the last 0x42 frame, not from this frame. A current of exactly 0
                                // sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectCurrent < 0;
                                // The sense is inverted: ControlStates with 0x20 set passes false,
                                // and with 0x20 clear passes true. The next line does the same
                                // with bit 0x10.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!(((alarms.packs[0].ControlStates) & 0x20) == 0x20));//与BMS相反
                                BmsInstance.PackStates.UpdateLimitEnable(!(((alarms.packs[0].ControlStates) & 0x10) == 0x10));//与BMS相反
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarms.packs[0].ControlStates) & 0x01) == 0x01);
                                #endregion
                                #region 报警-保护-错误
                                // Fault, protection and warning strings are kept per address and
                                // then copied to the Current properties, so the view shows the
                                // pack just decoded.
                                BmsInstance.MalfunctionState[BmsInstance.Adr - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                // Here GetProtectStr receives six status bytes and GetAlarmStr
                                // three; the 0xA1 board-record branch calls them with three and
                                // two.
                                BmsInstance.ProtectionState[BmsInstance.Adr - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3, alarms.packs[0].ActiveEqualisationStates1, alarms.packs[0].ActiveEqualisationStates2);
                                BmsInstance.WarnningState[BmsInstance.Adr - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2, alarms.packs[0].ActiveEqualisationStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.Adr - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.Adr - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.Adr - 1];
                                #endregion
                                // DefaultStatus makes this a one-shot. The first successful 0x44
                                // after it is set copies the inverted 0x08 bit of ControlStates
                                // into system config 0x99_0809. Later frames leave that config
                                // alone until DefaultStatus is set again.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only when the alarm frame was applied; both
                                // failure paths skip it.
                                GlobalMaster.RestoreStatus();

                            }
                            else
                            {
                                // A missing first pack is treated as a bad frame: it is logged if
                                // enabled and counted.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception itself is appended to the log message, and the frame
                            // is counted like the other discards.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1://硬件和软件版本
                    // Only the first 20 bytes, or fewer if the payload is shorter, are taken as
                    // the software version; anything after them is ignored.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string _s = (Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length))??"").Replace("\0","").Replace(" ", "");
                        BmsInstance.SoftWareVersion = _s;
                    }
                    break;
                case 0xC6://PACE版本号
                    // The payload ends with a 10-byte hardware version, and everything before it
                    // is the software version. A 30-byte payload splits into bytes 0 to 19 and 20
                    // to 29. A payload of exactly 10 bytes gives an empty software string.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
                    {
                        GlobalMaster.RestoreStatus();
                        int length = _rpack.Bytes.Length - 10;
                        string _s1 = (Encoding.ASCII.GetString(_rpack.Bytes, 0, length)??"").Replace("\0","").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = _s1;

                        string _s2 = (Encoding.ASCII.GetString(_rpack.Bytes, length, 10)??"").Replace("\0","").Replace(" ", "");
                        BmsInstance.HardwareVersion = _s2;
                    }
                    break;
                case 0xC2://PACK-BMS版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen, capped at the payload length.
                        // With InfoLen 80 and 40 bytes, len is 40: characters 0 to 19 form the BMS
                        // string and characters 20 to 39 the pack string.
                        int len = Math.Min((int)_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        var Bms = new byte[20];
                        // isPack records whether any character beyond the first 20 was read.
                        bool isPack = false;
                        int remain = (int)len - 20;
                        var Pack = new byte[Math.Max(remain, 0)];

                        string _s1 = string.Empty;
                        string _s2 = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            // Characters are taken one at a time from the decoded payload, and the
                            // first 20 go to the BMS string.
                            if (i <= 19)
                            {
                                string t1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _s1 += t1;
                            }
                            else
                            {
                                isPack = true;
                                if (i - 20 < remain)
                                {
                                    string t2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _s2 += t2;
                                }
                            }
                        }
                        _s1 = (_s1 ?? "").Replace("\0", "").Replace(" ", "");
                        // PACKInfo is assigned only when the payload ran past 20 characters. A
                        // short reply therefore keeps the previous pack string, while BMSInfo is
                        // replaced.
                        if (isPack)
                        {
                            _s2 = (_s2 ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _s2;
                        }
                        BmsInstance.BMSInfo = _s1;
                    }
                    break;

                case 0xA1://回抄数据,RTC时间
                    // Each 0xA1 reply carries one stored board record, and records are appended to
                    // BoardData one frame at a time.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and ends this branch without
                        // adding a record.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Record layout, read with the running offset Count: six time bytes; a
                            // cell count N followed by N big-endian 16-bit voltages; and a
                            // temperature count M followed by M 16-bit values. Then come current,
                            // total voltage, remaining capacity and full capacity as 16-bit pairs,
                            // five single status bytes and an optional sixth.
                            byte[] msg_buf = _rpack.Bytes;
                            SinglePackData singlePackData = new SinglePackData();
                            singlePackData.PackNo = BmsInstance.SelectPack;
                            int Count = 0;

                            #region 系统时间
                            string temp = string.Empty;
                            // The year byte is an offset from 2000, and the fields are written
                            // without zero padding, so a month byte of 5 prints as 5. The 0xB1
                            // branch pads to two digits instead.
                            temp += (2000 + msg_buf[Count++]);
                            temp += "-";
                            temp += msg_buf[Count++];
                            temp += "-";
                            temp += msg_buf[Count++];
                            temp += " ";
                            temp += msg_buf[Count++];
                            temp += ":";
                            temp += msg_buf[Count++];
                            temp += ":";
                            temp += msg_buf[Count++];
                            singlePackData.DataTime = temp;
                            #endregion

                            // Index is taken from the count at parse time, before the queued Add
                            // below has run.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;

                            #region 回抄数据
                            #region 单体电压
                            // The cell count is a single byte, so a record holds at most 255
                            // cells, each taking two bytes.
                            int SingleBMSVoltagesLen = msg_buf[Count++];
                            for (int i = 0; i < SingleBMSVoltagesLen; i++)
                            {
                                // Each pair is high byte first: 0x0C and 0xE4 give 0x0CE4, which
                                // is 3300. C# evaluates the left operand of + first, so the two
                                // Count++ reads happen in order.
                                singlePackData.SingleBMSVoltages.Add((UInt16)((msg_buf[Count++] << 8) + msg_buf[Count++]));
                            }
                            #endregion
                            #region 温度
                            int TemperaturesLen = msg_buf[Count++];
                            for (int i = 0; i < TemperaturesLen; i++)
                            {
                                // Temperatures use the same offset as the 0x42 frame but divide by
                                // 10.0 without rounding: a raw 2985 gives 25.5.
                                var va = (((UInt16)((msg_buf[Count++] << 8) + msg_buf[Count++]) - 2730) / 10.0);
                                singlePackData.Temperatures.Add(va);
                            }
                            #endregion
                            // Casting to Int16 makes the current signed: 0xFB 0x1E is -1250,
                            // giving -12.5. The total voltage on the next line is unsigned and
                            // divided by 1000.
                            singlePackData.Current = (Int16)((msg_buf[Count++] << 8) + msg_buf[Count++]) / 100.0;//电流
                            singlePackData.TotalVoltage = (UInt16)((msg_buf[Count++] << 8) + msg_buf[Count++]) / 1000.0;//总电压
                            // Both capacities are multiplied by 10 from their raw 16-bit values.
                            singlePackData.RemainingCapacity = (UInt16)((msg_buf[Count++] << 8) + msg_buf[Count++]) * 10;//剩余容量
                            singlePackData.FullCapacity = (UInt16)((msg_buf[Count++] << 8) + msg_buf[Count++]) * 10;//满容量
                            // SOC is computed from remaining and full capacity, rounded to a whole
                            // number and then clamped into 0 to 100 by the two checks below.
                            double soc = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            singlePackData.SOC = soc;
                            // These five bytes keep the names adr, budr, bms, can and chk and are
                            // passed below to the fault, protection and alarm formatters.
                            byte adr = msg_buf[Count++];
                            byte budr = msg_buf[Count++];
                            byte bms = msg_buf[Count++];
                            byte can = msg_buf[Count++];
                            byte chk = msg_buf[Count++];
                            byte cmd = 0;
                            // The last status byte is read only if the record still has a byte
                            // left; otherwise cmd stays 0.
                            if (msg_buf.Count() >= Count + 1)
                            {
                                cmd = msg_buf[Count++];
                            }
                            #endregion

                            #region 基于回抄数据的整理分析
                            // Max and min run over every cell in the record, and their difference
                            // is stored in the same raw units.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            // The fault formatter gets bms and a zero second byte.
                            singlePackData.ErrMsg = GetFaultStr(bms, 0);
                            singlePackData.ProtectMsg = GetProtectStr(adr, budr, cmd);
                            singlePackData.WarnningMsg = GetAlarmStr(can, chk);
                            #endregion
                            // While isGenedSaveRecordsCloumn is false, each record sends the
                            // GenBoardColumn message carrying a DynamicBMSTEM with its cell and
                            // temperature counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the UI, so the record is added on the
                            // dispatcher, followed by a ScrollLast1 message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(singlePackData);
                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {

                            // A record too short for its declared counts, or any other parse
                            // error, clears IsReadBoardRecords instead of adding a partial record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A reply without payload also clears IsReadBoardRecords.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                // An acknowledgement of a sent command. The executing indicator is cleared at
                // once, a nonzero num flashes the error flag for two seconds, and the progress
                // text is emptied.
                case 0xE8://接收成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = String.Empty;

                    }
                    break;
                // The acknowledgement handling is the same as for 0xE8. The payload is then parsed
                // whatever num was, so a failed reply still overwrites the recovery values.
                case 0xE9://前馈电控制
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = String.Empty;

                        // Payload layout: four 16-bit values, six reserved bytes, then four more
                        // 16-bit values, 22 bytes in all.
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        UInt16 prechg_charge_currlimit_up_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        // Values land in FormCfg1 in the order 0, 2, 1, 3, not in byte order. A
                        // raw 3650 divided by 1000 gives 3.65.
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue((Math.Round(prechg_charge_currlimit_up_thresold / 1000.0, 3)).ToString());
                        UInt16 prechg_charge_currlimit_low_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue((Math.Round(prechg_charge_currlimit_low_thresold / 1000.0, 3)).ToString());
                        UInt16 prechg__discharge_currlimit_up_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        // This entry alone is formatted with F3, so a raw 3650 shows as 3.650 here
                        // but as 3.65 in the other three.
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue((Math.Round(prechg__discharge_currlimit_up_thresold / 1000.0, 3)).ToString("F3"));
                        UInt16 prechg__discharge_currlimit_low_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue((Math.Round(prechg__discharge_currlimit_low_thresold / 1000.0, 3)).ToString());
                        len++;//预保留
                        len++;//预保留 
                        len++;//预保留
                        len++;//预保留
                        len++;//预保留
                        len++;//预保留
                        // The temperature values are divided by 10 and then reduced by 273, so a
                        // raw 2980 gives 298.0 - 273 = 25. They go to FormCfg2 in the same 0, 2,
                        // 1, 3 order.
                        UInt16 tempoure_inver_up_alarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue(((Math.Round(tempoure_inver_up_alarm / 10.0, 2)) - 273) + "");
                        UInt16 tempoure_inver_low_alarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue(((Math.Round(tempoure_inver_low_alarm / 10.0, 2)) - 273) + "");
                        UInt16 tempoure_invert_up_dischgalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue(((Math.Round(tempoure_invert_up_dischgalarm / 10.0, 2)) - 273) + "");
                        UInt16 tempoure_invert_low_dischgalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue(((Math.Round(tempoure_invert_low_dischgalarm / 10.0, 2)) - 273) + "");
                    }
                    break;
                // Plain acknowledgements for three commands. No payload fields are read; the
                // branch only flashes the error on a nonzero num and clears the progress text.
                case 0xC7:
                case 0xC9:
                case 0xCB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                // Ten 16-bit values are written to BmsCfgs[6].Configs[0] to [9] in byte order.
                // Unlike the acknowledgement branches, this one clears neither ReadStatu nor
                // ShowExecuting.
                case 0xC8:// 均衡和充电告警使能,均衡阈值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // The first four values are divided by 1000 and rounded to three decimals:
                        // 1500 gives 1.5.
                        UInt16 prechg_charge_currlimit_up_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[0].SetValue((Math.Round(prechg_charge_currlimit_up_thresold / 1000.0, 3)));
                        UInt16 prechg_charge_currlimit_low_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[1].SetValue((Math.Round(prechg_charge_currlimit_low_thresold / 1000.0, 3)));
                        UInt16 prechg__discharge_currlimit_up_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[2].SetValue((Math.Round(prechg__discharge_currlimit_up_thresold / 1000.0, 3)));
                        UInt16 prechg__discharge_currlimit_low_thresold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[3].SetValue((Math.Round(prechg__discharge_currlimit_low_thresold / 1000.0, 3)));
                        // These two are read as signed 16-bit values and stored unscaled, so 0xFF
                        // 0xF6 gives -10.
                        short prechg_voltageinterval_threshold = (Int16)((buff[len++] << 8) + buff[len++]);//充电与放电电压差阈值
                        BmsInstance.BmsCfgs[6].Configs[4].SetValue((prechg_voltageinterval_threshold));
                        short prechg_socinterval_threshold = (Int16)((buff[len++] << 8) + buff[len++]);//充电与放电的相差SOC值
                        BmsInstance.BmsCfgs[6].Configs[5].SetValue((prechg_socinterval_threshold));
                        UInt16 global_voltage_diff_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        // The last four use the divide-by-10-minus-273 conversion: 2980 gives 25.
                        BmsInstance.BmsCfgs[6].Configs[6].SetValue(((Math.Round(global_voltage_diff_threshold / 10.0, 2)) - 273));
                        UInt16 single_voltage_diff_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[7].SetValue(((Math.Round(single_voltage_diff_threshold / 10.0, 2)) - 273));
                        UInt16 single_voltage_noequl_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[8].SetValue(((Math.Round(single_voltage_noequl_threshold / 10.0, 2)) - 273));
                        UInt16 voltage_diff_unequltoequl_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[9].SetValue(((Math.Round(voltage_diff_unequltoequl_threshold / 10.0, 2)) - 273));

                    }
                    break;
                // Six unsigned 16-bit values go to BmsCfgs[4].Configs[0] to [5] exactly as
                // received, with no scaling.
                case 0xCA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }

                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        UInt16 temperature_max_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue((temperature_max_threshold));
                        UInt16 temperature_min_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue((temperature_min_threshold));
                        UInt16 neternal_inmosdiff_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue((neternal_inmosdiff_threshold));
                        UInt16 neternal_inenvdiff_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[4].Configs[3].SetValue((neternal_inenvdiff_threshold));
                        UInt16 neternal_extenvdiff_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[4].Configs[4].SetValue((neternal_extenvdiff_threshold));
                        UInt16 neternal_outin11diff_ultform_threshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[4].Configs[5].SetValue((neternal_outin11diff_ultform_threshold));


                    }
                    break;
                // Six 16-bit values for BmsCfgs[5], each divided by 10 and reduced by 273: 3230
                // gives 50.
                case 0xCC:// 32.温度阈值接收
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }

                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        UInt16 bat_overtempthres_low = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[5].Configs[0].SetValue((Math.Round(bat_overtempthres_low / 10.0, 2) - 273));
                        UInt16 bmos_overtempthres_low = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[5].Configs[1].SetValue((Math.Round(bmos_overtempthres_low / 10.0, 2) - 273));
                        UInt16 env_overtempthres_low = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[5].Configs[2].SetValue((Math.Round(env_overtempthres_low / 10.0, 2) - 273));
                        UInt16 low_bat_overtempthres_low = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[5].Configs[3].SetValue((Math.Round(low_bat_overtempthres_low / 10.0, 2) - 273));
                        UInt16 low_bmos_overtempthres_low = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[5].Configs[4].SetValue((Math.Round(low_bmos_overtempthres_low / 10.0, 2) - 273));
                        UInt16 low_env_overtempthres_low = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[5].Configs[5].SetValue((Math.Round(low_env_overtempthres_low / 10.0, 2) - 273));
                    }
                    break;
                // Six bytes give the year offset from 2000, then month, day, hour, minute and
                // second. ToString("D2") pads each to two digits, so 5 becomes 05.
                case 0xB1://BMS时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buff = _rpack.Bytes;
                        string time = string.Empty;
                        time += (2000 + buff[0]);
                        time += "-";
                        time += buff[1].ToString("D2");
                        time += "-";
                        time += buff[2].ToString("D2");
                        time += " ";
                        time += buff[3].ToString("D2");
                        time += ":";
                        time += buff[4].ToString("D2");
                        time += ":";
                        time += buff[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
                // The D0 to E7 group and the AE, AF, A0, A8, B5 and B6 codes come in write/read
                // pairs. The write reply only updates the progress text, while the read reply also
                // decodes a parameter block. On a nonzero num the background task clears
                // ShowExecuting before flashing the error; on success this branch leaves
                // ShowExecuting as it is.
                case 0xD0://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        // The k/15 label links this write reply to its read partner. D0 and D1 are
                        // step 1, D2 and D3 step 2, D6 and D7 step 3, and D4 and D5 step 4.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Block for FormCfg1[0], nine bytes: an enable byte, three 16-bit values divided
                // by 1000 and shown with three decimals, and two delay bytes.
                case 0xD1://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // Any nonzero byte counts as enabled.
                        bool manequalenable = buff[len++] != 0x00 ? true : false;
                        BmsInstance.FormCfg1[0].IsEnable = manequalenable;
                        UInt16 manchgcurrthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        // A raw 3650 is shown as 3.650.
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(manchgcurrthreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 mandischgcurrthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(mandischgcurrthreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 mandischgrecoverythreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(mandischgrecoverythreshold / 1000.0, 3).ToString("F3"));
                        byte manchgcurrdelay = buff[len++];
                        // Delays are single bytes multiplied by 100 and stored as text: 20 becomes
                        // "2000".
                        BmsInstance.FormCfg1[0].SetWarnningDelayValue("" + manchgcurrdelay * 100);
                        byte mandischgcurrdelay = buff[len++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue("" + mandischgcurrdelay * 100);
                    }
                    break;
                // Write reply for step 2; its read partner 0xD3 fills FormCfg1[1].
                case 0xD2://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Same nine-byte layout as 0xD1, written to FormCfg1[1].
                case 0xD3://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        bool manequaldiffenable = buff[len++] != 0x00 ? true : false;
                        BmsInstance.FormCfg1[1].IsEnable = manequaldiffenable;
                        UInt16 manchgcurrthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(manchgcurrthreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 mandischgcurrthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(mandischgcurrthreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 mandischgcurrrecoverythreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(mandischgcurrrecoverythreshold / 1000.0, 3).ToString("F3"));
                        byte manchgdelay = buff[len++];
                        BmsInstance.FormCfg1[1].SetWarnningDelayValue("" + manchgdelay * 100);
                        byte mandischgdelay = buff[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue("" + mandischgdelay * 100);
                    }
                    break;
                // Write reply for step 4; its read partner is 0xD5.
                case 0xD4://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Block for FormCfg1[2], eleven bytes. It holds an enable byte, three 16-bit
                // values divided by 1000, one delay byte, a 16-bit value for
                // BmsCfgs[6].Configs[10], and a final delay byte.
                case 0xD5://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        bool otp2Chgenable = buff[len++] != 0x00 ? true : false;
                        BmsInstance.FormCfg1[2].IsEnable = otp2Chgenable;
                        UInt16 otp2ChgThreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(otp2ChgThreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 otp2DischgThreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(otp2DischgThreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 otp2RecoverCell = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(otp2RecoverCell / 1000.0, 3).ToString("F3"));
                        byte otp2GapForAlarm = buff[len++];
                        BmsInstance.FormCfg1[2].SetWarnningDelayValue("" + otp2GapForAlarm * 100);
                        // This value sits between the two delay bytes in the frame, so the second
                        // delay is read from offset 10.
                        UInt16 ptectchgcur = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[10].SetValue(Math.Round(ptectchgcur / 1000.0, 3));
                        byte otp2MultiForAck = buff[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue("" + otp2MultiForAck * 100);
                    }
                    break;
                // Write reply for step 3; its read partner is 0xD7.
                case 0xD6://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Same eleven-byte layout as 0xD5, written to FormCfg1[3]. The embedded 16-bit
                // value goes to BmsCfgs[6].Configs[11].
                case 0xD7://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        bool otp1Chgenable = buff[len++] != 0x00 ? true : false;
                        BmsInstance.FormCfg1[3].IsEnable = otp1Chgenable;
                        UInt16 otp1ChgThreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(otp1ChgThreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 otp1DischgThreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(otp1DischgThreshold / 1000.0, 3)).ToString("F3"));
                        UInt16 otp1RecoverCell = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(otp1RecoverCell / 1000.0, 3).ToString("F3"));
                        byte otp1GapForAlarm = buff[len++];
                        BmsInstance.FormCfg1[3].SetWarnningDelayValue("" + otp1GapForAlarm * 100);
                        UInt16 ptectchgcur2 = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[6].Configs[11].SetValue(Math.Round(ptectchgcur2 / 1000.0, 3));
                        byte otp1MultiForAck = buff[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue("" + otp1MultiForAck * 100);
                    }
                    break;
                // Write reply for step 5; its read partner is 0xD9.
                case 0xD8://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Block for BmsCfgs[0], seven bytes: an enable byte, two unscaled 16-bit
                // thresholds, and two delay bytes multiplied by 100.
                case 0xD9://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // Any nonzero first byte enables the BmsCfgs[0] group.
                        BmsInstance.BmsCfgs[0].IsEnable = buff[len++] != 0x00 ? true : false;
                        UInt16 neternalvoltagedeviallowerthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(neternalvoltagedeviallowerthreshold);
                        UInt16 neternalcurtdeviallowerthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(neternalcurtdeviallowerthreshold);
                        byte neternalvoltagedevialdelay = buff[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(neternalvoltagedevialdelay * 100);
                        byte neternalcurtdevialdelay = buff[len++];
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(neternalcurtdevialdelay * 100);
                    }
                    break;
                // Write reply for step 6; its read partner is 0xDB.
                case 0xDA://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Block for BmsCfgs[2] entries 0 to 3: an enable byte, two signed 16-bit
                // thresholds stored as absolute values, and two delay bytes multiplied by 100.
                case 0xDB://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = buff[len++] != 0x00 ? true : false;
                        // The sign is dropped: 0xFF 0x38 is -200 and is stored as 200.
                        Int16 Tempureecccurallowdeviationthreshold1 = (Int16)((buff[len++] << 8) + buff[len++]);//电流偏差告警阈值
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Tempureecccurallowdeviationthreshold1));
                        Int16 Tempureecccurallowdeviationthreshold2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Tempureecccurallowdeviationthreshold2));
                        byte Tempureecccurallowdeviationalarmdelaylevel1 = buff[len++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Tempureecccurallowdeviationalarmdelaylevel1 * 100);
                        byte Tempureecccurallowdeviationalarmdelaylevel2 = buff[len++];
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Tempureecccurallowdeviationalarmdelaylevel2 * 100);
                    }
                    break;
                // Write reply for step 9; its read partner is 0xDD.
                case 0xDC://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // A 13-byte block, an enable byte and six 16-bit temperatures, split across
                // FormCfg2[0] and FormCfg2[2]. Each value is divided by 10, reduced by 273 and
                // shown with two decimals, so 3230 shows as 50.00.
                case 0xDD://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg2[0].IsEnable = buff[len++] != 0x00 ? true : false;
                        UInt16 mostempuerchgplus = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(mostempuerchgplus / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mostempuechgthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(mostempuechgthreshold / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mostempuerchgplusrecovery = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(mostempuerchgplusrecovery / 10.0, 2)) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own in this frame and copies the
                        // one just read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 mostempueplus = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(mostempueplus / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mostempueplusalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(mostempueplusalarm / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mosthreahplusrecovery = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(mosthreahplusrecovery / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write reply for step 10; its read partner is 0xDF.
                case 0xDE://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Same 13-byte layout as 0xDD, split across FormCfg2[1] and FormCfg2[3].
                case 0xDF://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg2[1].IsEnable = buff[len++] != 0x00 ? true : false;
                        UInt16 mostempueplus = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(mostempueplus / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mostempueecchgplusalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(mostempueecchgplusalarm / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mosthreahplusrecovery = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(mosthreahplusrecovery / 10.0, 2)) - 273).ToString("F2"));
                        // FormCfg2[3] shares the enable byte of FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 mostempueplustempueecc = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(mostempueplustempueecc / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mostempueplustempueecchthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(mostempueplustempueecchthreshold / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 mosthreahplusrecovery2 = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(mosthreahplusrecovery2 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write reply for step 7; its read partner is 0xE3.
                case 0xE2://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Three bytes: a signed threshold stored as its absolute value in
                // BmsCfgs[2].Configs[4], then a delay byte for Configs[5].
                case 0xE3://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        short inverseecccurallowchgthreshold = (Int16)((buff[len++] << 8) + buff[len++]);//电流偏差告警阈值
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Math.Abs(inverseecccurallowchgthreshold));
                        byte inverseecccurallowdelay = buff[len++];
                        // This delay is scaled by 25 rather than the 100 used in the other
                        // branches: a byte of 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(inverseecccurallowdelay * 25);
                    }
                    break;
                // Write reply for step 11; its read partner is 0xE5.
                case 0xE4://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // One byte, multiplied by 25, completes BmsCfgs[2] at Configs[6]. The offset is
                // not advanced because nothing follows it.
                case 0xE5://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        byte inverseecccurallowrecovery = buff[len];
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(inverseecccurallowrecovery * 25);
                    }
                    break;
                // Write reply for step 13; its read partner is 0xA0.
                case 0xA8://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Two 16-bit values for BmsCfgs[3] entries 2 and 3: the first divided by 1000, the
                // second unscaled. Entries 0 and 1 come from 0xB6.
                case 0xA0://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] buff =_rpack.Bytes;
                        int len = 0;
                        UInt16 voltageequalcontrolchargingvoltagefeedbackthreshold = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltageequalcontrolchargingvoltagefeedbackthreshold / 1000.0);
                        UInt16 voltageequalcontrolchargingvoltagefeedbackdelay = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(voltageequalcontrolchargingvoltagefeedbackdelay);
                    }
                    break;
                // Write reply for step 12; its read partner is 0xB6.
                case 0xB5://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Two 16-bit values for BmsCfgs[3] entries 0 and 1. The first is divided by 1000,
                // so 50 gives 0.05, and the second is stored unscaled.
                case 0xB6://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        UInt16 chgfullfeedbackpressuredelta = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(((double)chgfullfeedbackpressuredelta/ 1000));
                        UInt16 chgfullfeedbackpressuredeltadelay = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(chgfullfeedbackpressuredeltadelay);
                    }
                    break;
                // Write reply for step 8; its read partner is 0xAF.
                case 0xAE://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Five bytes for BmsCfgs[1]: a 16-bit value divided by 1000, a 16-bit delay and a
                // single-byte value, the last two unscaled.
                case 0xAF://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        var chgpoweroffpressuredelta = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(((double)chgpoweroffpressuredelta / 1000));
                        var chgpoweroffpressuredeltadelay = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(chgpoweroffpressuredeltadelay);
                        var chgpoweroffcurrent = buff[len++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(chgpoweroffcurrent);
                    }
                    break;
                // Write reply for step 14; its read partner is 0xE1.
                case 0xE0://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Seven bytes for FormCfg2[4]: an enable byte and three 16-bit temperatures, each
                // divided by 10, reduced by 273 and shown with two decimals.
                case 0xE1://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg2[4].IsEnable = buff[len++] != 0x00 ? true : false;
                        UInt16 battakunderheatalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(battakunderheatalarm / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 battakunderheatalarm2 = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(battakunderheatalarm2 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 battakunderheatalarm3 = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(battakunderheatalarm3 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // A write reply that empties the progress text instead of showing a step label;
                // its read partner is 0xE7.
                case 0xE6://手动均衡参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Same 13-byte layout as 0xDD. It fills FormCfg2[6] first and then FormCfg2[5],
                // which copies its enable byte. The progress text is emptied rather than labelled.
                case 0xE7://手动均衡参数获取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // Unlike the other read replies in this group, the error task here
                            // leaves ShowExecuting untouched.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg2[6].IsEnable = buff[len++] != 0x00 ? true : false;
                        UInt16 batnormalmonitorhightempalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(batnormalmonitorhightempalarm / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 batnormalmonitorhightemp = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(batnormalmonitorhightemp / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 batnormalmonitorhightemprecovery = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(batnormalmonitorhightemprecovery / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 batlowenvmonitorhightempalarm = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(batlowenvmonitorhightempalarm / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 batlowenvmonitorhightemp = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(batlowenvmonitorhightemp / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 batlowenvmonitorhightemprecovery = (UInt16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(batlowenvmonitorhightemprecovery / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6://设置系统常数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        ushort batfirstlowperad = (ushort)((buff[len++] << 8) + buff[len++]);
                        // Three 16-bit periods for SystemCfgs[5], each multiplied by 10 and
                        // assigned through the SetValue property, so a raw 30 becomes 300. The
                        // success flash that follows does not check num.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = batfirstlowperad * 10;//第一安全预警周期
                        ushort batsecondlowperad = (ushort)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = batsecondlowperad * 10;//第二安全预警周期
                        ushort batthridlowperad = (ushort)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = batthridlowperad * 10;//最终充满台阶压差周期
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
                case 0xED://充电器控制使能,SOC阈值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // One 16-bit value stored unscaled in SystemCfgs[3].Configs[0]; num is not
                        // checked.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (ushort)((buff[len++] << 8) + buff[len++]);
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
                case 0xEB://协议动态切换
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // A three-byte payload gives the CAN protocol, RS485 protocol and mode as
                        // raw byte values; any other length sets all three to -1.
                        if (buff.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = buff[len++];
                            BmsInstance.ProtocolSetting.RS485Protocol = buff[len++];
                            BmsInstance.ProtocolSetting.Mode = buff[len++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Payload: a CAN count n, then n protocol serials, then an RS485 count m, then m
                // serials.
                case 0x60://CAN MODEL支持的协议信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // Each count is checked against the length before it is used, so both
                        // lists fit. For 2, 5, 7, 1, 3: n is 2, buff[3] gives m = 1, and the five
                        // bytes meet the required 2 + 2 + 1. A short payload ends the branch with
                        // nothing added.
                        if (buff.Length < 2 || buff.Length < 2 + buff[0] || buff.Length < 2 + buff[0] + buff[1 + buff[0]])
                        {
                            break;
                        }
                        byte protocolCount1 = buff[len++];
                        BmsInstance.CANProtocolNumber = protocolCount1;
                        for (int i = 0; i < protocolCount1; i++)
                        {
                            // Items are appended; this branch does not clear either list first.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(buff[len++]));
                        }
                        byte protocolCount2 = buff[len++];
                        BmsInstance.RS485ProtocolNumber = protocolCount2;
                        for (int i = 0; i < protocolCount2; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(buff[len++]));
                        }
                    }
                    break;
                // Fills in protocol names for serials already listed by 0x60. Each entry is a
                // serial byte followed by a name that ends in a zero byte.
                case 0x61://CAN/RS485 SLAVE支持的协议信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // An empty payload has no count byte and is skipped.
                        if (buff.Length == 0)
                        {
                            break;
                        }
                        byte protocolCount = buff[len++];


                        // Bytes of the request in PACKCOMMAND steer the decoding. A first byte of
                        // 0 selects plain ASCII names. A second byte of 1 selects the RS485 list,
                        // and any other value the CAN list. The third byte must equal the count in
                        // the reply, or the whole reply is ignored.
                        bool isOldProtocol = _rpack.PACKCOMMAND[0] == 0x00;
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protocolCount; i++)
                            {
                                // A payload that ends early stops the loop and keeps the names
                                // filled so far.
                                if (len >= buff.Length)
                                {
                                    break;
                                }
                                byte protocolNumber = buff[len++];
                                string protocolName1 = "";
                                if (isOldProtocol)
                                {
                                    // start reading in the content - it ends when we hit a 00 
                                    for (; len < buff.Length; ) {
                                        string newword = Encoding.ASCII.GetString(buff, len++, 1);
                                        if (newword == "\0") break;
                                        protocolName1 += newword;
                                }
                                }
                                else
                                {
                                    // The newer format collects the raw name bytes up to the zero
                                    // terminator and picks an encoding from them.
                                    List<byte> bytes = new List<byte>();
                                    for (; len < buff.Length; )
                                    {
                                        byte newword = buff[len++];
                                        if (newword == 0x00) break;
                                        bytes.Add(newword);
                                    }
                                    // The bytes are rendered as hex, so a first byte from 0xE0 to
                                    // 0xEF produces a leading "E" and the name is decoded as
                                    // UTF-8. Other names, including an empty one, are decoded as
                                    // GB2312.
                                    var str = BitConverter.ToString(bytes.ToArray()).Replace("-", "");
                                    if (str.StartsWith("E"))
                                    {
                                        protocolName1 = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                        protocolName1 = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                }

                                // Names are matched by serial. A serial missing from the list is
                                // skipped, and when a serial appears twice, the first match is
                                // updated.
                                var item = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                    item.ProtocolName = protocolName1;
                            }
                        }
                        
                    }
                    break;
                case 0x62://RS485:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // The two bytes are the active CAN and RS485 protocol serials. They are
                        // translated into positions in CANProtocolList and RS485ProtocolList,
                        // unlike 0xEB, which stores raw values.
                        if (buff.Length == 2)
                        {
                            byte canProtocol = buff[len++];
                            // If no list entry has the serial, CanProtocol keeps its previous
                            // value; the same holds for RS485Protocol below.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            byte rs485Protocol = buff[len++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            // Mode becomes -2 on both paths of this branch, whereas 0xEB sets raw
                            // bytes or -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any length other than two resets both protocol positions to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }

                    }
                    break;
                #region 4G模块信息读取和设置
                case 0x64://4G模块信息读取
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x66, 0x67 and 0x80, this branch clears the communication counter
                        // and marks the frame analysed instead of calling RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;


                        // A nonzero num flashes the error and reads nothing; the else branch
                        // parses the payload.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        else
                        {
                            byte[] buff = _rpack.Bytes;
                            int len = 0;
                            // Some payloads are reported as errors before any field is read. This
                            // happens when the payload is under two bytes, or when it claims
                            // support but its length-prefixed fields overrun it.
                            if (buff.Length < 2 || (buff[0] == 0x01 && !IsModuleInfoComplete(buff, 1)))
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;

                                }));
                                break;
                            }
                            // The first byte selects support: 1 means the fields follow, 0 means
                            // unsupported, and any other value is an error.
                            var IsSupport = buff[len++];
                            if (IsSupport == 0x01)
                            {
                                byte state = buff[len++];
                                // State codes 0 to 4 map to localized status texts; other values
                                // show the literal Unknown.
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
                                // Six bytes are copied and shown as uppercase hex without
                                // separators, so 0x12 0xAB gives "12AB".
                                byte[] iccid = new byte[6];
                                Array.Copy(_rpack.Bytes, len, iccid, 0, 6);
                                string iccidStr = BitConverter.ToString(iccid).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = iccidStr;
                                len += 6;

                                // Each text field is a length byte followed by that many ASCII
                                // bytes, with NULs and spaces stripped.
                                byte length = buff[len++];
                                string ota = (Encoding.ASCII.GetString(_rpack.Bytes, len, length)??"").Replace("\0","").Replace(" ", ""); ;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ota;
                                len += length;

                                length = buff[len++];
                                string imei = (Encoding.ASCII.GetString(_rpack.Bytes, len, length)??"").Replace("\0","").Replace(" ", ""); ;
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = imei;
                                len += length;

                                // This byte is a value rather than a length and is shown as a
                                // decimal number; IsModuleInfoComplete steps over it the same way.
                                length = buff[len++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = length.ToString();

                                length = buff[len++];
                                string gotavision = (Encoding.ASCII.GetString(_rpack.Bytes, len, length)??"").Replace("\0","").Replace(" ", ""); ;
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = gotavision;
                                len += length;

                                // The last field is read without advancing the offset, since
                                // nothing follows it.
                                length = buff[len++];
                                string comn = (Encoding.ASCII.GetString(_rpack.Bytes, len, length) ?? "").Replace("\0", "").Replace(" ", ""); ;
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = comn;

                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;

                                }));
                            }
                            else
                            {
                                // When module support is not confirmed, the same byte separates
                                // not supported (0x00) from an error.
                                if (IsSupport == 0x00)
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;

                                    }));
                                }
                                else
                                {
                                    // Any support byte other than 0 and 1 is treated as an error.
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;

                                    }));
                                }

                            }
                        }


                    }
                    break;
                case 0x66://设置IP和端口号
                    if (_rpack.Bytes != null)
                    {
                        // Reply to the address setting, with the same counter reset and num
                        // handling as 0x64.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        else
                        {
                            byte[] buff = _rpack.Bytes;
                            int len = 0;
                            // With support byte 1, buff[1] is the address length and must fit in
                            // the remaining bytes. A 14-character address needs a payload of at
                            // least 16 bytes.
                            if (buff.Length < 2 || (buff[0] == 0x01 && buff[1] > buff.Length - 2))
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;

                                }));
                                break;
                            }
                            var IsSupport = buff[len++];
                            if (IsSupport == 0x01)
                            {
                                // The address text is stored in SystemCfgs[9].Configs[0] with NULs
                                // and spaces removed.
                                byte length = buff[len++];
                                string Address = (Encoding.ASCII.GetString(_rpack.Bytes, len, length) ?? "").Replace("\0", "").Replace(" ", ""); ;
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = Address;

                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;

                                }));
                            }
                            else
                            {
                                if (IsSupport == 0x00)
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;

                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;

                                    }));
                                }

                            }

                        }


                    }
                    break;
                case 0x67://设置WIFI名称和密码/
                    if (_rpack.Bytes != null)
                    {
                        // Reply for the wireless settings. It returns directly on failure, which
                        // ends handling just as a break would.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                            return;
                        }
                        byte[] buff = _rpack.Bytes;
                        // At least six bytes are needed so that the sub-command in bytes 3 and 4
                        // and the status in byte 5 can be read.
                        if (buff.Length < 6)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                            return;
                        }
                        // Status byte 0 means success, 1 means unsupported, and anything else is
                        // an error.
                        if (buff[5] == 0x00)
                        {
                            // Bytes 3 and 4 form a big-endian sub-command: 0x0F and 0x04 give
                            // 0x0F04. Unrecognised sub-commands are reported as errors.
                            switch ((buff[3] << 8) + buff[4])
                            {
                                case 0x0F03:
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;

                                    }));
                                    break;
                                case 0x0F04:
                                    // A positive byte 8 is shown with a " dbm*(-1)" suffix, so 65
                                    // becomes "65 dbm*(-1)". A missing or zero byte replaces the
                                    // text with an error message.
                                    if (buff.Length > 8 && buff[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = buff[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;

                                        }));
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;

                                        }));
                                    }
                                    break;
                                case 0x0F05:
                                    // Same rule as 0x0F04, but the result goes to SystemCfgs[11].
                                    if (buff.Length > 8 && buff[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = buff[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;

                                        }));
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;

                                        }));
                                    }

                                    break;
                                default:
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;

                                    }));
                                    break;
                            }
                        }
                        else if (buff[5] == 0x01)
                        {
                            // Status byte 1: unsupported, shown for two seconds.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;

                            }));
                        }
                        else
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                    }
                    break;

                #endregion
                // Fourteen bytes for BmsCfgs[7].Configs[0] to [7]: three signed 16-bit values, a
                // byte, three more signed 16-bit values and a byte. The payload is decoded even
                // after a nonzero num has flashed the error.
                case 0x69://充电器配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        // Signed 16-bit values are stored as whole numbers, so rounding to two
                        // decimals leaves them as they are.
                        var VoltageforChargecontrol = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[7].Configs[0].SetValue(Math.Round((double)VoltageforChargecontrol, 2));//充电器输入电压控制开启电压
                        var Voltageforcutoffchargerfoebackthreshold = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[7].Configs[1].SetValue(Math.Round((double)Voltageforcutoffchargerfoebackthreshold, 2));//充电器输入电压关闭电压
                        var Input20AVoltagethreshold = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[7].Configs[2].SetValue(Math.Round((double)Input20AVoltagethreshold, 2));//充电器输入电压是20A的门限值
                        var Voltageerrcoefficientforcalibration = buff[len++];
                        // Single-byte coefficients are multiplied by 100: a byte of 3 gives 300.
                        BmsInstance.BmsCfgs[7].Configs[3].SetValue(Math.Round((double)Voltageerrcoefficientforcalibration * 100, 2));//采集端电压误差系数 
                        var Voltageforchargecontrol2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[7].Configs[4].SetValue(Math.Round((double)Voltageforchargecontrol2, 2));//充电器电压控制开启电压  
                        var Voltageforchargecontrol3 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[7].Configs[5].SetValue(Math.Round((double)Voltageforchargecontrol3, 2));//充电器电压控制关闭电压
                        var Voltageforthreshold = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[7].Configs[6].SetValue(Math.Round((double)Voltageforthreshold, 2));//充电器电压的门限值
                        var Voltageerrcoefficientforcalibration2 = buff[len++];
                        BmsInstance.BmsCfgs[7].Configs[7].SetValue(Math.Round((double)Voltageerrcoefficientforcalibration2 * 100, 2));//采集端电压误差系数   
                    }
                    break;
                // Same fourteen-byte layout and scaling as 0x69, written to BmsCfgs[8].
                case 0x6B://充电器电流配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        byte[] buff = _rpack.Bytes;
                        int len = 0;
                        var currentforchargecontrol = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[8].Configs[0].SetValue(Math.Round((double)currentforchargecontrol, 2));//充电电流控制标志值
                        var Currentforcutoffchargingfeedback = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[8].Configs[1].SetValue(Math.Round((double)Currentforcutoffchargingfeedback, 2));//充电截止电流反馈门限值
                        var Chargingcurrentthreshold = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[8].Configs[2].SetValue(Math.Round((double)Chargingcurrentthreshold, 2));//充电电流反馈门限值
                        var Currenterrcoefficientreserved = buff[len++];
                        BmsInstance.BmsCfgs[8].Configs[3].SetValue(Math.Round((double)Currenterrcoefficientreserved * 100, 2));//采集端电流误差系数预留
                        var currentforchargecontrol2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[8].Configs[4].SetValue(Math.Round((double)currentforchargecontrol2, 2));//充电电流控制标志值                                                        
                        var Currentforcutoffchargingfeedback2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[8].Configs[5].SetValue(Math.Round((double)Currentforcutoffchargingfeedback2, 2));//充电截止电流反馈门限值
                        var Chargingcurrentthreshold2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[8].Configs[6].SetValue(Math.Round((double)Chargingcurrentthreshold2, 2));//充电电流反馈门限值
                        var Currenterrcoefficientreserved2 = buff[len++];
                        BmsInstance.BmsCfgs[8].Configs[7].SetValue(Math.Round((double)Currenterrcoefficientreserved2 * 100, 2));//采集端电流误差系数预留
                    }
                    break;

                // Same fourteen-byte layout and scaling again, written to BmsCfgs[9].
                case 0x6D://均衡器配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }

                        byte[] buff =_rpack.Bytes;
                        int len = 0;
                        var VoltageforControlOpeningFeedback = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[9].Configs[0].SetValue(Math.Round((double)VoltageforControlOpeningFeedback, 2));//均衡控制开启反馈电压
                        var Voltageofcontroloffcontroloffbalance = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[9].Configs[1].SetValue(Math.Round((double)Voltageofcontroloffcontroloffbalance, 2));//均衡控制关闭反馈电压                                                                                                                              
                        var VoltageVariationThreshold = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[9].Configs[2].SetValue(Math.Round((double)VoltageVariationThreshold, 2));//均衡器电压门限值
                        var VoltageCoefficient = buff[len++];
                        BmsInstance.BmsCfgs[9].Configs[3].SetValue(Math.Round((double)VoltageCoefficient * 100, 2));//采集端电压误差系数
                        var VoltageforControlOpeningFeedback2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[9].Configs[4].SetValue(Math.Round((double)VoltageforControlOpeningFeedback2, 2));//均衡控制开启反馈电压
                        var Voltageofcontroloffcontroloffbalance2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[9].Configs[5].SetValue(Math.Round((double)Voltageofcontroloffcontroloffbalance2, 2));//均衡控制关闭反馈电压                                                                                                                              
                        var VoltageVariationThreshold2 = (Int16)((buff[len++] << 8) + buff[len++]);
                        BmsInstance.BmsCfgs[9].Configs[6].SetValue(Math.Round((double)VoltageVariationThreshold2, 2));//均衡器电压门限值
                        var VoltageCoefficient2 = buff[len++];
                        BmsInstance.BmsCfgs[9].Configs[7].SetValue(Math.Round((double)VoltageCoefficient2 * 100, 2));//采集端电压误差系数
                    }
                    break;
                #region MCU自我诊断参数配置
                case 0x80://MCU自我诊断参数配置
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x64, this clears the communication counter and marks the frame
                        // analysed. On num 0 it decodes four bytes.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                        }
                        else
                        {
                            byte[] buff = _rpack.Bytes;
                            int len = 0;
                            // Byte 0 picks the clock text: 0 gives external and any other value
                            // internal. Byte 1 gives normal for 0 and abnormal for anything else.
                            BmsInstance.MCUFreqClockType = (buff[len++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal")); ;
                            BmsInstance.AbnormalStatusOfMCU = (buff[len++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal"));
                            // Bytes 2 and 3 form a big-endian count shown as a decimal string:
                            // 0x01 0x2C gives "300".
                            var operatingTime = (UInt16)((buff[len++] << 8) + buff[len++]);
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;

                            }));
                        }
                    }
                    break;
                #endregion
                #region 三合一返回
                // Success here is judged by content. With num 0 and a payload of more than 25
                // bytes starting with 0xE5, the first 25 bytes are compared with the fixed
                // sequence ma.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] buff = _rpack.Bytes;
                            if (buff.Length > 25 && buff[0] == 0xE5)
                            {
                                // ma holds the 25 bytes the reply must start with to count as
                                // success.
                                var ma = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                var txt = buff.Take(25);
                                // Take(25) with SequenceEqual compares byte by byte, and any
                                // difference shows the error flash. Replies that fail the num,
                                // length or first-byte checks show nothing.
                                if (txt.SequenceEqual(ma))
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;

                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;

                                    }));
                                }
                            }

                        }
                    }
                    break;
                #endregion
                // Any other command with a payload is treated as an acknowledgement. A nonzero num
                // shows the error flash, zero shows success, and RestoreStatus runs either way.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {

                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            }));
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks that a module info payload holds every length-prefixed field the 0x64 branch
        /// reads; len is the offset of the state byte. Returns false as soon as a length byte would
        /// lie past the end, and otherwise returns whether the last field fits.
        /// </summary>
        private static bool IsModuleInfoComplete(byte[] buff, int len)
        {
            // Starting from the state byte at offset 1, this lands on offset 8, where the first
            // length byte sits.
            len += 7;//state + ICCID
            // The five fields are walked in the order the 0x64 branch reads them: two texts, the
            // value byte, then two more texts.
            for (int field = 0; field < 5; field++)
            {
                if (len >= buff.Length)
                {
                    return false;
                }
                int length = buff[len++];
                if (field != 2)//the third byte is a value, not a length
                {
                    len += length;
                }
            }
            // Example: support, state and six block bytes, then lengths 3 and 2, a value byte,
            // length 1 and length 0, give 19 bytes. len walks 8, 12, 15, 16, 18, 19, and 19 <= 19
            // returns true. With one byte fewer, the last length byte is missing and the method
            // returns false.
            return len <= buff.Length;
        }
    }
}
