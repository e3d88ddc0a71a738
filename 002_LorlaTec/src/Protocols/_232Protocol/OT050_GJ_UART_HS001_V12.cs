/*
 * Decodes reply frames from a battery management board received over RS232 and writes the results
 * into the shared BmsInstance, GlobalMaster settings and TaskManager state that the views bind to.
 * It also adds three compensation-value setting pages whose Read and Write buttons enqueue the
 * 0xF0 to 0xF5 requests. AnalyseData switches on the reply's command byte. Telemetry replies (0x42
 * analog, 0x44 status) fill the monitoring data of the pack selected by BmsInstance.SelectPack,
 * and parameter replies fill configuration forms while advancing a step label. Most branches call
 * GlobalMaster.RestoreStatus once a payload is present and report the outcome by raising
 * ShowSuccess or ShowErr for one or two seconds on a background task. Multi-byte fields are read
 * big-endian with a running index, so the order of reads in each branch must match the frame
 * layout.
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
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// RS232通讯协议
    /// </summary> 
    public partial class OT050_GJ_UART_HS001_V12 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：按名称读写的补偿值 1~3 三页（CompensationValue1Cell 等），读写发 0xF0~0xF5，同 OT050_GJ_UART_HS001_V10。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base class builds the common pages first, and the three compensation pages are
            // appended after them, so their position in the page list depends on how many pages
            // the base returns.
            var packs = base.GenSystemSettingPack();
            // Requests are paired even/odd, with the read first and the write second. Page i uses
            // commands[2*i] to read and commands[2*i+1] to write, so i = 1 gives 0xF2 to read and
            // 0xF3 to write. Keep this order in step with the reply branches 0xF0, 0xF2 and 0xF4
            // in AnalyseData.
            var commands = new Func<object, object>[] { C_0xF0H, C_0xF1H, C_0xF2H, C_0xF3H, C_0xF4H, C_0xF5H };
            for (int i = 0; i < 3; i++)
            {
                // The delegates are copied into locals declared inside the loop body because a C#
                // for-loop variable is a single variable shared by all iterations. If the lambdas
                // below captured i directly, they would run after the loop with i = 3 and index
                // commands[6], which is past the end of the six-element array.
                var read = commands[2 * i];
                var write = commands[2 * i + 1];
                // The page title is the localized text plus a 1-based number, so i = 0 gives the
                // suffix "1". The row keys, such as CompensationValue1Cell and
                // CompensationValue1Resistance, must match the names that the 0xF0, 0xF2 and 0xF4
                // reply branches pass to GlobalMaster.GetSystemConfig, or the values read back
                // will not appear on the page.
                var pack = SystemPage(Text("CompensationValue") + (i + 1), SystemRow($"CompensationValue{i + 1}Cell", Text("Cell")),
                    SystemRow($"CompensationValue{i + 1}Resistance", Text("Resistance")));
                // Both buttons are enabled on each of the three pages. No other per-page flag is
                // set here.
                pack.HasRead = pack.HasWrite = true;
                // Each request builder is invoked with a null argument, and the frame it returns
                // is handed to GlobalMaster.CheckConnect2TransferEnqueue. The reply then arrives
                // later through AnalyseData rather than in this command.
                pack.Read = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(read(null)));
                // The write button follows the same path with the odd-numbered request. Its
                // acknowledgement has no dedicated case, so it falls through to the default branch
                // of AnalyseData.
                pack.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(write(null)));
                packs.Add(pack);
            }
            // The returned collection holds the base pages followed by the three compensation
            // pages.
            return packs;
        }

        /// <summary>
        /// State of a pack's request slot in TaskManager.communication: NONE (0) when nothing waits for a reply.
        /// </summary>
        private enum CommunicationType : byte
        {
            /// <summary>
            /// This is the value that the 0x63 and 0x90 branches store into
            /// TaskManager.communication for the selected pack.
            /// </summary>
            NONE = 0,
        }

        /// <summary>
        /// Decodes one received reply by its cmd byte and updates the shared state in place; it
        /// returns nothing. For many acknowledgement branches _rpack.num acts as a status code,
        /// where zero means success and any other value raises ShowErr. Most branches do nothing
        /// when _rpack.Bytes is null. Indexing into Bytes assumes the frame is as long as each
        /// branch reads; outside the try blocks of 0x44 and 0xA1, a short payload throws to the
        /// caller.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            //命令类型
            switch (_rpack.cmd)
            {
                //BMS下线命令回复解析
                case 0x63:
                    // A num of 0x09 is handled as a refusal. The selected pack's request slot is
                    // cleared, its timeout counter is reset and Analysed is set. A notice is
                    // shown, and the method returns before the RestoreStatus call and the success
                    // flash further down.
                    if (_rpack.num == 0x09)
                    {
                        // The TaskManager arrays are indexed by SerialConnectViewModel.SelectPack,
                        // not by BmsInstance.SelectPack, which is the index used for the
                        // monitoring data below.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)CommunicationType.NONE;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // CheckBeginInvokeOnUI runs the notice on the UI dispatcher, posting it
                        // when AnalyseData is called from another thread. The notice uses the
                        // error icon and a 3.0 second duration.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"),
                                  ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });

                        return;
                    }
                    // For any other num, the reply counts as accepted and a one-second success
                    // indicator follows.
                    GlobalMaster.RestoreStatus();
                    // The flag is raised, held and cleared on a thread-pool task so that the
                    // one-second Thread.Sleep does not stall the receive path. The same pattern
                    // recurs in the other branches, with one second for success and two seconds
                    // for errors.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0x00://系统回复协议版本号
                    // Replies shorter than 20 bytes are ignored entirely, and OldProtocol keeps
                    // its previous value.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, then every NUL and space is
                        // removed. A 20-byte field padded with trailing zeros therefore yields
                        // just its visible characters.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://获取 pack 个数 0x90: 
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used, as the pack count. This branch
                        // clears the request slot and timeout counter the same way as the 0x63
                        // refusal path, but it does not call RestoreStatus.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = (byte)CommunicationType.NONE;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量解析
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog receives true as its second argument when the first request
                        // byte was 0xFF. Only packs[0] is used afterwards, because packindex is
                        // fixed at 0.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        int packindex = 0;
                        // A parse that yields no first pack counts as a bad frame. It is logged
                        // only when logging is enabled, it increments TaskManager.errIndex, and
                        // the method returns without touching the monitoring data.
                        if (analog == null || analog.packs == null || analog.packs.Length <= packindex || analog.packs[packindex] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                        // CurrentAdr is updated only after the frame has passed the structural
                        // check above.
                        BmsInstance.CurrentAdr = _rpack.adr;

                        //判断总电压是否正确 要是单体电压之和的0.8-1.2倍
                        double voltagesum = 0;
                        // The cell voltages are summed in the same raw units as PackAllVoltage so
                        // the two can be compared directly.
                        foreach (double t in analog.packs[packindex].SingleBatteryVoltages)
                        {
                            voltagesum += t;
                        }
                        // This is a plausibility window around the reported pack voltage. For
                        // PackAllVoltage 52000 the accepted sum runs from 41600 to 62400, so a sum
                        // of 51800 passes. A sum of 30000 drops the frame, counts an error and
                        // returns.
                        if (voltagesum < analog.packs[packindex].PackAllVoltage * 0.8 || voltagesum > analog.packs[packindex].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                        // MonitoringData uses the 1-based SelectPack, so pack 1 maps to entry 0.
                        // The raw total is divided by 1000, so 52000 is stored as 52.0.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000.0;
                        // The current is signed, so a raw value of -1550 becomes -15.5.
                        // SelectCurrent is also what the 0x44 branch later uses to decide the
                        // charge or discharge direction.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100.0;//20231115协议更新，0.01A 顾客用10A为单位，所以除100
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;
                        // Both capacities are copied raw, without scaling.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;
                        //赋值单体信息
                        if (analog.packs[packindex].BatteryNum > 0)
                        {
                            // The bound cell collection is rebuilt through the dispatcher. Because
                            // the work is posted, it may run after the rest of this method,
                            // including the max/min values set just below.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When the list already holds cells, their alarm and balance flags
                                // are saved by position before clearing. This lets state written
                                // by an earlier 0x44 reply survive a fresh 0x42 refresh.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> isbalances = new ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        alarms.Add(item.Alarm);
                                        isbalances.Add(item.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    // Saved flags are re-applied only when the new BatteryNum is
                                    // no larger than the saved count. For example, 16 saved cells
                                    // and 16 new cells keep their flags, while 20 new cells reset
                                    // every alarm to 0 and every balance flag to false.
                                    for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                    {
                                        //报警类型必须是枚举类型 报错：[InvalidCastException: Specified cast is not valid.]
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= alarms.Count ? (int)alarms[i] : 0), analog.packs[0].BatteryNum <= isbalances.Count ? isbalances[i] : false));
                                    }
                                }
                                else
                                {
                                    // On the first fill there are no flags to keep, so the cells
                                    // are created numbered from 1 with their voltage only.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));
                                    }
                                }
                            });
                            // The extremes are taken from the parsed array on the calling thread,
                            // not from the rebuilt collection.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                            // Array.IndexOf returns the first matching position, and 1 is added to
                            // make the index 1-based. With voltages {3300, 3350, 3350}, the
                            // maximum index is 2 and the minimum index is 1.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            // The spread stays in the raw cell units. With the example above it is
                            // 3350 - 3300 = 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        //赋值温度信息
                        if (analog.packs[packindex].TemperatureNum > 0)
                        {
                            // Temperatures follow the same dispatcher rebuild pattern as the
                            // cells.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Saved temperature alarms are matched by position, and each entry
                                // keeps its alarm when i is below the saved count. This differs
                                // from the cell branch, which keeps either all flags or none.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        alarms.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                    {
                                        // The last two readings are labeled MOS and ENV, and all
                                        // earlier ones are numbered sensors. With TemperatureNum
                                        // 6, indexes 0 to 3 become sensors 1 to 4, index 4 is MOS
                                        // and index 5 is ENV.
                                        if (i < analog.packs[packindex].TemperatureNum - 2)
                                        {
                                            // The raw value has 2730 subtracted, is scaled by 0.1
                                            // and is rounded to one decimal. So 2980 becomes 25.0,
                                            // and 2700 becomes -3.0.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? (int)alarms[i] : 0)));
                                        }
                                        else if (i == analog.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? (int)alarms[i] : 0)));
                                        }
                                        else if (i == analog.packs[packindex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? (int)alarms[i] : 0)));
                                        }
                                    }
                                }
                                else
                                {
                                    // On the first fill the entries are created with the same
                                    // labels and conversion but without alarms.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                    {
                                        if (i < analog.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analog.packs[packindex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analog.packs[packindex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }
                        // CurrentMonitoringData is pointed at the selected pack's entry, so the
                        // current view reflects this frame.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        // RestoreStatus is reached only when the frame passed both checks above.
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x44://电池包状态量

                    if (_rpack.Bytes != null)
                    {
                        // Every parse and assignment for 0x44 sits inside this try block. Any
                        // exception is logged when logging is enabled, counted in errIndex and
                        // then swallowed.
                        try
                        {
                            // Unlike 0x42, the second argument here is false in every case.
                            PACKAlarms acl = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            // A missing first pack drops the frame and increments errIndex. The
                            // branch exits with break, not return.
                            if (acl == null || acl.packs[packindex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.CurrentAdr = _rpack.adr;
                            BmsInstance.VAlarm = acl.packs[packindex].PACKAllVoltage;
                            //均衡
                            bool[] balances = BalancedStatus2Array(new byte[] { acl.packs[packindex].EqualisationStates1, acl.packs[packindex].EqualisationStates2 });

                            // Per-cell alarms are applied only when the displayed list has exactly
                            // as many cells as the alarm array, which means a 0x42 reply with the
                            // same cell count has already been applied. On any mismatch this step
                            // is skipped.
                            if (acl.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == acl.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < acl.packs[packindex].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = acl.packs[packindex].SingleBatteryAlarms[i];
                                    // Each cell also takes the balance flag at its own position.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                }
                            }
                            // Temperature alarms are applied under the same count-equality rule as
                            // the cells.
                            if (acl.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == acl.packs[packindex].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < acl.packs[packindex].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = acl.packs[packindex].TemperatureAlarms[i];
                                }
                            }

                            // Bit 0x80 of ProtectStates2 marks full charge. In InstructionsStates,
                            // 0x02 is the charge MOS, 0x04 the discharge MOS, 0x80 the heater,
                            // 0x20 ACin and 0x01 Limit.
                            BmsInstance.PackStates.FullyCharge = (acl.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((acl.packs[packindex].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((acl.packs[packindex].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((acl.packs[packindex].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (acl.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (acl.packs[packindex].InstructionsStates & 0x01) == 0x01;
                            // The direction comes from the sign of the current last stored by
                            // 0x42. A current of exactly zero leaves both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm (bit 0x20) and limit (bit 0x10) enables are inverted,
                            // so a set bit means disabled. The beep enable (bit 0x01) is read
                            // directly.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((acl.packs[packindex].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((acl.packs[packindex].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((acl.packs[packindex].ControlStates & 0x01) == 0x01);
                            // Each text is stored per pack first and then copied into the matching
                            // Current property below. Protection takes InstructionsStates as a
                            // third input alongside the two protect bytes.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(acl.packs[packindex].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(acl.packs[packindex].ProtectStates1, acl.packs[packindex].ProtectStates2, acl.packs[packindex].InstructionsStates);

                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(acl.packs[packindex].AlarmStates1, acl.packs[packindex].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus works as a one-shot. Only the first 0x44 reply after
                            // it is set copies the inverted bit 0x08 of ControlStates into the
                            // "0x99_0809" setting, and then the flag is cleared.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((acl.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesindex = 0;
                        // The layout is a CAN count followed by that many CAN serial bytes, then
                        // an RS485 count followed by the RS485 serials. For example, {2, 1, 5, 1,
                        // 3} adds CAN serials 1 and 5 and RS485 serial 3. Items are appended
                        // without clearing the lists first.
                        var protocolnum = bytes[bytesindex++];
                        BmsInstance.CANProtocolNumber = protocolnum;
                        for (int i = 0; i < protocolnum; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[bytesindex++]));
                        }
                        protocolnum = bytes[bytesindex++];
                        BmsInstance.RS485ProtocolNumber = protocolnum;
                        for (int i = 0; i < protocolnum; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[bytesindex++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesindex = 0;
                        var protocolnum = bytes[bytesindex++];
                        // A first request byte of 0x00 selects byte-by-byte ASCII names. Any other
                        // value collects raw bytes and decodes them as UTF-8 or GB2312.
                        bool GB2312 = (_rpack.PACKCOMMAND[0] == 0x00);
                        // The reply is processed only when its count byte equals the count sent in
                        // PACKCOMMAND[2]. On a mismatch the names are ignored.
                        if (protocolnum == _rpack.PACKCOMMAND[2])
                        {
                            // A second request byte of 0x01 targets the RS485 list, and any other
                            // value targets the CAN list.
                            ObservableCollection<ProtocolItem> list = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protocolnum; i++)
                            {
                                // Each entry is a serial byte followed by a name terminated by a
                                // zero byte. The name loops also stop at the end of the payload.
                                var num = bytes[bytesindex++];
                                string nameit = "";
                                if (GB2312)
                                {
                                    // One character is decoded at a time until a NUL character or
                                    // the end of the buffer. The terminating zero is consumed but
                                    // not appended.
                                    while (bytesindex < bytes.Length)
                                    {
                                        var tstr = Encoding.ASCII.GetString(bytes, bytesindex++, 1);
                                        if (tstr == "\0") break;
                                        nameit += tstr;
                                    }
                                }
                                else
                                {
                                    List<byte> temp = new List<byte>();
                                    while (bytesindex < bytes.Length)
                                    {
                                        var tstr = bytes[bytesindex++];
                                        if (tstr == 0x00) break;
                                        temp.Add(tstr);
                                    }
                                    // The hex text starts with "E" exactly when the first byte is
                                    // in the range 0xE0 to 0xEF, which is the lead-byte range of a
                                    // three-byte UTF-8 sequence. A first byte of 0xE5 therefore
                                    // decodes as UTF-8, while 0xC4 falls back to GB2312.
                                    if (BitConverter.ToString(temp.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        nameit = Encoding.UTF8.GetString(temp.ToArray());
                                    }
                                    else
                                    {
                                        nameit = Encoding.GetEncoding("GB2312").GetString(temp.ToArray());
                                    }
                                }
                                // The name is attached to the item whose serial matches. Only
                                // items created earlier by a 0x60 reply can receive a name, and
                                // unknown serials are dropped.
                                var item = list.FirstOrDefault(n => n.ProtocolSerial == num);
                                if (item != null)
                                    item.ProtocolName = nameit;
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesindex = 0;
                        // A 2-byte reply holds the active CAN serial and RS485 serial, which are
                        // translated into list positions. If the CAN list holds serials {1, 5} and
                        // canp is 5, CanProtocol becomes 1. A serial not found in the list leaves
                        // the setting unchanged.
                        if (bytes.Length == 2)
                        {
                            byte canp = bytes[bytesindex++];
                            byte up = bytes[bytesindex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canp)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == up)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both the valid path and the fallback path.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any length other than 2 resets both protocol selections to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                //读BMS板型号
                case 0xC1:
                    // Only a payload of exactly 20 bytes is accepted. Any other length leaves
                    // SoftWareVersion and CurrentAdr unchanged.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        var ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                case 0xC2://A5 00 02 6C 00 10 00 C1 A5 01 00 CC
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        string temp;
                        bool istempvalid = false;
                        // tlen is half of InfoLen. The first 20 characters form BMSInfo, and the
                        // rest form PACKInfo. With InfoLen 80, tlen is 40, so characters 0 to 19
                        // and 20 to 39 are used. When tlen is 20 or less, PACKInfo keeps its old
                        // value.
                        int tlen = _rpack.InfoLen / 2;
                        var tempcount = tlen - 20;
                        string hwvstr = string.Empty;
                        string tempstr = string.Empty;
                        for (int i = 0; i < tlen; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded again on each pass and character i
                                // is taken, so the payload must decode to at least tlen
                                // characters.
                                temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                hwvstr += temp;
                            }
                            else
                            {
                                istempvalid = true;
                                // Because tempcount is tlen - 20 and i stays below tlen, this
                                // condition holds for every i the loop reaches.
                                if (i - 20 < tempcount)
                                {
                                    temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    tempstr += temp;
                                }
                            }
                        }
                        // NULs and spaces are stripped from both parts only after every character
                        // has been collected.
                        hwvstr = hwvstr.Replace("\0", "").Replace(" ", "");
                        if (istempvalid)
                        {
                            tempstr = tempstr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = tempstr;
                        }
                        BmsInstance.BMSInfo = hwvstr;
                    }
                    break;
                case 0xA1://读取板记录解析
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records. Reading stops, and
                        // no row is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            //读板子记录已经读取到最后一个了
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        // Any exception while decoding a record, such as a frame shorter than its
                        // counts imply, also stops reading, and the record is discarded.
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            var sigle = new SinglePackData();
                            sigle.PackNo = 01;
                            int intstart = 0;
                            string timestr = string.Empty;
                            // The timestamp is built without zero padding, unlike the 0xB1 branch.
                            // Bytes 24, 3, 7, 9, 5, 0 give "2024-3-7 9:5:0".
                            timestr += bytes[intstart++] + 2000;
                            timestr += "-";
                            timestr += bytes[intstart++];
                            timestr += "-";
                            timestr += bytes[intstart++];
                            timestr += " ";
                            timestr += bytes[intstart++];
                            timestr += ":";
                            timestr += bytes[intstart++];
                            timestr += ":";
                            timestr += bytes[intstart++];
                            sigle.DataTime = timestr;
                            // Index is computed from the count before the posted Add runs, so it
                            // becomes the next 1-based row number.
                            sigle.Index = BmsInstance.BoardData.Count() + 1;
                            // The cell count byte is followed by that many big-endian pairs. C#
                            // evaluates operands left to right, so the first byte read is the high
                            // byte. For example, 0x0C 0xE4 gives 3300.
                            int bvnum = bytes[intstart++];
                            for (int i = 0; i < bvnum; i++)
                            {
                                sigle.SingleBMSVoltages.Add((((ushort)(bytes[intstart++] << 8)) + bytes[intstart++]));
                            }
                            int temnum = bytes[intstart++];
                            for (int i = 0; i < temnum; i++)
                            {
                                // The temperature uses the same offset and scale as the 0x42
                                // branch. For example, 0x0B 0xA4 = 2980 gives 25.0.
                                var tems = (((ushort)(bytes[intstart++] << 8)) + bytes[intstart++] - 2730) / 10.0;
                                sigle.Temperatures.Add(tems);
                            }
                            // The current is read as a signed 16-bit value, so 0xFF 0x38 is -200
                            // and becomes -2.0.
                            sigle.Current = (Int16)((bytes[intstart++] << 8) + bytes[intstart++]) / 100.0;
                            // The total voltage is divided by 1000, so 0xCB 0x20 = 52000 becomes
                            // 52.0. The two capacities that follow are multiplied by 10.
                            sigle.TotalVoltage = (((ushort)(bytes[intstart++] << 8)) + bytes[intstart++]) / 1000.0;
                            sigle.RemainingCapacity = (((ushort)(bytes[intstart++] << 8)) + bytes[intstart++]) * 10;
                            sigle.FullCapacity = (((ushort)(bytes[intstart++] << 8)) + bytes[intstart++]) * 10;

                            // SOC is remaining over full capacity times 100, rounded to a whole
                            // number and clamped to the range 0 to 100.
                            double soc = Math.Round(sigle.RemainingCapacity / sigle.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            sigle.SOC = soc;
                            // Five state bytes follow: two protection bytes, one fault byte and
                            // two alarm bytes. An optional sixth byte defaults to 0 and is passed
                            // to GetProtectStr in the position where 0x44 passes
                            // InstructionsStates.
                            byte fstate1 = bytes[intstart++];
                            byte fstate2 = bytes[intstart++];
                            byte bstate = bytes[intstart++];
                            byte bstate2 = bytes[intstart++];
                            byte bstate3 = bytes[intstart++];
                            byte bstate4 = 0x00;
                            //兼容旧协议，没有第六个字节
                            if (_rpack.Bytes.Count() >= intstart + 1)
                            {
                                bstate4 = bytes[intstart++];
                            }
                            // Max and Min throw on an empty cell list. Such a record is caught
                            // below and ends the reading.
                            sigle.SingleMaxVoltage = sigle.SingleBMSVoltages.Max();
                            sigle.SingleMinVoltage = sigle.SingleBMSVoltages.Min();
                            sigle.SingleVoltageDiff = sigle.SingleMaxVoltage - sigle.SingleMinVoltage;
                            sigle.ErrMsg = GetFaultStr(bstate);
                            sigle.ProtectMsg = GetProtectStr(fstate1, fstate2, bstate4);
                            sigle.WarnningMsg = GetAlarmStr(bstate2, bstate3);
                            // The column-building message carries the cell and temperature counts
                            // of this record. The flag it checks is not set in this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(sigle.SingleBMSVoltages.Count(), sigle.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added on the UI thread, followed by a ScrollLast1 message
                            // that keeps the newest record in view.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                           {
                               BmsInstance.BoardData.Add(sigle);
                               Messenger.Default.Send(new object(), "ScrollLast1");
                           });
                        }
                        catch (Exception)
                        {
                            // A record that fails to decode ends the reading session.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        //读板子记录已经读取到最后一个了
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1://读取板子当前时间解析 0A 0B 0D 11 09 1E
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        string time = string.Empty;
                        // Every field after the year is zero-padded to two digits. For example, 0A
                        // 0B 0D 11 09 1E gives "2010-11-13 17:09:30".
                        time += bytes[0] + 2000;
                        time += "-";
                        time += bytes[1].ToString("D2");
                        time += "-";
                        time += bytes[2].ToString("D2");
                        time += " ";
                        time += bytes[3].ToString("D2");
                        time += ":";
                        time += bytes[4].ToString("D2");
                        time += ":";
                        time += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // The success flash follows once the board time has been stored.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0://电压保护参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // For parameter write acknowledgements, a nonzero num hides the executing
                        // indicator and flashes an error for two seconds. The step label is set in
                        // either case.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step labels count 1 to 14 across the write acknowledgements in this
                        // order: D0, D2, D6, D4, D8, DA, E2, AE, DC, DE, E4, B5, A8, E0. E6 then
                        // clears the label.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The read replies use the same step numbers as their write partners, and
                        // the label is set before the payload is parsed.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The layout is one enable byte, then three big-endian values for warning,
                        // protect and recovery, each divided by 1000 and rounded to three
                        // decimals, then one delay byte multiplied by 100. For example, 0x0E 0x42
                        // = 3650 gives "3.65", the recovery value formatted with F3 gives "3.650",
                        // and a delay of 30 gives "3000".
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(wa / 1000.0, 3).ToString());
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(wv / 1000.0, 3).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(rv / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the same enable, three values and delay layout as 0xD1,
                        // applied to FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(wa / 1000.0, 3).ToString());
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(wv / 1000.0, 3).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(rv / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the same layout as 0xD1, applied to FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(wa / 1000.0, 3).ToString());
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(wv / 1000.0, 3).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(rv / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6://电压报警值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the same layout as 0xD1, applied to FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(wa / 1000.0, 3).ToString());
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(wv / 1000.0, 3).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(rv / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8://电压系数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply fills BmsCfgs[0]: one enable byte, two unsigned values passed
                        // on raw, then one byte multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = (bytes[index++] != 0x00);
                        ushort cap = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(cap);
                        ushort rvalue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(rvalue);
                        byte light = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(light * 100);
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (bytes[index++] != 0x00);
                        // Both values are read as signed 16-bit numbers and stored as magnitudes.
                        // For example, 0xFF 0x38 is -200 and becomes 200.
                        short cap = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(cap));
                        short rvalue = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(rvalue));
                        byte light = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(light * 100);
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // One enable byte drives two forms, FormCfg2[0] and then FormCfg2[2], and
                        // each form is followed by its own warning, protect and recovery triple.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Each value is divided by 10, rounded to two decimals and reduced by
                        // 273.0. For example, 0x0C 0x9F = 3231 gives 323.1 - 273 = 50.10 under F2.
                        // The protect value uses the default ToString instead of F2.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(wa / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(wv / 10.0, 2) - 273.0).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(rv / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort wa2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(wa2 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(wv2 / 10.0, 2) - 273.0).ToString());
                        ushort rv2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(rv2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the same shared-enable, two-triple layout as 0xDD,
                        // filling FormCfg2[1] and then FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(wa / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(wv / 10.0, 2) - 273.0).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(rv / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort wa2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(wa2 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(wv2 / 10.0, 2) - 273.0).ToString());
                        ushort rv2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(rv2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The first field is a signed magnitude stored in BmsCfgs[2].Configs[3].
                        // The following byte is multiplied by 25, so 4 becomes 100.
                        short cap = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(cap));
                        byte RdelayConv = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(RdelayConv * 25);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Only the first byte is read, multiplied by 25 and stored in
                        // BmsCfgs[2].Configs[5].
                        byte RdelayConv = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(RdelayConv * 25);
                    }
                    break;
                //温度参数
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The first value is divided by 1000, so 0x03 0xE8 = 1000 becomes 1.0. The
                        // second value is stored raw. This branch fills slots 2 and 3 of
                        // BmsCfgs[3], and 0xB6 fills slots 0 and 1.
                        ushort r = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(r / 1000.0);
                        ushort tr = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tr);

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the same layout as 0xA0 but fills slots 0 and 1 of
                        // BmsCfgs[3].
                        ushort r = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(r / 1000.0);
                        ushort tr = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tr);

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF://电流系数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // BmsCfgs[1] receives one value divided by 1000, one raw 16-bit value and
                        // one raw byte.
                        var r1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(r1 / 1000.0);
                        var r2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(r2);
                        var light = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(light);
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the single-triple temperature layout for FormCfg2[4],
                        // with the same offset arithmetic as 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(wa / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(wv / 10.0, 2) - 273.0).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(rv / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // On this final write acknowledgement, ShowExecuting is cleared whatever
                        // num holds, and the step label is emptied.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final read reply ends the sequence the same way as 0xE6, then fills
                        // FormCfg2[6] and FormCfg2[5] from one shared enable byte.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0x00;
                        ushort wa = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(wa / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(wv / 10.0, 2) - 273.0).ToString());
                        ushort rv = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(rv / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort wa2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(wa2 / 10.0, 2) - 273.0).ToString("F2"));
                        ushort wv2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(wv2 / 10.0, 2) - 273.0).ToString());
                        ushort rv2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(rv2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xA6://自定义
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Three big-endian values are each multiplied by 10 and assigned through
                        // the SetValue property of SystemCfgs[5]. The success flash follows.
                        var r = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = r * 10;
                        var temr = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = temr * 10;
                        var entemr = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = entemr * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A single big-endian count is stored raw in SystemCfgs[3].Configs[0].
                        var countindex = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = countindex;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //读 CAN RS485 协议及模式
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Unlike 0x62, these three bytes are stored as they arrive, with no lookup
                        // in the protocol lists. Any other length sets all three settings,
                        // including Mode, to -1.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        // This is the page-1 compensation read reply. The two values are parsed
                        // only when num is 0, but the result window is shown for both outcomes.
                        if (_rpack.num == 0)
                        {
                            int index = 0;
                            // The cell value is stored raw, and the resistance is scaled by 0.001,
                            // so 0x01 0xF4 = 500 becomes 0.5.
                            GlobalMaster.GetSystemConfig("CompensationValue1Cell").SetValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            GlobalMaster.GetSystemConfig("CompensationValue1Resistance").SetValue = (double)((bytes[index++] << 8) + bytes[index++]) * 0.001;
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0, null);
                    }
                    break;
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        if (_rpack.num == 0)
                        {
                            int index = 0;
                            // This reply uses the same layout for compensation page 2, which is
                            // requested by 0xF2.
                            GlobalMaster.GetSystemConfig("CompensationValue2Cell").SetValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            GlobalMaster.GetSystemConfig("CompensationValue2Resistance").SetValue = (double)((bytes[index++] << 8) + bytes[index++]) * 0.001;
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0, null);
                    }
                    break;
                case 0xF4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        if (_rpack.num == 0)
                        {
                            int index = 0;
                            // This reply uses the same layout for compensation page 3, which is
                            // requested by 0xF4.
                            GlobalMaster.GetSystemConfig("CompensationValue3Cell").SetValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            GlobalMaster.GetSystemConfig("CompensationValue3Resistance").SetValue = (double)((bytes[index++] << 8) + bytes[index++]) * 0.001;
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0, null);
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Success requires num 0, more than 25 bytes, a first byte of 0xE5 and the
                        // first 25 bytes matching the fixed table below. A mismatch of the 25
                        // bytes flashes an error. Any other case shows neither indicator.
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                // This fixed 25-byte reference is compared byte for byte against
                                // the start of the payload.
                                byte[] truey = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(truey))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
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
                    }
                    break;
                default:
                    // Every command without its own case lands here, including the 0xF1, 0xF3 and
                    // 0xF5 write acknowledgements from the settings pages. A nonzero num flashes
                    // an error for two seconds, otherwise success shows for one second. A null
                    // payload does nothing.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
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
    }
}
