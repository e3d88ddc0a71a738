/*
 * Turns each reply packet from the battery management board into application state. AnalyseData
 * switches on the packet's command byte and reads the payload as big-endian fields into the shared
 * BmsInstance: live pack data, alarm bits, version strings, stored board records, protection
 * thresholds, protocol lists and network details. Most branches call GlobalMaster.RestoreStatus,
 * while 0x90 and 0x64 to 0x80 instead reset the TaskManager counters for the selected pack. A
 * non-zero num is treated as an error reply. Feedback is shown by pulsing the ShowSuccess, ShowErr
 * and ShowUnSup flags on pool threads. Order matters: 0x42 builds the cell and temperature lists
 * that 0x44 needs, and 0x60 fills the protocol lists that 0x61 and 0x62 search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V31_41814 : RS232Protocal
    {


        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {

            //判断是哪一个命令
            switch (_rpack.cmd)
            {

                //0x63 切换
                case 0x63:
                    // For 0x63, a num of 9 is the failure case: an error notice is queued and the
                    // branch leaves early. Any other num falls through to a one-second success
                    // pulse.
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus runs on both outcomes, before any feedback is shown, so
                        // the status is reset whether the toggle worked or not.
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the lambda at once when already on the UI
                        // thread and otherwise queues it to the dispatcher, so Notice.Show always
                        // runs on the UI thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The message text is built by GlobalMaster from two resource keys,
                            // and the caption comes from the SoftwareSetting resource. The third
                            // argument passes 3 to Notice.Show.
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    // Success pulse: ShowSuccess goes true, the task-pool thread sleeps 1000 ms,
                    // then the flag goes false. The caller is never blocked. The same pattern
                    // appears throughout, with error and unsupported pulses held for 2000 ms.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;

                //自动获取BMS数量 CMD 0x00无需验证信息，采用数组固定为24字节。发送协议内容默认为0x0000
                case 0x00:
                    // 0x00 is accepted only with a non-null payload of at least 20 bytes. A
                    // shorter reply changes nothing, not even the status reset.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();//后续添加
                        // The whole payload is read as ASCII with every NUL and every space
                        // removed. For example, the bytes of "AB 12" followed by two NULs give
                        // "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;

                //获取PACK数量 CMD 0x90无需验证信息，采用数组固定为24字节。发送协议内容默认为0x0000
                case 0x90:
                    // For 0x90, only the first payload byte is used, and it is the pack count
                    // passed to InitPACKS.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // This branch does not call RestoreStatus. It clears the communication
                        // count and timeout count held by TaskManager for the pack selected in
                        // SerialConnectViewModel, and sets Analysed to true.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;


                //0x42 自定义协议
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the packet address and InfoLen. Only
                        // packs[0] is read below, and a null result or null first pack goes to the
                        // length-error branch.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // Plausibility check: the cell voltages are summed and the sum must
                            // lie within 80% to 120% of PackAllVoltage. For a PackAllVoltage of
                            // 52000 the accepted sum is 41600 to 62400, so a sum of 51800 passes
                            // and a sum of 40000 is dropped.
                            double sumvol = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sumvol += item;
                            }
                            if (sumvol < packAnalog.packs[0].PackAllVoltage * 0.8 ||
                                sumvol > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging only happens when the Log switch in SysConfig is true.
                                // The error counter below is bumped either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // A rejected frame raises errIndex and returns at once. No
                                // monitoring value is written and RestoreStatus is not called, so
                                // the status stays as it was before this reply.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // SelectPack counts from 1 and MonitoringData from 0, so pack 1 writes
                            // slot 0. Every write below goes through this one index.
                            int packIndex = BmsInstance.SelectPack - 1;
                            // Voltages are divided by 1000 and currents by 100. A raw voltage of
                            // 52340 becomes 52.34, and a raw current of -1250 becomes -12.5. A
                            // negative current marks discharge in the 0x44 branch.
                            BmsInstance.MonitoringData[packIndex].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[packIndex].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[packIndex].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[packIndex].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[packIndex].Cycles = packAnalog.packs[0].Cycles;

                            // Capacities are copied without scaling, unlike the voltage and
                            // current fields above.
                            BmsInstance.MonitoringData[packIndex].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[packIndex].FullCapacity = packAnalog.packs[0].PackFullyCapacity;

                            //如果主板包含自取电压值功能
                            BmsInstance.MonitoringData[packIndex].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                            // The independent readings use the same scaling as the main ones:
                            // voltage divided by 1000 and current divided by 100.
                            BmsInstance.MonitoringData[packIndex].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;

                            // The whole-system full and remaining capacities are stored on the
                            // slot of the selected pack.
                            BmsInstance.MonitoringData[packIndex].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[packIndex].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;
                            // The cell list and the min/max statistics are touched only when the
                            // frame reports at least one cell. A zero BatteryNum keeps the
                            // previous values.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an observable collection shown in the UI, so
                                // it is changed only inside a dispatcher lambda. The lambda
                                // captures packAnalog and packIndex from this frame.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Once the list has entries, each one is replaced by a new
                                    // SingleBatteryVoltage with the fresh voltage. The Alarm and
                                    // balance flags are copied over from the old entry, so the
                                    // values from the last 0x44 reply survive a voltage refresh.
                                    if (BmsInstance.MonitoringData[packIndex].SingleBatteries.Count > 0)
                                    {
                                        // The loop runs to the count already in the list, not to
                                        // BatteryNum. The list size is fixed by the first frame
                                        // that filled it.
                                        int tmacount = BmsInstance.MonitoringData[packIndex].SingleBatteries.Count;
                                        for (int i = 0; i < tmacount; i++)
                                        {
                                            var obj = BmsInstance.MonitoringData[packIndex].SingleBatteries[i];
                                            BmsInstance.MonitoringData[packIndex].SingleBatteries[i] = new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], obj.Alarm, obj.IsBalanced, obj.IsActiveBalanced);
                                        }
                                    }
                                    else
                                    {
                                        // First fill: the list is cleared and BatteryNum entries
                                        // are added, numbered from 1, with default alarm and
                                        // balance flags. 0x44 fills in the flags later.
                                        BmsInstance.MonitoringData[packIndex].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                //平均单体电压等数据
                                BmsInstance.MonitoringData[packIndex].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[packIndex].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();

                                // Max and Min on the line above scan the raw voltage array on the
                                // calling thread, not in the UI lambda. Array.IndexOf returns the
                                // first match, and the +1 gives the 1-based cell number used for
                                // display. For voltages {3300, 3350, 3350}, the maximum is
                                // reported as cell 2 and the minimum as cell 1.
                                BmsInstance.MonitoringData[packIndex].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[packIndex].MaxSingleBatteryVoltage) + 1; //获取单体电压最大值的下标
                                BmsInstance.MonitoringData[packIndex].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[packIndex].MinSingleBatteryVoltage) + 1; //获取单体电压最小值的下标

                                // Spread between the highest and lowest cell. With the example
                                // above it is 3350 - 3300 = 50, in the raw cell units.
                                BmsInstance.MonitoringData[packIndex].VoltageDifference = BmsInstance.MonitoringData[packIndex].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[packIndex].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt only when the frame reports at least one
                            // sensor. Otherwise the previous list and its alarms remain.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When the list already has entries, their alarm values are
                                    // copied out by position before Clear, then given back to the
                                    // new entries with the same index. A sensor beyond the old
                                    // count gets alarm value 0.
                                    if (BmsInstance.MonitoringData[packIndex].Temperatures.Count > 0)
                                    {
                                        //备份告警
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();

                                        foreach (var item in BmsInstance.MonitoringData[packIndex].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }

                                        // Unlike the cell list, temperatures are cleared and
                                        // rebuilt every time, so the count always follows
                                        // TemperatureNum.
                                        BmsInstance.MonitoringData[packIndex].Temperatures.Clear();

                                        // The last two sensors get fixed labels: second-to-last is
                                        // MOS, last is environment. The rest are numbered from 1.
                                        // With TemperatureNum 6, indexes 0 to 3 become sensors 1
                                        // to 4, index 4 is MOS and index 5 is ENV.
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw temperatures are offset by 2730 and scaled by
                                                // 0.1, then rounded to one decimal. A raw 2981 gives
                                                // 25.1 and a raw 2630 gives -10.0.
                                                BmsInstance.MonitoringData[packIndex].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));

                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[packIndex].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[packIndex].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First-fill path: the same three labels and the same
                                        // conversion, but without the alarm argument, so every
                                        // sensor starts with the default alarm.
                                        BmsInstance.MonitoringData[packIndex].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[packIndex].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[packIndex].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[packIndex].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the slot just filled, so views
                            // bound to the current pack follow this frame. The status reset comes
                            // after, so it runs only on a successful parse.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[packIndex];

                            //解析成功后再重置状态机
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no usable first pack. The frame is
                            // logged if logging is on and counted in errIndex, and no state is
                            // changed.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                //0x44获取状态,MCU状态参数
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The whole 0x44 parse sits in a try block. Any exception, including an
                        // index running past a short payload, is logged and counted in errIndex
                        // instead of escaping AnalyseData.
                        try
                        {
                            // PACKAlarmss decodes the payload with the packet address and InfoLen.
                            // As in 0x42, only packs[0] is used.
                            PACKAlarms packAlarms = this.PACKAlarmss(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);


                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                //状态反馈 
                                //IOAnalog
                                {
                                    // VAlarm takes the pack-level voltage alarm value directly
                                    // from the decoded frame.
                                    BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;

                                    //均衡状态;
                                    bool[] equalStatus = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                    // Bit arrays come from BalancedStatus2Array: equalStatus from
                                    // two passive-balance bytes and status from four
                                    // active-balance bytes. Both are indexed by cell position in
                                    // the loop below.
                                    bool[] status = BalancedStatus2Array(new byte[] { packAlarms.packs[0].ActiveEqualisationStates1, packAlarms.packs[0].ActiveEqualisationStates2, packAlarms.packs[0].ActiveEqualisationStates3, packAlarms.packs[0].ActiveEqualisationStates4 });
                                    // Per-cell alarms are applied only when the alarm array is
                                    // present and its length equals the cell count built by 0x42.
                                    // If 0x44 arrives before the first 0x42, or the counts differ,
                                    // the cell flags are left unchanged.
                                    if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // Each cell gets its alarm, its passive balance flag
                                            // and its active balance flag from the same index i.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equalStatus[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = status[i];
                                        }
                                    }

                                    // Temperature alarms follow the same rule: they are applied
                                    // only when the alarm array length matches the sensor list
                                    // built by 0x42.
                                    if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    // Single-bit tests: bit 0x80 of ProtectStates2 marks fully
                                    // charged, and bits 0x01 and 0x02 of ProtectStates3 give the
                                    // Bluetooth and WiFi status.
                                    BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge
                                    // MOS, 0x80 heater, 0x20 AC input, 0x01 limit. A value of 0x86
                                    // sets charge MOS, discharge MOS and heater on, and sets AC
                                    // input and limit off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                    // Bit 0x40 of ControlStates drives the system lock enable.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);

                                    // Charge and discharge flags come from the sign of the current
                                    // stored by the latest 0x42, not from this frame. A current of
                                    // exactly zero clears both.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // LED alarm and limit use inverted bits, where a set bit means
                                    // disabled. The beep bit is direct. ControlStates 0x21 gives
                                    // LED disabled, limit enabled and beep enabled.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);


                                    // Fault, protection and warning texts are stored in the
                                    // per-pack arrays first, then copied into the Current
                                    // properties below.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2, packAlarms.packs[0].ErrStates3);
                                    // The protection text combines two protect bytes,
                                    // InstructionsStates and ProtectStates3. The 0xA1 record path
                                    // calls the same method with null for the last argument.
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                }

                                // DefaultStatus acts as a one-shot latch. The first successful
                                // 0x44 after it is set copies the inverted 0x08 bit of
                                // ControlStates into the "0x99_0809" system config, then clears
                                // the latch, so later frames no longer change that setting.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                //解析成功后再重置状态机
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAlarmss returned null or no first pack. The
                                // frame is dropped and counted, and the status is not reset.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is added to the log line so the failing frame can
                            // be traced. errIndex is bumped as in the other failure paths.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;


                //0xc1读取软件版本 CMD 0xc1无需验证信息，采用数组固定为24字节。发送协议内容默认为0x0000
                case 0xc1:
                    // Version replies read exactly the first 20 payload bytes as ASCII, so the
                    // payload must hold at least 20 bytes. NULs and spaces are then removed.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加
                        string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softWareVersion;
                    }
                    break;


                //0xc6 0x00 读取BMS PACE软件版本号以及硬件版本。发送协议内容默认为0x0000
                case 0xc6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加
                        // For 0xC6, the last 10 bytes are the hardware version and everything
                        // before them is the software version. A 30-byte payload splits into bytes
                        // 0 to 19 and bytes 20 to 29.
                        int count = _rpack.Bytes.Length;
                        string paceSoftver = Encoding.ASCII.GetString(_rpack.Bytes, 0, count - 10)
                            .Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceSoftver;

                        string hardVer = Encoding.ASCII.GetString(_rpack.Bytes, count - 10, 10)
                            .Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardVer;

                    }

                    break;

                //0xc2 0x00 读取BMS版本型号以及PACK序列号。发送协议内容默认为0x0000
                case 0xc2:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//成功后重置状态机
                        // Half of InfoLen is taken as the payload byte count. An InfoLen of 60
                        // gives 30 bytes: the first 20 are the BMS type and the other 10 are pack
                        // info.
                        int ByteLength = _rpack.InfoLen / 2;

                        //BMS
                        byte[] ASCbmsType = new byte[20];

                        // PACK
                        bool IsPackInfo = false;
                        // Bytes past index 20 belong to pack info. A short reply would give a
                        // negative count, which Math.Max clamps to zero on the next line.
                        int Length0 = ByteLength - 20;//20后都是packInfo
                        byte[] ASCPackInfo = new byte[Math.Max(Length0, 0)];//10字节

                        string bmsType = string.Empty;
                        string packInfo = string.Empty;
                        // Each pass decodes the whole payload as ASCII and takes one character at
                        // position i. Because ASCII maps one byte to one character, the character
                        // index equals the byte index.
                        for (int i = 0; i < ByteLength; i++)
                        {
                            // Indexes 0 to 19 inclusive form the BMS type, which is exactly 20
                            // characters when the payload is long enough.
                            if (i <= 19)//BMSType
                            {
                                string tmpst = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsType += tmpst;
                            }
                            else
                            {
                                // IsPackInfo is set only when the payload runs past 20 bytes. A
                                // reply of 20 bytes or fewer therefore leaves the earlier PACKInfo
                                // value in place, while BMSInfo is always overwritten.
                                IsPackInfo = true;
                                if ((i - 20) < Length0)
                                {
                                    string tmpst = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += tmpst;
                                }
                            }
                        }

                        // Padding NULs and spaces are removed from the BMS type in the same way as
                        // in the other version strings.
                        bmsType = bmsType.Replace("\0", "").Replace(" ", "");
                        if (IsPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }


                        BmsInstance.BMSInfo = bmsType;
                    }

                    break;


                //获取顶端板数据 //CMD 0xA1无需验证信息，采用数组固定为24字节 顶端盘支持单盘录分功能，需要传输起始索引与结束索引，起始索引大于结束索引（暂时没用）
                case 0xa1:
                    // 0xA1 delivers one stored board record per reply. An empty, non-null payload
                    // marks the end of the records and clears IsReadBoardRecords. The status is
                    // reset before that check.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // 1. BMS上报的数据
                            var bmsData = _rpack.Bytes;


                            // Each reply becomes one SinglePackData, with PackNo fixed at 1. The
                            // parse moves through the payload with the single cursor index.
                            SinglePackData tmpBmsData = new SinglePackData();
                            int index = 0;
                            tmpBmsData.PackNo = 1;

                            // 2. 自己处理的数据
                            string DataTime = string.Empty;
                            // The timestamp is six bytes: year offset from 2000, then month, day,
                            // hour, minute and second. Unlike 0xB1, the fields are not
                            // zero-padded, so a month byte of 3 prints as "3".
                            DataTime += bmsData[index++] + 2000;
                            DataTime += "-";
                            DataTime += bmsData[index++];
                            DataTime += "-";
                            DataTime += bmsData[index++];
                            DataTime += " ";
                            DataTime += bmsData[index++];
                            DataTime += ":";
                            DataTime += bmsData[index++];
                            DataTime += ":";
                            DataTime += bmsData[index++];
                            tmpBmsData.DataTime = DataTime;
                            // The record number is the count of records already in BoardData plus
                            // one, read when this reply is parsed.
                            tmpBmsData.Index = BmsInstance.BoardData.Count() + 1;

                            // 3.1 解析bms电芯电压, 下标:[17, 35]
                            {
                                // Cell voltages are length-prefixed: one count byte, then count
                                // big-endian 16-bit values kept raw. A count of 16 uses the next
                                // 32 bytes.
                                var lenSggVol = bmsData[index++];
                                for (int i = 0; i < lenSggVol; i++, index += 2)
                                    tmpBmsData.SingleBMSVoltages.Add((((ushort)((bmsData[index] << 8) + bmsData[index + 1]))));
                            }

                            // 3.2 温度, 下标: [37, 48]
                            {
                                var lenTmp = bmsData[index++];
                                for (int i = 0; i < lenTmp; i++, index += 2)
                                {
                                    // Temperatures use the same count-prefixed layout. Each value
                                    // is offset by 2730 and divided by 10, so a raw 2980 becomes
                                    // 25.0.
                                    var tmp = (((ushort)((bmsData[index] << 8) + bmsData[index + 1])) - 2730) / 10.0;
                                    tmpBmsData.Temperatures.Add(tmp);
                                }
                            }



                            // 3.3 KA, BMSTotalVol, RC, FCC
                            {
                                // C# evaluates operands left to right, so the first index++ reads
                                // the high byte. Current is signed 16-bit divided by 100: bytes FF
                                // 38 give -200, which is -2.0.
                                tmpBmsData.Current = ((short)((bmsData[index++] << 8) + bmsData[index++]) * 1.0) / 100.0;
                                // Total voltage is a 32-bit big-endian value. Here 8 * 3 binds
                                // before the shift, giving a shift of 24. Bytes 00 00 CB 20 give
                                // 52000, which is 52.0.
                                tmpBmsData.TotalVoltage = ((int)((bmsData[index++] << 8 * 3) + (bmsData[index++] << 8 * 2) + (bmsData[index++] << 8) + bmsData[index++]) * 1.0) / 1000.0;
                                // Each capacity is an unsigned 16-bit value multiplied by 10, so a
                                // raw 1000 is stored as 10000. The cursor moves by 2 after each
                                // one, since these lines do not use index++.
                                tmpBmsData.RemainingCapacity = ((int)(((bmsData[index] << 8) + bmsData[index + 1])) * 10) * 1.0; index += 2;
                                tmpBmsData.FullCapacity = ((int)(((bmsData[index] << 8) + bmsData[index + 1])) * 10) * 1.0; index += 2;
                                // SOC is worked out locally as remaining divided by full, times
                                // 100, rounded to an integer and clamped to 0..100. For example,
                                // 7500 / 10000 gives 75.
                                var ssoc = Math.Round(tmpBmsData.RemainingCapacity / tmpBmsData.FullCapacity * 100, 0);
                                if (ssoc > 100) ssoc = 100;
                                if (ssoc < 0) ssoc = 0;
                                tmpBmsData.SOC = ssoc;
                            }

                            // 3.4 系统状态，MOS状态
                            {
                                // c1 to c5 are always read. c6 and cf to cf3 are read only when
                                // bytes remain and default to 0 otherwise, so shorter records
                                // still parse.
                                var c1 = bmsData[index++];
                                var c2 = bmsData[index++];

                                var c3 = bmsData[index++];
                                var c4 = bmsData[index++];

                                var c5 = bmsData[index++];
                                byte c6 = 0;
                                // bmsData.Count() >= index + 1 is the same as index < length,
                                // which means at least one unread byte remains.
                                if (bmsData.Count() >= index + 1)
                                {
                                    c6 = bmsData[index++];
                                }


                                // Two bytes are skipped without being read. Since nothing is
                                // indexed there, these two steps never go past the array end.
                                index++;
                                index++;

                                byte cf = 0;
                                if (bmsData.Count() >= index + 1)
                                {
                                    cf = bmsData[index++];
                                }

                                byte cf1 = 0;
                                if (bmsData.Count() >= index + 1)
                                {
                                    cf1 = bmsData[index++];
                                }

                                byte cf2 = 0;
                                if (bmsData.Count() >= index + 1)
                                {
                                    cf2 = bmsData[index++];
                                }

                                byte cf3 = 0;
                                if (bmsData.Count() >= index + 1)
                                {
                                    cf3 = bmsData[index++];
                                }

                                // Enumerable.Max and Min throw on an empty sequence. A record with
                                // zero cells therefore ends in the catch below, which stops the
                                // record reading.
                                tmpBmsData.SingleMaxVoltage = tmpBmsData.SingleBMSVoltages.Max();
                                tmpBmsData.SingleMinVoltage = tmpBmsData.SingleBMSVoltages.Min();
                                tmpBmsData.SingleVoltageDiff = tmpBmsData.SingleMaxVoltage - tmpBmsData.SingleMinVoltage;
                                // Status bytes are mapped to texts: c3, cf and cf1 give faults,
                                // c1, c2 and c6 give protection, c4 and c5 give warnings, and cf2
                                // and cf3 give the record reason through GetStatusStr.
                                tmpBmsData.ErrMsg = GetFaultStr(c3, cf, cf1);
                                tmpBmsData.ProtectMsg = GetProtectStr(c1, c2, c6, null);
                                tmpBmsData.WarnningMsg = GetAlarmStr(c4, c5);
                                tmpBmsData.RecordReason = GetStatusStr(cf2, cf3);
                            }

                            // 4. 接受状态
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // While isGenedSaveRecordsCloumn is false, each record sends a
                                // GenBoardColumn message with its cell and sensor counts, so the
                                // receiver can build matching grid columns. This code never sets
                                // the flag itself.
                                Messenger.Default.Send(new DynamicBMSTEM(tmpBmsData.SingleBMSVoltages.Count(), tmpBmsData.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is changed only on the UI thread. A ScrollLast1 message
                            // follows each add, so the view can move to the newest record.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(tmpBmsData);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception, such as a payload shorter than its own length bytes
                            // claim, stops the record reading. The partial record is not added.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the record reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;


                //0xB1 获取顶端板时间
                case 0xB1:

                    // 0xB1 uses the same six-byte time layout as 0xA1, but month through second
                    // are formatted with "D2". Bytes 9 and 7 for hour and minute print as "09:07".
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();//成功后重置状态机

                        var bmsData = _rpack.Bytes;
                        string DataTime = string.Empty;
                        DataTime += bmsData[0] + 2000;
                        DataTime += "-";
                        DataTime += bmsData[1].ToString("D2");
                        DataTime += "-";
                        DataTime += bmsData[2].ToString("D2");
                        DataTime += " ";
                        DataTime += bmsData[3].ToString("D2");
                        DataTime += ":";
                        DataTime += bmsData[4].ToString("D2");
                        DataTime += ":";
                        DataTime += bmsData[5].ToString("D2");

                        // The formatted time string is stored as BMSTime, followed by a one-second
                        // success pulse.
                        BmsInstance.BMSTime = DataTime;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;


                #region 电池参数设置

                //CMD 0xD0 设置充电过压保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD0:
                    // Set-replies in this region share one pattern: reset the status, show a
                    // two-second error if num is non-zero, then advance the "Writing (k/15)"
                    // progress text. Read-replies add parsing of the stored thresholds. The step
                    // numbers do not follow command order; for example, 0xD4 is step 4 and 0xD6 is
                    // step 3.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
                        // A non-zero num marks a rejected write. ShowExecuting is cleared and
                        // ShowErr is held for 2000 ms, yet the progress text still moves on.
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

                        // The progress text is a localized "Writing" prefix with the fixed step
                        // "(1/15)". The last step, 0xE6, clears it.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(1/15)";
                    }
                    break;

                //CMD 0xD1 读取充电过压保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD1:
                    // 0xD1 layout: an enable byte, three big-endian unsigned 16-bit values in
                    // thousandths (warning, protect, recovery), then a delay byte. The delay byte
                    // is multiplied by 100, so 5 becomes "500".
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(1/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // Any non-zero first byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        // Values are divided by 1000 and formatted with three decimals. Bytes 0E
                        // 74 give 3700, which is shown as "3.700".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(tmp1 / 1000.0, 3).ToString("F3"));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                        var tmp3 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(tmp3 / 1000.0, 3).ToString("F3"));
                        var tmp4 = pack[i++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;

                //CMD 0xD2 设置充电电芯过压保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(2/15)";
                    }
                    break;

                //CMD 0xD3 读取充电电芯过压保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD3:
                    // 0xD3 uses the same layout and scaling as 0xD1, but fills FormCfg1[1] instead
                    // of FormCfg1[0].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(2/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // The enable flag comes from the first byte, and the three thresholds
                        // follow as 16-bit values in thousandths.
                        BmsInstance.FormCfg1[1].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tmp1 / 1000.0, 3).ToString("F3"));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                        var tmp3 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(tmp3 / 1000.0, 3).ToString("F3"));
                        var tmp4 = pack[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;

                //CMD 0xD4 设置充电均值过压保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD4:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(4/15)";
                    }
                    break;

                //CMD 0xD5 读取充电均值过压保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD5:
                    // 0xD5 differs from 0xD1 and 0xD3: each threshold is a 32-bit big-endian
                    // value, still divided by 1000. Bytes 00 00 CB 20 give "52.000". The delay
                    // byte keeps the ×100 factor.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(4/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;


                        BmsInstance.FormCfg1[2].IsEnable = (pack[i++] != 0);
                        // The sum is an int with no unsigned cast, so a high byte of 0x80 or more
                        // gives a negative value.
                        var tmp1 = ((pack[i++] << 8 * 3) + (pack[i++] << 8 * 2) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((tmp1 / 1000.0), 3).ToString("F3"));
                        var tmp2 = ((pack[i++] << 8 * 3) + (pack[i++] << 8 * 2) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((tmp2 / 1000.0), 3).ToString("F3"));
                        var tmp3 = ((pack[i++] << 8 * 3) + (pack[i++] << 8 * 2) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((tmp3 / 1000.0), 3).ToString("F3"));
                        var tmp4 = pack[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;

                //CMD 0xD6 设置放电电流保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD6:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(3/15)";
                    }
                    break;

                //CMD 0xD7  读取放电电流保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD7:
                    // 0xD7 uses the 32-bit layout of 0xD5 and fills FormCfg1[3].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(3/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // The field order is enable, warning, protect, recovery, delay, the same
                        // as the other FormCfg1 reads.
                        BmsInstance.FormCfg1[3].IsEnable = (pack[i++] != 0);
                        var tmp1 = ((pack[i++] << 8 * 3) + (pack[i++] << 8 * 2) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((tmp1 / 1000.0), 3).ToString("F3"));
                        var tmp2 = ((pack[i++] << 8 * 3) + (pack[i++] << 8 * 2) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((tmp2 / 1000.0), 3).ToString("F3"));
                        var tmp3 = ((pack[i++] << 8 * 3) + (pack[i++] << 8 * 2) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((tmp3 / 1000.0), 3).ToString("F3"));
                        var tmp4 = pack[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;

                //CMD 0xD8 	设置放电电压低保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD8:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(5/15)";
                    }
                    break;

                //CMD 0xD9 	读取放电电压低保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xD9:
                    // 0xD9 fills BmsCfgs[0]: an enable byte, two unsigned 16-bit values passed to
                    // SetValue without scaling, then a delay byte multiplied by 100.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(5/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // The enable flag is taken from the first byte, as in the other reads.
                        BmsInstance.BmsCfgs[0].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tmp1);
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(tmp2);
                        var tmp3 = pack[i++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(tmp3 * 100);
                    }
                    break;

                //CMD 0xDA 	设置放电电压低保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xDA:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(6/15)";
                    }
                    break;

                //CMD 0xDB 	读取放电电压低保护/解除参数	默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xDB:
                    // 0xDB reads two signed 16-bit values and stores their absolute value in
                    // BmsCfgs[2].Configs[0] and Configs[1]. Bytes FF 38 give -200, stored as 200.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(6/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (pack[i++] != 0);
                        var tmp1 = (Int16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tmp1));
                        var tmp2 = (Int16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tmp2));
                        var tmp3 = pack[i++];
                        // The delay byte is multiplied by 100, so a byte of 3 is stored as 300.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tmp3 * 100);
                    }

                    break;

                //CMD 0xDC 设置高温保护/解除参数 默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xDC:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(9/15)";
                    }

                    break;

                //CMD 0xDD 读取高温保护/解除参数 默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xDD:
                    // 0xDD carries two groups of three temperatures and no delay byte. The first
                    // group fills FormCfg2[0] and the second fills FormCfg2[2], which shares the
                    // first group's enable flag.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(9/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        // Temperature thresholds are the raw value divided by 10, rounded to two
                        // decimals, minus 273. A raw 3331 gives 333.1 - 273 = 60.1, shown as
                        // "60.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((tmp1 / 10.0), 2) - 273).ToString("F2"));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((tmp2 / 10.0), 2) - 273).ToString("F2"));
                        var tmp3 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((tmp3 / 10.0), 2) - 273).ToString("F2"));

                        // The second group has no enable byte of its own; it copies the flag just
                        // read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var tmp11 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((tmp11 / 10.0), 2) - 273).ToString("F2"));
                        var tmp22 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((tmp22 / 10.0), 2) - 273).ToString("F2"));
                        var tmp33 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((tmp33 / 10.0), 2) - 273).ToString("F2"));
                    }

                    break;

                //CMD 0xDE 	设置低温保护 默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(10/15)";
                    }
                    break;

                //CMD 0xDF 读取低温保护 默认0x0000 dataOu1[24] 标志/值2/保护延时
                case 0xDF:
                    // 0xDF mirrors 0xDD. The first group fills FormCfg2[1] and the second fills
                    // FormCfg2[3], using the same temperature conversion.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(10/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((tmp1 / 10.0), 2) - 273).ToString("F2"));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((tmp2 / 10.0), 2) - 273).ToString("F2"));
                        var tmp3 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((tmp3 / 10.0), 2) - 273).ToString("F2"));

                        // FormCfg2[3] takes its enable flag from FormCfg2[1], since the payload
                        // carries only one enable byte.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var tmp11 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((tmp11 / 10.0), 2) - 273).ToString("F2"));
                        var tmp22 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((tmp22 / 10.0), 2) - 273).ToString("F2"));
                        var tmp33 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((tmp33 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;

                //CMD 0xE2 设置充电过流/过电流保护参数 配置：标志/值1/值2/保护延时 数据结构： dataOu1[20] 标志/值1/值2/保护延时
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(7/15)";
                    }
                    break;

                //CMD 0xE3  读取充电过流/过电流保护参数 配置：标志/值1/值2/保护延时 数据结构： dataOu1[20] 标志/值1/值2/保护延时    
                case 0xE3:
                    // 0xE3 has no enable byte. It reads a signed 16-bit value, stores its absolute
                    // value in BmsCfgs[2].Configs[3], then reads a byte multiplied by 25 for
                    // Configs[4], so a byte of 4 is stored as 100.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(7/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;

                        // The (Int16) cast turns a high byte of 0x80 or more into a negative value
                        // before Math.Abs makes it positive.
                        var tmp2 = (Int16)((pack[i++] << 8) + pack[i++]);

                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tmp2));


                        var tmp3 = pack[i++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tmp3 * 25);

                    }
                    break;

                //CMD 0xE4 设置充电过流/过电流保护参数 配置：标志/值1/值2/保护延时
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(11/15)";
                    }
                    break;

                //CMD 0xE5 读取充电过流/过电流保护参数 配置：标志/值1/值2/保护延时
                case 0xE5:
                    // 0xE5 reads one byte multiplied by 25 into BmsCfgs[2].Configs[5]. The Int16
                    // cast of a single byte stays within 0..255, so the stored value is 0 to 6375.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(11/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        var tmp2 = (Int16)(pack[i++]);
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmp2 * 25);
                    }
                    break;

                //CMD 0xA8 设置充电过流/过电流保护参数//Data0 状态，0有效、1无效 //Data5 过流数量	1..6 客户端先发送N的数量到PC端，再发送N个过流数据
                case 0XA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(13/15)";
                    }

                    break;

                //CMD 0xA0读取充电过流/过电流保护参数 //Data0 状态，0有效、1无效 //Data5 过流数量	1..6 客户端先发送N的数量到PC端，再发送N个过流数据
                case 0xA0:
                    // 0xA0 reads two unsigned 16-bit values. The first is divided by 1000 into
                    // BmsCfgs[3].Configs[2], so 3650 becomes 3.65. The second goes unscaled into
                    // Configs[3].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(13/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;

                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(tmp2 / 1000.0);
                        var tmp4 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tmp4);
                    }
                    break;

                //CMD 0xB5 设置放电过流/过电流保护参数 //Data0 状态，0有效、1无效 //Data5 过流数量	1..6 客户端先发送N的数量到PC端，再发送N个过流数据
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(12/15)";
                    }
                    break;

                //CMD 0xB6读取放电过流/过电流保护参数 //Data0 状态，0有效、1无效 //Data5 过流数量	1..6 客户端先发送N的数量到PC端，再发送N个过流数据
                case 0xB6:
                    // 0xB6 uses the same two-value layout as 0xA0, but fills BmsCfgs[3].Configs[0]
                    // and Configs[1].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(12/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((tmp1 / 1000.0));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tmp2);
                    }
                    break;

                //CMD 0xAE 设置放电过流/过电流保护参数 配置：标志/值1/值2/保护延时 数据结构：dataOu1[20] 标志/值1/值2/保护延时
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(8/15)";
                    }
                    break;

                //CMD 0xAF读 取放电过流/过电流保护参数 配置：标志/值1/值2/保护延时 数据结构： dataOu1[20] 标志/值1/值2/保护延时
                case 0xAF:

                    // 0xAF reads a 32-bit big-endian value divided by 1000 into
                    // BmsCfgs[1].Configs[0], then a raw 16-bit value into Configs[1]. The final
                    // delay byte is stored without the ×100 factor used elsewhere.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(8/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        var tmp1 = ((pack[i++] << 24) + (pack[i++] << 16) + (pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((tmp1 / 1000.0));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tmp2);
                        var tmp3 = pack[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp3);
                    }
                    break;

                //CMD 0xE0 	设置低温保护 数据结构： dataOu1[ 24] 标志/值2/保护延时
                case 0xE0:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(14/15)";
                    }
                    break;

                //CMD 0xE1 读取低温保护 数据结构：  dataOu1[ 24] 标志/值2/保护延时
                case 0xE1:

                    // 0xE1 reads one group of three temperatures into FormCfg2[4], with the same
                    // conversion as 0xDD and no second group.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(14/15)";

                        var pack = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[4].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((tmp1 / 10.0), 2) - 273).ToString("F2"));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((tmp2 / 10.0), 2) - 273).ToString("F2"));
                        var tmp3 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((tmp3 / 10.0), 2) - 273).ToString("F2"));

                    }
                    break;

                //CMD 0xE6 设置故障温度保护 //配置：标志/值1/值2/保护延时 数据结构：dataOu1[20] 标志/值1/值2/保护延时 //默认0x0000 dataInf[7] 标志/值/保护延时 //默认0x0000 dataOu1[10] 标志/阈值 （3个温差和3个计时数据）
                case 0xE6:
                    // 0xE6 is the last write step. It clears ShowExecuting whatever num is, and
                    // empties ReadStatu instead of showing a "(15/15)" step.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
                        BmsInstance.ShowExecuting = false;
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
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;

                //CMD 0xE7 读取故障温度保护 //配置：标志/值1/值2/保护延时 数据结构：dataOu1[20] 标志/值1/值2/保护延时 //默认0x0000 dataInf[7] 标志/值/保护延时 //默认0x0000 dataOu1[10] 标志/阈值 （3个温差和3个计时数据）
                case 0xE7:

                    // 0xE7 is the last read step and ends the progress text in the same way.
                    // ShowExecuting is cleared before the num check, so the error task only
                    // toggles ShowErr.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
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

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // The first group fills FormCfg2[6] and the second fills FormCfg2[5], in
                        // that reversed order. FormCfg2[5] shares the enable byte of FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = (pack[i++] != 0);
                        var tmp1 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((tmp1 / 10.0), 2) - 273).ToString("F2"));
                        var tmp2 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((tmp2 / 10.0), 2) - 273).ToString("F2"));
                        var tmp3 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((tmp3 / 10.0), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var tmp11 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((tmp11 / 10.0), 2) - 273).ToString("F2"));
                        var tmp22 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((tmp22 / 10.0), 2) - 273).ToString("F2"));
                        var tmp33 = (UInt16)((pack[i++] << 8) + pack[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((tmp33 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;

                //0XA6 对SOC修改
                case 0xa6:
                    // 0xA6 reads three unsigned 16-bit values and stores each multiplied by 10 in
                    // SystemCfgs[5].Configs[0..2]. A raw 1000 becomes 10000.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
                        var pack = _rpack.Bytes;
                        int i = 0;
                        var tmp1 = ((UInt16)((pack[i++] << 8) + pack[i++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = tmp1 * 10;
                        var tmp2 = ((UInt16)((pack[i++] << 8) + pack[i++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = tmp2 * 10;
                        var tmp3 = ((UInt16)((pack[i++] << 8) + pack[i++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = tmp3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;


                //0XEd 对循环修改
                case 0xed:
                    // 0xED stores one unsigned 16-bit value unscaled in SystemCfgs[3].Configs[0],
                    // followed by a success pulse.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
                        var pack = _rpack.Bytes;
                        int i = 0;
                        var tmp1 = ((UInt16)((pack[i++] << 8) + pack[i++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tmp1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;


                //0XEb 获取协议版本
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // Exactly three bytes are expected: CAN protocol, RS485 protocol and mode.
                        // The break here leaves the whole switch. Any other length sets all three
                        // to -1.
                        if (pack.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = pack[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = pack[i++];
                            BmsInstance.ProtocolSetting.Mode = pack[i++];
                            break;
                        }
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                    break;

                //0xf2 有授权时后获取到的一系列信息。1.授权时间段 2.授权倒计时 3.使能该功能，倒计时小于等于3天，页面弹出提醒
                case 0xf2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
                        var pack = _rpack.Bytes;
                        int i = 0;
                        #region 租赁时间段
                        // The first six bytes give the start time and the next six the end time,
                        // each with the year offset from 2000.
                        int startYear = pack[i++] + 2000;
                        int startMonth = pack[i++];
                        int startDay = pack[i++];
                        int startHour = pack[i++];
                        int startMinute = pack[i++];
                        int startSecond = pack[i++];
                        int endYear = pack[i++] + 2000;
                        int endMonth = pack[i++];
                        int endDay = pack[i++];
                        int endHour = pack[i++];
                        int endMinute = pack[i++];
                        int endSecond = pack[i++];
                        #endregion
                        // The dates are formatted as day/month/year hour:minute:second without
                        // zero-padding. Convert.ToDateTime parses that string back using the
                        // current culture's date order.
                        BmsInstance.RentalDateStart = string.Format("{0}/{1}/{2} {3}:{4}:{5}", startDay, startMonth, startYear, startHour, startMinute, startSecond);
                        BmsInstance.RentalDateEnd = string.Format("{0}/{1}/{2} {3}:{4}:{5}", endDay, endMonth, endYear, endHour, endMinute, endSecond);
                        if (BmsInstance.IsCheckRental)
                        {
                            // IsCheckRental works as a one-shot latch. When the end time is less
                            // than three days away, or already past (the difference is negative),
                            // the reminder notice is shown. The latch is then cleared, so the
                            // check runs once per arming.
                            if (Convert.ToDateTime(BmsInstance.RentalDateEnd) - DateTime.Now <= TimeSpan.FromDays(3))
                            {
                                //提醒
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, MessageBoxIcon.Question);
                            }
                            BmsInstance.IsCheckRental = false;
                        }
                    }
                    break;

                //0x60读取通讯协议名
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // The payload holds two count-prefixed lists of protocol serial bytes, CAN
                        // first and then RS485. Bytes 2, 1, 5, 1, 3 give CAN serials [1, 5] and
                        // RS485 serials [3].
                        var cnum = pack[i++];
                        BmsInstance.CANProtocolNumber = cnum;
                        // New items are added to whatever the lists already hold. 0x61 and 0x62
                        // later look up entries by ProtocolSerial and by list position.
                        for (int n = 0; n < cnum; n++)
                        {
                            //列表
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(pack[i++]));
                        }
                        var rnum = pack[i++];
                        BmsInstance.RS485ProtocolNumber = rnum;
                        for (int n = 0; n < rnum; n++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(pack[i++]));
                        }
                    }
                    break;

                //0x61获取协议名
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\

                        var pack = _rpack.Bytes;
                        int i = 0;
                        string c = string.Empty;
                        var cnum = pack[i++];

                        // PACKCOMMAND describes the request. Byte [0] = 0 sets the flag isUTF8,
                        // which selects byte-by-byte ASCII reading. Byte [1] = 1 selects the RS485
                        // list, and any other value selects the CAN list. Byte [2] must equal the
                        // reply's count byte, otherwise the reply is ignored.
                        var isUTF8 = (_rpack.PACKCOMMAND[0] == 0);
                        if (cnum == _rpack.PACKCOMMAND[2])
                        {
                            var comp = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // Each entry is a serial byte followed by a NUL-terminated name. The
                            // cursor i is shared, so each name starts right after the previous
                            // terminator.
                            for (int n = 0; n < cnum; n++)
                            {
                                byte protocolNumber = pack[i++];
                                string protocolName = "";
                                if (isUTF8)
                                {
                                    while (i < pack.Length)
                                    {
                                        // Bytes are read one at a time as ASCII until a NUL or the
                                        // end of the payload. The NUL is consumed but not added to
                                        // the name.
                                        string hhh = Encoding.ASCII.GetString(pack, i++, 1);
                                        if (hhh == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += hhh;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (i < pack.Length)
                                    {
                                        byte num = pack[i++];
                                        if (num == 0x00)
                                        {
                                            break;
                                        }
                                        bytes.Add(num);
                                    }
                                    // In the other mode the raw name bytes are collected up to the
                                    // NUL. If the hex form of the first byte starts with E (the
                                    // byte lies in E0 to EF), the name is decoded as UTF-8,
                                    // otherwise as GB2312. A first byte of 0xE6 gives UTF-8 and
                                    // 0xC4 gives GB2312.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }
                                // The name is given to the first list entry with the matching
                                // serial. A serial that 0x60 did not list is decoded and then
                                // discarded.
                                var protocol = comp.Where(p => p.ProtocolSerial == protocolNumber).FirstOrDefault();
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;

                //0x62 获取选择的协议
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // A two-byte reply holds the selected CAN serial and RS485 serial. Each is
                        // turned into its position in the lists from 0x60. With CAN serials [1,
                        // 5], a byte of 5 sets CanProtocol to 1. An unmatched serial leaves the
                        // earlier value.
                        if (pack.Length == 2)
                        {
                            var c = pack[i++];
                            for (int n = 0; n < BmsInstance.CANProtocolList.Count(); n++)
                            {
                                if (BmsInstance.CANProtocolList[n].ProtocolSerial == c)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = n;
                                    break;
                                }
                            }

                            var r = pack[i++];
                            for (int n = 0; n < BmsInstance.RS485ProtocolList.Count(); n++)
                            {
                                if (BmsInstance.RS485ProtocolList[n].ProtocolSerial == r)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = n;
                                    break;
                                }
                            }
                            // Mode -2 is set on both paths here, while 0xEB uses -1. Any other
                            // length sets both protocols to -1.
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

                //0x64 获取网络状态信息
                case 0x64:
                    // Like 0x90, this branch clears the TaskManager communication count for the
                    // selected pack and sets Analysed, instead of calling RestoreStatus.
                    if (_rpack.Bytes != null)
                    {

                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        // A non-zero num shows a two-second error and leaves before the payload is
                        // read.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        var pack = _rpack.Bytes;
                        int i = 0;

                        // The first byte is a support flag: 1 means data follows, 0 shows the
                        // unsupported pulse, and any other value shows an error.
                        if (pack[i++] == 1)
                        {
                            var state = pack[i++];
                            // The state byte maps to the localized texts for offline, network
                            // setup, connecting, online and unbound. Values above 4 show the
                            // literal "Unknown".
                            switch (state)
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

                            // Six bytes are copied from the cursor position and shown as twelve
                            // hex characters with the separators removed.
                            byte[] macBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, i, macBytes, 0, 6);
                            string mac = BitConverter.ToString(macBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                            i += 6;

                            // Firmware, license, SSID and password are each a length byte followed
                            // by that many ASCII bytes. The cursor moves past each string, so the
                            // fields must arrive in this exact order.
                            var firmwareLength = pack[i++];
                            string firmwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, i, firmwareLength).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firmwareVersion;
                            i += firmwareLength;

                            var licenseLength = pack[i++];
                            string license = Encoding.ASCII.GetString(_rpack.Bytes, i, licenseLength).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = license;
                            i += licenseLength;

                            // One plain byte sits between the license and the SSID. It is shown as
                            // its decimal value in Configs[4].
                            var value = pack[i++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value.ToString();

                            var ssidLength = pack[i++];
                            string ssid = Encoding.ASCII.GetString(_rpack.Bytes, i, ssidLength).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;
                            i += ssidLength;

                            var passwordLength = pack[i++];
                            // For the password, every space is removed. The other strings only
                            // lose NULs and have their leading and trailing whitespace trimmed.
                            string password = Encoding.ASCII.GetString(_rpack.Bytes, i, passwordLength).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (pack[0] == 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                //0x66 获取密码
                case 0x66:
                    // 0x66 uses the same support flag as 0x64. After a flag of 1, a length byte
                    // and that many ASCII bytes give the text stored in SystemCfgs[9].Configs[0].
                    if (_rpack.Bytes != null)
                    {

                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        var pack = _rpack.Bytes;
                        int i = 0;

                        if (pack[i++] == 1)
                        {
                            var len = pack[i++];
                            string pwd = Encoding.ASCII.GetString(_rpack.Bytes, i, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = pwd;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (pack[0] == 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                //0x67 获取信号强度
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        var pack = _rpack.Bytes;
                        // Byte 5 is the result flag: 0 means handled, 1 means unsupported,
                        // anything else is an error. Bytes 3 and 4 form a big-endian sub-command
                        // that picks the branch below.
                        if (pack[5] == 0)
                        {
                            // 0x0F03 only shows success. 0x0F04 writes a signal reading to
                            // SystemCfgs[10] and 0x0F05 writes one to SystemCfgs[11]. Any other
                            // sub-command shows an error.
                            switch ((pack[3] << 8) + pack[4])
                            {
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04:
                                    // Byte 8 is the strength shown with the "dbm*(-1)" suffix, so
                                    // 65 is displayed as "65 dbm*(-1)". A zero shows the localized
                                    // error text and a two-second error pulse.
                                    if (pack[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = pack[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0F05:
                                    if (pack[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = pack[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (pack[5] == 1)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                //0x80 获取MCU内部参数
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        var pack = _rpack.Bytes;
                        int i = 0;
                        // 0x80: byte 0 set to 0 means the external clock and any other value the
                        // internal one. Byte 1 set to 0 means normal and any other value abnormal.
                        // Bytes 2 and 3 form an unsigned 16-bit operating time shown in decimal.
                        BmsInstance.MCUFreqClockType = pack[i++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = pack[i++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        UInt16 t = (UInt16)((pack[i++] << 8) + (pack[i++]));
                        BmsInstance.InternalMCUOperatingTime = t.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0x6B:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        var pack = _rpack.Bytes;
                        // A first byte of 0 clears SystemCfgs[13].Configs[0].BValue and any other
                        // value sets it, followed by a success pulse.
                        if (pack[0] == 0)
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
                        }
                        else
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
                        }
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0XFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();//后续添加\
                        // 0xFF only responds when num is 0 and the payload is longer than 25 bytes
                        // and starts with 0xE5. Otherwise no pulse is shown, though the status is
                        // still reset.
                        if (_rpack.num == 0)
                        {
                            var pack = _rpack.Bytes;
                            if (pack.Length > 25 && pack[0] == 0XE5)
                            {
                                //前25个字节判断，只要正确就是对的。有一个办法可以验证后面,双重验证
                                var correctPackVer1Header = new byte[25] { 0xE5,0xA4,0x8D,0xE4,0xBD,0x8D,0xE5,0xAF,0x84,0xE5,0xAD,0x98,0xE5,0x99,0xA8,
                                0xE7,0x9A,0x84,0xE5,0x80,0xBC,0xE6,0x98,0xAF,0x3A };
                                // The first 25 payload bytes are compared one by one with the
                                // fixed table above. A match shows success and any difference
                                // shows a two-second error.
                                var bytesOfStringInPack = pack.Take(25);
                                if (bytesOfStringInPack.SequenceEqual(correctPackVer1Header))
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
                                }
                            }
                        }

                    }
                    break;
                // Commands without their own case get a generic reply: a reset status, then a
                // two-second error when num is non-zero or a one-second success otherwise. A null
                // payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();//后续添加\
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();//后续添加\
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                #endregion
            }
        }
    }
}
