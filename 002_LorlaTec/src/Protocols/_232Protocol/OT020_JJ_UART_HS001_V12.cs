/*
 * Decodes reply packets from a battery management board and writes the results into the shared BMS
 * instance that the monitoring and settings screens read. AnalyseData switches on the reply's
 * command byte. Telemetry replies (0x42, 0x44, 0xA1) fill per-pack monitoring data, status flags
 * and board-record rows. The paired parameter replies update configuration tables and a "(n/15)"
 * progress text. Most branches call GlobalMaster.RestoreStatus and pulse ShowSuccess, ShowErr or
 * ShowUnSup from a background task, and observable collections are changed through the UI
 * dispatcher. PACKAnalog turns the 0x42 payload into one PACKAnalogData record, and the two
 * builders encode capacity settings in the two-part layout that the 0xA6 and 0xF0 replies are read
 * back with.
 */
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 气体巡检机器人 HS001   专用协议 V2.0
    /// </summary>
    public class OT020_JJ_UART_HS001_V12 : OT020_JJ_UART_HS001_V10
    {
        /// <summary>
        /// Runs after the base constructor, so the serial, version and custom serial assigned here
        /// replace anything the base stored in them. The Contains check keeps this instance from
        /// being listed twice in BmsInstance.Protocols, for example when the base constructor has
        /// already added it.
        /// </summary>
        public OT020_JJ_UART_HS001_V12(BMS bms) : base(bms)
        {
            ProtocolSerial = 0x2F;
            ProtocolVersion = 0x12;
            CustomSerial = 0;
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }
        #region 解析数据
        /// <summary>
        /// Dispatches one reply on _rpack.cmd. Almost every branch first requires a non-null Bytes
        /// payload; a reply without one reaches break with no state change and no feedback. In many
        /// branches _rpack.num acts as a result code: non-zero shows the error flag for two
        /// seconds, zero leads to parsing or success feedback. Collection updates go through
        /// DispatcherHelper, while scalar properties are written on the calling thread. Many
        /// branches index the payload at fixed offsets without a length check, so a payload shorter
        /// than a branch's layout raises an exception out of this method unless that branch has its
        /// own try block.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Warm-up switch acknowledgement. A num of 0x09 is reported as a failure through a
                // warning notice; any other num value, including other non-zero values, is treated
                // as success.
                case 0x63://暖机开关
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice is a UI element, so it is shown through the dispatcher;
                        // CheckBeginInvokeOnUI runs the action at once when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Success pulse used throughout this method: a thread-pool task raises
                        // ShowSuccess, sleeps one second and lowers it again, so the parsing
                        // thread is not held by the delay. Two replies in quick succession start
                        // two tasks, and the first to finish clears the flag while the second is
                        // still sleeping.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
                case 0x00://型号查询
                    // Model query. Replies shorter than 20 bytes are ignored entirely, including
                    // the RestoreStatus call.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, then NUL characters and spaces
                        // are removed, so a padded field such as "AB 12" followed by NULs becomes
                        // "AB12".
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://查询PACK总数
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is passed to InitPACKS before RestoreStatus runs;
                        // the payload must hold at least one byte.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);//先初始化


                        GlobalMaster.RestoreStatus();

                    }
                    break;
                case 0x42://模拟量查询
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog returns null on any parse failure and leaves packs[0] null
                        // when InfoLen is 4 or less, so both checks are needed before the record
                        // is touched.
                        var analog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)//获取到数据
                        {
                            double sum = 0;//电压求和
                            // Records which address answered; the values below are still stored
                            // under SelectPack, not under this address.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var v in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += v;//获取总电压
                            }

                            #region 遥信数据
                            // Every monitoring write in this branch targets
                            // MonitoringData[SelectPack - 1], so SelectPack is 1-based and must be
                            // at least 1. Total voltage is divided by 1000: a decoded
                            // PackAllVoltage of 52000 shows as 52.0. PackAllVoltage already
                            // includes the extra high byte that PACKAnalog merges in.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (analog.packs[0].PackAllVoltage) / 1000.0;
                            // PackCurrent is the four-byte value decoded last in PACKAnalog,
                            // divided by 100: a raw -1500 becomes -15.0. Its sign later drives the
                            // charge and discharge flags in the 0x44 branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (analog.packs[0].PackCurrent) / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // Independent voltage and current use the same divisors as the pack
                            // values, 1000 and 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (analog.packs[0].IndependentVoltage) / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (analog.packs[0].IndependentCurrent) / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            #endregion
                            #region 更新电压栏数据
                            // The cell list is rebuilt only when the reply reports at least one
                            // cell; a count of zero leaves the previous list and the min/max
                            // figures as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // which the 0x44 branch writes, are copied out before Clear so
                                    // the rebuilt list can keep them. Without this snapshot each
                                    // 0x42 reply would reset the alarm state until the next 0x44
                                    // reply arrived.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> Alarms = new ObservableCollection<AlarmEnum>();//告警状态
                                        ObservableCollection<bool> IsBalanceds = new ObservableCollection<bool>();//均衡状态
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            Alarms.Add(v.Alarm);
                                            IsBalanceds.Add(v.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved states are reused only when the new cell count
                                            // does not exceed the old one. With 16 old and 16 new
                                            // cells, cell i keeps its alarm and balance state;
                                            // with 16 old and 20 new, all 20 start at alarm 0 and
                                            // not balanced; with 16 old and 8 new, the first 8
                                            // keep theirs.
                                            SingleBatteryVoltage singleBatteryVoltage = new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                (AlarmEnum)(analog.packs[0].BatteryNum <= Alarms.Count ? Alarms[i] : 0),
                                                analog.packs[0].BatteryNum <= IsBalanceds.Count ? IsBalanceds[i] : false);//实例化电压对象

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(singleBatteryVoltage);
                                        }
                                    }
                                    else
                                    {
                                        //实例化
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // First fill for this pack: there is no earlier state, so
                                        // cells are created with the constructor's default alarm
                                        // and balance values.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            SingleBatteryVoltage singleBatteryVoltage = new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]);//实例化电压对象
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(singleBatteryVoltage);
                                        }
                                    }
                                });


                                // These statistics are computed on the calling thread from the
                                // raw, unscaled cell array, so they may be set before the queued
                                // UI rebuild above has run. For cells [3300, 3350, 3350] the
                                // maximum is 3350 at index 2, because IndexOf returns the first
                                // match and one is added for 1-based numbering; the minimum is
                                // 3300 at index 1 and the difference is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }

                            #endregion
                            #region 更新温度栏数据
                            // Temperatures follow the same keep-the-alarms pattern as the cells.
                            // The last two readings are labelled MOS and environment and the rest
                            // are numbered sensors: with TemperatureNum 6, indexes 0 to 3 become
                            // header 1 to 4, index 4 the MOS entry and index 5 the environment
                            // entry. With 2 readings there are only MOS and environment, and with
                            // 1 reading only the environment entry.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {

                                        // Unlike the cell branch, an alarm is carried over for any
                                        // index that existed before, whether the count grew or
                                        // shrank; new indexes start at 0.
                                        ObservableCollection<AlarmEnum> Alarms = new ObservableCollection<AlarmEnum>();//告警状态
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            Alarms.Add(v.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings have 2730 subtracted and are scaled
                                                // by 0.1, rounded to one decimal: a raw 2980 becomes
                                                // 25.0 and a raw 2630 becomes -10.0. The MOS and
                                                // environment entries use the same conversion.
                                                TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (AlarmEnum)(i < Alarms.Count() ? Alarms[i] : 0));//检查是否存在 MOS 和环境温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                //增加MOS温度
                                                TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (AlarmEnum)(i < Alarms.Count() ? Alarms[i] : 0));//检查是否存在 MOS 和环境温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                //环境温度
                                                TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (AlarmEnum)(i < Alarms.Count() ? Alarms[i] : 0));//检查是否存在 MOS 和环境温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                            }
                                        }


                                    }
                                    else
                                    {
                                        // First fill for this pack, so temperatures start without
                                        // alarms.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1));//检查是否存在 MOS 和环境温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                //增加MOS温度
                                                TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1));//检查是否存在 MOS 和环境温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                //环境温度
                                                TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1));//检查是否存在 MOS 和环境温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                            }

                                        }
                                    }
                                });
                            }


                            #endregion
                            // Publishes the selected pack's entry as the current monitoring data,
                            // then calls RestoreStatus; the failure path below does not call
                            // RestoreStatus.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else//否则直接继续指令
                        {
                            // Parse failure: the reply is dropped, a log line is written when
                            // logging is enabled in the system configuration, and
                            // TaskManager.errIndex is incremented.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)//判断是否开启Log记录
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44://告警数据查询
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm decode sits in one try block. Any exception, such as a
                        // short payload or a SelectPack outside MonitoringData, is logged when
                        // enabled and counted in errIndex, and RestoreStatus is then skipped.
                        try
                        {
                            var alaram = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack is handled like a parse failure and returns
                            // early without RestoreStatus.
                            if (alaram == null || alaram.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)//判断是否开启Log记录
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            #region 更新遥信数据
                            //电池状态更新
                            BmsInstance.VAlarm = alaram.packs[0].PACKAllVoltage;
                            //均衡状态数组
                            bool[] IsBalanceds = BalancedStatus2Array(new byte[] { alaram.packs[0].EqualisationStates1, alaram.packs[0].EqualisationStates2 });
                            //Pack单体电压
                            if (alaram.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alaram.packs[0].SingleBatteryAlarms.Length)
                            {
                                // The two equalisation bytes were unpacked into a flag array
                                // indexed by cell number. Cell alarms and balance flags are
                                // applied only when the alarm array length equals the current cell
                                // count, which the last 0x42 reply set up; if 0x42 has not built
                                // the list yet (count 0) or reported a different count, this step
                                // is skipped for this reply. These writes run on the calling
                                // thread, unlike the 0x42 rebuild.
                                for (int i = 0; i < alaram.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alaram.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = IsBalanceds[i];
                                }
                            }

                            // The temperature alarm array must match the full Temperatures count,
                            // which includes the MOS and environment entries, for the per-entry
                            // alarms to be applied.
                            if (alaram.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alaram.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alaram.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alaram.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Status bits: ProtectStates2 bit 7 is full charge, ProtectStates3
                            // bits 0 and 1 are the Bluetooth and WiFi links. In
                            // InstructionsStates, bit 1 is charge MOS, bit 2 discharge MOS, bit 7
                            // heater, bit 5 AC input and bit 0 current limiting; a value of 0x86
                            // means charge MOS, discharge MOS and heater on, with AC input and
                            // limiting off.
                            BmsInstance.PackStates.FullyCharge = (alaram.packs[0].ProtectStates2 & 0x80) == 0x80;//满电
                            BmsInstance.PackStates.BTStatus = (alaram.packs[0].ProtectStates3 & 0x01) == 0x01;//蓝牙已链接
                            BmsInstance.PackStates.WIFIStatus = (alaram.packs[0].ProtectStates3 & 0x02) == 0x02;//WIFI已链接
                            BmsInstance.PackStates.UpdateChargeMOSState((alaram.packs[0].InstructionsStates & 0x02) == 0x02);//充电MOS
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alaram.packs[0].InstructionsStates & 0x04) == 0x04);//放电MOS
                            BmsInstance.PackStates.UpdateHeaterEnable((alaram.packs[0].InstructionsStates & 0x80) == 0x80);//加热开关
                            BmsInstance.PackStates.ACin = (alaram.packs[0].InstructionsStates & 0x20) == 0x20;//交流输入
                            BmsInstance.PackStates.Limit = (alaram.packs[0].InstructionsStates & 0x01) == 0x01;//限流状态
                            BmsInstance.PackStates.UpdateSystemLockEnable((alaram.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge are inferred from the sign of the current
                            // stored by the last 0x42 reply, not from this payload; a current of
                            // exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;
                            // LED alarm and current limiting use inverted bits: ControlStates bit
                            // 5 or bit 4 set means disabled. A ControlStates of 0x30 therefore
                            // turns both off, while beep (bit 0) and system lock (bit 6) are read
                            // directly.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alaram.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alaram.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alaram.packs[0].ControlStates & 0x01) == 0x01);


                            // Fault, protection and warning texts are stored per pack and then
                            // copied to the Current properties for the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alaram.packs[0].ErrStates, alaram.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alaram.packs[0].ProtectStates1, alaram.packs[0].ProtectStates2, alaram.packs[0].InstructionsStates, alaram.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alaram.packs[0].AlarmStates1, alaram.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];



                            // One-time initialisation: while DefaultStatus is set, the first
                            // successful alarm reply seeds the "0x99_0809" setting from
                            // ControlStates bit 3, inverted, so a clear bit gives true. The flag
                            // is then cleared, and later replies leave that setting alone until
                            // DefaultStatus is set again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alaram.packs[0].ControlStates & 0x08) == 8);//默认状态下，远程开关机检查 
                                DefaultStatus = false;
                            }


                            #endregion
                            GlobalMaster.RestoreStatus();

                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)//判断是否开启Log记录
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                case 0xC1://版本查询
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Software version comes from the first 20 bytes as ASCII with NULs and
                        // spaces removed; GetString throws when fewer than 20 bytes arrive, after
                        // RestoreStatus has already run.
                        var ver = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver;
                    }
                    break;
                case 0xC6://版本查询-PACE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last ten bytes hold the hardware version and everything before them
                        // the software version: a 30-byte payload gives bytes 0 to 19 for software
                        // and 20 to 29 for hardware. The payload must hold at least ten bytes.
                        int loc10 = _rpack.Bytes.Length - 10;
                        var paceVer = (Encoding.ASCII.GetString(_rpack.Bytes, 0, loc10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceVer;
                        var hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, loc10, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                case 0xC2://Manufacturer
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //拆分为Manu，BMSInfo
                        int loc = _rpack.InfoLen / 2;
                        byte[] bms = new byte[20];
                        bool haspack = false;
                        // loc is half of InfoLen and bounds how many payload bytes are read. The
                        // first 20 go to BMSInfo and the rest up to loc to PACKInfo: InfoLen 80
                        // gives loc 40, so bytes 0 to 19 form BMSInfo and 20 to 39 PACKInfo. With
                        // loc of 20 or less, haspack stays false and PACKInfo keeps its previous
                        // value; Math.Max keeps the array size from going negative.
                        int packloc = loc - 20;
                        byte[] pack = new byte[Math.Max(packloc, 0)];
                        string bmsInfo = string.Empty;
                        string PackInfo = string.Empty;
                        for (int i = 0; i < loc; i++)
                        {
                            if (i <= 19)
                            {
                                // The payload is decoded in full on each pass and one character is
                                // taken at position i; ASCII decoding yields one character per
                                // byte, so position i matches byte i. Bytes must hold at least loc
                                // bytes or Substring throws.
                                var tempStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += tempStr;
                            }
                            else
                            {
                                haspack = true;
                                if (i - 20 < packloc)
                                {
                                    var tempStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PackInfo += tempStr;
                                }
                            }
                        }
                        // Padding NULs and spaces are removed from both parts before they are
                        // published; BMSInfo is set even when it ends up empty.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (haspack)
                        {
                            PackInfo = PackInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PackInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;

                    }
                    break;
                case 0xA1://板级数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Board-record reading: an empty payload marks the end of the records by
                        // clearing IsReadBoardRecords, and a null payload does the same through
                        // the else branch below. Each non-empty reply adds one row.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            byte[] datas = _rpack.Bytes;
                            SinglePackData PackData = new SinglePackData();
                            PackData.PackNo = 1;
                            int p = 0;
                            // Six timestamp bytes: the first has 2000 added, and the fields are
                            // joined without zero padding, unlike the 0xB1 branch, which pads each
                            // field to two digits.
                            PackData.DataTime = (datas[p++] + 2000) + "-" + datas[p++] + "-" + datas[p++] + " " + datas[p++] + ":" + datas[p++] + ":" + datas[p++];//解析数据时间
                            // The row number is one more than the number of rows already in
                            // BoardData.
                            PackData.Index = BmsInstance.BoardData.Count() + 1;//序号
                            #region 遥测数据
                            int cellsNum = 0;
                            // Cell voltages: a count byte followed by that many big-endian 16-bit
                            // values, stored unscaled.
                            cellsNum = datas[p++];
                            for (int k = 0; k < cellsNum; k++)
                            {
                                PackData.SingleBMSVoltages.Add((double)((datas[p++] << 8) + datas[p++]));
                            }
                            int temNum = 0;
                            temNum = datas[p++];
                            for (int t = 0; t < temNum; t++)
                            {
                                // Temperatures: a count byte, then 16-bit values converted as (raw
                                // - 2730) / 10, so a raw 3030 becomes 30.0.
                                var tem = (((datas[p++] << 8) + datas[p++]) - 2730) / 10.0;
                                PackData.Temperatures.Add(tem);
                            }
                            // Current is reinterpreted as signed 16-bit before dividing by 100:
                            // bytes FF 38 give -200 and so -2.00. Total voltage is divided by
                            // 1000, and the two capacities are multiplied by 10.
                            PackData.Current = (short)((datas[p++] << 8) + datas[p++]) / 100.0;
                            PackData.TotalVoltage = ((datas[p++] << 8) + datas[p++]) / 1000.0;
                            PackData.RemainingCapacity = ((datas[p++] << 8) + datas[p++]) * 10;
                            PackData.FullCapacity = ((datas[p++] << 8) + datas[p++]) * 10;
                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number and clamped into 0 to 100. It uses the 16-bit
                            // capacities read just above, before the four-byte values further down
                            // replace them.
                            double soc = Math.Round((PackData.RemainingCapacity / PackData.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            PackData.SOC = soc;
                            #endregion
                            //状态数据
                            byte ALARM2 = datas[p++];
                            // Eight single status bytes follow in fixed order; p1 and p2 are read
                            // only to move the cursor past their positions.
                            byte ALARM3 = datas[p++];
                            byte ALARM4 = datas[p++];
                            byte ALARM5 = datas[p++];
                            byte CHK = datas[p++];
                            byte CMD = datas[p++];
                            byte p1 = datas[p++];
                            byte p2 = datas[p++];
                            //解析容量数据
                            PackData.RemainingCapacity = GlobalMaster.ByteArray2Double(new byte[] { datas[p++], datas[p++], datas[p++], datas[p++] }) * 10.0;
                            // Capacities are read again as four-byte fields through
                            // ByteArray2Double and multiplied by 10. These replace the 16-bit
                            // remaining and full capacities and add the design capacity, but SOC
                            // above keeps the value computed from the 16-bit fields.
                            PackData.FullCapacity = GlobalMaster.ByteArray2Double(new byte[] { datas[p++], datas[p++], datas[p++], datas[p++] }) * 10.0;
                            PackData.DesignCapacity = GlobalMaster.ByteArray2Double(new byte[] { datas[p++], datas[p++], datas[p++], datas[p++] }) * 10.0;

                            #region 板级状态统计
                            // Cell statistics need at least one cell: an empty list makes Max
                            // throw, and the catch below turns that into the end of record
                            // reading.
                            PackData.SingleMaxVoltage = PackData.SingleBMSVoltages.Max();
                            PackData.SingleMinVoltage = PackData.SingleBMSVoltages.Min();
                            PackData.SingleVoltageDiff = PackData.SingleMaxVoltage - PackData.SingleMinVoltage;

                            // The status bytes are mapped into the shared text helpers: ALARM4 as
                            // the fault byte with a zero second byte, ALARM2, ALARM3 and CMD as
                            // protection bytes, and ALARM5 with CHK as warning bytes.
                            PackData.ErrMsg = GetFaultStr(ALARM4, 0);
                            PackData.ProtectMsg = GetProtectStr(ALARM2, ALARM3, CMD);
                            PackData.WarnningMsg = GetAlarmStr(ALARM5, CHK);


                            #endregion 
                            // Asks the view to create grid columns sized to this record's cell and
                            // temperature counts while isGenedSaveRecordsCloumn is false; the flag
                            // is not changed here.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                                Messenger.Default.Send(new DynamicBMSTEM(PackData.SingleBMSVoltages.Count(), PackData.Temperatures.Count()), "GenBoardColumn");

                            //添加板级数据到界面表格
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The row is appended through the dispatcher, and ScrollLast1 is
                                // sent from the same UI-thread action, so the scroll request
                                // follows the added row.
                                BmsInstance.BoardData.Add(PackData);
                                Messenger.Default.Send(new Object(), "ScrollLast1");

                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding error, such as a payload shorter than its own counts
                            // imply, stops the record reading and adds no partial row.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1://当前时间查询
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Six bytes of device time: the year byte plus 2000, then the other fields
                        // formatted with D2, so a byte of 5 prints as "05". The success pulse
                        // confirms the read.
                        byte[] times = _rpack.Bytes;//14 22 12 22 13 35
                        string BMSTime = string.Empty;
                        BMSTime += (times[0] + 2000).ToString();
                        BMSTime += "-" + times[1].ToString("D2");
                        BMSTime += "-" + times[2].ToString("D2");
                        BMSTime += " " + times[3].ToString("D2");
                        BMSTime += ":" + times[4].ToString("D2");
                        BMSTime += ":" + times[5].ToString("D2");
                        BmsInstance.BMSTime = BMSTime;


                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));
                    }
                    break;
                #region 暖机电压参数
                // Parameter replies come in pairs. One command of each pair acknowledges a write
                // and only sets "Writing (n/15)"; the other carries the values read back and sets
                // "Reading (n/15)". Step numbers do not follow command order: 0xD6/0xD7 are step 3
                // and 0xD4/0xD5 step 4. The 0xE6/0xE7 pair ends the sequence by emptying the text.
                case 0xD0://暖机过压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // A non-zero num ends the executing indicator and shows the error flag
                            // for two seconds; the progress text below is still advanced either
                            // way.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // The progress text is written on the calling thread whether or not the
                        // device reported an error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1://暖机过压保护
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
                        byte[] warmOV = _rpack.Bytes;
                        int warmOVLoc = 0;
                        // Warm-up limit layout shared by 0xD1, 0xD3, 0xD5 and 0xD7: an enable byte
                        // (non-zero means enabled), then warning, protection and recovery values,
                        // then a delay byte. The payload needs at least eight bytes.
                        BmsInstance.FormCfg1[0].IsEnable = warmOV[warmOVLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((warmOV[warmOVLoc++] << 8) + warmOV[warmOVLoc++]);//告警值
                            // The 16-bit values are big-endian, divided by 1000 and shown with
                            // three decimals: bytes 0E 10 give 3600 and "3.600".
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(tempWarning / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempProtect = (ushort)((warmOV[warmOVLoc++] << 8) + warmOV[warmOVLoc++]);//保护值
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(tempProtect / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempRecovery = (ushort)((warmOV[warmOVLoc++] << 8) + warmOV[warmOVLoc++]);//保护恢复值
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(tempRecovery / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var Delay = warmOV[warmOVLoc++];//时间值
                            // The delay byte is multiplied by 100: a byte of 20 gives "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((Delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD2://暖机欠压保护 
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
                case 0xD3://暖机欠压保护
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
                        byte[] warmUV = _rpack.Bytes;
                        int warmUVLoc = 0;
                        // Same eight-byte layout as 0xD1, stored in FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = warmUV[warmUVLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((warmUV[warmUVLoc++] << 8) + warmUV[warmUVLoc++]);//告警值
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(tempWarning / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempProtect = (ushort)((warmUV[warmUVLoc++] << 8) + warmUV[warmUVLoc++]);//保护值
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(tempProtect / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempRecovery = (ushort)((warmUV[warmUVLoc++] << 8) + warmUV[warmUVLoc++]);//保护恢复值
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(tempRecovery / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var Delay = warmUV[warmUVLoc++];//时间值
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((Delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD4://暖机开路保护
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
                case 0xD5://暖机开路保护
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
                        byte[] warmOP = _rpack.Bytes;
                        int warmOPLoc = 0;
                        // Same eight-byte layout as 0xD1, stored in FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = warmOP[warmOPLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((warmOP[warmOPLoc++] << 8) + warmOP[warmOPLoc++]);//告警值
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(tempWarning / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempProtect = (ushort)((warmOP[warmOPLoc++] << 8) + warmOP[warmOPLoc++]);//保护值
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(tempProtect / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempRecovery = (ushort)((warmOP[warmOPLoc++] << 8) + warmOP[warmOPLoc++]);//保护恢复值
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(tempRecovery / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var Delay = warmOP[warmOPLoc++];//时间值
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((Delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD6://交流电源保护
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
                case 0xD7://交流电源保护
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
                        byte[] Ac = _rpack.Bytes;
                        int AcLoc = 0;
                        // Same eight-byte layout as 0xD1, stored in FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = Ac[AcLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((Ac[AcLoc++] << 8) + Ac[AcLoc++]);//告警值
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(tempWarning / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempProtect = (ushort)((Ac[AcLoc++] << 8) + Ac[AcLoc++]);//保护值
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(tempProtect / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var tempRecovery = (ushort)((Ac[AcLoc++] << 8) + Ac[AcLoc++]);//保护恢复值
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(tempRecovery / 1000.0, 3)).ToString("F3"));
                        }
                        {
                            var Delay = Ac[AcLoc++];//时间值
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((Delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD8://软件硬件使能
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
                case 0xD9://软件硬件使能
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
                        byte[] swProtect = _rpack.Bytes;
                        int swProtectLoc = 0;
                        // Layout for BmsCfgs[0]: an enable byte, two unsigned big-endian 16-bit
                        // values stored as read, then one byte; seven bytes in all.
                        BmsInstance.BmsCfgs[0].IsEnable = swProtect[swProtectLoc++] != 0;
                        {
                            var TempValue = (ushort)((swProtect[swProtectLoc++] << 8) + swProtect[swProtectLoc++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(TempValue);
                        }
                        {
                            var TempValue = (ushort)((swProtect[swProtectLoc++] << 8) + swProtect[swProtectLoc++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(TempValue);
                        }
                        {
                            var TempValue = swProtect[swProtectLoc++];
                            // The last byte is multiplied by 100, so a byte of 5 is stored as 500.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(TempValue * 100);
                        }
                    }
                    break;
                case 0xDA://硬件硬件使能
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
                case 0xDB://硬件硬件使能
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
                        byte[] hwProtect = _rpack.Bytes;
                        int hwProtectLoc = 0;
                        // Same seven-byte layout as 0xD9, but for BmsCfgs[2], and the 16-bit
                        // values are read as signed and stored as magnitudes: bytes FF 9C give
                        // -100, stored as 100.
                        BmsInstance.BmsCfgs[2].IsEnable = hwProtect[hwProtectLoc++] != 0;
                        {
                            var TempValue = (short)((hwProtect[hwProtectLoc++] << 8) + hwProtect[hwProtectLoc++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(TempValue));
                        }
                        {
                            var TempValue = (short)((hwProtect[hwProtectLoc++] << 8) + hwProtect[hwProtectLoc++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(TempValue));
                        }
                        {
                            var TempValue = hwProtect[hwProtectLoc++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(TempValue * 100);
                        }
                    }
                    break;
                case 0xDC:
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
                case 0xDD://MOS过温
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
                        byte[] mosOT = _rpack.Bytes;
                        int mosOTLoc = 0;
                        // Temperature limit layout: an enable byte, then warning, protection and
                        // recovery as big-endian 16-bit values.
                        BmsInstance.FormCfg2[0].IsEnable = mosOT[mosOTLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//告警值
                            // Each value is divided by 10, rounded to two decimals, and has 273
                            // subtracted: a raw 3330 becomes 333.0 - 273 = "60.00". This matches
                            // the telemetry conversion, which subtracts 2730 before scaling by
                            // 0.1.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护值
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }

                        //增加充电温度参数
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;//与放电使能同步
                        {
                            // A second set of three values follows for FormCfg2[2]. It has no
                            // enable byte of its own and copies FormCfg2[0]'s, so the whole
                            // payload is 13 bytes.
                            var tempWarning = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//告警值
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护值
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xDE://MOS过温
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
                case 0xDF://MOS过温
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
                        byte[] mosOT = _rpack.Bytes;
                        int mosOTLoc = 0;
                        // Same 13-byte layout as 0xDD, filling FormCfg2[1] first with its enable
                        // byte.
                        BmsInstance.FormCfg2[1].IsEnable = mosOT[mosOTLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//告警值
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护值
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                        //增加充电温度参数
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;//与放电使能同步
                        {
                            // FormCfg2[3] takes the next three values and copies FormCfg2[1]'s
                            // enable flag.
                            var tempWarning = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//告警值
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护值
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((mosOT[mosOTLoc++] << 8) + mosOT[mosOTLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE2://暖机电流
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
                case 0xE3://暖机电流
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
                        byte[] warmOC = _rpack.Bytes;
                        int warmOCLoc = 0;
                        {
                            // Warm-up current: a signed 16-bit value stored as its magnitude, so
                            // FF 38 is stored as 200.
                            var tempValue = (short)((warmOC[warmOCLoc++] << 8) + warmOC[warmOCLoc++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tempValue));
                        }
                        {
                            var time = warmOC[warmOCLoc++];
                            // The time byte is multiplied by 25, so a byte of 8 gives 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(time * 25);
                        }
                    }
                    break;
                case 0xE4://暖机电流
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
                case 0xE5://暖机电流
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
                        byte[] warmOCT = _rpack.Bytes;
                        int warmOCTLoc = 0;
                        {
                            // A single time byte at offset 0, multiplied by 25; the cursor is not
                            // advanced because nothing follows it.
                            var time = warmOCT[warmOCTLoc];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(time * 25);
                        }
                    }
                    break;
                case 0xA8://FS3高温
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
                case 0xA0://FS3高温电流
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
                        byte[] OVI = _rpack.Bytes;
                        int OVILoc = 0;
                        {
                            // Two unsigned 16-bit values for BmsCfgs[3]: the first divided by 1000
                            // (4200 gives 4.2), the second stored as read. This reply fills
                            // Configs[2] and [3], while 0xB6 fills [0] and [1].
                            UInt16 temp = (UInt16)((OVI[OVILoc++] << 8) + OVI[OVILoc++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                        }
                        {
                            UInt16 temp = (UInt16)((OVI[OVILoc++] << 8) + OVI[OVILoc++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp);
                        }
                    }
                    break;
                case 0xB5://FS4高温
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
                case 0xB6://FS4高温电流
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
                        byte[] OVII = _rpack.Bytes;
                        int OVIILoc = 0;
                        {
                            // Same four-byte layout as 0xA0, filling BmsCfgs[3].Configs[0] with
                            // the value divided by 1000 and Configs[1] with the raw value.
                            UInt16 temp = (UInt16)((OVII[OVIILoc++] << 8) + OVII[OVIILoc++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)temp / (double)1000);
                        }
                        {
                            UInt16 temp = (UInt16)((OVII[OVIILoc++] << 8) + OVII[OVIILoc++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp);
                        }
                    }
                    break;
                case 0xAE://充电过流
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
                case 0xAF://充电过流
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
                        byte[] OC = _rpack.Bytes;
                        int OCLoc = 0;
                        {
                            // Charge over-current for BmsCfgs[1]: the first 16-bit value is
                            // divided by 1000 and the second stored as read.
                            UInt16 temp = (UInt16)((OC[OCLoc++] << 8) + OC[OCLoc++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)temp / (double)1000);
                        }
                        {
                            UInt16 temp = (UInt16)((OC[OCLoc++] << 8) + OC[OCLoc++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp);
                        }
                        {
                            var time = OC[OCLoc++];
                            // This time byte is stored without scaling, unlike the delay bytes of
                            // the other pairs, which are multiplied by 100 or 25.
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(time);
                        }
                    }
                    break;
                case 0xE0:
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
                case 0xE1:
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
                        byte[] lowT = _rpack.Bytes;
                        int lowTLoc = 0;
                        // Same enable-plus-three-values temperature layout as 0xDD, for
                        // FormCfg2[4] only, so seven bytes.
                        BmsInstance.FormCfg2[4].IsEnable = lowT[lowTLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((lowT[lowTLoc++] << 8) + lowT[lowTLoc++]);//告警值
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((lowT[lowTLoc++] << 8) + lowT[lowTLoc++]);//保护值
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((lowT[lowTLoc++] << 8) + lowT[lowTLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE6://精度低温恢复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final write acknowledgement: the executing indicator is cleared at once
                        // and the progress text is emptied, ending the sequence.
                        BmsInstance.ShowExecuting = false;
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
                case 0xE7://精度低温恢复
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
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] lowTC = _rpack.Bytes;
                        int lowTCLoc = 0;
                        // Final read: FormCfg2[6] comes first with its enable byte, then three
                        // values for FormCfg2[5]; 13 bytes in all. The progress text was emptied
                        // above because this is the last step.
                        BmsInstance.FormCfg2[6].IsEnable = lowTC[lowTCLoc++] != 0;//使能
                        {
                            var tempWarning = (ushort)((lowTC[lowTCLoc++] << 8) + lowTC[lowTCLoc++]);//告警值
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((lowTC[lowTCLoc++] << 8) + lowTC[lowTCLoc++]);//保护值
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((lowTC[lowTCLoc++] << 8) + lowTC[lowTCLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }

                        //增加充电温度参数
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;//与放电使能同步
                        {
                            // FormCfg2[5] has no enable byte in the payload and copies
                            // FormCfg2[6]'s flag.
                            var tempWarning = (ushort)((lowTC[lowTCLoc++] << 8) + lowTC[lowTCLoc++]);//告警值
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(tempWarning / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempProtect = (ushort)((lowTC[lowTCLoc++] << 8) + lowTC[lowTCLoc++]);//保护值
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(tempProtect / 10.0, 2) - 273).ToString("F2"));
                        }
                        {
                            var tempRecovery = (ushort)((lowTC[lowTCLoc++] << 8) + lowTC[lowTCLoc++]);//保护恢复值
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(tempRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;

                #endregion

                case 0xA6:
                    if(_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 已有参数的获取解析
                        // Capacity reply in the order SetPACKCapacityInfo writes it: three 16-bit
                        // values multiplied by 10, then three four-byte values through
                        // ByteArray2Double multiplied by 10, which overwrite the first three; 18
                        // bytes are needed. A 16-bit 10500 becomes 105000 until the four-byte
                        // field replaces it.
                        byte[] packS = _rpack.Bytes;
                        int packCapacityLoc = 0;
                        {
                            var packtemp = (ushort)((packS[packCapacityLoc++] << 8) + packS[packCapacityLoc++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = packtemp * 10;//设定电池组能量

                        }
                        {
                            var packtemp = (ushort)((packS[packCapacityLoc++] << 8) + packS[packCapacityLoc++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = packtemp * 10;//设定电池组能量
                        }
                        {
                            var packtemp = (ushort)((packS[packCapacityLoc++] << 8) + packS[packCapacityLoc++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = packtemp * 10;//设定电池组能量
                        }
                        #endregion

                        #region 新增组能量参数获取
                        //整组满充容量
                        //整组剩余容量
                        //整组设计容量
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = GlobalMaster.ByteArray2Double(new byte[] { packS[packCapacityLoc++], packS[packCapacityLoc++], packS[packCapacityLoc++], packS[packCapacityLoc++] }) * 10;
                        // The four-byte fields are read in the same order as the 16-bit ones, so
                        // each one lands on the same config entry it replaces.
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = GlobalMaster.ByteArray2Double(new byte[] { packS[packCapacityLoc++], packS[packCapacityLoc++], packS[packCapacityLoc++], packS[packCapacityLoc++] }) * 10;
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = GlobalMaster.ByteArray2Double(new byte[] { packS[packCapacityLoc++], packS[packCapacityLoc++], packS[packCapacityLoc++], packS[packCapacityLoc++] }) * 10;
                        #endregion
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));

                    }
                    break;
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 已有参数的获取解析
                        // Mirrors C_0xF1H: one 16-bit value multiplied by 10, then a four-byte
                        // value multiplied by 10 that replaces it.
                        byte[] packS2 = _rpack.Bytes;
                        int packCapacityLoc2 = 0;
                        {
                            var packtemp = (ushort)((packS2[packCapacityLoc2++] << 8) + packS2[packCapacityLoc2++]);
                            BmsInstance.SystemCfgs[13].Configs[0].SetValue = packtemp * 10;//设定电池组能量
                        }
                         
                        #endregion

                        #region 新增组能量参数获取
                         //整组设计容量
                        BmsInstance.SystemCfgs[13].Configs[0].SetValue = GlobalMaster.ByteArray2Double(new byte[] { packS2[packCapacityLoc2++], packS2[packCapacityLoc2++], packS2[packCapacityLoc2++], packS2[packCapacityLoc2++] }) * 10;
                         
                        #endregion
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));

                    }
                    break;
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 已有参数的获取解析
                        byte[] pgcapacity = _rpack.Bytes;
                        int packgetLoc2 = 0;
                        {
                            // A single big-endian 16-bit value stored as read in
                            // SystemCfgs[3].Configs[0].
                            var packtemp = (ushort)((pgcapacity[packgetLoc2++] << 8) + pgcapacity[packgetLoc2++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = packtemp;//设定电池组节数
                        }
                        #endregion
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        }));

                    }
                    break;
                case 0xeB://通讯协议相关指令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 两个监控口的协议类型
                        byte[] mposS = _rpack.Bytes;
                        int mpos = 0;
                        //查询到协议时，3个数据
                        if (mposS.Length == 3)
                        {
                            // Exactly three bytes give the CAN protocol, the RS485 protocol and
                            // the mode; any other length sets all three to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = mposS[mpos++];
                            BmsInstance.ProtocolSetting.RS485Protocol = mposS[mpos++];
                            BmsInstance.ProtocolSetting.Mode = mposS[mpos++];
                        }
                        else //没查到协议数据，数据长度不足
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }


                        #endregion
                    }
                    break;
                case 0x60://查询协议配置列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 两个监控口的协议类型
                        byte[] mposS = _rpack.Bytes;
                        int mpos = 0;
                        // Two counted lists: a count byte and that many CAN protocol numbers, then
                        // a count byte and the RS485 numbers. A payload of 02 01 03 01 05 gives
                        // CAN {1, 3} and RS485 {5}.
                        byte CANListLength = mposS[mpos++];//Can通讯列表长度
                        BmsInstance.CANProtocolNumber = CANListLength;
                        for (int i = 0; i < CANListLength; i++)//Can通讯协议
                        {
                            // Items are created from their number only and appended; the lists are
                            // not cleared here, and names are filled later by the 0x61 reply.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem( mposS[mpos++]));//单个协议编号

                        }
                        var rS485ListLength = mposS[mpos++];//RS485通讯列表长度
                        BmsInstance.RS485ProtocolNumber = rS485ListLength;
                        for (int i = 0; i < rS485ListLength; i++)//485通讯协议
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(mposS[mpos++]));//单个协议编号
                        }


                        #endregion
                    }
                    break;
                case 0x61://查询指定协议描述
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 两个监控口的协议类型
                        byte[] mposS = _rpack.Bytes;
                        int mpos = 0;

                        string str = string.Empty;
                        byte len = mposS[mpos++];
                        // The names reply is read with the request's PACKCOMMAND. Byte 0 equal to
                        // 0 selects plain ASCII names. Byte 1 equal to 1 selects the RS485 list,
                        // any other value the CAN list. Byte 2 is the expected entry count.
                        var curType = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                        // The reply is used only when its own count byte matches the requested
                        // count. Each entry is a protocol number followed by a NUL-terminated
                        // name.
                        if (len == _rpack.PACKCOMMAND[2])
                        {
                            var curList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < len; i++)
                            {
                                byte protocolNumber = mposS[mpos++];
                                string str2 = "";

                                if (curType)
                                {
                                    while (mpos < mposS.Length)
                                    {
                                        // ASCII mode takes the name one byte at a time until a NUL
                                        // or the end of the payload.
                                        string chr = System.Text.Encoding.ASCII.GetString(mposS, mpos++, 1);
                                        if (chr == "\0")
                                        {
                                            break;
                                        }
                                        str2 += chr;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (mpos < mposS.Length)
                                    {
                                        byte byteValue = mposS[mpos++];
                                        if (byteValue == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(byteValue);
                                    }
                                    // 将字节数组转换为字符串


                                    string hexString = BitConverter.ToString(bytes.ToArray()).Replace("-", "");
                                    // The raw bytes are checked through their hex text: a leading
                                    // hex digit E, meaning a first byte from 0xE0 to 0xEF, selects
                                    // UTF-8, and any other first byte selects GB2312. An empty
                                    // name gives an empty hex string and decodes to an empty
                                    // string.
                                    if (hexString.StartsWith("E"))
                                    {
                                        str2 = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        str2 = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }

                                // The name is stored on the list item with the same protocol
                                // number; a number with no matching item is skipped.
                                var curDevice = curList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (curDevice != null)
                                {
                                    curDevice.ProtocolName = str2;
                                }
                            }
                        }


                        #endregion
                    }
                    break;
                case 0x62://查询已选协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        #region 两个监控口的协议类型
                        byte[] mposS = _rpack.Bytes;
                        int mpos = 0;
                        //查询到协议时，2个数据
                        if (mposS.Length == 2)
                        {
                            // Two bytes hold the selected CAN and RS485 protocol numbers. They are
                            // turned into positions in the two lists: with CAN list {1, 3}, a byte
                            // of 3 gives position 1. A number not in the list leaves the previous
                            // position.
                            var canparam = mposS[mpos++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canparam)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            var rs485param = mposS[mpos++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485param)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 here and in the failure path, whereas the 0xEB
                            // branch uses -1.
                            BmsInstance.ProtocolSetting.Mode = -2;

                        }
                        else //没查到协议数据，数据长度不足
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }


                        #endregion
                    }
                    break;
                #region 车载
                case 0x64://获取远程控制数据
                    if (_rpack.Bytes != null)
                    {
                        // Unlike most branches, this one does not call RestoreStatus. It sets the
                        // communication entry for the pack selected in SerialConnectViewModel to 0
                        // and sets Analysed. A non-zero num shows the error flag and stops.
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
                        byte[] datas = _rpack.Bytes;
                        int n = 0;
                        var bChecked = datas[n++];
                        // A first byte of 0x01 means data follows. Otherwise the same byte
                        // distinguishes "not supported" (0x00) from an error.
                        if (bChecked == 0x01)
                        {
                            //更新内容
                            {
                                var tempState = datas[n++];
                                // State byte 0 to 4 is mapped to localized texts; any other value
                                // shows "Unknown".
                                switch (tempState)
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
                            }
                            {
                                var bytesCount = 6;
                                byte[] bytes = new byte[bytesCount];
                                // 使用Array.Copy方法复制数据
                                Array.Copy(_rpack.Bytes, n, bytes, 0, bytesCount);
                                // Six raw bytes are shown as hex without separators: 01 23 45 67
                                // 89 AB becomes "0123456789AB".
                                string hexString = BitConverter.ToString(bytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = hexString;//6个字节的IMEI
                                n += 6;
                            }
                            {
                                // Text fields are length-prefixed: one length byte, then that many
                                // ASCII bytes with NULs and spaces removed. The lengths come from
                                // the payload, so a length that runs past the end makes GetString
                                // throw.
                                var len = datas[n++];
                                var regip = (Encoding.ASCII.GetString(_rpack.Bytes, n, len) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = regip;//注册IP地址
                                n += len;
                            }
                            {
                                var len = datas[n++];
                                var reip = (Encoding.ASCII.GetString(_rpack.Bytes, n, len) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = reip;//注册IP地址
                                n += len;
                            }
                            {
                                // The port is one byte, so only values 0 to 255 can appear.
                                var port = datas[n++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = port.ToString();//注册端口号
                            }
                            {
                                var len = datas[n++];
                                var apn = (Encoding.ASCII.GetString(_rpack.Bytes, n, len) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = apn;//APN
                                n += len;
                            }
                            {
                                var len = datas[n++];
                                var deviceName = (Encoding.ASCII.GetString(_rpack.Bytes, n, len) ?? "").Replace("\0", "").Replace(" ", "");
                                // The device name is the last field, so the cursor is not advanced
                                // after it.
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = deviceName;//设备名称
                            }
                            Task.Factory.StartNew(new Action(() =>
                            {
                             
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        else
                        {
                            // Unsupported uses its own two-second ShowUnSup pulse instead of the
                            // error flag.
                            if (bChecked == 0x00)//不支持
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
                    break;
                case 0x66://获取远程ICCID
                    if (_rpack.Bytes != null)
                    {
                        // Same housekeeping as 0x64, with the same result-code handling.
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
                        byte[] datas = _rpack.Bytes;
                        int n = 0;
                        // A flag byte (0x01 data, 0x00 unsupported, anything else error) is
                        // followed by a length-prefixed ASCII ICCID.
                        var bChecked = datas[n++];
                        if (bChecked == 0x01)
                        {
                            //更新内容
                            {
                                var len = datas[n++];
                                var iccid = (Encoding.ASCII.GetString(_rpack.Bytes, n, len) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = iccid;//ICCID
                            }
                            Task.Factory.StartNew(new Action(() =>
                            {
                             
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        else
                        {
                            if (bChecked == 0x00)//不支持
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
                    break;
                case 0x67://获取蓝牙WIFI
                    if (_rpack.Bytes != null)
                    {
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
                        byte[] datas = _rpack.Bytes;
                        // Fixed offsets: byte 5 is the support flag, where 0x00 means supported
                        // and 0x01 unsupported, the reverse of the 0x64 and 0x66 flag. Bytes 3 and
                        // 4 form a big-endian sub-code: 0x0F03 is a plain success, 0x0F04 reports
                        // Bluetooth and 0x0F05 WiFi, each from byte 8; any other sub-code is an
                        // error.
                        if (datas[5] == 0x00)//支持
                        {
                            if (((datas[3] << 8) + datas[4]) == 0x0f03)//查询成功
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                            else if (((datas[3] << 8) + datas[4]) == 0x0f04)//查询蓝牙
                            {
                                // A positive byte is shown as a negated dBm figure, so 65 appears
                                // as "65 dbm*(-1)". Zero puts an error text in the field and shows
                                // the error flag.
                                if (datas[8] > 0)
                                {
                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = datas[8].ToString() + " dbm*(-1)";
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
                                
                            }
                            else if (((datas[3] << 8) + datas[4]) == 0x0f05)//查询WIFI
                            {
                                if (datas[8] > 0)
                                {
                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = datas[8].ToString() + " dbm*(-1)";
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
                        else if (datas[5] == 0x01)//不支持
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
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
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
                        byte[] datas = _rpack.Bytes;
                        int n = 0;
                        // Byte 0 picks the clock type (0 external, otherwise internal) and byte 1
                        // the MCU status (0 normal, otherwise abnormal).
                        BmsInstance.MCUFreqClockType= datas[n++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");//MCU时间频率时钟类型
                        BmsInstance.AbnormalStatusOfMCU = datas[n++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");//外部MCU状态
                        {
                            // Bytes 2 and 3 form a big-endian minute count: 01 2C gives 300.
                            var minute = (ushort)((datas[n++] << 8) + datas[n++]);
                            BmsInstance.InternalMCUOperatingTime= minute.ToString();
                        }//内部MCU运行时间

                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a num of 0 is examined; any other num leads to break with no
                        // feedback.
                        if (_rpack.num == 0)
                        {
                            byte[] datafile = _rpack.Bytes;
                           
                            byte[] desiredOrder = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC,0xE6, 0x98, 0xAF, 0x3A };
                            // A payload longer than 25 bytes whose first 25 bytes equal the fixed
                            // table counts as success; one that starts with 0xE5 but differs later
                            // counts as an error. Shorter payloads, and ones not starting with
                            // 0xE5, produce no feedback.
                            if (datafile.Length > 25 && datafile[0] == 0xE5)
                            {
                                // 检查前25个字节
                                if (datafile.Take(25).SequenceEqual(desiredOrder))
                                {
                                   
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));

                                    return;
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                    return;
                                }
                            }
                        }
                    }
                    break;
                #endregion
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other command with a payload is a plain acknowledgement: non-zero
                        // num shows the error flag for two seconds and zero the success flag for
                        // one second, with RestoreStatus in both cases.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;

                            }));
                        }
                    }


                    break;
            }
        }
        #endregion
        #region 单条指令构造
        #region 设置Pack总容量
        /// <summary>
        /// Builds the 0xA7 write for the three SystemCfgs[5] capacities. Each value is divided by
        /// 10 and sent twice: first as a truncated 16-bit big-endian integer, then through
        /// Double2ByteArray. The 0xA6 reply is read back in the same order.
        /// </summary>
        public override SendPack SetPACKCapacityInfo(BMS Instance)
        {
            SendPack sendPack = new SendPack();

            byte[] datatemp = new byte[3 * 2];
            // The int cast and the division happen before the shift, so this is (value / 10) >> 8:
            // a SetValue of 105000 gives 10500, sent as 0x29 0x04. Only the low 16 bits survive
            // the byte casts, so quotients above 65535 wrap.
            datatemp[0] = (byte)((int)Instance.SystemCfgs[5].Configs[0].SetValue / 10 >> 8);
            datatemp[1] = (byte)((int)Instance.SystemCfgs[5].Configs[0].SetValue / 10);
            datatemp[2] = (byte)((int)Instance.SystemCfgs[5].Configs[1].SetValue / 10 >> 8);
            datatemp[3] = (byte)((int)Instance.SystemCfgs[5].Configs[1].SetValue / 10);
            datatemp[4] = (byte)((int)Instance.SystemCfgs[5].Configs[2].SetValue / 10 >> 8);
            datatemp[5] = (byte)((int)Instance.SystemCfgs[5].Configs[2].SetValue / 10);

            //此处赋值过程必须保留，否则，函数的返回值将会是按老版本参数发送之后，再发送新的参数
            datatemp = datatemp.Concat(GlobalMaster.Double2ByteArray((double)Instance.SystemCfgs[5].Configs[0].SetValue / (double)10)).ToArray();
            // The second part carries the exact quotient, so a SetValue of 105005 goes out as
            // 10500 in the 16-bit part and 10500.5 here.
            datatemp = datatemp.Concat(GlobalMaster.Double2ByteArray((double)Instance.SystemCfgs[5].Configs[1].SetValue / (double)10)).ToArray();
            datatemp = datatemp.Concat(GlobalMaster.Double2ByteArray((double)Instance.SystemCfgs[5].Configs[2].SetValue / (double)10)).ToArray();
            byte cmd = 0xa7;
            // GenCommand frames the payload with the instance's address and the command byte; the
            // command byte is also recorded in SendPack.Cmd.
            byte[] send = GenCommand(datatemp, Instance.Adr, cmd);
            sendPack.Command = send;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion
        #region 设置整组额定容量
        /// <summary>
        /// Builds the 0xF1 write for SystemCfgs[13].Configs[0]. The data argument is not used, and
        /// the value comes from BmsInstance. It is sent twice, as Int2ByteArray of value / 10 and
        /// as Double2ByteArray of value / 10.0, in the order the 0xF0 reply is read.
        /// </summary>
        public override object C_0xF1H(object data)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xf1;
            byte[] datatemp = GlobalMaster.Int2ByteArray((int)BmsInstance.SystemCfgs[13].Configs[0].SetValue / 10);
            // The int cast comes before the division here too, so a SetValue of 12345.7 is sent as
            // 1234.5, not 1234.57.
            datatemp = datatemp.Concat(GlobalMaster.Double2ByteArray((int)BmsInstance.SystemCfgs[13].Configs[0].SetValue / (double)10)).ToArray();
            byte[] send = GenCommand(datatemp, BmsInstance.Adr, cmd);
            sendPack.Command = send;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion
        #endregion
        #region 模拟量解析
        #region V12模拟量解析
        /// <summary>
        /// Decodes the 0x42 payload into a single pack record. The first two bytes are skipped, and
        /// parsing starts at offset 2. infoLen must exceed 4 or the record stays null; a cell count
        /// above 32 rejects the reply; and any index error returns null. Multi-byte integers are
        /// big-endian.
        /// </summary>
        public  PACKAnalog PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            try
            {
                PACKAnalog pACKAnalog = new PACKAnalog();
                // pkCount is fixed at 1, so packLen is the whole remaining payload and the loop
                // runs once.
                pACKAnalog.pkCount = 1;
                byte AbnormalStatusOfMCU = bytes[1];//MCU状态
                pACKAnalog.packs = new PACKAnalogData[pACKAnalog.pkCount];
                // The copy starts after the two skipped bytes; a payload shorter than two bytes
                // fails earlier, at bytes[1], and reaches the outer catch.
                byte[] temp = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, temp, 0, temp.Length);
                int packLen = temp.Length / pACKAnalog.pkCount;
                int loc = 0;
                for (int i = 0; i < pACKAnalog.pkCount; i++)
                {
                    // With one pack, packindex is 0 whatever the address, since the loop index i
                    // is also 0.
                    int packindex = adr == 0xff ? i : 0;
                    if (infoLen > 4)
                    {
                        try
                        {
                            int batteryNum = temp[loc++];
                            // Cell counts above 32 reject the reply, which also bounds the voltage
                            // loop below.
                            if (batteryNum > 32) return null;
                            pACKAnalog.packs[packindex] = new PACKAnalogData();
                            pACKAnalog.packs[packindex].BatteryNum = batteryNum;
                            pACKAnalog.packs[packindex].SingleBatteryVoltages = new double[batteryNum];
                            for (int j = 0; j < batteryNum; j++)
                            {
                                // Cell voltages are stored unscaled; AnalyseData uses them as they
                                // are for the cell list and min/max figures.
                                UInt16 vlaue = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                                pACKAnalog.packs[packindex].SingleBatteryVoltages[j] = vlaue;
                            }

                            int TempNum = temp[loc++];
                            pACKAnalog.packs[packindex].TemperatureNum = TempNum;
                            pACKAnalog.packs[packindex].Temperatures = new UInt16[TempNum];
                            for (int j = 0; j < TempNum; j++)
                            {
                                // Temperatures stay raw here; AnalyseData applies the 2730 offset
                                // and the 0.1 scale.
                                UInt16 vlaue = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                                pACKAnalog.packs[packindex].Temperatures[j] = vlaue;
                            }

                            // The 16-bit current is read as signed, so FF 38 is -200, but the
                            // four-byte current at the end replaces this value.
                            Int16 PackCurrent = (Int16)((temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].PackCurrent = PackCurrent;

                            UInt16 PackAllVoltage = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].PackAllVoltage = PackAllVoltage;

                            UInt16 PackRemainingCapacity = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                            // Remaining capacity is multiplied by 10 here; the unscaled local is
                            // kept because the extension byte below is combined with it.
                            pACKAnalog.packs[packindex].PackRemainingCapacity = PackRemainingCapacity * 10;

                            // One byte between remaining and full capacity is skipped.
                            loc++;//充放电

                            UInt16 PackFullyCapacity = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].PackFullyCapacity = PackFullyCapacity * 10;

                            UInt16 PackCycles = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].Cycles = PackCycles;

                            // Design capacity is kept unscaled in the local as well; the SOH step
                            // below tests it, and the extension step reuses it.
                            UInt16 PackDesignCapacity = (UInt16)((temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].PackDesignCapacity = PackDesignCapacity * 10;

                            byte SOCtemp = temp[loc++];
                            // SOC is clamped: a byte of 120 becomes 100.
                            if (SOCtemp > 100) SOCtemp = 100;
                            UInt16 SOC = SOCtemp;
                            pACKAnalog.packs[packindex].SOC = SOC;

                            // The bytes are shifted into an int and cast to UInt32. A top byte of
                            // 0x80 or more makes the int negative, but the unchecked cast keeps
                            // the same bits, so 80 00 00 00 gives 2147483648.
                            UInt32 TotalCHGCapacity = (UInt32)((temp[loc++] << 24) + (temp[loc++] << 16) + (temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].TotalCHGCapacity = TotalCHGCapacity;

                            UInt32 TotalDSGCapacity = (UInt32)((temp[loc++] << 24) + (temp[loc++] << 16) + (temp[loc++] << 8) + temp[loc++]);
                            pACKAnalog.packs[packindex].TotalDSGCapacity = TotalDSGCapacity;

                            // The SOH byte is always consumed, but its value is used only when the
                            // design capacity is non-zero; otherwise SOH stays 0.
                            double PackSOH = 0;
                            byte sohByte = temp[loc++];
                            if (PackDesignCapacity != 0)
                                PackSOH = sohByte;
                            pACKAnalog.packs[packindex].SOH = PackSOH;

                            // Stored raw here and widened with an extra high byte further down.
                            UInt16 IndependentVoltage = (UInt16)((temp[loc++] << 8) + temp[loc++]);//独立电压
                            pACKAnalog.packs[packindex].IndependentVoltage = IndependentVoltage;

                            Int16 IndependentCurrent = (Int16)((temp[loc++] << 8) + temp[loc++]);//独立电流
                            // Multiplied by 10 here, but replaced at the end by the four-byte
                            // value.
                            pACKAnalog.packs[packindex].IndependentCurrent = IndependentCurrent * 10;

                            UInt32 AllRemainingCapacity = (UInt32)((temp[loc++] << 24) + (temp[loc++] << 16) + (temp[loc++] << 8) + temp[loc++]);//扩展整组剩余容量
                            // Whole-group capacities are four-byte values multiplied by 10: 00 01
                            // 86 A0, which is 100000, becomes 1000000.
                            pACKAnalog.packs[packindex].AllRemainingCapacity = (UInt32)AllRemainingCapacity * 10;

                            UInt32 AllFullyCapacity = (UInt32)((temp[loc++] << 24) + (temp[loc++] << 16) + (temp[loc++] << 8) + temp[loc++]);//扩展整组满充容量
                            pACKAnalog.packs[packindex].AllFullyCapacity = (UInt32)AllFullyCapacity * 10;

                            // Extension bytes give the 16-bit capacities read earlier a third,
                            // high byte: (high << 16 | low) * 10. A high byte of 1 with a low part
                            // of 0x86A0 (34464) gives 100000, stored as 1000000. These lines
                            // overwrite the values set above.
                            pACKAnalog.packs[packindex].PackRemainingCapacity = ((temp[loc++] << 16) | PackRemainingCapacity) * 10;

                            pACKAnalog.packs[packindex].PackFullyCapacity = ((temp[loc++] << 16) | PackFullyCapacity) * 10;

                            pACKAnalog.packs[packindex].PackDesignCapacity = ((temp[loc++] << 16) | PackDesignCapacity) * 10;

                            // Voltages are widened the same way but not scaled: a high byte of 1
                            // with a low part of 0 gives 65536, which AnalyseData shows as 65.536.
                            pACKAnalog.packs[packindex].PackAllVoltage = (int)((temp[loc++] << 16) | PackAllVoltage);

                            pACKAnalog.packs[packindex].IndependentVoltage = (int)((temp[loc++] << 16) | IndependentVoltage);

                            // Both currents end as four-byte values from ByteArray2Double,
                            // replacing the 16-bit readings; AnalyseData divides them by 100.
                            pACKAnalog.packs[packindex].PackCurrent = GlobalMaster.ByteArray2Double(new byte[] { temp[loc++], temp[loc++], temp[loc++], temp[loc++] });

                            pACKAnalog.packs[packindex].IndependentCurrent = GlobalMaster.ByteArray2Double(new byte[] { temp[loc++], temp[loc++], temp[loc++], temp[loc++] });
                        }
                        catch (Exception)
                        {
                            // A payload shorter than the layout throws an index error here, and
                            // the whole result becomes null, which AnalyseData counts as a failed
                            // 0x42 parse.
                            return null;
                        }
                    }
                    // With one pack and packindex 0, the target is 0, so loc does not move.
                    while (loc < packLen * packindex)
                    {
                        loc++;
                    }
                }
                // On success the record holds exactly one pack at index 0.
                return pACKAnalog;
            }
            catch
            {
                // The outer catch covers failures before the per-pack parse, such as a payload
                // under two bytes.
                return null;
            }

        }
        #endregion
        #endregion
    }
}
