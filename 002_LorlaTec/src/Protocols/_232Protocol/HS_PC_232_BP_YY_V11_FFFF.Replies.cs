/*
 * Turns each parsed reply packet into state on the shared BMS model, choosing a branch by the
 * packet's command code. Monitoring replies (0x42 analog values, 0x44 alarm and status bits)
 * rebuild the selected pack's cell and temperature collections and its state flags. Configuration
 * replies decode big-endian fields into the threshold forms and report a write or read step out of
 * 15. Other replies decode version, name, clock, protocol-list and board-record data. Most
 * accepted branches reset the TaskManager's per-pack communication and timeout counters and set
 * Analysed; rejected frames increment errIndex instead, and a nonzero num usually turns a reply
 * into a timed error flash.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using LorlaTec.Service;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.ViewModel;
using Aspose.Cells;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS_PC_232_BP_YY_V11_FFFF : RS232Protocal
    {
        #region 解析接收到的数据
        /// <summary>
        /// 解析接收到的数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            #region ---操作命令型
            //修改系统配置
            if (_rpack.cmd == 99)
            {
                // Command 99 is written in decimal, unlike the hexadecimal codes below, and num is
                // treated as its result code. A num of 9 restores the status and shows a localized
                // notice built from the Toggle and Fault resource keys for 3 seconds. Any other
                // value restores the status and flashes success. Neither outcome touches the
                // TaskManager counters that most later branches reset.
                if (_rpack.num == 9)
                {
                    GlobalMaster.RestoreStatus();
                    // Notice.Show is a UI call. CheckBeginInvokeOnUI runs the lambda directly when
                    // already on the UI thread and otherwise queues it to the dispatcher, so this
                    // branch works whichever thread delivers the reply.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(GlobalMaster.GetStringResourceByKey(new[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                    });
                }
                else
                {
                    //重新获取状态信息
                    GlobalMaster.RestoreStatus();
                    //写出成功
                    Task.Factory.StartNew(() =>
                    {
                        // The success indicator is pulsed on a thread-pool task: it is set, held
                        // for about one second by Thread.Sleep, then cleared. This keeps the sleep
                        // off the thread that is parsing replies.
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                // Each branch ends with its own return, so a packet is handled by exactly one
                // branch and never reaches the catch-all at the end of the method.
                return;
            }
            //读取协议版本软件信息(旧)
            else if (_rpack.cmd == 0x00)
            {
                // A null payload is ignored without touching any state.
                if (_rpack.Bytes != null)
                {
                    // Payloads shorter than 20 bytes are dropped, and OldProtocol keeps its
                    // previous value.
                    if (_rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and every space is
                        // removed, including spaces inside the text. For example "V1 .2\0\0"
                        // becomes "V1.2".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                }
                return;
            }

            #endregion
            #region---基本信息型
            //获取模块数量
            if (_rpack.cmd == 0x90)
            {//广播获取数量命令
                // The module-count reply is handled only when a payload is present.
                if (_rpack.Bytes != null)
                {
                    // Only the first payload byte is read. It is the module count handed to
                    // InitPACKS, which sizes the per-pack collections indexed below by SelectPack
                    // - 1.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // This trio recurs in most branches: clear the communication counter and the
                    // timeout count for the pack selected in SerialConnectViewModel, and set
                    // Analysed so the task loop knows a reply was consumed. The counters are
                    // indexed by SerialConnectViewModel.SelectPack, while the monitoring data
                    // below uses BmsInstance.SelectPack.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                }
                // Without a payload nothing is reset, so the pending request is left for the
                // timeout logic.
                return;
            }
            else if (_rpack.cmd == 0x42)
            {
                // A null payload skips the branch; neither errIndex nor the counters change.
                if (_rpack.Bytes != null)
                {
                    // PACKAnalog splits the raw payload into per-pack analog values. The second
                    // argument is true when the first PACKCOMMAND byte is 0xFF, and the address
                    // and InfoLen come from the packet header.
                    PACKAnalog ana = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                    // Only the first decoded pack is used, so packindex stays 0 throughout. This
                    // is why the loops below can also write packs[0].
                    int packindex = 0;
                    // If decoding produced no first pack, control goes to the else branch that
                    // logs the frame and counts it as an error.
                    if (ana != null && ana.packs != null && ana.packs.Length > packindex && ana.packs[packindex] != null)
                    {
                        // CurrentAdr is updated only after the decode guard passes, so a rejected
                        // frame does not change the displayed address.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        // The cell voltages are summed to check them against the pack total
                        // voltage in the same frame.
                        double sum = 0;
                        foreach (double i in ana.packs[packindex].SingleBatteryVoltages)
                        {
                            sum += i;
                        }
                        // A frame is accepted only if the cell sum lies within 80% to 120% of the
                        // reported pack voltage. For a PackAllVoltage of 52000 the sum must fall
                        // between 41600 and 62400; outside that range the whole frame is treated
                        // as corrupt.
                        if (sum < ana.packs[packindex].PackAllVoltage * 0.8 || sum > ana.packs[packindex].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            // A corrupt frame only increments errIndex. Returning here skips the
                            // counter reset and Analysed at the end of the branch, so the request
                            // still looks unanswered.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        // Raw integers are scaled before they are stored: the pack voltage is
                        // divided by 1000 and the current by 100. A PackAllVoltage of 52340
                        // becomes 52.34, and a PackCurrent of -1250 becomes -12.5. The sign of the
                        // current is read later by the 0x44 branch.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = ana.packs[packindex].PackAllVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = ana.packs[packindex].PackCurrent / 100.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = ana.packs[packindex].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = ana.packs[packindex].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = ana.packs[packindex].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = ana.packs[packindex].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = ana.packs[packindex].PackFullyCapacity;
                        // The cell list and the derived extremes are refreshed only when the frame
                        // reports at least one cell. With zero cells the previous list and
                        // extremes stay, and Max/Min are never called on an empty array.
                        if (ana.packs[packindex].BatteryNum > 0)
                        {
                            // SingleBatteries is an observable collection, so clearing and
                            // refilling it is posted to the UI thread. The lambda reads ana when
                            // it runs, which can be after this method has returned.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When the list already has entries, each cell's Alarm and
                                // IsBalanced flags are saved first. A clear-and-refill then keeps
                                // the flags last set by a 0x44 reply instead of resetting them.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> temp1 = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> temp2 = new ObservableCollection<bool>();
                                    foreach (SingleBatteryVoltage s in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        temp1.Add(s.Alarm);
                                        temp2.Add(s.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int index = 0; index < ana.packs[packindex].BatteryNum; index++)
                                    {
                                        // Saved flags are reused only if the old list had at least
                                        // as many entries as the new cell count. Otherwise every
                                        // cell starts as Normal and not balanced. For example, 16
                                        // old entries and 15 new cells keep the flags, but 15 old
                                        // entries and 16 new cells reset them all.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, ana.packs[0].SingleBatteryVoltages[index],
                                            ana.packs[0].BatteryNum <= temp1.Count ? temp1[index] : PACKData.AlarmEnum.Normal, ana.packs[0].BatteryNum <= temp2.Count ? temp2[index] : false));
                                    }
                                }
                                else
                                {
                                    // First fill, with no prior entries: cells are numbered from 1
                                    // and built with the constructor's default alarm and balance
                                    // state.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int index = 0; index < ana.packs[packindex].BatteryNum; index++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, ana.packs[packindex].SingleBatteryVoltages[index]));
                                    }
                                }
                            });

                            // The extremes are computed directly from the decoded array on the
                            // parsing thread, not from the collection that is filled
                            // asynchronously, so they are valid even before the UI refill runs.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = ana.packs[packindex].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = ana.packs[packindex].SingleBatteryVoltages.Min();
                            // Array.IndexOf returns the first match, so when several cells share
                            // the extreme value the lowest-numbered cell is reported. The + 1
                            // turns the zero-based position into the one-based cell number used in
                            // the list.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(ana.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(ana.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            // The difference is in the same unit as the stored extremes. For
                            // example 3350 and 3310 give 40.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        // Temperatures are rebuilt only when the frame reports at least one
                        // sensor. Otherwise the previous list is left unchanged.
                        if (ana.packs[packindex].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // As with the cells, existing Alarm values are saved before the
                                // list is cleared. Here each position keeps its old alarm whenever
                                // that position existed before, regardless of whether the total
                                // count changed.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> temp1 = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (TemperatureInfo s in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        temp1.Add(s.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int index = 0; index < ana.packs[packindex].TemperatureNum; index++)
                                    {
                                        // The last two sensors in the frame get fixed MOS and
                                        // environment labels, and all earlier ones are numbered
                                        // from 1. With TemperatureNum 6, positions 0-3 become
                                        // header 1-4, position 4 the MOS entry and position 5 the
                                        // environment entry. Each raw value has 2730 subtracted
                                        // and is scaled by 0.1, so 2980 becomes 25.0.
                                        if (index < ana.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(),
                                                Math.Round((ana.packs[packindex].Temperatures[index] - 2730) * 0.1, 1),
                                                    index < temp1.Count() ? temp1[index] : PACKData.AlarmEnum.Normal));
                                        }
                                        else if (index == ana.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                Math.Round((ana.packs[packindex].Temperatures[index] - 2730) * 0.1, 1),
                                                    index < temp1.Count() ? temp1[index] : PACKData.AlarmEnum.Normal));
                                        }
                                        else if (index == ana.packs[packindex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((ana.packs[packindex].Temperatures[index] - 2730) * 0.1, 1),
                                                    index < temp1.Count() ? temp1[index] : PACKData.AlarmEnum.Normal));
                                        }
                                    }
                                }
                                else
                                {
                                    // First fill without prior entries uses the same labelling and
                                    // conversion but relies on the constructor's default alarm.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int index = 0; index < ana.packs[packindex].TemperatureNum; index++)
                                    {
                                        if (index < ana.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(),
                                                Math.Round((ana.packs[packindex].Temperatures[index] - 2730) * 0.1, 1)));
                                        }
                                        else if (index == ana.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                Math.Round((ana.packs[packindex].Temperatures[index] - 2730) * 0.1, 1)));
                                        }
                                        else if (index == ana.packs[packindex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((ana.packs[packindex].Temperatures[index] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }
                        //记录查看电池
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        // CurrentMonitoringData is pointed at the selected pack's entry. The
                        // counter reset and Analysed flag follow only for frames that passed both
                        // the decode guard and the voltage check.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    else
                    {
                        // This path is reached when PACKAnalog produced no usable first pack. The
                        // frame is logged only when logging is enabled, but errIndex is always
                        // counted.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                }
                return;
            }
            else if (_rpack.cmd == 0x44)
            {
                if (_rpack.Bytes != null)
                {
                    // Any exception raised while decoding or applying the alarm frame is caught
                    // below and counted as an error, so a malformed 0x44 reply cannot stop the
                    // caller.
                    try
                    {
                        // The alarm payload is decoded with the second argument fixed to false,
                        // unlike the 0x42 branch, which takes it from the command bytes.
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                        int packindex = 0;
                        if (alarms != null && alarms.packs[packindex] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // VAlarm takes the pack-level voltage alarm field as it is, without
                            // scaling.
                            BmsInstance.VAlarm = alarms.packs[packindex].PACKAllVoltage;
                            // The two equalisation status bytes are expanded into one boolean per
                            // cell. Entry j is then applied to cell j below.
                            bool[] balances = BalancedStatus2Array(new byte[] { alarms.packs[packindex].EqualisationStates1, alarms.packs[packindex].EqualisationStates2 });
                            // Per-cell alarms and balance flags are copied only when the alarm
                            // count equals the number of cells already in the list. If no 0x42
                            // reply has built a matching list yet, these fields are silently
                            // skipped for this frame.
                            if (alarms.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                for (int j = 0; j < alarms.packs[packindex].SingleBatteryAlarms.Length; j++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].Alarm = alarms.packs[packindex].SingleBatteryAlarms[j];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].IsBalanced = balances[j];
                                }
                            }
                            // Temperature alarms follow the same rule and are applied only when
                            // the counts match the temperature list built from the 0x42 reply.
                            if (alarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[packindex].TemperatureAlarms.Length)
                            {
                                for (int j = 0; j < alarms.packs[packindex].TemperatureAlarms.Length; j++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarms.packs[packindex].TemperatureAlarms[j];
                                }
                            }
                            // State flags are single bits. Bit 0x80 of ProtectStates2 marks fully
                            // charged. In InstructionsStates, 0x02 is the charge MOS, 0x04 the
                            // discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[packindex].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[packindex].InstructionsStates & 0x01) == 0x01;
                            // Charge and discharge current flags come from the sign of the current
                            // stored by the last 0x42 reply, not from this frame. A current of
                            // exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // In ControlStates, bits 0x20 and 0x10 are inverted, so a set bit
                            // disables the LED alarm and the limit. Bit 0x01 enables the beep
                            // alarm directly.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[packindex].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[packindex].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packindex].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning texts are stored in the per-pack
                            // arrays and then copied to the Current properties that show the
                            // selected pack. Protection text combines both protect bytes with
                            // InstructionsStates.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[packindex].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[packindex].ProtectStates1, alarms.packs[packindex].ProtectStates2, alarms.packs[packindex].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[packindex].AlarmStates1, alarms.packs[packindex].AlarmStates2);
                            //更新告警信息
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus makes this a one-shot step. The first accepted 0x44
                            // reply seeds system config 0x99_0809 from ControlStates bit 0x08 (set
                            // bit gives false), and the flag is then cleared so later replies do
                            // not overwrite a value the user may have changed.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only on an accepted frame. This branch does not
                            // reset the TaskManager counters or set Analysed.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This path is taken when the first decoded pack is null.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is appended to the log line when logging is on, and
                        // errIndex is counted either way.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                }
                return;
            }
            else if (_rpack.cmd == 0xC1)
            {//PACK版本信息
                if (_rpack.Bytes != null)
                {
                    // The counters are reset before decoding. If the payload turns out to be too
                    // short, the reply has still been marked as answered.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // Exactly the first 20 bytes are decoded as the version text, so a payload
                    // shorter than 20 bytes makes GetString throw. All NULs and spaces are
                    // stripped, as for the old protocol version.
                    string s = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = s;
                    BmsInstance.CurrentAdr = _rpack.adr;
                }
                return;
            }
            else if (_rpack.cmd == 0xC2)
            {//名称信息
                if (_rpack.Bytes != null)
                {
                    BmsInstance.CurrentAdr = _rpack.adr;
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // len is half of InfoLen. The first 20 characters become BMSInfo and any
                    // characters past position 20 become PACKInfo. With InfoLen 60, len is 30,
                    // characters 0-19 form BMSInfo and 20-29 form PACKInfo.
                    int len = _rpack.InfoLen / 2;
                    byte[] bmsData = new byte[20];
                    bool sign = false;
                    int packlen = len - 20;
                    byte[] packData = new byte[Math.Max(packlen, 0)];
                    string temp = string.Empty;
                    string temp1 = string.Empty;
                    // The loop needs the payload to hold at least len bytes, because Substring
                    // throws when ind reaches the decoded string's length.
                    for (int ind = 0; ind < len; ind++)
                    {
                        if (ind <= 19)
                        {
                            // The full payload is decoded again on each pass, and one character is
                            // taken at position ind.
                            string ss = Encoding.ASCII.GetString(_rpack.Bytes).Substring(ind, 1);
                            temp += ss;
                        }
                        else
                        {
                            sign = true;
                            if (ind - 20 < packlen)
                            {
                                string ss1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(ind, 1);
                                temp1 += ss1;
                            }
                        }
                    }
                    temp = temp.Replace("\0", "").Replace(" ", "");
                    // sign becomes true only when len exceeds 20. A short reply therefore updates
                    // BMSInfo but leaves PACKInfo at its previous value.
                    if (sign == true)
                    {
                        temp1 = temp1.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = temp1;
                    }
                    BmsInstance.BMSInfo = temp;
                }
                return;
            }
            else if (_rpack.cmd == 0xA1)
            {//板卡记录数据
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // An empty payload ends the record read: IsReadBoardRecords is cleared and
                    // nothing is added to BoardData.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    try
                    {
                        byte[] buff = _rpack.Bytes;
                        SinglePackData data = new SinglePackData();
                        data.PackNo = 1;
                        int index = 0;//数据起始位
                        // The record starts with six time bytes, year offset from 2000 then month,
                        // day, hour, minute and second. Unlike the 0xB1 clock, the fields are not
                        // zero-padded, so a byte of 9 appears as "9".
                        string timestr = string.Empty;
                        //解析时间
                        timestr = timestr + (buff[index++] + 2000).ToString();
                        timestr = timestr + "-";
                        timestr = timestr + buff[index++].ToString();
                        timestr = timestr + "-";
                        timestr = timestr + buff[index++].ToString();
                        timestr = timestr + " ";
                        timestr = timestr + buff[index++].ToString();
                        timestr = timestr + ":";
                        timestr = timestr + buff[index++].ToString();
                        timestr = timestr + ":";
                        timestr = timestr + buff[index++].ToString();
                        data.DataTime = timestr;
                        // Index numbers the record one past the current BoardData count. The
                        // record itself is added later on the UI thread.
                        data.Index = BmsInstance.BoardData.Count() + 1;
                        //单体数量
                        int cellnum = buff[index++];
                        for (int i1 = 0; i1 < cellnum; i1++)
                        {
                            data.SingleBMSVoltages.Add((buff[index++] << 8) + buff[index++]);
                        }
                        //温度数量
                        int tempnum = buff[index++];
                        for (int i1 = 0; i1 < tempnum; i1++)
                        {
                            // The temperature uses the same offset and scale as the 0x42 branch,
                            // so a raw value of 2980 becomes 25.0.
                            double temp = (((buff[index++] << 8) + buff[index++]) - 2730) / 10.0;
                            data.Temperatures.Add(temp);
                        }
                        //电流
                        data.Current = (short)((buff[index++] << 8) + buff[index++]) / 100.0;
                        //总压
                        data.TotalVoltage = ((buff[index++] << 8) + buff[index++]) / 1000.0;
                        //剩余容量
                        data.RemainingCapacity = ((buff[index++] << 8) + buff[index++]) * 10;
                        //总容量
                        data.FullCapacity = ((buff[index++] << 8) + buff[index++]) * 10;
                        // SOC is the ratio of remaining to full capacity times 100, rounded to a
                        // whole number and then clamped to 0-100. A ratio of 0.5 gives 50, and
                        // anything above 1 is stored as 100.
                        double boardsoc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100.0, 0);
                        if (boardsoc > 100)
                        {
                            boardsoc = 100;
                        }
                        if (boardsoc < 0)
                        {
                            boardsoc = 0;
                        }
                        data.SOC = boardsoc;
                        //保护状态
                        byte protectflag1 = buff[index++];
                        byte protectflag2 = buff[index++];
                        //错误状态
                        byte errorflag1 = buff[index++];
                        //告警状态
                        byte alarmflag1 = buff[index++];
                        byte alarmflag2 = buff[index++];
                        byte errorflag2 = 0;
                        // The control-instruction byte is optional and is read only if at least
                        // one byte remains after the alarm bytes. When it is absent, 0 is passed
                        // to GetProtectStr in its place, mirroring InstructionsStates in the 0x44
                        // branch.
                        if (buff.Count() >= index + 1)
                        {
                            //控制指令状态
                            errorflag2 = buff[index++];
                        }
                        // Max and Min throw on a record with zero cells. That exception, like a
                        // read past the end of a short buffer, lands in the catch below, which
                        // stops the record read.
                        data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                        data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                        data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                        data.ErrMsg = GetFaultStr(errorflag1);
                        data.ProtectMsg = GetProtectStr(protectflag1, protectflag2, errorflag2);
                        data.WarnningMsg = GetAlarmStr(alarmflag1, alarmflag2);
                        // If the board-record grid has no generated columns yet, a message carries
                        // the record's cell and sensor counts so the view can build them. The flag
                        // is not set here.
                        if (!BmsInstance.isGenedSaveRecordsCloumn)
                        {
                            Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                        }
                        // BoardData is bound to the UI, so the add and the "ScrollLast1" scroll
                        // message are posted to the UI thread together, which keeps the scroll
                        // after the new row.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            BmsInstance.BoardData.Add(data);
                            Messenger.Default.Send<object>(new object(), "ScrollLast1");
                        });
                    }
                    catch (Exception)
                    {
                        // Any decode failure stops the record read instead of adding a partial
                        // record.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                }
                else
                {
                    // A null payload also stops the record read, unlike most branches, which
                    // simply ignore it.
                    BmsInstance.IsReadBoardRecords = false;
                }
                return;
            }
            else if (_rpack.cmd == 0xB1)
            {//BMS时间(2000-01-01) 
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] buff = _rpack.Bytes;
                    string chstr = string.Empty;
                    // The device clock is formatted with each field after the year zero-padded to
                    // two digits, so a byte of 9 becomes "09". The payload must hold at least six
                    // bytes.
                    chstr = chstr + (buff[0] + 2000).ToString();
                    chstr = chstr + "-";
                    chstr = chstr + buff[1].ToString("D2");
                    chstr = chstr + "-";
                    chstr = chstr + buff[2].ToString("D2");
                    chstr = chstr + " ";
                    chstr = chstr + buff[3].ToString("D2");
                    chstr = chstr + ":";
                    chstr = chstr + buff[4].ToString("D2");
                    chstr = chstr + ":";
                    chstr = chstr + buff[5].ToString("D2");
                    BmsInstance.BMSTime = chstr;
                    // The success flash confirms the clock was read.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                return;
            }
            #endregion
            #region---配置型
            else if (_rpack.cmd == 0xD0)
            {//充放告警写入配置
                // Write acknowledgements in the configuration block share one pattern: reset the
                // counters, flash an error when num is nonzero, then show the step number out of
                // 15. The step text is set even on error, so the progress display keeps advancing.
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        // On error the busy indicator is hidden and the error indicator is shown
                        // for about two seconds on a background task.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Step numbers follow the read/write sequence, not the command codes. For
                    // example, the 0xD6 reply is step 3 and 0xD4 is step 4.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xD1)
            {//充放告警读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Read replies show the same step number as their write acknowledgement, with
                    // "Reading" in place of "Writing".
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The layout is an enable byte, three 16-bit big-endian values (warning,
                    // protect, recovery) and one delay byte. The 16-bit values are divided by 1000
                    // and formatted with three decimals, so bytes 0E 10 give 3600 and "3.600". The
                    // delay byte is multiplied by 100, so 5 gives "500".
                    BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((val1 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((val2 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((val3 * 1.0 / 1000), 3).ToString("F3"));
                    byte val4 = data[index++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((val4 * 100).ToString());
                }
                return;
            }
            else if (_rpack.cmd == 0xD2)
            {//静置告警写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xD3)
            {//静置告警读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Same layout and scaling as 0xD1, stored in the second FormCfg1 row.
                    BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((val1 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((val2 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((val3 * 1.0 / 1000), 3).ToString("F3"));
                    byte val4 = data[index++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((val4 * 100).ToString());
                }
                return;
            }
            else if (_rpack.cmd == 0xD4)
            {//SOC告警
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for the fourth step. Its read counterpart is 0xD5.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xD5)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Same layout and scaling as 0xD1, stored in the third FormCfg1 row.
                    BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((val1 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((val2 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((val3 * 1.0 / 1000), 3).ToString("F3"));
                    byte val4 = data[index++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((val4 * 100).ToString());
                }
                return;
            }
            else if (_rpack.cmd == 0xD6)
            {//注电告警
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 3, read back by 0xD7.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xD7)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Same layout and scaling as 0xD1, stored in the fourth FormCfg1 row.
                    BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((val1 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((val2 * 1.0 / 1000), 3).ToString("F3"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((val3 * 1.0 / 1000), 3).ToString("F3"));
                    byte val4 = data[index++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((val4 * 100).ToString());
                }
                return;
            }
            else if (_rpack.cmd == 0xD8)
            {//单体均衡写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 5, read back by 0xD9.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xD9)
            {//单体均衡读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The first BmsCfgs group gets its enable flag, two 16-bit values passed
                    // unscaled, and a delay byte times 100, so 3 gives 300.
                    BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                    byte val3 = data[index++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(val3 * 100);
                }
                return;
            }
            else if (_rpack.cmd == 0xDA)
            {//充电均衡写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 6, read back by 0xDB.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xDB)
            {//初始化均衡读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
                    // These two fields are read as signed 16-bit values and stored as absolute
                    // values. Bytes FF 38 give -256 + 56 = -200, which is stored as 200.
                    short val1 = (short)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val1));
                    short val2 = (short)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val2));
                    byte val3 = data[index++];
                    // Configs 0-2 of the third BmsCfgs group come from this reply. Configs 3-5 of
                    // the same group are filled by 0xE3 and 0xE5.
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(val3 * 100);
                }
                return;
            }
            else if (_rpack.cmd == 0xDC)
            {//充放温度写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 9, read back by 0xDD.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xDD)
            {//充放温度读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Temperature thresholds are 16-bit values divided by 10, rounded to two
                    // decimals, then reduced by 273 and formatted with two decimals. A raw 3230
                    // becomes 323.0 and then "50.00".
                    BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((val1 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((val2 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((val3 * 1.0 / 10), 2) - 273).ToString("F2"));

                    // One enable byte covers two rows: FormCfg2 row 0 takes the first three
                    // thresholds and row 2 the next three, sharing row 0's enable flag. The
                    // payload must therefore hold 13 bytes.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    ushort val4 = (ushort)(data[index++] << 8);
                    val4 += data[index++];
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((val4 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val5 = (ushort)(data[index++] << 8);
                    val5 += data[index++];
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((val5 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val6 = (ushort)(data[index++] << 8);
                    val6 += data[index++];
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((val6 * 1.0 / 10), 2) - 273).ToString("F2"));
                }
                return;
            }
            else if (_rpack.cmd == 0xDE)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 10, read back by 0xDF.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xDF)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Same paired layout as 0xDD, filling FormCfg2 rows 1 and 3, where row 3
                    // copies row 1's enable flag.
                    BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((val1 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((val2 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((val3 * 1.0 / 10), 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    ushort val4 = (ushort)(data[index++] << 8);
                    val4 += data[index++];
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((val4 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val5 = (ushort)(data[index++] << 8);
                    val5 += data[index++];
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((val5 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val6 = (ushort)(data[index++] << 8);
                    val6 += data[index++];
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((val6 * 1.0 / 10), 2) - 273).ToString("F2"));
                }
                return;
            }
            else if (_rpack.cmd == 0xE2)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 7, read back by 0xE3.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xE3)
            {//充电均衡读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // There is no enable byte here. The first field is a signed 16-bit value
                    // stored as its absolute value, as in 0xDB.
                    short val1 = (short)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val1));
                    byte val2 = data[index++];
                    // This byte is scaled by 25, so a raw 4 becomes 100.
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(val2 * 25);
                }
                return;
            }
            else if (_rpack.cmd == 0xE4)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 11, read back by 0xE5.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xE5)
            {//充电均衡读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The single payload byte, times 25, fills the last config of the third
                    // BmsCfgs group.
                    byte val3 = data[index++];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(val3 * 25);
                }
                return;
            }
            else if (_rpack.cmd == 0xA8)
            {//电池温度写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 13, read back by 0xA0.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xA0)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The first value is divided by 1000 and the second is stored raw. They fill
                    // configs 2 and 3 of the fourth BmsCfgs group, and 0xB6 fills configs 0 and 1
                    // of the same group.
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue((val1) / 1000.0);
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
                }
                return;
            }
            else if (_rpack.cmd == 0xB5)
            {//BMS均衡压和温差写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 12, read back by 0xB6.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xB6)
            {//BMS均衡压和温差读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Same scaling as 0xA0: value 0 is divided by 1000, so 20 becomes 0.02, and
                    // value 1 is stored raw.
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue((val1) / 1000.0);
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
                }
                return;
            }
            else if (_rpack.cmd == 0xAE)
            {//SOC初始化写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 8, read back by 0xAF.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xAF)
            {//SOC初始化读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The second BmsCfgs group gets a 16-bit value divided by 1000, a raw 16-bit
                    // value and a raw single byte, with no enable flag.
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue((val1) / 1000.0);
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                    byte val3 = data[index++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(val3);
                }
                return;
            }
            else if (_rpack.cmd == 0xE0)
            {//环境温度
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Write acknowledgement for step 14, read back by 0xE1.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                }
                return;
            }
            else if (_rpack.cmd == 0xE1)
            {//环境温度
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Single-row form of the 0xDD layout: enable byte plus three thresholds for
                    // FormCfg2 row 4, converted by divide by 10 then minus 273.
                    BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((val1 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((val2 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((val3 * 1.0 / 10), 2) - 273).ToString("F2"));
                }
                return;
            }
            else if (_rpack.cmd == 0xE6)
            {//MOS温度写入配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    // 0xE6 and 0xE7 close the 15-step sequence. The busy indicator is hidden here
                    // whether or not num reports an error, and the step text is cleared.
                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // Clearing ReadStatu ends the progress display, even when the last write
                    // failed.
                    BmsInstance.ReadStatu = string.Empty;
                }
                return;
            }
            else if (_rpack.cmd == 0xE7)
            {//MOS温度读取配置
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = string.Empty;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Same paired layout as 0xDD, but row 6 is filled first and row 5 second, and
                    // row 5 copies row 6's enable flag.
                    BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0;
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((val1 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((val2 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((val3 * 1.0 / 10), 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    ushort val4 = (ushort)(data[index++] << 8);
                    val4 += data[index++];
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((val4 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val5 = (ushort)(data[index++] << 8);
                    val5 += data[index++];
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((val5 * 1.0 / 10), 2) - 273).ToString("F2"));
                    ushort val6 = (ushort)(data[index++] << 8);
                    val6 += data[index++];
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((val6 * 1.0 / 10), 2) - 273).ToString("F2"));
                }
                return;
            }
            #endregion
            #region---系统配置
            else if (_rpack.cmd == 0xA6)
            {//载流参数读取
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Three 16-bit big-endian values are multiplied by 10 and assigned through the
                    // SetValue property of the sixth SystemCfgs group, so a raw 20 becomes 200.
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
                    ushort val2 = (ushort)(data[index++] << 8);
                    val2 += data[index++];
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
                    ushort val3 = (ushort)(data[index++] << 8);
                    val3 += data[index++];
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;
                    // System-config reads flash success as soon as the values are stored. The
                    // config reads above do not do this.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                return;
            }
            else if (_rpack.cmd == 0x62)
            {
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The fields have mixed widths: 16-bit, 8-bit, 8-bit, 16-bit, 8-bit, so the
                    // payload must hold at least 7 bytes. All are stored unscaled in the tenth
                    // SystemCfgs group.
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.SystemCfgs[9].Configs[0].SetValue = val1;
                    int val2 = data[index++];
                    BmsInstance.SystemCfgs[9].Configs[1].SetValue = val2;
                    int val3 = data[index++];
                    BmsInstance.SystemCfgs[9].Configs[2].SetValue = val3;
                    ushort val4 = (ushort)(data[index++] << 8);
                    val4 += data[index++];
                    BmsInstance.SystemCfgs[9].Configs[3].SetValue = val4;
                    double val5 = data[index++];
                    BmsInstance.SystemCfgs[9].Configs[4].SetValue = val5;
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                return;
            }
            else if (_rpack.cmd == 0x64)
            {//充电等级读取
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Only the first byte is read, and the flag is true only for the value 1.
                    // Every other value, including 2, reads as false.
                    BmsInstance.SystemCfgs[8].Configs[0].BValue = data[index] == 1;

                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                return;
            }
            else if (_rpack.cmd == 0xED)
            {//循环容量读取
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // One unscaled 16-bit value fills the fourth SystemCfgs group.
                    ushort val1 = (ushort)(data[index++] << 8);
                    val1 += data[index++];
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = val1;

                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
                return;
            }
            else if (_rpack.cmd == 0xEB)
            {//带载方式读取
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // Exactly three bytes are expected: a CAN protocol code, an RS485 protocol
                    // code and the mode. Any other length sets all three settings to -1.
                    if (data.Length == 3)
                    {
                        byte val1 = data[index++];
                        byte val2 = data[index++];
                        BmsInstance.ProtocolSetting.Mode = data[index++];

                        // Codes are matched against the known code tables and stored as list
                        // positions, not as codes. If a code appears twice the last position wins,
                        // and if it is not found the previous setting is kept.
                        for (int i = 0; i < CANProtocolCodes.Count(); i++)
                        {
                            if (CANProtocolCodes[i].Code == val1)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                            }
                        }

                        for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                        {
                            if (RS485ProtocolCodes[i].Code == val2)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                            }
                        }
                    }
                    else
                    {
                        // -1 marks all three settings as unknown. Note that this branch, like
                        // 0x60, does not flash success.
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                }
                return;
            }
            else if (_rpack.cmd == 0x60)
            {//获取协议选项
                if (_rpack.Bytes != null)
                {
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    // The payload is a CAN count followed by that many protocol codes, then an
                    // RS485 count followed by that many codes.
                    byte canProtocolCount = data[index++];
                    //可用CAN协议编号
                    BmsInstance.CANProtocolNumber = canProtocolCount;
                    for (int i = 0; i < canProtocolCount; i++)
                    {
                        // Items are appended to the existing lists, and nothing in this branch
                        // clears them first.
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(data[index++]));
                    }
                    //可用RS485协议编号
                    byte rs485ProtocolCount = data[index++];
                    BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                    for (int i = 0; i < rs485ProtocolCount; i++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
                    }
                }
                return;
            }
            else if (_rpack.cmd == 0x61)
            {//获取协议选项内容
                if (_rpack.Bytes != null)
                {
                    // RestoreStatus runs before decoding, and this branch does not reset the
                    // TaskManager counters.
                    GlobalMaster.RestoreStatus();
                    byte[] data = _rpack.Bytes;
                    int index = 0;
                    string tempstr = string.Empty;
                    // The first byte is the entry count. Names are applied only if it equals the
                    // third PACKCOMMAND byte; a mismatch discards the whole reply.
                    byte protocolCount = data[index++];
                    // When the first PACKCOMMAND byte is 0, names are read byte by byte as ASCII.
                    // Otherwise the raw bytes are collected and their encoding is chosen below.
                    bool isChinese = _rpack.PACKCOMMAND[0] == 0;
                    //可用CAN协议编号
                    if (protocolCount == _rpack.PACKCOMMAND[2])
                    {
                        // A second PACKCOMMAND byte of 1 selects the RS485 list; every other value
                        // selects the CAN list.
                        ObservableCollection<ProtocolItem> tempList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int i = 0; i < protocolCount; i++)
                        {
                            byte protocolNumber = data[index++];
                            string protocolName = "";
                            if (isChinese)
                            {
                                // Each entry is a protocol-number byte followed by a
                                // zero-terminated name. If the terminator is missing, the name
                                // runs to the end of the payload.
                                while (index < data.Length)
                                {
                                    string asciiChar = Encoding.ASCII.GetString(data, index++, 1);
                                    if (asciiChar == "\0")
                                    {
                                        break;
                                    }
                                    protocolName += asciiChar;
                                }
                            }
                            else
                            {
                                var nameBytes = new List<byte>();
                                while (index < data.Length)
                                {
                                    var nameByte = data[index++];
                                    if (nameByte == 0) break;
                                    nameBytes.Add(nameByte);
                                }
                                // The hex text starts with "E" only when the first name byte is in
                                // the range 0xE0-0xEF. Such names are decoded as UTF-8 and all
                                // others as GB2312, so an empty name gives an empty string.
                                if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                }
                                else
                                {
                                    // GB2312 is looked up by name through Encoding.GetEncoding.
                                    protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                }
                            }
                            // 查找tempList中是否已经存在ProtocolSerial等于protocolNumber的项
                            var item = tempList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);

                            // Names update only entries whose ProtocolSerial was already listed by
                            // a 0x60 reply. Numbers not in the list are ignored.
                            if (item != null)
                            {
                                // 如果找到了，更新ProtocolName
                                item.ProtocolName = protocolName;
                            }
                        }
                    }
                }
                return;
            }
            else if (_rpack.cmd == 0xFF)
            {//打开或者关闭MOS
                if (_rpack.Bytes != null)
                {
                    // RestoreStatus runs for every 0xFF reply that has a payload, whatever its
                    // content.
                    GlobalMaster.RestoreStatus();
                    // A verdict is given only when num is 0 and the payload is longer than 25
                    // bytes and starts with 0xE5. In every other case no flash is shown.
                    if (_rpack.num == 0)
                    {
                        byte[] bb = _rpack.Bytes;
                        if (bb.Length > 25 && bb[0] == 0xE5)
                        {
                            byte[] ccb = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            // The first 25 bytes are compared with the fixed byte table above. A
                            // match flashes success and any difference flashes the error
                            // indicator.
                            if (bb.Take(25).SequenceEqual(ccb))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                return;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                        }
                    }
                }
                // When the content check does not apply, the branch ends with only the status
                // restored.
                return;
            }
            #endregion
            #region---可能会有附加数据帧
            else
            {
                //正常返回
                if (_rpack.Bytes != null)
                {
                    // Any other command is treated as a plain acknowledgement. A nonzero num
                    // restores the status and flashes an error, without resetting the TaskManager
                    // counters.
                    if (_rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    else
                    {
                        // With num 0 the reply counts as answered: counters are reset, Analysed is
                        // set and success is flashed.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                }

            }
            #endregion
        }
        #endregion
    }
}
